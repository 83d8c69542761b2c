/*
 * Collects the live data of a sensor device and hands it to other parts of the program: raw
 * samples with their times, calculated values sent to graph series or recordings, Modbus register
 * values, analog and oven readings, and log entries. Writers append data, and readers get it in
 * one of two ways: a clone of a whole history, or a per-reader incremental buffer that is handed
 * over and replaced with an empty list, so each reader sees each sample once. Calculated values
 * and times wait in buffers until flushDataBuffer moves them, together, into the graph series and
 * the recording. Unless recording is on, every growing list is trimmed to bufferSize. Many
 * collections are static, so all instances share them. Most methods lock on the instance, and
 * events let other code react to new registers, writes, HART replies and test readings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.com485;
using Newtonsoft.Json.Linq;
using System.Net;
using UserMeta;

namespace Common.model
{
    public class SensorModel
    {
        /// <summary>
        /// Values for each graph series, keyed by the series key. flushDataBuffer appends to them
        /// and getIncrementValues takes them away.
        /// </summary>
        public static Dictionary<string, ArrayList> graphData = new Dictionary<string, ArrayList>();
        /// <summary>
        /// An optional transform for each series key, applied to every value before it is appended
        /// to that series.
        /// </summary>
        public static Dictionary<string, Func<object, object>> graphDataFn = new Dictionary<string, Func<object, object>>();
        /// <summary>
        /// Maps a logical ID to the series keys it feeds, so one flushed value can fan out to
        /// several series.
        /// </summary>
        public static Dictionary<int, HashSet<string>> logicalIDRegistration = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// Time lists keyed by time key. Series that share a time key share one list, and every
        /// flushed time is appended to every list.
        /// </summary>
        public static Dictionary<string, List<DateTime>> graphTime = new Dictionary<string, List<DateTime>>();
        /// <summary>
        /// Maps each series key to its time key. deRegisterGraphSeries uses it to tell whether any
        /// series still needs a time list.
        /// </summary>
        public static Dictionary<string, string> graphTimeKey = new Dictionary<string, string>();
        /// <summary>
        /// Values per logical ID collected only while isRecording is true. It is emptied when
        /// recording is switched on and handed out by getRecordedIncrementValues.
        /// </summary>
        public static Dictionary<int, ArrayList> recordedData = new Dictionary<int, ArrayList>();
        public static ArrayList recordedTime = new ArrayList();
        /// <summary>
        /// The three raw channel histories. Each constructor call creates them anew, they are
        /// trimmed to bufferSize unless recording, and getSensorArray clones them.
        /// </summary>
        public static ArrayList m_listSens1;
        public static ArrayList m_listSens2;
        public static ArrayList m_listSens3;
        /// <summary>
        /// Holds the alarm values in step with the three channel lists, so index k of all five
        /// lists comes from one EnqeueRawSensors call.
        /// </summary>
        public static ArrayList m_alarmSens;
        public static ArrayList m_SenseTime;
        /// <summary>
        /// Calculated arrays for each log entry number, indexed [CalculatedType, channel]. They are
        /// stored by EnqueCalculatedLogArrays and read by getLogArray.
        /// </summary>
        public static Dictionary<uint, ArrayList[,]> m_logCalculatedEntries = new Dictionary<uint, ArrayList[,]>();
        public static Dictionary<uint, ArrayList> m_logTimeEntries = new Dictionary<uint, ArrayList>();

        /// <summary>
        /// Maps each reader id to four lists (three sensor channels, then the alarm) that collect
        /// the raw samples since that reader last took them.
        /// </summary>
        private Hashtable m_sensorMap = new Hashtable();
        /// <summary>
        /// The number of CalculatedType values, which is 6. It sizes the calculated arrays.
        /// </summary>
        public int m_numOfCalcultedValue;
        /// <summary>
        /// Indexed by CalculatedType and then by channel. ALARM has one channel and every other
        /// type has three. It is read by getCalculatedArray and isAlarm.
        /// </summary>
        public static ArrayList[][] m_calculatedArrOfArr;
        public static ArrayList m_calculatedTime;
        /// <summary>
        /// Register values keyed by logical ID. They are merged in by setModbusRegisters and read
        /// by the alarm, parameter and JSON methods.
        /// </summary>
        public Hashtable modbusParameterMap = new Hashtable();
        public Hashtable analogParameterMap = new Hashtable();
        /// <summary>
        /// Selects the alarm source in isAlarm and getAlarmLevels: register 1280 when true, the
        /// ALARM calculated list when false.
        /// </summary>
        bool m_isModbus;
        bool trySerialStreaming;
        /// <summary>
        /// Log headers sorted by entry number. m_logEntriesByType indexes the same entry numbers by
        /// type string.
        /// </summary>
        SortedDictionary<UInt32, Hashtable> m_logEntries = new SortedDictionary<UInt32, Hashtable>();
        Dictionary<String, HashSet<UInt32>> m_logEntriesByType = new Dictionary<string, HashSet<uint>>();
        Hashtable m_logContents = new Hashtable();
        /// <summary>
        /// One Hashtable per CalculatedType that maps a reader id to three lists.
        /// getCalculatedIncrArray creates and takes these lists.
        /// </summary>
        Hashtable[] m_calculatedMap;
        /// <summary>
        /// Maps each reader id to the times of the raw samples that arrived since that reader last
        /// took them. An id only gets times after its entry is created.
        /// </summary>
        Hashtable m_calculatedTimeMap;
        /// <summary>
        /// Counts the samples now held in the raw history lists. It goes up on each enqueue and
        /// down on each trim.
        /// </summary>
        public int m_currSize;
        public int m_calculatedSize;
        /// <summary>
        /// Holds the latest value per logical ID since the last flush. A second value for the same
        /// ID before a flush replaces the first.
        /// </summary>
        Dictionary<int, Object> bufferData = new Dictionary<int, object>();
        List<DateTime> bufferedTime = new List<DateTime>();

        /// <summary>
        /// Holds the last five values of each analog parameter, for getBufferedAverage.
        /// </summary>
        Hashtable movingAverageArduino = new Hashtable();
        Hashtable totalArduino = new Hashtable();
        /// <summary>
        /// Oven readings keyed by address and type name, such as "12_FAULTRELAY". Concatenating the
        /// enum yields its name.
        /// </summary>
        public Hashtable ediOvenHashData;

        /// <summary>
        /// Returns the three oven readings for one address, or null when no 4-20 value is stored
        /// for it. For example, after setEdiOvenValues(10, data), address 12 returns row 2 of data.
        /// </summary>
        public Hashtable getEdiOvenValue(int modbusAddr)
        {
            lock (this)
            {
                if (ediOvenHashData[modbusAddr + "_" + EdiOvenDataTypes.FOURTWENTY] != null)
                {
                    return new Hashtable() { { EdiOvenDataTypes.FOURTWENTY, ediOvenHashData[modbusAddr + "_" + EdiOvenDataTypes.FOURTWENTY] },
                                             { EdiOvenDataTypes.FAULTRELAY, ediOvenHashData[modbusAddr + "_" + EdiOvenDataTypes.FAULTRELAY] },
                                             { EdiOvenDataTypes.ALARMRELAY, ediOvenHashData[modbusAddr + "_" + EdiOvenDataTypes.ALARMRELAY] } };
                }
                else
                    return null;
            }
        }
        public enum ModbusTypesEnum
        {
            DIAGNOSTICS_MODE = 1, R1 = 2, R2 = 3, R3 = 4
        }

        /// <summary>
        /// These values double as array indexes into m_calculatedArrOfArr and m_calculatedMap, so
        /// they must stay contiguous from 0.
        /// </summary>
        public enum CalculatedType
        {
            ALARM = 0, AVERAGE_SAMPLE = 1, FILTERED_SAMPLE = 2, INTENSITY = 3, RATIOS = 4, CORRELATIONS = 5
        }

        public enum AnalogParameterNames
        {
            TOTAL_CURRENT = 0, FOUR_TWENTY_CURRENT = 1, ALARM_RELAY = 2, FAULT_RELAY = 3
        }

        /// <summary>
        /// The column order in setEdiOvenValues matches these values: 0, 1 and 2.
        /// </summary>
        public enum EdiOvenDataTypes
        {
            FOURTWENTY = 0, FAULTRELAY = 1, ALARMRELAY = 2
        }


        /// <summary>
        /// Re-creates the static raw and calculated lists, so a new instance drops the history that
        /// earlier instances shared. The static graph and recording dictionaries are left as they
        /// are.
        /// </summary>
        public SensorModel()
        {
            m_listSens1 = new ArrayList();
            m_listSens2 = new ArrayList();
            m_listSens3 = new ArrayList();
            m_SenseTime = new ArrayList();
            m_alarmSens = new ArrayList();


            m_numOfCalcultedValue = Enum.GetValues(typeof(CalculatedType)).Length;
            m_calculatedArrOfArr = new ArrayList[m_numOfCalcultedValue][];
            m_calculatedMap = new Hashtable[m_numOfCalcultedValue];
            m_calculatedTimeMap = new Hashtable();

            m_calculatedTime = new ArrayList();

            // The loop variable is an int, which works because the enum's underlying type is int.
            // It doubles as the array index.
            foreach (int calcEnum in Enum.GetValues(typeof(CalculatedType)))
            {
                if (calcEnum == (int)CalculatedType.ALARM)
                {
                    m_calculatedArrOfArr[calcEnum] = new ArrayList[1];
                    m_calculatedArrOfArr[calcEnum][0] = new ArrayList();
                }
                else
                {
                    m_calculatedArrOfArr[calcEnum] = new ArrayList[3];
                    m_calculatedArrOfArr[calcEnum][0] = new ArrayList();
                    m_calculatedArrOfArr[calcEnum][1] = new ArrayList();
                    m_calculatedArrOfArr[calcEnum][2] = new ArrayList();
                }
                m_calculatedMap[calcEnum] = new Hashtable();
            }

            // Sets the trim limit to 500 entries.
            setDefaultBufferSize();
            ediOvenHashData = new Hashtable();
        }
        /// <summary>
        /// Raised by setModbusRegisters with the merged values, and by setNotModBus with null
        /// arguments.
        /// </summary>
        public event ChangedEventHandler Changed;
        public event WriteEventHandler Written;
        public event EdiEyeEventHandler EdiEye;
        /// <summary>
        /// Raised by getAnalogValue before it reads. Handlers run synchronously, so a handler that
        /// calls enqueArduinoValue changes the value returned.
        /// </summary>
        public event EdiTestGetValueHandler EdiTest;
        public event HartValueHandler hartMessage;

        // Invoke the Changed event
        protected virtual void OnChanged(EventArgs<Hashtable> e)
        {
            // A null event means it has no subscribers, and the call is skipped.
            if (Changed != null)
                Changed(this, e);
        }

        protected virtual void OnWriten(EventArgs<Hashtable> e)
        {
            if (Written != null)
                Written(this, e);
        }

        protected virtual void OnEdiEye(EventArgs<int> e)
        {
            if (EdiEye != null)
                EdiEye(this, e);
        }

        protected virtual void OnEdiTest(EventArgs<AnalogParameterNames> e)
        {
            if (EdiTest != null)
                EdiTest(this, e);
        }

        protected virtual void OnHart(EventArgs<Hashtable> e)
        {
            if (hartMessage != null)
                hartMessage(this, e);
        }

        public bool tcpIpOn
        {
            get;
            set;
        }

        public IPAddress ip
        {
            get;
            set;
        }

        public Hashtable modelMetadata
        {
            get;
            set;
        }

        public bool isUV()
        {
            return UserFields.isUV(modelMetadata);
        }

        public bool isGAS()
        {
            return UserFields.isGAS(modelMetadata);
        }

        /// <summary>
        /// A single Hashtable is reused for every reply, so a handler that keeps it will see it
        /// overwritten by later replies.
        /// </summary>
        Hashtable hartHash = new Hashtable();
        /// <summary>
        /// Stores the reply buffer and its length, which tells handlers how many bytes of b count,
        /// and then raises hartMessage.
        /// </summary>
        public void setHartResponce(Byte[] b, int len)
        {
            hartHash["BYTEARR"] = b;
            hartHash["MSGLEN"] = len;
            OnHart(new EventArgs<Hashtable>(hartHash));
        }

        /// <summary>
        /// Adds one sample to the shared history and to the buffer of every reader id, stamped with
        /// the local time.
        /// </summary>
        public void EnqeueRawSensors(int s1, int s2, int s3, int alarm)
        {
            lock (this)
            {
                DateTime currentTime = System.DateTime.Now;
                m_listSens1.Add(s1);
                m_listSens2.Add(s2);
                m_listSens3.Add(s3);
                m_alarmSens.Add(alarm);
                m_SenseTime.Add(currentTime);
                m_currSize++;
                // Drops the oldest samples while not recording. With bufferSize 500, the 501st
                // sample removes the first. While recording, nothing is removed and the history
                // grows.
                while (!isRecording && m_currSize > bufferSize)
                {
                    m_listSens1.RemoveAt(0);
                    m_listSens2.RemoveAt(0);
                    m_listSens3.RemoveAt(0);
                    m_SenseTime.RemoveAt(0);
                    m_alarmSens.RemoveAt(0);
                    m_currSize--;
                }
                // Every registered reader gets its own copy of the sample, so readers draining at
                // different rates don't steal from each other.
                if (m_sensorMap.Count > 0)
                {
                    foreach (ArrayList[] list in m_sensorMap.Values)
                    {
                        list[0].Add(s1);
                        list[1].Add(s2);
                        list[2].Add(s3);
                        list[3].Add(alarm);
                        // Reader buffers are trimmed too, so a reader that waits too long gets
                        // only the last bufferSize samples.
                        while (!isRecording && list[0].Count > bufferSize)
                        {
                            list[0].RemoveAt(0);
                            list[1].RemoveAt(0);
                            list[2].RemoveAt(0);
                            list[3].RemoveAt(0);
                        }
                    }
                }
                // Stamps the time into each reader's time list, in step with the sample buffers
                // above.
                if (m_calculatedTimeMap.Count > 0)
                {
                    foreach (ArrayList list in m_calculatedTimeMap.Values)
                    {
                        list.Add(currentTime);
                        while (!isRecording && list.Count > bufferSize)
                        {
                            list.RemoveAt(0);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Drops the calculated buffers and the time buffer of one reader id. The next getter call
        /// recreates them empty. Its raw sample buffers in m_sensorMap are kept.
        /// </summary>
        public void clearCalculatedIncrMaps(int id)
        {
            lock (this)
            {
                foreach (CalculatedType t in Enum.GetValues(typeof(CalculatedType)))
                {
                    m_calculatedMap[(int)t].Remove(id);
                    // Hashtable.Remove ignores missing keys, so repeating it for each type has no
                    // further effect.
                    m_calculatedTimeMap.Remove(id);
                }
            }
        }
        /// <summary>
        /// Stores the given arrays and time list themselves, replacing any stored earlier for the
        /// same entry. It takes no lock.
        /// </summary>
        public void EnqueCalculatedLogArrays(UInt32 logEntry, ArrayList timeArray, ArrayList[,] calculatedArrays)
        {
            m_logCalculatedEntries[logEntry] = calculatedArrays;
            m_logTimeEntries[logEntry] = timeArray;
        }
        /// <summary>
        /// Creates or resets the series list, so registering a key again discards its pending
        /// values. A null fn keeps any earlier transform for that key. The time list is created
        /// only if new, so series with the same time key share it.
        /// </summary>
        public void registerGraphSeries(string uniqueKey, string timeKey, int logicalID, Func<Object, Object> fn)
        {
            lock (this)
            {
                graphData[uniqueKey] = new ArrayList();
                if (fn != null)
                    graphDataFn[uniqueKey] = fn;
                if (!logicalIDRegistration.ContainsKey(logicalID))
                {
                    logicalIDRegistration[logicalID] = new HashSet<string>();
                }
                logicalIDRegistration[logicalID].Add(uniqueKey);
                if (!graphTime.ContainsKey(timeKey))
                    graphTime[timeKey] = new List<DateTime>();
                graphTimeKey[uniqueKey] = timeKey;

            }
        }

        public void deRegisterGraphSeries(string uniqueKey, string timeKey, int logicalID)
        {
            lock (this)
            {
                graphData.Remove(uniqueKey);
                // A transform is removed along with its series, so a later registration without fn
                // appends raw values.
                if (graphDataFn.ContainsKey(uniqueKey))
                    graphDataFn.Remove(uniqueKey);
                // Throws KeyNotFoundException if the logical ID was never registered. A shared
                // time key is removed with the last series that uses it.
                logicalIDRegistration[logicalID].Remove(uniqueKey);
                if (logicalIDRegistration[logicalID].Count == 0)
                    logicalIDRegistration.Remove(logicalID);
                graphTimeKey.Remove(uniqueKey);
                if (graphTime.ContainsKey(timeKey) && !graphTimeKey.ContainsValue(timeKey))
                    graphTime.Remove(timeKey);
            }
        }


        public void EnqueueTime(DateTime time)
        {
            // Times wait here until flushDataBuffer moves them to the graphs.
            lock (this)
            {
                bufferedTime.Add(time);
            }
        }

        /// <summary>
        /// Takes the value stored under logicalID in h as a float. Convert.ToSingle turns a missing
        /// (null) entry into 0.
        /// </summary>
        public void EnqueueCalcuatedValues(int logicalID, Hashtable h)
        {
            lock (this)
            {
                bufferData[logicalID] = Convert.ToSingle(h[logicalID]);
            }
        }
        /// <summary>
        /// Stores the object as it is, with no conversion. It is appended to series only on the
        /// next flush.
        /// </summary>
        public void EnqueueCalcuatedValues(int logicalID, Object data)
        {
            lock (this)
            {
                bufferData[logicalID] = data;
            }
        }

        /// <summary>
        /// Moves values first and then times, then swaps in empty buffers. Monitor locks are
        /// reentrant, so the nested locks in the helpers don't block. Each flush adds one value per
        /// ID but every enqueued time, so values and times stay aligned only with one EnqueueTime
        /// per flush.
        /// </summary>
        public void flushDataBuffer()
        {
            lock (this)
            {
                EnqueueCalcuatedValues(bufferData);
                EnqueueTime(bufferedTime);
                bufferData = new Dictionary<int, object>();
                bufferedTime = new List<DateTime>();
            }
        }

        /// <summary>
        /// For each buffered ID, records the value if recording, then appends it, transformed when
        /// a transform exists, to each series registered for that ID.
        /// </summary>
        void EnqueueCalcuatedValues(Dictionary<int, Object> bufferData)
        {
            lock (this)
            {
                foreach (KeyValuePair<int, Object> pair in bufferData)
                {
                    int logicalId = pair.Key;
                    Object val = pair.Value;
                    if (isRecording)
                    {
                        if (!recordedData.ContainsKey(logicalId))
                        {
                            recordedData[logicalId] = new ArrayList();
                        }
                        recordedData[logicalId].Add(val);
                    }
                    // IDs with no registered series reach only the recording.
                    if (logicalIDRegistration.ContainsKey(logicalId))
                        foreach (string uniqueKey in logicalIDRegistration[logicalId])
                        {
                            if (graphData.ContainsKey(uniqueKey))
                            {
                                if (graphDataFn.ContainsKey(uniqueKey))
                                    graphData[uniqueKey].Add(graphDataFn[uniqueKey](val));
                                else
                                    graphData[uniqueKey].Add(val);

                                // Trims each series to bufferSize unless recording, the same rule
                                // as the raw lists.
                                while (!isRecording && graphData[uniqueKey].Count > bufferSize)
                                    graphData[uniqueKey].RemoveAt(0);
                            }
                        }
                }
            }
        }
        /// <summary>
        /// Appends each time to the recording and to every time list, whichever series they belong
        /// to, and trims them like the series.
        /// </summary>
        void EnqueueTime(List<DateTime> bufferTime)
        {
            lock (this)
            {
                foreach (DateTime time in bufferTime)
                {
                    if (isRecording)
                    {
                        recordedTime.Add(time);
                    }
                    foreach (string uniqueKey in graphTime.Keys)
                    {
                        graphTime[uniqueKey].Add(time);
                        while (!isRecording && graphTime[uniqueKey].Count > bufferSize)
                        {
                            graphTime[uniqueKey].RemoveAt(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands over the values collected since the last call and leaves an empty list. It returns
        /// null for an unregistered key. The time lists are left as they are.
        /// </summary>
        public ArrayList getIncrementValues(string uniqueKey)
        {
            lock (this)
            {
                ArrayList al = null;
                if (graphData.ContainsKey(uniqueKey))
                {
                    al = graphData[uniqueKey];
                    graphData[uniqueKey] = new ArrayList();
                }
                return al;
            }
        }

        /// <summary>
        /// While recording, hands over each ID's values since the last call and resets them. The
        /// time list goes under key 0. When not recording, it returns an empty dictionary.
        /// </summary>
        public Dictionary<int, ArrayList> getRecordedIncrementValues()
        {
            Dictionary<int, ArrayList> rData = new Dictionary<int, ArrayList>();
            if (isRecording)
            {
                lock (this)
                {
                    // Iterates over a copy of the keys because each entry is replaced inside the
                    // loop.
                    foreach (int logicalId in new List<int>(SensorModel.recordedData.Keys))
                    {
                        rData[logicalId] = SensorModel.recordedData[logicalId];
                        recordedData[logicalId] = new ArrayList();
                    }
                    // The time list is written after the IDs, so it takes the place of any values
                    // recorded under logical ID 0.
                    rData[0] = recordedTime;
                    recordedTime = new ArrayList();
                }
            }
            return rData;

        }

        /// <summary>
        /// Stores the latest four analog readings as boxed floats, which getAnalogValue casts back.
        /// </summary>
        public void enqueArduinoValues(float totalCurrent, float faultRelay, float alarmRelay, float v420)
        {
            lock (this)
            {
                analogParameterMap[AnalogParameterNames.TOTAL_CURRENT] = totalCurrent;
                analogParameterMap[AnalogParameterNames.FAULT_RELAY] = faultRelay;
                analogParameterMap[AnalogParameterNames.ALARM_RELAY] = alarmRelay;
                analogParameterMap[AnalogParameterNames.FOUR_TWENTY_CURRENT] = v420;
            }
        }
        public void enqueArduinoValue(AnalogParameterNames p, float val)
        {
            lock (this)
            {
                analogParameterMap[p] = val;
            }
        }
        /// <summary>
        /// Averages the last five values of a parameter. For example, after 1, 2, 3, 4, 5 and 6,
        /// the window is 2 to 6 and the result is 4.
        /// </summary>
        float getBufferedAverage(float val, AnalogParameterNames param)
        {
            if (movingAverageArduino[param] == null)
            {
                movingAverageArduino[param] = new ArrayList();
                totalArduino[param] = 0.0f;
            }
            ArrayList a = (ArrayList)movingAverageArduino[param];
            a.Add(val);

            while (a.Count > 5)
            {
                a.RemoveAt(0);
            }

            float total = 0;
            foreach (float i in a)
            {
                total += i;
            }
            return (total) / a.Count;
        }

        /// <summary>
        /// Raises EdiTest outside the lock, then returns the stored float, or -1 when the parameter
        /// was never set.
        /// </summary>
        public float getAnalogValue(AnalogParameterNames name)
        {
            OnEdiTest(new EventArgs<AnalogParameterNames>(name));
            lock (this)
            {
                if (!analogParameterMap.Contains(name))
                {
                    return -1;
                }
                return (float)(analogParameterMap[name]);
            }
        }

        /// <summary>
        /// Only passes the value to EdiEye handlers; nothing is stored.
        /// </summary>
        public void setEdiEyeValue(int val)
        {
            OnEdiEye(new EventArgs<int>(val));
        }

        /// <summary>
        /// Rows 0-3 of data go to four consecutive addresses, and columns 0-2 to the 4-20, fault
        /// and alarm values, so data needs at least 4x3 cells. With start 100, row 2 is stored
        /// under "102_FOURTWENTY".
        /// </summary>
        public void setEdiOvenValues(int startModbusAddress, Object[,] data)
        {
            lock (this)
            {
                for (int i = 0; i < 4; i++)
                {
                    int modbusAddr = startModbusAddress + i;
                    ediOvenHashData[modbusAddr + "_" + EdiOvenDataTypes.FOURTWENTY] = data[i, 0];
                    ediOvenHashData[modbusAddr + "_" + EdiOvenDataTypes.FAULTRELAY] = data[i, 1];
                    ediOvenHashData[modbusAddr + "_" + EdiOvenDataTypes.ALARMRELAY] = data[i, 2];
                }
            }
        }

        /// <summary>
        /// Returns -1 when nothing is stored. A stored value must be a boxed int, or the cast
        /// throws.
        /// </summary>
        public int getEdiOvenValue(int modbusAddr, EdiOvenDataTypes type)
        {
            lock (this)
            {
                if (ediOvenHashData[modbusAddr + "_" + type] != null)
                {
                    return (int)ediOvenHashData[modbusAddr + "_" + type];
                }
                else
                    return -1;
            }
        }

        /// <summary>
        /// The maximum length of every trimmed list while not recording. setDefaultBufferSize sets
        /// it to 500.
        /// </summary>
        public int bufferSize
        {
            get;
            set;
        }

        bool _isRecording;
        /// <summary>
        /// Switching recording on empties the recording and stops all trimming. Switching it off
        /// keeps the recorded data, but getRecordedIncrementValues then returns nothing.
        /// </summary>
        public bool isRecording
        {
            get
            {
                return _isRecording;
            }
            set
            {
                _isRecording = value;
                if (_isRecording)
                {
                    recordedData.Clear();
                    recordedTime.Clear();
                }
            }
        }

        /// <summary>
        /// The channel number is 1-based, and any other value returns null. A shallow clone lets
        /// callers iterate while new samples keep arriving.
        /// </summary>
        public ArrayList getSensorArray(int i)
        {
            lock (this)
            {
                switch (i)
                {
                    case 1:
                        return (ArrayList)m_listSens1.Clone();
                    case 2:
                        return (ArrayList)m_listSens2.Clone();
                    case 3:
                        return (ArrayList)m_listSens3.Clone();
                    default:
                        return null;
                }
            }
        }
        public ArrayList getSensorTimeArray()
        {
            lock (this)
            {
                return (ArrayList)m_SenseTime.Clone();
            }
        }
        /// <summary>
        /// The channel is 1-based. For ALARM only channel 1 exists, so 2 or 3 throws because its
        /// inner array has one element.
        /// </summary>
        public ArrayList getCalculatedArray(CalculatedType type, int i)
        {
            lock (this)
            {
                switch (i)
                {
                    case 1:
                        return (ArrayList)m_calculatedArrOfArr[(int)type][0].Clone();
                    case 2:
                        return (ArrayList)m_calculatedArrOfArr[(int)type][1].Clone();
                    case 3:
                        return (ArrayList)m_calculatedArrOfArr[(int)type][2].Clone();
                    default:
                        return null;
                }
            }
        }
        public ArrayList getCalculatedTimeArray()
        {
            lock (this)
            {
                return (ArrayList)m_calculatedTime.Clone();
            }
        }

        /// <summary>
        /// Incremental per-id reader buffers and their time lists are dropped too, so readers
        /// start fresh on their next call.
        /// </summary>
        public void clearAllArrays()
        {
            // Graph series and recorded data are kept here. Modbus registers and log data are
            // cleared by clearRegisters.
            lock (this)
            {
                m_listSens1.Clear();
                m_listSens2.Clear();
                m_listSens3.Clear();
                m_alarmSens.Clear();
                m_currSize = 0;
                m_calculatedTime.Clear();
                m_calculatedSize = 0;
                m_sensorMap.Clear();
                m_calculatedTimeMap.Clear();
                m_SenseTime.Clear();
                foreach (int calcType in Enum.GetValues(typeof(CalculatedType)))
                {
                    if (calcType == (int)CalculatedType.ALARM)
                    {
                        m_calculatedArrOfArr[calcType][0].Clear();
                    }
                    else
                    {
                        m_calculatedArrOfArr[calcType][0].Clear();
                        m_calculatedArrOfArr[calcType][1].Clear();
                        m_calculatedArrOfArr[calcType][2].Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Takes no lock. m_isModbus keeps its value, so isAlarm then sees no register 1280 and
        /// returns false.
        /// </summary>
        public void clearRegisters()
        {
            modbusParameterMap.Clear();
            m_logCalculatedEntries.Clear();
            m_logTimeEntries.Clear();
            m_logEntriesByType.Clear();
            m_logEntries.Clear();
            m_logContents.Clear();
        }

        /// <summary>
        /// Index is 0-based here: 0-2 are sensors and 3 is the alarm. The id entry is created
        /// on first use.
        /// </summary>
        public ArrayList getSensorIncrArray(int id, int i)
        {
            lock (this)
            {
                // The list for the requested channel is handed over and replaced, and the other
                // channels are kept. An index outside 0-3 returns null but still creates the id's
                // entry.
                ArrayList[] arrs = (ArrayList[])m_sensorMap[id];
                if (m_sensorMap[id] == null)
                {
                    arrs = new ArrayList[4];
                    arrs[0] = new ArrayList();
                    arrs[1] = new ArrayList();
                    arrs[2] = new ArrayList();
                    arrs[3] = new ArrayList();
                    m_sensorMap[id] = arrs;
                }
                switch (i)
                {
                    case 0:
                        {
                            ArrayList temp = arrs[0];
                            arrs[0] = new ArrayList();
                            return temp;
                        }
                    case 1:
                        {
                            ArrayList temp = arrs[1];
                            arrs[1] = new ArrayList();
                            return temp;
                        }
                    case 2:
                        {
                            ArrayList temp = arrs[2];
                            arrs[2] = new ArrayList();
                            return temp;
                        }
                    case 3:
                        {
                            ArrayList temp = arrs[3];
                            arrs[3] = new ArrayList();
                            return temp;
                        }
                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// Takes all buffers of one reader under one lock, in this order: three channels, then
        /// times, then alarm. It returns null, taking nothing, while channel 0 is empty, and the
        /// first call for a new id always returns null.
        /// </summary>
        public ArrayList[] getAllSensorIncrArray(int id)
        {
            ArrayList[] arr = new ArrayList[5];
            lock (this)
            {
                if (m_sensorMap[id] == null)
                {
                    ArrayList[] arrs = new ArrayList[4];
                    arrs[0] = new ArrayList();
                    arrs[1] = new ArrayList();
                    arrs[2] = new ArrayList();
                    arrs[3] = new ArrayList();
                    m_sensorMap[id] = arrs;
                }
                // Creating the time list here makes later samples stamp times for this id, in step
                // with its sample buffers.
                if (m_calculatedTimeMap[id] == null)
                {
                    m_calculatedTimeMap[id] = new ArrayList();
                }
                ArrayList[] sensorLists = (ArrayList[])m_sensorMap[id];
                if (sensorLists != null && sensorLists[0].Count == 0)
                {
                    return null;
                }
                arr[0] = sensorLists[0];
                sensorLists[0] = new ArrayList();
                arr[1] = sensorLists[1];
                sensorLists[1] = new ArrayList();
                arr[2] = sensorLists[2];
                sensorLists[2] = new ArrayList();
                arr[3] = (ArrayList)m_calculatedTimeMap[id];
                m_calculatedTimeMap[id] = new ArrayList();
                arr[4] = sensorLists[3];
                sensorLists[3] = new ArrayList();

            }
            return arr;
        }
        /// <summary>
        /// Hands over the sample times for one id. The first call creates the list and returns it
        /// empty.
        /// </summary>
        public ArrayList getCalculatedIncrTimeArray(int id)
        {
            lock (this)
            {
                if (m_calculatedTimeMap[id] == null)
                {
                    m_calculatedTimeMap[id] = new ArrayList();
                }
                ArrayList temp = (ArrayList)m_calculatedTimeMap[id];
                m_calculatedTimeMap[id] = new ArrayList();
                return temp;
            }
        }
        /// <summary>
        /// The channel is 0-based. The id's three lists are created on first use, and ALARM gets
        /// three here as well. The requested list is handed over and replaced.
        /// </summary>
        public ArrayList getCalculatedIncrArray(CalculatedType type, int id, int i)
        {
            lock (this)
            {
                if (m_calculatedMap[(int)type][id] == null)
                {
                    ArrayList[] arrs = new ArrayList[3];
                    arrs[0] = new ArrayList();
                    arrs[1] = new ArrayList();
                    arrs[2] = new ArrayList();
                    m_calculatedMap[(int)type][id] = arrs;
                }
                ArrayList[] arr = (ArrayList[])m_calculatedMap[(int)type][id];
                switch (i)
                {
                    case 0:
                        {
                            ArrayList temp = arr[0];
                            arr[0] = new ArrayList();
                            return temp;
                        }
                    case 1:
                        {
                            ArrayList temp = arr[1];
                            arr[1] = new ArrayList();
                            return temp;
                        }
                    case 2:
                        {
                            ArrayList temp = arr[2];
                            arr[2] = new ArrayList();
                            return temp;
                        }
                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// One shared instance is returned for every missing log, so anything added to it shows up
        /// in later calls.
        /// </summary>
        public System.Collections.ArrayList emptyList = new System.Collections.ArrayList();
        /// <summary>
        /// i indexes the second dimension of the stored array. An unknown entry or a null slot
        /// returns emptyList, and an out-of-range index throws.
        /// </summary>
        public ArrayList getLogArray(UInt32 logEntry, CalculatedType type, int i)
        {
            lock (this)
            {
                if (!m_logCalculatedEntries.ContainsKey(logEntry))
                    return emptyList;
                ArrayList[,] calcArr = m_logCalculatedEntries[logEntry];
                return calcArr[(int)type, i] == null ? emptyList : calcArr[(int)type, i];
            }
        }
        public ArrayList getLogTimeArray(UInt32 logEntry)
        {
            lock (this)
            {
                if (!m_logTimeEntries.ContainsKey(logEntry))
                    return emptyList;

                return m_logTimeEntries[logEntry];
            }
        }
        public void setDefaultBufferSize()
        {
            bufferSize = 500;
        }
        public bool isAlarm()
        {
            lock (this)
            {
                if (m_isModbus)
                {
                    // Register 1280 holds the alarm levels, and any value of 1 or more counts as
                    // an alarm; before it is read there is none. The map entry must be a boxed
                    // UInt16, or the cast throws.
                    return modbusParameterMap[1280] != null && (UInt16)modbusParameterMap[1280] >= 1;
                }
                else
                {
                    ArrayList alarmArray = getCalculatedArray(CalculatedType.ALARM, 1);
                    // Uses bit 0x20 of the latest ALARM sample; with no sample there is no alarm.
                    if (alarmArray != null && alarmArray.Count > 0)
                        return (Convert.ToInt16((float)alarmArray[alarmArray.Count - 1]) & 0x20) > 0;
                    else
                        return false;
                }
            }
        }
        /// <summary>
        /// Returns register 1280 in Modbus mode once it has been read, and UInt16.MaxValue
        /// otherwise.
        /// </summary>
        public UInt16 getAlarmLevels()
        {
            lock (this)
            {

                if (m_isModbus && modbusParameterMap[1280] != null)
                    return (UInt16)modbusParameterMap[1280];
                else
                    return UInt16.MaxValue;
            }
        }
        /// <summary>
        /// Returns an empty string instead of null for an unknown ID.
        /// </summary>
        public Object getModbusParameter(int logicalId)
        {
            lock (this)
            {
                if (modbusParameterMap[logicalId] != null)
                    return modbusParameterMap[logicalId];
                else
                    return "";
            }
        }

        /// <summary>
        /// Merges h into the map, overwriting matching keys and keeping the others, then switches
        /// to Modbus mode. Changed receives only h.
        /// </summary>
        public void setModbusRegisters(Hashtable h)
        {
            foreach (object o in h.Keys)
            {
                modbusParameterMap[o] = h[o];

            }
            m_isModbus = true;
            OnChanged(new EventArgs<Hashtable>(h));
        }
        /// <summary>
        /// Changed is raised with null arguments, so handlers must accept a null e.
        /// </summary>
        public void setNotModBus()
        {
            m_isModbus = false;
            trySerialStreaming = true;
            OnChanged(null);
        }

        public bool isModbus()
        {
            return m_isModbus;
        }
        /// <summary>
        /// The header must hold a MetaField under METAFIELD whose TYPE is a string, or the casts
        /// throw. Setting an entry again under a new type leaves it in its old type's set as well.
        /// </summary>
        public void setLogEntry(UInt32 entry, Hashtable h)
        {
            m_logEntries[entry] = h;
            String type = (String)((MetaField)h[ModbusReader.enumLogHeaderFields.METAFIELD])[MetaField.logFields.TYPE];
            HashSet<UInt32> list;
            if (!m_logEntriesByType.ContainsKey(type))
            {
                list = new HashSet<UInt32>();
                m_logEntriesByType[type] = list;
            }
            else
            {
                list = m_logEntriesByType[type];
            }
            list.Add(entry);
        }

        /// <summary>
        /// The SortedDictionary indexer throws KeyNotFoundException for an unknown entry.
        /// </summary>
        public Hashtable getLogEntry(UInt32 entry)
        {
            return m_logEntries[entry];
        }
        public void setLogContent(UInt32 entry, SortedDictionary<LogKey, ArrayList> contents)
        {
            m_logContents[entry] = contents;
        }

        /// <summary>
        /// Returns null for an unknown entry, because Hashtable returns null and casting null
        /// succeeds.
        /// </summary>
        public SortedDictionary<LogKey, ArrayList> getLogContent(UInt32 entry)
        {
            return (SortedDictionary<LogKey, ArrayList>)m_logContents[entry];
        }
        /// <summary>
        /// Builds a new dictionary sorted by entry number, which is empty for an unknown type.
        /// Every indexed number must also be in m_logEntries, and clearRegisters empties both
        /// together.
        /// </summary>
        public SortedDictionary<UInt32, Hashtable> getLogEntriesForType(String type)
        {
            SortedDictionary<UInt32, Hashtable> entries = new SortedDictionary<UInt32, Hashtable>();
            if (m_logEntriesByType != null && m_logEntriesByType.ContainsKey(type))
            {
                HashSet<UInt32> keys = m_logEntriesByType[type];
                foreach (UInt32 key in keys)
                {
                    entries[key] = m_logEntries[key];
                }
            }
            return entries;
        }

        /// <summary>
        /// The flag is set by setNotModBus and cleared by tryingSerialConnection.
        /// </summary>
        public bool isTrySerialStreaming()
        {
            return trySerialStreaming;
        }

        public void tryingSerialConnection()
        {
            trySerialStreaming = false;
        }

        /// <summary>
        /// Returns the live map, so changes made by the caller affect the alarm and parameter
        /// lookups.
        /// </summary>
        public Hashtable getModbusHash()
        {
            return modbusParameterMap;
        }
        /// <summary>
        /// Builds a JSON object keyed by logical ID, each entry holding name, address and, for
        /// numeric and option fields, the value as a string. For example, ID 7 might give "7":
        /// {"name": "Temp", "address": 3, "value": "12"}. Fields with no register value are
        /// skipped.
        /// </summary>
        public String getModbusJson(Hashtable fields)
        {
            String output = null;
            if (getModbusHash() != null)
            {
                JObject jGlobal = new JObject();
                List<MetaField> list = new List<MetaField>();
                Hashtable h = getModbusHash();
                foreach (MetaField value in fields.Values)
                {

                    list.Add(value);
                }
                // ROW_NUMBER is compared as a string, so "10" sorts before "2".
                list.Sort((x, y) => x[MetaField.modbusFields.ROW_NUMBER].ToString().CompareTo(y[MetaField.modbusFields.ROW_NUMBER].ToString()));
                foreach (MetaField field in list)
                {
                    Object val = h[field[MetaField.modbusFields.LOGICAL_ID]];
                    if (val != null)
                    {
                        JObject jInner = new JObject();
                        // JObject.Add throws ArgumentException if two fields share a logical ID.
                        jGlobal.Add(((Int32)field[MetaField.modbusFields.LOGICAL_ID]).ToString(), jInner);
                        jInner.Add("name", (String)field[MetaField.modbusFields.NAME]);
                        jInner.Add("address", (Int32)field[MetaField.modbusFields.MODBUS_ADDRESS]);
                        switch ((MetaField.fieldType)field[MetaField.modbusFields.TYPE])
                        {
                            case MetaField.fieldType.STRING:
                                {
                                    break;
                                }
                            case MetaField.fieldType.CHECKBOX:
                                {
                                    break;
                                }
                            case MetaField.fieldType.NUMERIC_FLOAT:
                                {
                                    jInner.Add("value", Convert.ToSingle(val).ToString());
                                    break;
                                }
                            case MetaField.fieldType.NUMERIC_UINT:
                                {
                                    // The register value must be a boxed UInt16, or the cast
                                    // throws.
                                    jInner.Add("value", ((UInt16)val).ToString());
                                    break;
                                }
                            case MetaField.fieldType.NUMERIC_INT:
                            case MetaField.fieldType.OPTION:
                                {
                                    // Values that cannot convert to Int16, for example ones that
                                    // are too large, are exported as they are.
                                    try
                                    {
                                        jInner.Add("value", Convert.ToInt16(val).ToString());

                                    }
                                    catch (Exception)
                                    {
                                        jInner.Add("value", val.ToString());
                                    }
                                    break;
                                }
                        }
                    }
                }
                output = jGlobal.ToString();
            }
            return output;
        }

        /// <summary>
        /// Only raises Written with the given values. modbusParameterMap is left unchanged.
        /// </summary>
        public void writeModifiedRegisters(Hashtable modifiedValues)
        {
            OnWriten(new EventArgs<Hashtable>(modifiedValues));
        }
    }

    /// <summary>
    /// Handler signatures for the five events raised by SensorModel.
    /// </summary>
    public delegate void ChangedEventHandler(object sender, EventArgs<Hashtable> e);
    public delegate void WriteEventHandler(object sender, EventArgs<Hashtable> e);
    public delegate void EdiEyeEventHandler(object sender, EventArgs<int> e);
    public delegate void EdiTestGetValueHandler(object sender, EventArgs<SensorModel.AnalogParameterNames> e);
    public delegate void HartValueHandler(object sender, EventArgs<Hashtable> e);
}
