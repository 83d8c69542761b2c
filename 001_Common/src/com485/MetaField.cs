using System.Collections;
using System.Collections.Generic;

namespace Common.com485
{
    /// <summary>
    /// One field description, held as a table keyed by the modbusFields or logFields values, so a
    /// caller can copy a description and change single properties.
    /// </summary>
    public class MetaField : Hashtable
    {
        /// <summary>
        /// Keys for a field's properties; which of them a given field holds is left to the code
        /// that fills the table.
        /// </summary>
        public enum modbusFields
        {
            MODBUS_ADDRESS,
            NAME,
            DESCRIPTION,
            TYPE,
            ISRANGE,
            LOWER_LIMIT,
            UPPER_LIMIT,
            IS_STRING_LEN_LIMIT,
            STRING_LIMIT,
            OPTIONS,
            OPTION_MAPPINGS,
            ROW_NUMBER,
            MODBUS_REGISTER_TYPE,
            LOGICAL_ID,
            LENGTH,
            IS_READ_ONLY,
            IS_PING,
            IS_MONITOR,
            IS_HIDDEN,
            PROTECTED,
            WARNING,
            WARNING_DEPENDENCY,
            UPDATE_CRC,
            UPDATE_USER_CRC,
            DETAILED_POPUP,
            VALIDATE_GREATER_THAN,
            VALIDATE_SMALLER_THAN,            
            BUTTON_ACTION,
            userMetadata,
        };

        public enum fieldType
        {
            NUMERIC_INT,
            NUMERIC_FLOAT,
            STRING,
            CHECKBOX,
            OPTION,
            IPV4_ADDR,
            HEX,
            NUMERIC_UINT,
            TIME,
            NUMERIC_UINT32,
            BUTTON
        }

        public enum detailType
        {
            ERROR_FLAG0,
            ERROR_FLAG1,
            ERROR_FLAG2,
            ERROR_FLAG3,
            ERROR_FLAG_UV0,
            ERROR_FLAG_UV1,
            ERROR_FLAG_UV2,
            ERROR_FLAG_UV3
        }

        public enum registerType
        {
            INT,
            FLOAT,
            DOUBLE,
            INT32,
            IPV4,
            ASCII,
            BYTEARR,
            UINT,
            UINT32,
            STRING_VAR
        }

        public enum buttonActionType
        {
            CHANGE_REGISTERS,
            SHOW_USER_LOG,
            SET_POINT
        }

        public MetaField() : base()
        {
        }

        /// <summary>
        /// The base copy constructor copies the key/value pairs into a new table, so adding or
        /// removing keys on the copy leaves the source unchanged; values that are objects are
        /// shared, not duplicated.
        /// </summary>
        protected MetaField(MetaField copy) : base(copy) { }

        /// <summary>
        /// Overridden so a clone stays a MetaField rather than a plain Hashtable, keeping the enum
        /// types and further overrides available to callers.
        /// </summary>
        public override object Clone()
        {
            return new MetaField(this);
        }

        /// <summary>
        /// Keys for a device log description, stored in the same kind of table as the field keys.
        /// </summary>
        public enum logFields
        {
            NAME,                       // Log Name
            TYPE,
            FLASH_ADDRESS,              // Flash address for HeaderLog and SnapLog
            FLASH_ADDRESS_END,
            RECORD_SIZE,                // Record size for a single entry in the log. HeaderLog and SnapLog
            LOG_ADDR,                   // go to address for a log entry 
            P0_SIZE,                    // P0 Units count for a P0Log entry
            REG_SIZE,                   // Reg Units count for a RegLog entry
            FLASH_PAGE_SIZE,            // Get logs in multiple of this
            PARSING,                    // HeaderLog and SnapLog parsing strings of the fmt.[Name] form
            HEADER_SIZE,                // HeaderLog header size
            DATA_SIZE,
            HEADER_PARSING,             // HeaderLog header parsing json key of namespace [fmt] to parse [key] and its fmt
            FLASH_ADDRESS_REG_START,
            FLASH_ADDRESS_REG_END       // End tail pointer for Reg and P0 logs
        };

    }
}
