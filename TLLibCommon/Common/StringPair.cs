/*
 * Holds a string key and value; both start empty when built without arguments, while the
 * two-argument constructor stores what it is given, null included.
 */
using System;

namespace ObmeLix.Common {
    [Serializable]
    public class StringPair {
        public string Key { get; set; }
        public string Value { get; set; }

        public StringPair() {
            this.Key = string.Empty;
            this.Value = string.Empty;
        }

        public StringPair(string key, string value) {
            this.Key = key;
            this.Value = value;
        }
    }
}
