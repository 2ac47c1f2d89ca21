/*
 * Holds a string-keyed bag of arbitrary values whose dictionary is created on first insert.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.ElementExtentions.StorageClasses
{
    public class AdditionalObjects
    {
        public Dictionary<string, object> Objects;

        public AdditionalObjects() { }

        /// <summary>
        /// Creates Objects on first use and overwrites the value of an existing key. A null key
        /// throws inside and is swallowed, so nothing is stored.
        /// </summary>
        public void AddOrRefreshItem(string key, object value)
        {
            try
            {
                if (this.Objects == null)
                {
                    this.Objects = new Dictionary<string, object>();
                }
                if (this.Objects.ContainsKey(key))
                {
                    this.Objects[key] = value;
                }
                else
                {
                    this.Objects.Add(key, value);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null for a missing key, a null key, a never-filled Objects or a stored null
        /// value, so callers cannot tell these cases apart.
        /// </summary>
        public object GetValue(string key)
        {
            try
            {
                if (this.Objects.ContainsKey(key))
                {
                    return this.Objects[key];
                }
            }
            catch (Exception) { }
            return null;
        }
    }
}
