/*
 * XML-serialised record of a filter selection: the chosen field and group names, the item
 * positions, and an optional configuration name and UID. The static helpers read such a file by
 * full path, and the two setters rewrite one property in place; every helper swallows its
 * exceptions.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    public class ElementFilterSelected
    {
        public string UID;
        public string ConfigurationName;
        public List<string> Fields;
        public List<string> Groups;
        public List<int> Indexes;
        public int HiddenColumnsCount = 0;

        public static void SetConfigurationName(string fullFileName, string configurationName)
        {
            try
            {
                // If reading fails or yields no ElementFilterSelected, an exception follows and is
                // caught, so the file is left as it was.
                ElementFilterSelected efs = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(typeof(ElementFilterSelected), fullFileName, false, false) as ElementFilterSelected;
                efs.ConfigurationName = configurationName;
                BelveTra.Utilities.SerializationUtils.Serializer.SerializeXml(efs, fullFileName);
            }
            catch (Exception)
            {
            }
        }
        public static void SetConfigurationUID(string fullFileName, string configurationUID)
        {
            try
            {
                ElementFilterSelected efs = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(typeof(ElementFilterSelected), fullFileName, false, false) as ElementFilterSelected;
                efs.UID = configurationUID;
                // Writing here uses BelveTra.Revit.Extentions.Utilities.Serializer, while reading
                // uses SerializationUtils.
                BelveTra.Revit.Extentions.Utilities.Serializer.SerializeXml(efs, fullFileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when the file cannot be read or holds another type.
        /// </summary>
        public static ElementFilterSelected DeserializeXml(string fullFileName)
        {
            try
            {
                object elementFilter = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(typeof(ElementFilterSelected), fullFileName, false, false);
                if(elementFilter != null)
                {
                    return elementFilter as ElementFilterSelected;
                }
                
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
