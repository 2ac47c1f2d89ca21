/*
 * Pairs an item key with a serializable curve and keeps an optional dictionary of numeric tags
 * next to it. XmlIgnore keeps the tags out of XML serialization, so tags exist only on objects
 * built or tagged in memory.
 */
#region Namespaces

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using System.Collections.Generic;
using System.Xml.Serialization;

#endregion Namespaces

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening
{
    public class ItemAndSerializedCurve<T>
    {
        #region Public Properties

        public SerializableCurve Line { get; set; }
        public T Item { get; set; }

        [XmlIgnore]
        public Dictionary<string, object> Tags;

        #endregion Public Properties

        #region Public Constructors

        public ItemAndSerializedCurve()
        {
        }

        public ItemAndSerializedCurve(T item, SerializableCurve line)
        {
            Item = item;
            Line = line;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Creates the dictionary on first use and overwrites an existing key, so repeated calls
        /// keep the last value. A null key throws inside the try, and the call then does nothing.
        /// </summary>
        public void AddTag(string key, double value)
        {
            try
            {
                if (Tags == null)
                {
                    Tags = new Dictionary<string, object>();
                }

                if (Tags.ContainsKey(key))
                {
                    Tags[key] = value;
                }
                else
                {
                    Tags.Add(key, value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the value back through ToString and double.TryParse. Returns null when there are
        /// no tags, the key is missing or the text does not parse.
        /// </summary>
        public double? GetTagDouble(string key)
        {
            double value;
            try
            {
                if (Tags != null && Tags.ContainsKey(key))
                {
                    if (double.TryParse(Tags[key].ToString(), out value))
                    {
                        return value;
                    }
                }
            }
            catch { }

            return null;
        }
        #endregion Public Methods
    }
}
