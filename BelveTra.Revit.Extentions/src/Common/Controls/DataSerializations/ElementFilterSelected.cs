/*
 * Describes one saved selection of fields and groups, plus its identifying UID and configuration
 * name. Static helpers read such a record from a file path, change one property and write it back.
 */
using System.Collections.Generic;
using System;
namespace BelveTra.Revit.Extentions.Common.Controls.DataSerializations
{
    public class ElementFilterSelected
    {
        public string UID;
        public string ConfigurationName;
        public List<string> Fields;
        public List<string> Groups;
        /// <summary>
        /// List positions that parallel Fields when written by ElementFilter's ListView overload.
        /// </summary>
        public List<int> Indexes;

        /// <summary>
        /// Read-modify-write on the file; any error is swallowed and the call simply returns,
        /// including a file that does not yield an ElementFilterSelected.
        /// </summary>
        public static void SetConfigurationName(string fullFileName, string configurationName)
        {
            try
            {
                var Filter = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(typeof(ElementFilterSelected), fullFileName, false, false) as ElementFilterSelected;
                Filter.ConfigurationName = configurationName;
                BelveTra.Revit.Extentions.Utilities.Serializer.SerializeXml(Filter, fullFileName);
            }
            catch (Exception) { }
        }

        public static void SetConfigurationUID(string fullFileName, string configurationUID)
        {
            try
            {
                var Filter = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(typeof(ElementFilterSelected), fullFileName, false, false) as ElementFilterSelected;
                Filter.UID = configurationUID;
                BelveTra.Revit.Extentions.Utilities.Serializer.SerializeXml(Filter, fullFileName);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null when reading throws, yields nothing, or yields an object of another type.
        /// </summary>
        public static ElementFilterSelected DeserializeXml(string fullFileName)
        {
            try
            {
                var filter = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(
                    typeof(ElementFilterSelected),
                    fullFileName,
                    false,
                    false);
                if (filter != null)
                {
                    return filter as ElementFilterSelected;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public int HiddenColumnsCount = 0;
    }
}
