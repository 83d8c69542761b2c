/*
 * Tests how ModbusReader.init, run through ReaderHarness over an in-memory RegisterTable, reads a
 * detector's model string and type, picks a model and version, fills SensorModel and builds the
 * field map. Two further checks cover packing bytes into registers and unpacking a string from
 * them. Each test builds a fresh table with RegisterTable.detector, connects, and then checks the
 * model metadata, the parameters and the field map keys. A read that hits an address missing from
 * the table throws, as a Modbus refusal would.
 */
using System;
using System.Collections;
using Common.com485;
using Common.model;
using Xunit;

namespace UserHost.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void connectingReadsTheModelPicksTheFieldsOfItsVersionAndFillsTheModel()
        {
            SensorModel model = new SensorModel();
            // F100 at version 02, detector type 1; the model string sits ASCII-packed in registers
            // 1287 to 1290, low byte first.
            ReaderHarness later = new ReaderHarness(RegisterTable.detector("F100.02A", 1), model);
            later.connectToTable();

            Assert.True(model.isModbus());
            Assert.Equal("F100", model.modelMetadata["MODEL_NUM"]);
            Assert.Equal("02", model.modelMetadata["MODEL_VER"]);
            Assert.Equal('A', model.modelMetadata["MODEL_VERLETTER"]);
            // Parameter values come straight from the table: detector sets register 100 to 5 and
            // register 1283 to 23.
            Assert.Equal((short)5, model.getModbusParameter(100));
            Assert.Equal((short)23, model.getModbusParameter(1283));
            Assert.Equal("F100.02A", model.getModbusParameter(1287));
            // Field 111 is in the 02 map and 1284 is not, so the map depends on the version read.
            Assert.True(later.getFieldMap().ContainsKey(111));
            Assert.False(later.getFieldMap().ContainsKey(1284));

            // The same model at version 01 still maps field 100 but not 111.
            ReaderHarness earlier = new ReaderHarness(RegisterTable.detector("F100.01A", 1), new SensorModel());
            earlier.connectToTable();
            Assert.False(earlier.getFieldMap().ContainsKey(111));
            Assert.True(earlier.getFieldMap().ContainsKey(100));
        }

        /// <summary>
        /// Fixed five-byte source for the BYTEARR write below.
        /// </summary>
        private class Bytes : ByteArrayRetreive
        {
            public byte[] getByteArray() { return new byte[] { 1, 2, 3, 4, 5 }; }
        }

        [Fact]
        public void registersAreTurnedIntoBytesAndStringsWhole()
        {
            RegisterTable table = RegisterTable.detector("F100.02A", 1);
            ReaderHarness reader = new ReaderHarness(table, new SensorModel());
            MetaField odd = new MetaField();
            odd[MetaField.modbusFields.MODBUS_ADDRESS] = 120;
            odd[MetaField.modbusFields.MODBUS_REGISTER_TYPE] = MetaField.registerType.BYTEARR;
            odd[MetaField.modbusFields.LENGTH] = 5;

            reader.writeRegister(odd, new Bytes());

            // Bytes go two per register, the first byte low: 1 + 2·256 = 513 and 3 + 4·256 = 1027.
            Assert.Equal("write 120 = 513 1027", table.requests[0]);
            // Each register is read low byte first: 0x4241 gives A then B, 0x4443 gives C then D,
            // and 0x45 gives E then a zero that ends the string, so 0x4646 is never used.
            Assert.Equal("ABCDE", reader.readNullTerminatedString(new ushort[] { 0x4241, 0x4443, 0x45, 0x4646 }, 0));
        }

        [Fact]
        public void aGasDetectorTypeTakesTheFixedGasModel()
        {
            SensorModel model = new SensorModel();
            // Detector type 3 in register 1301 selects the fixed gas model, whatever the model
            // string says.
            ReaderHarness reader = new ReaderHarness(RegisterTable.detector("X.99Z", 3), model);
            reader.connectToTable();

            Assert.Equal("G100P0010", model.modelMetadata["MODEL_NUM"]);
            Assert.Equal("00", model.modelMetadata["MODEL_VER"]);
            Assert.True(model.isGAS());
            Assert.False(model.isUV());
            Assert.False(reader.getFieldMap().ContainsKey(103));
            Assert.True(reader.getFieldMap().ContainsKey(107));
        }

        [Fact]
        public void aModelWithoutADotFallsBackToTheDefaultModel()
        {
            SensorModel model = new SensorModel();
            // With no dot, F100 cannot be split into a model and a version.
            ReaderHarness reader = new ReaderHarness(RegisterTable.detector("F100", 1), model);
            reader.connectToTable();

            Assert.Equal(UserMeta.UserFields.defaultModel, model.modelMetadata["MODEL_NUM"]);
            Assert.Equal(UserMeta.UserFields.defaultVersion, model.modelMetadata["MODEL_VER"]);
            Assert.True(model.isUV());
            Assert.True(reader.getFieldMap().ContainsKey(100));
            Assert.False(reader.getFieldMap().ContainsKey(111));
        }

        [Fact]
        public void anUnknownModelOrAFailedReadLeavesTheModelNotModbus()
        {
            SensorModel model = new SensorModel();
            // A model not found in the maps leaves isModbus false.
            new ReaderHarness(RegisterTable.detector("Q999.01A", 1), model).connectToTable();
            Assert.False(model.isModbus());

            RegisterTable missing = RegisterTable.detector("F100.02A", 1);
            // Without register 105, the read of the block from 100 to 114 throws, so init fails
            // and the model stays not Modbus.
            missing.registers.Remove(105);
            new ReaderHarness(missing, model).connectToTable();
            Assert.False(model.isModbus());
        }
    }
}
