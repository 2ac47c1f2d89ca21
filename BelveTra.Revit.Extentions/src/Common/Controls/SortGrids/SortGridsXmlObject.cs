/*
 * Holds named grid-sorting settings keyed by a settings code, together with the last chosen code
 * and an automatic-sort flag, for XML serialization.
 */
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.SortGrids
{
    public class SortGridsXmlObject
    {
        public string previouslySelectedSettings;
        public SerializableDictionary<string, SortGridsSettings> settings = new SerializableDictionary<string, SortGridsSettings>();
        public bool automaticallySortGrids = false;

        public SortGridsXmlObject()
        {   
        }

        /// <summary>
        /// Works as an upsert: adding an existing code replaces its settings, so only the last
        /// value for a duplicate code is kept.
        /// </summary>
        public void Add(string settingsCode, SortGridsSettings sortGridsettings)
        {
            if (!settings.ContainsKey(settingsCode))
            {
                settings.Add(settingsCode, sortGridsettings);
            }
            else
            {
                settings[settingsCode] = sortGridsettings;
            }
        }
    }
}
