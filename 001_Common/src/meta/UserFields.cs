using System;
using System.Collections;
using System.Collections.Generic;
using Common.com485;

namespace UserMeta
{
    /// <summary>
    /// The device map: every field the detectors hold (keyed by logical id), which of them each
    /// model and version has and at which Modbus address, and what each model offers.
    /// </summary>
    public static class UserFields
    {
        /// <summary>
        /// The logical ids that ModbusReader.readModel reads before the version is known.
        /// </summary>
        public enum logicalFieldsEnum
        {
            MODEL = 1287,
            DETECTOR_TYPE = 1301
        }

        public enum modelMetadataEnum
        {
            cameraEnabled
        }

        /// <summary>
        /// The layout taken when the model field cannot be parsed. That version comes without a
        /// letter and sorts before "01A", so it takes each model's base entries, kept at "00A".
        /// </summary>
        public const string defaultModel = "F100";
        public const string defaultVersion = "01";

        // ModbusReader gives every gas detector this model, version "00" and letter 'A'.
        private const string gasModel = "G100P0010";
        private const UInt16 gasDetectorType = 3;

        /// <summary>
        /// Logical id to MetaField. The address held here is the one the model and detector type
        /// are read from; applyLogicalMap sets each field's address for the connected version.
        /// </summary>
        public static readonly Hashtable modbusMap = new Hashtable();

        /// <summary>
        /// Model to a SortedDictionary of "NNL" version to {logical id: address, -1 removes}.
        /// A device takes every entry up to its own version.
        /// </summary>
        public static readonly Hashtable logicalMap = new Hashtable();

        /// <summary>
        /// Model to {logical id: row}; no model here orders its rows other than by ROW_NUMBER.
        /// </summary>
        public static readonly Hashtable sortingMap = new Hashtable();

        /// <summary>
        /// Model to its metadata; ModbusReader adds MODEL_NUM, MODEL_VER and MODEL_VERLETTER.
        /// </summary>
        public static readonly Hashtable modelMap = new Hashtable();

        static UserFields()
        {
            field(34, "User CRC", MetaField.fieldType.NUMERIC_UINT, MetaField.registerType.UINT, 90)[MetaField.modbusFields.userMetadata] = 1;

            MetaField delay = field(100, "Alarm Delay (s)", MetaField.fieldType.NUMERIC_INT, MetaField.registerType.INT, 1);
            delay[MetaField.modbusFields.VALIDATE_GREATER_THAN] = 0;
            delay[MetaField.modbusFields.VALIDATE_SMALLER_THAN] = 60;

            field(101, "Sensitivity", MetaField.fieldType.NUMERIC_FLOAT, MetaField.registerType.FLOAT, 2);

            MetaField relay = field(103, "Relay Mode", MetaField.fieldType.OPTION, MetaField.registerType.INT, 3);
            relay[MetaField.modbusFields.OPTIONS] = new string[] { "Latching", "Non-latching" };
            relay[MetaField.modbusFields.OPTION_MAPPINGS] = new int[] { 0, 1 };

            field(104, "Heater Power (%)", MetaField.fieldType.NUMERIC_UINT, MetaField.registerType.UINT, 4)[MetaField.modbusFields.UPDATE_USER_CRC] = 1;
            field(105, "Event Count Limit", MetaField.fieldType.NUMERIC_UINT32, MetaField.registerType.UINT32, 5);
            field(107, "Detector Clock", MetaField.fieldType.TIME, MetaField.registerType.BYTEARR, 6)[MetaField.modbusFields.LENGTH] = 4;

            MetaField reset = field(109, "Factory Reset", MetaField.fieldType.BUTTON, MetaField.registerType.UINT, 7);
            reset[MetaField.modbusFields.BUTTON_ACTION] = MetaField.buttonActionType.CHANGE_REGISTERS;
            reset[MetaField.modbusFields.OPTIONS] = new int[] { 112 };
            reset[MetaField.modbusFields.OPTION_MAPPINGS] = new short[] { 1 };
            reset[MetaField.modbusFields.WARNING] = new string[] { "Every setting of the detector returns to its factory value. Continue?", "Factory Reset" };

            MetaField setPoints = field(110, "Alarm Thresholds", MetaField.fieldType.BUTTON, MetaField.registerType.UINT, 8);
            setPoints[MetaField.modbusFields.BUTTON_ACTION] = MetaField.buttonActionType.SET_POINT;
            setPoints[MetaField.modbusFields.OPTIONS] = new int[] { 113, 114 };
            setPoints[MetaField.modbusFields.OPTION_MAPPINGS] = new short[] { 20, 80 };

            field(111, "Self Test Interval (h)", MetaField.fieldType.NUMERIC_UINT, MetaField.registerType.UINT, 9);
            field(112, "Factory Reset Command", MetaField.fieldType.NUMERIC_UINT, MetaField.registerType.UINT, 91)[MetaField.modbusFields.userMetadata] = 1;
            field(113, "Alarm Threshold Low", MetaField.fieldType.NUMERIC_INT, MetaField.registerType.INT, 92)[MetaField.modbusFields.userMetadata] = 1;
            field(114, "Alarm Threshold High", MetaField.fieldType.NUMERIC_INT, MetaField.registerType.INT, 93)[MetaField.modbusFields.userMetadata] = 1;

            readOnly(field(1280, "Alarm Levels", MetaField.fieldType.NUMERIC_UINT, MetaField.registerType.UINT, 10))[MetaField.modbusFields.IS_PING] = 1;
            MetaField faults = readOnly(field(1281, "Fault Flags", MetaField.fieldType.HEX, MetaField.registerType.BYTEARR, 11));
            faults[MetaField.modbusFields.LENGTH] = 4;
            faults[MetaField.modbusFields.IS_PING] = 1;
            readOnly(field(1283, "Temperature (C)", MetaField.fieldType.NUMERIC_INT, MetaField.registerType.INT, 12))[MetaField.modbusFields.IS_PING] = 1;
            readOnly(field(1284, "Camera IP Address", MetaField.fieldType.IPV4_ADDR, MetaField.registerType.IPV4, 13));
            readOnly(field(1287, "Model", MetaField.fieldType.STRING, MetaField.registerType.ASCII, 0))[MetaField.modbusFields.LENGTH] = 8;
            readOnly(field(1301, "Detector Type", MetaField.fieldType.NUMERIC_UINT, MetaField.registerType.UINT, 14));

            int[] flame = { 34, 100, 101, 103, 104, 105, 107, 109, 110, 112, 113, 114, 1280, 1281, 1283, 1287, 1301 };
            model("F100", false, "00A", flame);
            version("F100", "02A", 111);
            model("C200", true, "00A", flame);
            version("C200", "00A", 1284);
            model(gasModel, false, "00A", 34, 100, 104, 107, 1280, 1281, 1283, 1287, 1301);
        }

