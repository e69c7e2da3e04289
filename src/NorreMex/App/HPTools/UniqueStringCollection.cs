/*
 * Keeps a serializable string list in which Add stores each distinct string once. IsEqual compares
 * two such lists as sets. Serialization writes the contents as a single string array under a fixed
 * key, and the deserializing constructor reads that array back.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace NorreMex.App.HPTools
{
    [Serializable]
    public class UniqueStringCollection : StringCollection, IObjectPersistence {
        public UniqueStringCollection() {}

        # region IObjectPersistence Members
        private static Version _version = new Version(1, 0);

        public Version Version {
            get { return _version; }
            set { }
        }
        # endregion

        # region Methods
        /// <summary>
        /// Returns the existing index for a duplicate, e.g. with ["a","b"], Add("b") returns 1 and
        /// Count stays 2.
        /// </summary>
        public int Add(string str) {
            if (this.Contains(str))
                return this.IndexOf(str);
            else
                return base.Add(str);
        }

        /// <summary>
        /// Equal counts plus every incoming string being present means order is ignored: ["a","b"]
        /// matches ["b","a"].
        /// </summary>
        public bool IsEqual(UniqueStringCollection inList) {
            if (inList.Count != this.Count)
                return false;
            else {
                foreach (string s in inList) {
                    if (!this.Contains(s))
                        return false;
                }
                return true;
            }
        }
        # endregion

        # region Serialization
        public UniqueStringCollection(SerializationInfo info, StreamingContext context) {
            string[] tmpStr = (string[])info.GetValue("UniqueStringCollection", typeof(string[]));
            this.AddRange(tmpStr);
        }

        /// <summary>
        /// The key must match the one the deserializing constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            string[] tmpStr = new string[this.Count];
            this.CopyTo(tmpStr, 0);
            info.AddValue("UniqueStringCollection", tmpStr);
        }
        # endregion

    }
}
