/*
 * Base for settings objects that keep their entries in a public dictionary keyed by name. GetEntry
 * returns a fresh fallback entry for a missing key, and SetEntry adds or overwrites, so each key
 * holds one entry. IsSameAs and ToString lock the dictionary while they read it; GetEntry and
 * SetEntry take no lock.
 */
using System;
using System.Collections.Generic;

namespace App
{
    public abstract class SettingsBase
    {
        /// <summary>
        /// The dictionary object itself serves as the lock for IsSameAs and ToString.
        /// </summary>
        public Dictionary<string, LocalizedValue> entries = new Dictionary<string,LocalizedValue>();

        protected SettingsBase() {}

        public LocalizedValue GetEntry(string key)
        {
            if (entries.ContainsKey(key))
            {
                return entries[key];
            }

            // A missing key yields a new entry built from empty strings and false instead of null,
            // so callers can read Value without a null check. The entry is not stored.
            return new LocalizedValue(string.Empty,string.Empty,false);
        }

        protected void SetEntry(string key, LocalizedValue desc)
        {
            if (entries.ContainsKey(key))
            {
                entries[key] = desc;
            }
            else
            {
                entries.Add(key, desc);
            }
        }
               

        /// <summary>
        /// Copies the target's entries under its lock, then compares under this group's lock, so
        /// only one lock is held at a time.
        /// </summary>
        public bool IsSameAs(SettingsBase target)
        {
            Dictionary<string, LocalizedValue> other;
            lock (target.entries)
            {
                other = new Dictionary<string, LocalizedValue>(target.entries);
            }
            lock (entries)
            {
                {
                    if (this.entries.Count != other.Count)  //Quando o número de itens no dicionatio é diferente encerramos o teste
                        return false;

                    // Only entries whose Comparable flag is set on this side are compared; the
                    // target's flags are ignored. A key missing from the copy is compared against
                    // the fallback entry's Value. Example: this holds A, comparable, and the
                    // target holds only B. Both counts are 1, so A's Value is checked against the
                    // fallback's, and any difference returns false.
                    foreach (string key in entries.Keys)
                    {
                        if (this.GetEntry(key).Comparable)
                        {
                            LocalizedValue otherEntry = other.ContainsKey(key) ? other[key] : new LocalizedValue(string.Empty,string.Empty,false);
                            if (!this.GetEntry(key).Value.Equals(otherEntry.Value))
                                return false;
                        }
                    }
                    return true;
                }
            }
        }
                
        public override string ToString()
        {
            // The text starts with the runtime type name, followed by one line per entry giving
            // its key, Value and Comparable flag.
            string tStr = GetType() + Environment.NewLine;

            lock (entries)
            {
                foreach (string key in entries.Keys)
                {
                    tStr = tStr + key + ". Value:" + this.GetEntry(key).Value + ". Comparable:" + this.GetEntry(key).Comparable + Environment.NewLine;
                }
            }

            return tStr;
        }

        public string DisplayName
        {
            set { SetEntry("Description", new LocalizedValue(value,string.Empty,false)); }
            get { return GetEntry("Description").Value; }
        }

    }
}