        public static bool isGAS(UInt16 detectorType)
        {
            return detectorType == gasDetectorType;
        }

        public static bool isGAS(Hashtable modelMetadata)
        {
            return modelMetadata != null && gasModel.Equals(modelMetadata["MODEL_NUM"]);
        }

        /// <summary>
        /// Every model of this map that is not a gas detector is a UV flame detector.
        /// </summary>
        public static bool isUV(Hashtable modelMetadata)
        {
            return modelMetadata != null && modelMetadata["MODEL_NUM"] != null && !isGAS(modelMetadata);
        }

        private static MetaField field(int logicalId, string name, MetaField.fieldType type, MetaField.registerType registerType, int row)
        {
            MetaField m = new MetaField();
            m[MetaField.modbusFields.LOGICAL_ID] = logicalId;
            m[MetaField.modbusFields.MODBUS_ADDRESS] = logicalId;
            m[MetaField.modbusFields.NAME] = name;
            m[MetaField.modbusFields.TYPE] = type;
            m[MetaField.modbusFields.MODBUS_REGISTER_TYPE] = registerType;
            m[MetaField.modbusFields.ROW_NUMBER] = row;
            modbusMap[logicalId] = m;
            return m;
        }

        private static MetaField readOnly(MetaField m)
        {
            m[MetaField.modbusFields.IS_READ_ONLY] = 1;
            return m;
        }

        private static void model(string name, bool cameraEnabled, string firstVersion, params int[] logicalIds)
        {
            Hashtable metadata = new Hashtable();
            metadata[modelMetadataEnum.cameraEnabled] = cameraEnabled;
            modelMap[name] = metadata;
            logicalMap[name] = new SortedDictionary<string, Hashtable>();
            version(name, firstVersion, logicalIds);
        }

        /// <summary>
        /// Adds the fields to the model from the given version on, each at its default address.
        /// </summary>
        private static void version(string modelName, string modelVersion, params int[] logicalIds)
        {
            SortedDictionary<string, Hashtable> versions = (SortedDictionary<string, Hashtable>)logicalMap[modelName];
            if (!versions.ContainsKey(modelVersion))
            {
                versions[modelVersion] = new Hashtable();
            }
            foreach (int logicalId in logicalIds)
            {
                versions[modelVersion][logicalId] = logicalId;
            }
        }
    }
}
