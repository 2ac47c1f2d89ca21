using System;
using System.Xml.Serialization;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// The value lists of the configurable parameters of a configuration, by parameter.
    /// </summary>
    [Serializable]
    public class SMEnums : SerializableDictionary<SMParameterId, SMEnum>
    {
        private readonly SMConfig _config;

        public SMEnums()
        {
        }

        public SMEnums(SMConfig config) : this()
        {
            _config = config;
        }
    }

    /// <summary>
    /// The values of one configurable parameter: the name of each value and the mark written for it.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SMEnumWallFunction))]
    public class SMEnum
    {
        public SerializableDictionary<int, string> Names = new SerializableDictionary<int, string>();
        public SerializableDictionary<int, string> Marks = new SerializableDictionary<int, string>();
    }

    /// <summary>
    /// The values of the wall function, with a mark for bearing and one for non-bearing walls.
    /// </summary>
    [Serializable]
    public class SMEnumWallFunction : SMEnum
    {
        public SerializableDictionary<int, string> MarksNonBearing = new SerializableDictionary<int, string>();
    }
}
