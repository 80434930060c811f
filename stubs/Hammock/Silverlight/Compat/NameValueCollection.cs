// Replacement of the Hammock library, written for this project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hammock.Silverlight.Compat
{
    // Names keep their order and compare without regard to case; a name added twice gets its
    // values joined with ','.
    public class NameValueCollection
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        public string[] AllKeys
        {
            get { return _entries.Select(e => e.Key).ToArray(); }
        }

        // Null when the name is absent.
        public string this[string name]
        {
            get
            {
                int index = IndexOf(name);
                return index < 0 ? null : _entries[index].Value;
            }
        }

        public void Add(string name, string value)
        {
            int index = IndexOf(name);
            if (index < 0)
            {
                _entries.Add(new KeyValuePair<string, string>(name, value));
            }
            else
            {
                _entries[index] = new KeyValuePair<string, string>(_entries[index].Key, _entries[index].Value + "," + value);
            }
        }

        private int IndexOf(string name)
        {
            return _entries.FindIndex(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
