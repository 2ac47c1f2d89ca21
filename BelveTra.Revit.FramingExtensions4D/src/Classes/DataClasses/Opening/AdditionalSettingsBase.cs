/*
 * Adds to the serializable settings a second dictionary, marked XmlIgnore, for values kept only in
 * memory, with the same get, set, check and remove pattern. HasSetting creates AdditionalSettings
 * when it is null, and the other helpers go through it. The two dictionaries are filled and read
 * independently, so the same key may live in both with different values.
 */
using BelveTra.Utilities.SerializationUtils;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    public class AdditionalSettingsBase : AdditionalSerializableSettingsBase, IAdditionalSettings
    {
        /// <summary>
        /// дополнительные незеарилизуемые настройки
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, object> AdditionalSettings { get; set; }

        public AdditionalSettingsBase()
        {
        }

        /// <summary>
        /// получает дополнительный неэеарилизуемый параметр
        /// </summary>
        public bool GetSetting<T>(string key, out T value)
        {
            value = default(T);
            if (this.HasSetting(key))
            {
                // A stored null or a value of another type makes this test false, so value stays
                // default(T) and the call returns false.
                if (this.AdditionalSettings[key] is T)
                {
                    value = (T)this.AdditionalSettings[key];
                    return true;
                }
            }
            return false;
        }

        public void SetSetting<T>(string key, T value)
        {
            // This call also creates AdditionalSettings when it is null, before the Add below uses
            // it.
            if (this.HasSetting(key))
            {
                this.AdditionalSettings[key] = value;
            }
            else
            {
                this.AdditionalSettings.Add(key, value);
            }
        }

        public bool HasSetting(string key)
        {
            if (this.AdditionalSettings != null)
            {
                if (this.AdditionalSettings.ContainsKey(key))
                {
                    return true;
                }
            }
            else
            {
                this.AdditionalSettings = new Dictionary<string, object>();
            }
            return false;
        }

        public void RemoveSetting(string key)
        {
            if (this.HasSetting(key))
            {
                this.AdditionalSettings.Remove(key);
            }
        }
    }
}
