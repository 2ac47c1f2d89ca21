/*
 * Holds a string-keyed dictionary of extra values of any type, with typed get, set, check and
 * remove helpers. HasSerializedSetting creates the dictionary when Settings is null. Every other
 * helper calls it first, so they all work on an instance whose Settings was never assigned.
 */
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    public class AdditionalSerializableSettingsBase
    {
        public AdditionalSerializableSettingsBase()
        {
        }

        /// <summary>
        /// дополнительные параметры
        /// </summary>
        public SerializableDictionary<string, object> Settings { get; set; }

        /// <summary>
        /// получает дополнительный параметр
        /// </summary>
        public bool GetSerializedSetting<T>(string key, out T value)
        {
            value = default(T);
            // A key holding null, or a value of another type, fails the is T test. For a stored
            // int 5, asking for long returns false and leaves value at 0.
            if (this.HasSerializedSetting(key))
            {
                if (this.Settings[key] is T)
                {
                    value = (T)this.Settings[key];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The stored value, or the type's default when the key is missing or holds another type.
        /// </summary>
        public T GetSerializedSetting<T>(string key)
        {
            GetSerializedSetting(key, out T value);
            return value;
        }

        public void SetSerializedSetting<T>(string key, T value)
        {
            // This call also creates Settings when it is null, so the Add below always has a
            // dictionary to write into.
            if (this.HasSerializedSetting(key))
            {
                this.Settings[key] = value;
            }
            else
            {
                this.Settings.Add(key, value);
            }
        }

        public bool HasSerializedSetting(string key)
        {
            if (this.Settings != null)
            {
                if (this.Settings.ContainsKey(key))
                {
                    return true;
                }
            }
            else
            {
                this.Settings = new SerializableDictionary<string, object>();
            }
            return false;
        }

        public void RemoveSerializedSetting(string key)
        {
            if (this.HasSerializedSetting(key))
            {
                this.Settings.Remove(key);
            }
        }
    }
}
