/*
 * Reads and writes a sensor's configuration over Modbus RTU on a serial port and mirrors it into a
 * SensorModel. After connect opens the port, init reads the model and detector-type registers and
 * derives the model, version and letter. It then rebuilds the field map for that version from the
 * logical and sorting maps and reads every mapped field. readRegisters groups fields by register
 * kind and address into block reads, and the decoded values, keyed by logical ID, go to the model
 * through setModbusRegisters. In the other direction, the model's Written event drives
 * modelChanged, which writes each changed field, may write the user CRC register and then rereads
 * the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using Common.model;
using UserMeta;
using Modbus.IO;
using Modbus.Utility;

namespace Common.com485
{
	public class ModbusReader : Reader
	{
		/// <summary>
		/// Largest register count requested in one read. ReadHoldingRegisters and
		/// ReadInputRegisters split longer reads into chunks of this size, and readRegisterMap
		/// closes a block once its span exceeds this minus 4, which is 120 registers.
		/// </summary>
		public const ushort MAX_MODBUS_BUF_SIZE = 124;

		public enum enumLogHeaderFields { TIME, FLASH_OFFSET, METAFIELD, EVENT_NUM, RECORD_SIZE, STATUS, ERROR_BITS, ERROR_BITS2, TEMP_CPU, TEMP_SENSORS, REGISTER_STORAGE, BLOCK_SIZE, HEADER_SIZE, DATA_SIZE, SAMPLE_SIZE, EVENT_TYPE, DATA_TYPE, TIME2, HEADER_CHECKSUM, DATA_CHECKSUM, TEMP_CPU2, TEMP_SENSORS2 };

		protected SensorModel m_model;
		protected SerialPort m_port;
		protected int m_baudRate;

		private readonly String m_com;
		public const int c_mapAddr = 0xF000;
		public const UInt16 c_offsetAddress = 0x100;
		public const int c_bufferAddress = 0x200;
		protected UInt16 m_addr;
		/// <summary>
		/// Logical field ID (int) to MetaField. init replaces it with the version-filtered copy
		/// from applyLogicalMap, and modelChanged looks up written fields here.
		/// </summary>
		protected Hashtable m_fieldMap;
		/// <summary>
		/// Model string to a SortedDictionary keyed by version-plus-letter strings; each value maps
		/// logical IDs to a register address, or to -1 for a field removed at that version.
		/// </summary>
		protected Hashtable m_logicalMap;
		/// <summary>
		/// Model string to a SortedDictionary from logical ID to a row string stored as ROW_NUMBER.
		/// </summary>
		protected Hashtable m_sortingMap;
		private Hashtable m_pingFieldMap = null;
		private Hashtable m_monitorFieldMap = null;
		/// <summary>
		/// While true, readRegisterMap skips fields whose PROTECTED entry is 1. modelChanged clears
		/// it when a change carries key -2; opening the port, changing the address or closing an
		/// open port sets it again.
		/// </summary>
		private bool m_readProtected = true;
		private ModbusInterface m_modbusImp;

		/// <summary>
		/// Set before the full register read in init, so getFieldMap returns the filtered map even
		/// if that read then fails.
		/// </summary>
		private bool fieldsFromModelPopulated = false;
		bool isInitialized = false;

		/// <summary>
		/// Subscribes to model.Written so that edits in the model reach the device through
		/// modelChanged; close removes that subscription. The ping and monitor maps start empty and
		/// are filled by init.
		/// </summary>
		public ModbusReader(String com, int baudRate, SensorModel model, ushort addr, Hashtable fieldMap, Hashtable logicalMap,  Hashtable sortingMap)
		{
			m_com = com;
			m_baudRate = baudRate;
			m_addr = addr;
			m_fieldMap = fieldMap;
			m_logicalMap = logicalMap;
			m_sortingMap = sortingMap;

			m_pingFieldMap = new Hashtable();
			m_monitorFieldMap = new Hashtable();

			model.Written += modelChanged;

			model.clearRegisters();
			model.clearAllArrays();

			m_model = model;
		}

		/// <summary>
		/// Uses the given ModbusInterface for every read and write; no serial port, field maps or
		/// Written subscription are set up here.
		/// </summary>
		public ModbusReader(ModbusInterface m, SensorModel sm)
		{
			m_modbusImp = m;
			m_model = sm;
		}


		/// <summary>
		/// Closing the port also ends the wait loop in connect, which polls IsOpen. The Written
		/// handler is removed even when no port was opened, so model edits stop reaching the device
		/// after any close, including the one init makes when it fails.
		/// </summary>
		public override void close()
		{
			if (m_port != null)
			{
				m_readProtected = true;
				m_port.Close();
				m_port.Dispose();
			}
			m_model.Written -= modelChanged;
		}

		/// <summary>
		/// Blocks the calling thread for the life of the connection: after init it polls IsOpen
		/// every 100 ms and returns only once the port has been closed. An exception from opening
		/// the port marks the model as not Modbus; init handles its own failures.
		/// </summary>
		public override void connect()
		{
			try
			{
				m_port = new SerialPort(m_com, m_baudRate, Parity.None, 8, StopBits.One);
				m_readProtected = true;
				m_model.tryingSerialConnection();
				m_port.Open();
				// The RTU master wraps the open port, and ModbusImpl sends its requests to device
				// address m_addr.
				m_modbusImp = new ModbusImpl(Modbus.Device.ModbusSerialMaster.CreateRtu(m_port), m_addr);
				init();

				while (m_port.IsOpen)
				{
					System.Threading.Thread.Sleep(100);
				}
				m_port.Close();
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
				m_model.setNotModBus();
			}
		}

		/// <summary>
		/// Rebuilds the Modbus wrapper for the new device address on the port that connect opened,
		/// then reruns init so the field map is filtered for whichever model answers at that
		/// address.
		/// </summary>
		public override void setAddress(UInt16 addr)
		{
			m_addr = addr;
			m_modbusImp = new ModbusImpl(Modbus.Device.ModbusSerialMaster.CreateRtu(m_port), m_addr);
			m_readProtected = true;
			init();
		}

        /// <summary>
        /// Each step feeds the next: the model registers must be read before the version is known,
        /// the map must be filtered before the special maps are taken from it, and the full read
        /// uses the addresses applyLogicalMap assigned. Any exception closes the reader and marks
        /// the model as not Modbus; isInitialized is set only when every step succeeds.
        /// </summary>
        protected void init()
		//reads some crucial registers (detector type, model type)
		//sets up additional hashtables for make/model-specific usage
		{
			try
			{
				Hashtable modelHash = readModel(m_addr, m_fieldMap); //get detector type and model number

				VersionDetail vd = getFieldMapByVersion(modelHash);  //use detector type and model number to create model-version string; separate out the specific version

				m_fieldMap = applyLogicalMap(m_fieldMap, vd); //use model and version to filter out specific versions and set removed fields as undesired

				setModelMapInModel(vd); //use vd to look up the modelMap entry for the model and set it in modelMetadata

				setSpecialFieldMaps(); // sets up the ping and monitor field maps

				fieldsFromModelPopulated = true;
				readRegisters(m_addr, m_fieldMap); //populate fieldMap
				isInitialized = true;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
				close();
				m_model.setNotModBus();
			}
		}

		/// <summary>
		/// Both maps are subsets of the filtered m_fieldMap, taken after it is rebuilt; isInSync
		/// reads the ping map as a liveness check.
		/// </summary>
		private void setSpecialFieldMaps()
		{
			m_pingFieldMap = this.getSpecialFields(m_fieldMap, MetaField.modbusFields.IS_PING);
			m_monitorFieldMap = this.getSpecialFields(m_fieldMap, MetaField.modbusFields.IS_MONITOR);
		}

		/// <summary>
		/// Keeps the entries whose value for the given flag is the int 1. A missing flag or any
		/// other value leaves the entry out, and an empty input gives an empty map.
		/// </summary>
		public Hashtable getSpecialFields(Hashtable map, MetaField.modbusFields field)
		{
			Hashtable newMap = new Hashtable();
			foreach (object key in map.Keys)
			{
				MetaField mf = (MetaField)map[key];
				if (mf[field] != null && (int)mf[field] == 1)
				{
					newMap[key] = mf;
				}
			}
			return newMap;
		}


        ///this function converts the values read from modbus registers into the model-version string, 
        /// and then separates out the specific version
		public VersionDetail getFieldMapByVersion(Hashtable modelHash)
		{
			// modelHash is keyed by int logical ID because readRegisters keys its result by each
			// field's LOGICAL_ID. "X.01B " splits on '.', loses trailing spaces and gives version
			// "01" with letter 'B'; "X.01" gives letter 'A'; "X.1" keeps version "1" with letter
			// 'A'. A string without '.' fails at arr[1] and falls to the catch, which uses the
			// default model and version and leaves the letter at '\0'.
			VersionDetail vd = new VersionDetail();
			// A gas detector skips version parsing and gets a fixed model, version and letter.
			object detectorType = modelHash[(int)UserFields.logicalFieldsEnum.DETECTOR_TYPE];

			// The detector type is a UInt16 only when its field was decoded as UINT; a null or any
			// other type skips the fixed gas values.
			if (detectorType != null && detectorType.GetType() == typeof(UInt16) &&
			    UserFields.isGAS((UInt16) detectorType))
			{

				vd.model = "G100P0010";
				vd.version = "00";
				vd.versionLetter = 'A';
				return vd;
			}

			// A missing MODEL value returns null, and init then takes its error path when
			// applyLogicalMap reads vd.model.
			String ModelVer = (String)modelHash[(int)UserFields.logicalFieldsEnum.MODEL];
			if(ModelVer == null)
			{
				return null;
			}
			String[] arr = ModelVer.Split('.');

			try
			{
				string version = arr[1];
				version = version.TrimEnd();

				if (version.Length > 2)
				{
					vd.versionLetter = version[2];
					version = version.Substring(0, 2);
				}
				else
				{
					vd.versionLetter = 'A';
				}

				vd.model = arr[0];
				vd.version = version;
				return vd;

			}
			catch (Exception e)
			{
				// Some larger problem with the model and version fields on the instrument.
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
				vd.model = UserFields.defaultModel;
				vd.version = UserFields.defaultVersion;
				return vd;

			}


		}

		/// <summary>
		/// Replays the model's version updates in key order up to the device's version. Later keys
		/// overwrite earlier addresses, -1 deletes a field again, and null values change nothing.
		/// Example: keys "00A", "01A", "02A" with device "01B" apply "00A" then "01A" and stop at
		/// "02A". Only logical IDs left in that table and present in fieldMap reach the result, so
		/// a model with no version map gives an empty map.
		/// </summary>
		public Hashtable applyLogicalMap(Hashtable fieldMap, VersionDetail vd)
		{
			String model = vd.model;
			String version = vd.version;
			char versionLetterParsed = vd.versionLetter;

			string modelVersion = version + versionLetterParsed;

			SortedDictionary<string, Hashtable> versionMap = (SortedDictionary<string, Hashtable>)m_logicalMap[model];



			Hashtable resultMap = new Hashtable();
			if (versionMap != null)
			{
				foreach (string key in versionMap.Keys)
				{
					// Keys are ordered, so the first key above the device version ends the replay;
					// a key equal to it is still applied.
					if (key.CompareTo(modelVersion) > 0)
					{
						break;
					}

					Hashtable updateMap = versionMap[key];
					if (updateMap != null)
					{
						foreach (int fieldkey in updateMap.Keys)
						{
							if (updateMap[fieldkey] != null && (int)updateMap[fieldkey] != -1)
							{
								resultMap[fieldkey] = updateMap[fieldkey];
							}
							else if (updateMap[fieldkey] != null)
							{
								resultMap.Remove(fieldkey);
							}

						}
					}
				}
			}

			Hashtable newMap = new Hashtable();
			Hashtable oldMap = fieldMap;
			var sortingMap = (SortedDictionary<int, string>) m_sortingMap[model];
			foreach (int logicalId in resultMap.Keys)
			{
				MetaField mf = (MetaField)oldMap[logicalId];

				if (mf != null)
				{
					// The address comes from the replayed table. The row number comes from the
					// model's sorting map when that map has the ID; otherwise an int row becomes
					// an eight-digit string (42 becomes "00000042") so rows sort the same as
					// strings, and a row that is already a string is kept.
					mf[MetaField.modbusFields.MODBUS_ADDRESS] = resultMap[logicalId];
					if (sortingMap != null && sortingMap.ContainsKey(logicalId))
					{
						mf[MetaField.modbusFields.ROW_NUMBER] = sortingMap[logicalId];
					}
					else if (mf[MetaField.modbusFields.ROW_NUMBER] is int)
					{
						mf[MetaField.modbusFields.ROW_NUMBER] = ((int) mf[MetaField.modbusFields.ROW_NUMBER]).ToString("D8");
					}

					// The result holds clones of the updated fields, keyed by logical ID.
					newMap[logicalId] = mf.Clone();
				}
			}


			return newMap;
		}

		private void setModelMapInModel(VersionDetail vd)
		{
			// Looks up the metadata for vd.model and adds the parsed model, version and letter
			// under fixed string keys.
			m_model.modelMetadata = (Hashtable)UserFields.modelMap[vd.model];
			m_model.modelMetadata["MODEL_NUM"] = vd.model;
			m_model.modelMetadata["MODEL_VER"] = vd.version;
			m_model.modelMetadata["MODEL_VERLETTER"] = vd.versionLetter;
			return;
		}


		public override Hashtable getFieldMap()
		{
			// Returns null until init has filtered the map for the connected model.
			if (fieldsFromModelPopulated)
			{
				return m_fieldMap;
			}
			else
			{
				return null;
			}
		}

        ///this function uses modbus reads to set the detector type and model number from the device
		public Hashtable readModel(UInt16 address, Hashtable fieldMap)
		{
			// Only the values of mdlhash matter: readRegisters reads the MetaFields it holds and
			// keys its result by their LOGICAL_ID, not by these enum keys. Without a MODEL field,
			// nothing is read and null is returned.
			Hashtable mdlhash = new Hashtable();
			Hashtable ret = null;

			mdlhash[UserFields.logicalFieldsEnum.MODEL] = fieldMap[(int)UserFields.logicalFieldsEnum.MODEL];
			mdlhash[UserFields.logicalFieldsEnum.DETECTOR_TYPE] = fieldMap[(int)UserFields.logicalFieldsEnum.DETECTOR_TYPE];
			if (mdlhash[UserFields.logicalFieldsEnum.MODEL] != null)
			{
				ret = readRegisters(address, mdlhash);
			}

			return ret;
		}


		/// <summary>
		/// Splits fields by IS_READ_ONLY: 1 means an input register, anything else a holding
		/// register. Each list is sorted by address because readRegisterMap builds contiguous
		/// blocks from consecutive fields. Both reads add to one result map keyed by logical ID,
		/// and device exceptions pass through to the caller.
		/// </summary>
		public Hashtable readRegisters(UInt16 address, Hashtable fieldMap)
		{
			Hashtable retVal = new Hashtable();
			List<MetaField> writableList = new List<MetaField>();
			List<MetaField> readOnlyList = new List<MetaField>();
			foreach (DictionaryEntry kvp in fieldMap)
			{
				MetaField mf = (MetaField)kvp.Value;
				if (mf[MetaField.modbusFields.IS_READ_ONLY] != null &&
				    (int)mf[MetaField.modbusFields.IS_READ_ONLY] == 1)
				{
					readOnlyList.Add(mf);
				}
				else
				{
					writableList.Add(mf);
				}
			}

			if (writableList.Count > 0)
			{
				writableList.Sort(delegate (MetaField x, MetaField y) {
					int xaddr = (int)x[MetaField.modbusFields.MODBUS_ADDRESS];
					int yaddr = (int)y[MetaField.modbusFields.MODBUS_ADDRESS];
					if (xaddr > yaddr)
					{
						return 1;
					}
					else if (xaddr == yaddr)
					{
						return 0;
					}
					return -1;
				}
					);

				// The method group binds to the three-argument overload (device address, start,
				// length) that matches the Func signature.
				readRegisterMap(retVal, writableList, ReadHoldingRegisters, address);
			} //end if

			if (readOnlyList.Count > 0)
			{
				readOnlyList.Sort(delegate (MetaField x, MetaField y) {
					int xaddr = (int)x[MetaField.modbusFields.MODBUS_ADDRESS];
					int yaddr = (int)y[MetaField.modbusFields.MODBUS_ADDRESS];
					if (xaddr > yaddr)
					{
						return 1;
					}
					else if (xaddr == yaddr)
					{
						return 0;
					}
					return -1;
				}
					);
				readRegisterMap(retVal, readOnlyList, ReadInputRegisters, address);
			}
			return retVal;
		}

		/// <summary>
		/// Grows a block from the lowest address to one past the end of the last field added, and
		/// sends one request per block. Before a field is added, the block is sent if its span
		/// already exceeds 120 registers or if the field starts more than 15 registers past the
		/// block end, so smaller gaps are read through. Example: FLOAT at 10, UINT at 12 and INT at
		/// 40 give block 10..13; 40 is past 13 + 15, so it reads (10, 3) and then (40, 1).
		/// </summary>
		private void readRegisterMap(Hashtable registerResultMap, List<MetaField> sortedFieldMap, Func<UInt16, UInt16, UInt16, UInt16[]> modbusReaderFunc, UInt16 address)
		{
			int minInBlock = 0xFFFF;
			int maxInBlock = 0;
			HashSet<MetaField> fieldsInBlock = new HashSet<MetaField>();

			ushort[] u = null;

			for (int i = 0; i < sortedFieldMap.Count; i++)
			{
				MetaField field = sortedFieldMap[i];
				// Protected fields are skipped while m_readProtected is set; fields without a
				// PROTECTED entry are read whatever the flag.
				if (!m_readProtected ||
				    field[MetaField.modbusFields.PROTECTED] == null ||
				    (int) field[MetaField.modbusFields.PROTECTED] != 1)
				{
					int minAdd = (int) field[MetaField.modbusFields.MODBUS_ADDRESS];
					if (minInBlock != 0xFFFF)
					{
						// The span is checked before the new field is added, so a block can end
						// past 120 registers; the read methods split such a length into chunks.
						if (maxInBlock - minInBlock > MAX_MODBUS_BUF_SIZE - 4 || // Check to see whether bloc
						    minAdd > maxInBlock + 15)                            // Force to read 15 unknown words
						{
							u = modbusReaderFunc(address, (ushort) (minInBlock), (ushort) (maxInBlock - minInBlock));
							processRegisterBlock(registerResultMap, minInBlock, fieldsInBlock, u);
							fieldsInBlock.Clear();

							// 0xFFFF marks an empty block, so the next test starts a new one at
							// this field's address.
							maxInBlock = minInBlock = 0xFFFF;
						}
					}

					if ((int) field[MetaField.modbusFields.MODBUS_ADDRESS] < minInBlock)
					{
						minInBlock = (int) field[MetaField.modbusFields.MODBUS_ADDRESS];
						maxInBlock = minInBlock;
					}

					fieldsInBlock.Add(field);

					maxInBlock = minAdd;

					MetaField.registerType regType = (MetaField.registerType)field[MetaField.modbusFields.MODBUS_REGISTER_TYPE];
					object oLength = field[MetaField.modbusFields.LENGTH];

					switch (regType)
					{
						case MetaField.registerType.FLOAT:
						case MetaField.registerType.INT32:
						case MetaField.registerType.UINT32:
						case MetaField.registerType.IPV4:
							maxInBlock += 2;
							break;
						case MetaField.registerType.INT:
						case MetaField.registerType.UINT:
							maxInBlock += 1;
							break;
						case MetaField.registerType.ASCII:
							// ASCII and byte-array lengths are in bytes, and an odd length rounds
							// down, so 5 bytes span 2 registers. Types that reach default add
							// nothing, so such a field covers no register of its own.
							maxInBlock += ((int)oLength) / 2;
							break;
						case MetaField.registerType.BYTEARR:
							maxInBlock += ((int)oLength) / 2;
							break;
						default:
							break;
					} //end switch
				} //end if proceed
			} // end for

			//read last bit, unless every field was skipped
			if (fieldsInBlock.Count > 0)
			{
				u = modbusReaderFunc(address, (ushort) (minInBlock), (ushort) (maxInBlock - minInBlock));
				processRegisterBlock(registerResultMap, minInBlock, fieldsInBlock, u);
			}

			// registerResultMap accumulates across calls, so the second call from readRegisters
			// passes the holding results again along with the input results.
			if (registerResultMap.Count > 0)
			{
				m_model.setModbusRegisters(registerResultMap);
			}
		}

		private void processRegisterBlock(Hashtable h, int firstRegisterAddr, HashSet<MetaField> ms, ushort[] registerBlock)
		{
			// A field's value sits at its address minus the block start. Two-register types take
			// the first register as the low word: on a little-endian host, registers 0x0000 and
			// 0x3F80 give bytes 00 00 80 3F, which as a float is 1.0. INT reinterprets the
			// register as signed, so 0xFFFF becomes -1; IPV4 stays as four raw bytes; a type not
			// listed stores nothing.
			foreach(MetaField currentField in ms)
			{
				int modbusAdd = (int) currentField[MetaField.modbusFields.MODBUS_ADDRESS];
				int logicalID = (int)currentField[MetaField.modbusFields.LOGICAL_ID];

				int currentAdd = modbusAdd - firstRegisterAddr;
				MetaField.registerType regType = (MetaField.registerType)currentField[MetaField.modbusFields.MODBUS_REGISTER_TYPE];
				object oLength = currentField[MetaField.modbusFields.LENGTH];

				switch (regType)
				{
					case MetaField.registerType.FLOAT:
						byte[] bFloat = new byte[4];
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd]), 0, bFloat, 0, 2);
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd + 1]), 0, bFloat, 2, 2);
						h[logicalID] = BitConverter.ToSingle(bFloat, 0);
						break;
					case MetaField.registerType.INT:
						h[logicalID] = (short)registerBlock[currentAdd];
						break;
					case MetaField.registerType.UINT:
						h[logicalID] = registerBlock[currentAdd];
						break;
					case MetaField.registerType.INT32:
						byte[] bInt32 = new byte[4];
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd]), 0, bInt32, 0, 2);
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd + 1]), 0, bInt32, 2, 2);
						h[logicalID] = BitConverter.ToInt32(bInt32, 0);
						break;
					case MetaField.registerType.UINT32:
						byte[] bUint32 = new byte[4];
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd]), 0, bUint32, 0, 2);
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd + 1]), 0, bUint32, 2, 2);
						h[logicalID] = BitConverter.ToUInt32(bUint32, 0);
						break;
					case MetaField.registerType.IPV4:
						byte[] bIp4 = new byte[4];
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd]), 0, bIp4, 0, 2);
						Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[currentAdd + 1]), 0, bIp4, 2, 2);
						h[logicalID] = bIp4;
						break;
					case MetaField.registerType.ASCII:
						h[logicalID] = Encoding.ASCII.GetString(getBytesFromShortArr(registerBlock, currentAdd, (int)oLength));
						break;
					case MetaField.registerType.BYTEARR:
						h[logicalID] = getBytesFromShortArr(registerBlock, currentAdd, (int)oLength);
						break;
				} //end switch

			}

		}


		//this function copies the bytes of each modbus register into an array for string conversion, etc.
		private Byte[] getBytesFromShortArr(UInt16[] registerBlock, int currentAdd, int length)
		{
			// Copies length/2 registers starting at currentAdd, each as its low byte then its high
			// byte. Registers past the end of registerBlock are skipped, and an odd length leaves
			// the last byte unfilled, so those bytes stay zero. Example: length 5 copies two
			// registers into bytes 0..3 and leaves byte 4 at 0.
			byte[] bAscii = new byte[length];
			int byteIndex = 0;
			for (int i = currentAdd; i < currentAdd + length / 2; i++)
			{
				// byteIndex + 1 < length keeps a two-byte copy from running past the end of the
				// destination when length is odd.
				if (i < registerBlock.Length && byteIndex + 1 < bAscii.Length)
				{
					Buffer.BlockCopy(BitConverter.GetBytes(registerBlock[i]), 0, bAscii, byteIndex, 2);
				}
				byteIndex = byteIndex + 2;
			}

			return bAscii;
		}

		public float readFloat(UInt16[] u, int offset)
		{
			// Uses the same low-word-first layout as processRegisterBlock, for callers decoding
			// raw register arrays; it reads u[offset] and u[offset + 1].
			byte[] bFloat = new byte[4];
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset]), 0, bFloat, 0, 2);
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset + 1]), 0, bFloat, 2, 2);
			return BitConverter.ToSingle(bFloat, 0);
		}

		public int readInt32(UInt16[] u, int offset)
		{
			byte[] bInt32 = new byte[4];
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset]), 0, bInt32, 0, 2);
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset + 1]), 0, bInt32, 2, 2);
			return BitConverter.ToInt32(bInt32, 0);
		}

		public UInt32 readUInt32(UInt16[] u, int offset)
		{
			byte[] bUint32 = new byte[4];
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset]), 0, bUint32, 0, 2);
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset + 1]), 0, bUint32, 2, 2);
			return BitConverter.ToUInt32(bUint32, 0);
		}

		public UInt16 readUInt16(UInt16[] u, int offset)
		{
			// Equal to u[offset]; the byte round trip changes nothing.
			byte[] uint16 = new byte[2];
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset]), 0, uint16, 0, 2);
			return BitConverter.ToUInt16(uint16, 0);
		}

		public String readNullTerminatedString(UInt16[] u, int offset)
		{
			// Converts every register from offset to the end of u, then cuts the text at the first
			// zero byte; with no zero byte, the whole tail is returned.
			byte[] ascii = getBytesFromShortArr(u, offset, (u.Length - offset) * 2);
			return AsciiBytesToString(ascii, 0, ascii.Length);
		}

		public String AsciiBytesToString(byte[] buffer, int offset, int maxLength)
		{
			// Scans maxLength bytes from offset; the buffer must hold offset + maxLength bytes, or
			// indexing throws.
			int i;
			for (i = offset; i < offset + maxLength; i++)
			{
				if (buffer[i] == 0x00)
				{
					return Encoding.ASCII.GetString(buffer, offset, i - offset);
				}
			}


			//No NULL found within available buffer
			return Encoding.ASCII.GetString(buffer, offset, maxLength);
		}

		public short readInt16(UInt16[] u, int offset)
		{
			// Reinterprets u[offset] as signed, so 0x8000 gives -32768.
			byte[] uint16 = new byte[2];
			Buffer.BlockCopy(BitConverter.GetBytes(u[offset]), 0, uint16, 0, 2);

			return BitConverter.ToInt16(uint16, 0);
		}

		public UInt16[] int32ToUshortArray(int val)
		{
			// Inverse of readInt32: the low word goes first, so the pair matches what the reads
			// expect.
			UInt16[] result = new UInt16[2];
			byte[] byteArr = BitConverter.GetBytes(val);
			result[0] = BitConverter.ToUInt16(byteArr, 0);
			result[1] = BitConverter.ToUInt16(byteArr, 2);

			return result;

		}

		public int[] readShortToBytes(UInt16 val)
		{
			// Returns the low byte and then the high byte as ints on a little-endian host, so
			// 0x1234 gives {0x34, 0x12}.
			int[] a = new int[2];
			byte[] b = BitConverter.GetBytes(val);
			a[0] = b[0];
			a[1] = b[1];
			return a;
		}

		public override bool isConnected()
		{
			// m_port exists only after connect has run.
			return m_port.IsOpen;
		}

		public override bool isInSync()
		{

			// Reads the ping fields as a liveness test, and their values also go to the model. Any
			// failure closes the reader and marks the model as not Modbus, which also ends the
			// Written subscription.
			try
			{
				readRegisters(m_addr, m_pingFieldMap);
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
				close();
				m_model.setNotModBus();
				return false;
			}
		}

		public override Hashtable monitor(UInt16 addr, Hashtable monitorFields)
		{
			// Reads the given fields from device address addr, which may differ from m_addr. Any
			// exception is swallowed and reported as null.
			try
			{
				return readRegisters(addr, monitorFields);
			}
			catch (Exception)
			{
				return null;
			}
		}

		//Checks to see if the user sets the update CRC field using this fldd
		protected virtual void checkCrc(ushort modbusAddr, HashSet<MetaField> fieldsWritten)
		{
			// Any written field with an UPDATE_USER_CRC key, whatever its value, triggers one
			// write of a fixed value to the user CRC field at the same device address. When no
			// field has the key, nothing is written.
			bool checkBoxForUserCRC = false;
			foreach (MetaField m in fieldsWritten)
			{
				if (m.ContainsKey(MetaField.modbusFields.UPDATE_USER_CRC))
				{
					checkBoxForUserCRC = true;
					break;
				}

			}

			if (checkBoxForUserCRC)
			{
				// User arbitrary CRC is always at 34
				MetaField mf = (MetaField)UserFields.modbusMap[34];
				writeRegister(modbusAddr, mf, 63185);
			}

		}

		private void modelChanged(object sender, EventArgs<Hashtable> e)
		{
			// Positive keys are logical field IDs to write. Non-positive keys are controls: key -2
			// with a value turns protected reads on, and key -1 being absent asks for a full
			// reread. Nothing is written unless the ping read in isInSync succeeds, and errors are
			// printed rather than rethrown.
			Hashtable changes = new Hashtable(e.Value);

			HashSet<MetaField> fieldsWritten = new HashSet<MetaField>();
			try
			{
				if (isInSync())
				{
					foreach (DictionaryEntry de in changes)
					{
						int field = (int)de.Key;
						if (field > 0)
						{
							MetaField mf = (MetaField)m_fieldMap[field];

							object o = de.Value;

							Type t = o.GetType();
							// NaN floats are neither written nor counted for the CRC check.
							if (t == typeof(Single) && Single.IsNaN(Convert.ToSingle(o)))
							{
								continue;
							}
							writeRegister(m_addr, mf, de.Value);
							fieldsWritten.Add(mf);

						}
					}

					checkCrc(m_addr, fieldsWritten);

					// This runs after the writes but before the reread, so the reread already
					// includes protected fields.
					if (e.Value[-2] != null)
					{
						m_readProtected = false;
					}

					if (e.Value[-1] == null)
					{
						readRegisters(m_addr, m_fieldMap);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(e.Value);
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
			return;
		}

		public void writeRegister(MetaField field, object val)
		{
			// Writes one field at m_addr and then runs the CRC check for that field alone.
			writeRegister(m_addr, field, val);
			var toCheck = new HashSet<MetaField>();
			toCheck.Add(field);
			checkCrc(m_addr, toCheck);
		}

		public void writeRegister(MetaField field, object val, ushort modbusAddr)
		{
			// Same as the overload above, but at the given device address.
			writeRegister(modbusAddr, field, val);
			var toCheck = new HashSet<MetaField>();
			toCheck.Add(field);
			checkCrc(modbusAddr, toCheck);
		}

		protected void writeRegister(ushort modbusAddr, MetaField field, object val)
		{
			// Encodes val by register type and writes it at the field's MODBUS_ADDRESS on device
			// modbusAddr. INT goes through Convert.ToInt16 and is sent as its bit pattern, so -1
			// becomes 0xFFFF. UINT and UINT32 use Convert, while FLOAT and INT32 unbox and need a
			// boxed float or int. Two-register values go low word first, matching the reads;
			// ASCII, IPV4 and other types reach default, and nothing is written.
			MetaField.registerType regType = (MetaField.registerType)field[MetaField.modbusFields.MODBUS_REGISTER_TYPE];
			UInt16 add = Convert.ToUInt16(field[MetaField.modbusFields.MODBUS_ADDRESS]);
			switch (regType)
			{
				case MetaField.registerType.INT:
					UInt16 shortVal = BitConverter.ToUInt16(BitConverter.GetBytes(Convert.ToInt16(val)), 0);
					WriteSingleRegister(modbusAddr, add, shortVal);
					break;
				case MetaField.registerType.UINT:
					UInt16 ushortVal = Convert.ToUInt16(val);
					WriteSingleRegister(modbusAddr, add, ushortVal);
					break;
				case MetaField.registerType.FLOAT:
					Byte[] floatCoefficientBytes = System.BitConverter.GetBytes((float)val);
					UInt16[] floatCoefficientWords = new UInt16[2];
					floatCoefficientWords[0] = BitConverter.ToUInt16(floatCoefficientBytes, 0);
					floatCoefficientWords[1] = BitConverter.ToUInt16(floatCoefficientBytes, 2);
					WriteMultipleRegisters(modbusAddr, add, floatCoefficientWords);
					break;
				case MetaField.registerType.INT32:
					Byte[] int32Bytes = System.BitConverter.GetBytes((Int32)val);
					UInt16[] int32Words = new UInt16[2];
					int32Words[0] = BitConverter.ToUInt16(int32Bytes, 0);
					int32Words[1] = BitConverter.ToUInt16(int32Bytes, 2);
					WriteMultipleRegisters(modbusAddr, add, int32Words);
					break;
				case MetaField.registerType.UINT32:
					Byte[] uint32Bytes = System.BitConverter.GetBytes(Convert.ToUInt32(val));
					UInt16[] uint32Words = new UInt16[2];
					uint32Words[0] = BitConverter.ToUInt16(uint32Bytes, 0);
					uint32Words[1] = BitConverter.ToUInt16(uint32Bytes, 2);
					WriteMultipleRegisters(modbusAddr, add, uint32Words);
					break;
				case MetaField.registerType.BYTEARR:
					// val must be a ByteArrayRetreive, and its array must hold at least LENGTH
					// bytes.
					ByteArrayRetreive bytesToWrite = (ByteArrayRetreive) val;
					byte[] bytes = bytesToWrite.getByteArray();
					int length = (int) field[MetaField.modbusFields.LENGTH];
					// Writes length/2 registers taken from the start of the byte array, low byte
					// first; an odd length drops its last byte, as the read does.
					ushort[] converted = new ushort[length / 2];
					for (int i = 0; i + 1 < length; i = i + 2)
					{
						converted[i / 2] = BitConverter.ToUInt16(bytes, i);
					}
					WriteMultipleRegisters(modbusAddr, add, converted);
					break;
				default:
					break;
			}
			return;
		}

		// This exists only for the testing harness.
		protected virtual void WriteSingleRegister(ushort modbusReg, ushort value)
		{
			// Passes no device address; the interface picks the device itself.
			m_modbusImp.WriteSingleRegister(modbusReg, value);
		}

		protected virtual void WriteSingleRegister(ushort modbusAddr, ushort modbusReg, ushort value)
		{
			// Every write in this class goes through this overload or the three-argument
			// WriteMultipleRegisters, each naming the device explicitly.
			m_modbusImp.WriteSingleRegister(modbusAddr, modbusReg, value);
		}

		// This exists only for the testing harness.
		protected virtual void WriteMultipleRegisters(ushort modbusReg, ushort[] arr)
		{
			m_modbusImp.WriteMultipleRegisters(modbusReg, arr);
		}

		protected virtual void WriteMultipleRegisters(ushort modbusAddr, ushort modbusReg, ushort[] arr)
		{
			m_modbusImp.WriteMultipleRegisters(modbusAddr, modbusReg, arr);
		}

		// This exists only for the testing harness.
		protected virtual ushort[] ReadHoldingRegisters(ushort modbusAddr, ushort len)
		{
			// Reads from the current device, m_addr.
			return ReadHoldingRegisters(m_addr, modbusAddr, len);
		}

		protected virtual ushort[] ReadHoldingRegisters(ushort address, ushort modbusAddr, ushort len)
		{
			try
			{

				// Up to 124 registers go in one request; 125 or more are read in
				// MAX_MODBUS_BUF_SIZE chunks into one array. BlockCopy offsets are in bytes, hence
				// the factors of 2.
				if (len < 125)
				{
					return m_modbusImp.ReadHoldingRegisters(address, modbusAddr, len);
				}
				ushort[] block = new ushort[len];
				ushort readSoFar = 0;
				while (readSoFar < len)
				{
					if (len - readSoFar > MAX_MODBUS_BUF_SIZE)
					{
						Buffer.BlockCopy(m_modbusImp.ReadHoldingRegisters(address, (ushort) (modbusAddr + readSoFar), MAX_MODBUS_BUF_SIZE), 0, block, readSoFar*2, MAX_MODBUS_BUF_SIZE*2);
						readSoFar = (ushort) (readSoFar + MAX_MODBUS_BUF_SIZE);
					}
					else
					{
						// The final chunk reads what is left. Example: len 300 reads 124, 124, then
						// 52; len 248 reads 124 twice.
						Buffer.BlockCopy(m_modbusImp.ReadHoldingRegisters(address, (ushort) (modbusAddr + readSoFar), (ushort) (len - readSoFar)), 0, block, readSoFar*2, (len - readSoFar)*2);
						readSoFar = len;
					}
				}
				return block;
			}
			catch (Exception e)
			{
				Console.WriteLine("Error when trying to read modbus address holding registers " + modbusAddr + " length " + len);
				// Rethrows so that init, isInSync or monitor can act on the failure.
				throw e;
			}
		}

		protected virtual ushort[] ReadInputRegisters(ushort modbusAddr, ushort len)
		{
			return ReadInputRegisters(m_addr, modbusAddr, len);
		}

		protected virtual ushort[] ReadInputRegisters(ushort address, ushort modbusAddr, ushort len)
		{
			try
			{

				// Same chunking as ReadHoldingRegisters, using input-register requests; len 130
				// reads 124 and then 6.
				if (len < 125)
				{
					return m_modbusImp.ReadInputRegisters(address, modbusAddr, len);
				}
				ushort[] block = new ushort[len];
				ushort readSoFar = 0;
				while (readSoFar < len)
				{
					if (len - readSoFar > MAX_MODBUS_BUF_SIZE)
					{
						Buffer.BlockCopy(m_modbusImp.ReadInputRegisters(address, (ushort) (modbusAddr + readSoFar), MAX_MODBUS_BUF_SIZE), 0, block, readSoFar*2, MAX_MODBUS_BUF_SIZE*2);
						readSoFar = (ushort) (readSoFar + MAX_MODBUS_BUF_SIZE);
					}
					else
					{
						Buffer.BlockCopy(m_modbusImp.ReadInputRegisters(address, (ushort) (modbusAddr + readSoFar), (ushort) (len - readSoFar)), 0, block, readSoFar*2, (len - readSoFar)*2);
						readSoFar = len;
					}
				}
				return block;
			}
			catch (Exception e)
			{
				Console.WriteLine("Error when trying to read modbus address input registers " + modbusAddr + " length " + len + ". Exception " + e.Message);
				Console.WriteLine(e.StackTrace);
				throw e;
			}
		}

		public class VersionDetail
		{
			/// <summary>
			/// Result of getFieldMapByVersion. applyLogicalMap joins version and versionLetter into
			/// the key it compares, so "01" and 'B' give "01B".
			/// </summary>
			public String model { get; set; }
			public String version { get; set; }
			public char versionLetter { get; set; }
		}

		private class ModbusImpl : ModbusInterface
		{

			/// <summary>
			/// Every call holds a lock on this object, so requests from different threads go out
			/// one at a time on the shared serial line. Device addresses are cast to byte, which
			/// keeps only the low eight bits.
			/// </summary>
			private Modbus.Device.IModbusSerialMaster m_master;
			private UInt16 m_addr;

			public ModbusImpl(Modbus.Device.IModbusSerialMaster master, UInt16 addr)
			{
				m_master = master;
				m_addr = addr;
				// Each reply must arrive within 200 ms.
				m_master.Transport.ReadTimeout = 200;
			}

			public void WriteSingleRegister(ushort modbusAddr, ushort value)
			{
				lock (this)
				{
					// The two-argument overloads use the address given at construction or by
					// setAddress.
					m_master.WriteSingleRegister((byte) m_addr, modbusAddr, value);
				}
			}

			public void WriteSingleRegister(ushort addr, ushort modbusAddr, ushort value)
			{
				lock (this)
				{
					m_master.WriteSingleRegister((byte) addr, modbusAddr, value);
				}
			}

			public void WriteMultipleRegisters(ushort modbusAddr, ushort[] arr)
			{
				lock (this)
				{
					m_master.WriteMultipleRegisters((byte) m_addr, modbusAddr, arr);
				}
			}

			public void WriteMultipleRegisters(ushort addr, ushort modbusAddr, ushort[] arr)
			{
				lock (this)
				{
					m_master.WriteMultipleRegisters((byte) addr, modbusAddr, arr);
				}
			}

			public UInt16[] ReadHoldingRegisters(ushort modbusAddr, ushort len)
			{
				lock (this)
				{
					return m_master.ReadHoldingRegisters((byte) m_addr, modbusAddr, len);
				}
			}

			public UInt16[] ReadHoldingRegisters(ushort addr, ushort modbusAddr, ushort len)
			{
				lock (this)
				{
					return m_master.ReadHoldingRegisters((byte) addr, modbusAddr, len);
				}
			}

			public UInt16[] ReadInputRegisters(ushort modbusAddr, ushort len)
			{
				lock (this)
				{
					return m_master.ReadInputRegisters((byte) m_addr, modbusAddr, len);
				}
			}

			public UInt16[] ReadInputRegisters(ushort addr, ushort modbusAddr, ushort len)
			{
				lock (this)
				{
					return m_master.ReadInputRegisters((byte) addr, modbusAddr, len);
				}
			}

			public void setAddress(ushort addr)
			{
				// Changes the device used by the two-argument overloads only.
				m_addr = addr;
			}
		}

		public class MosbusAddrComparer : IComparer
		{
			/// <summary>
			/// Orders MetaField objects by MODBUS_ADDRESS, the same order as the sort delegates in
			/// readRegisters, for non-generic collections.
			/// </summary>
			public int Compare(object x, object y)
			{
				int xaddr = (int)((MetaField)x)[MetaField.modbusFields.MODBUS_ADDRESS];
				int yaddr = (int)((MetaField)y)[MetaField.modbusFields.MODBUS_ADDRESS];
				if (xaddr > yaddr)
				{
					return 1;
				}
				else if (xaddr == yaddr)
				{
					return 0;
				}
				return -1;
			}
		}
	}
}
