/*
 * Checks SensorModel's sample buffers and its shared graph time lists, some of which are static
 * and so outlive a single model.
 */
using System;
using System.Collections;
using Common.model;
using Xunit;

namespace UserHost.Tests
{
    public class SensorModelTests
    {
        [Fact]
        public void theSampleBuffersAndTheirTimesStartAfreshAfterAClear()
        {
            SensorModel model = new SensorModel() { bufferSize = 3 };
            // The incremental arrays are null until a sample has been enqueued.
            Assert.Null(model.getAllSensorIncrArray(7));
            for (int i = 0; i < 5; i++)
                model.EnqeueRawSensors(i, i, i, i);

            model.clearAllArrays();
            Assert.Null(model.getAllSensorIncrArray(7));
            // After the clear, only this sample remains. Sensor 1's array holds 9, and the static
            // alarm list holds the fourth argument, 1. In the incremental set, index 0 holds 9,
            // index 3 holds one entry and index 4 holds the 1.
            model.EnqeueRawSensors(9, 9, 9, 1);

            Assert.Equal(new ArrayList { 9 }, model.getSensorArray(1));
            Assert.Equal(new ArrayList { 1 }, SensorModel.m_alarmSens);
            ArrayList[] incremental = model.getAllSensorIncrArray(7);
            Assert.Equal(new ArrayList { 9 }, incremental[0]);
            Assert.Single(incremental[3]);
            Assert.Equal(new ArrayList { 1 }, incremental[4]);
        }

        [Fact]
        public void aSharedTimeListStaysUntilItsLastSeriesIsDeregistered()
        {
            SensorModel model = new SensorModel();
            // Two series share the time list "shared-time", which is removed only when the last of
            // them is deregistered.
            model.registerGraphSeries("shared-a", "shared-time", 501, null);
            model.registerGraphSeries("shared-b", "shared-time", 502, null);

            model.deRegisterGraphSeries("shared-a", "shared-time", 501);
            // While one series is still registered, a flushed time lands in the list as its single
            // entry.
            model.EnqueueTime(DateTime.Now);
            model.flushDataBuffer();
            Assert.Single(SensorModel.graphTime["shared-time"]);

            model.deRegisterGraphSeries("shared-b", "shared-time", 502);
            Assert.False(SensorModel.graphTime.ContainsKey("shared-time"));
        }
    }
}
