/*
 * Describes a key record whose equality, hashing and ordering all depend only on index, so keys
 * that differ in name, type or logicalID still count as equal and sort together.
 */
namespace Common.com485 {
    /// <summary>
    /// An input + logical id pair
    /// </summary>
    public class LogKey : System.IComparable {
        public MetaField m { get; set; }
        public int index { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public int logicalID { get; set; }

        public LogKey() { }

        /// <summary>
        /// Copies each property from l; a null l throws NullReferenceException.
        /// </summary>
        public LogKey(LogKey l) {
            this.m = l.m;
            this.index = l.index;
            this.type = l.type;
            this.name = l.name;
            this.logicalID = l.logicalID;
        }

        /// <summary>
        /// Hashing on index matches Equals; changing index after storing a key in a set or
        /// dictionary makes it unfindable.
        /// </summary>
        public override int GetHashCode() { return this.index; }
        public override bool Equals(object obj) { return this.Equals(obj as LogKey); }
        public bool Equals(LogKey obj) { return obj != null && obj.index == this.index; }

        /// <summary>
        /// Orders by index ascending, e.g. index 3 before 7; null or non-LogKey arguments throw
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj is LogKey) {
                LogKey key = (LogKey)obj;
                return this.index.CompareTo(key.index);
            }

            throw new System.ArgumentException("Object is not a LogKey.");
        }
    }
}
