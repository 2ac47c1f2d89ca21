using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementExtentions.StorageClasses
{
    // Moved down from 029 (PelreLiaSerialization/ParameterType.cs): ParameterInfo, 010 and 013 use it here.
    public class KeyValue
    {
        public string Key;
        public string Value;
        public string Tag;

        public KeyValue() { }

        public KeyValue(string Key, string Value)
        {
            this.Key = Key;
            this.Value = Value;
        }

        /// <summary>Sets the value of the item with this key, adding the item when the key is new.</summary>
        public static void AddItem(ref List<KeyValue> list, string key, string value)
        {
            if (list == null)
                list = new List<KeyValue>();
            var item = list.FirstOrDefault(x => x.Key == key);
            if (item == null)
                list.Add(new KeyValue(key, value));
            else
                item.Value = value;
        }

        /// <summary>True only when the key is there and its value reads as true.</summary>
        public static bool GetItemValueAsBoolean(List<KeyValue> list, string key)
        {
            var item = list?.FirstOrDefault(x => x.Key == key);
            return item != null && bool.TryParse(item.Value, out bool value) && value;
        }

        public static List<KeyValue> Clone(List<KeyValue> list)
        {
            return list?.Select(x => new KeyValue(x.Key, x.Value)).ToList();
        }
    }
}
