using System;
using System.Collections;

namespace Common.com485
{
    /// <summary>
    /// A connection to one detector: connect blocks while the link is up, and the other calls
    /// work on the open link.
    /// </summary>
    public abstract class Reader
    {
        public abstract void close();

        public abstract void connect();

        public abstract void setAddress(UInt16 addr);

        /// <summary>
        /// The fields of the connected model and version, keyed by logical id, or null before
        /// they are known.
        /// </summary>
        public abstract Hashtable getFieldMap();

        public abstract bool isConnected();

        /// <summary>
        /// Reads the ping fields; false when the detector no longer answers.
        /// </summary>
        public abstract bool isInSync();

        public abstract Hashtable monitor(UInt16 addr, Hashtable monitorFields);
    }
}
