// Stand-in for Prism (not served here): the key/value logic shared by NavigationParameters and DialogParameters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Common
{
    /// <summary>
    /// Ordered string-keyed values with typed look-ups; keys are unique and compared ordinally.
    /// Usable with a collection initializer.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        /// <summary>The value of <paramref name="key"/>, or null when absent.</summary>
        public object this[string key]
        {
            get
            {
                int index = IndexOf(key);
                return index >= 0 ? _entries[index].Value : null;
            }
        }

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        /// <summary>The value of <paramref name="key"/> as a T, or default when absent or not a T.</summary>
        public T GetValue<T>(string key)
        {
            TryGetValue(key, out T value);
            return value;
        }

        /// <summary>
        /// True with the value when the key is present and its value is a T (a null value gives
        /// default); false with default otherwise.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            int index = IndexOf(key);
            if (index >= 0)
            {
                object stored = _entries[index].Value;
                if (stored == null)
                {
                    value = default;
                    return true;
                }

                if (stored is T typed)
                {
                    value = typed;
                    return true;
                }
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(string key)
        {
            return _entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.Ordinal));
        }
    }
}
