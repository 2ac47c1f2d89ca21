using System.IO;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class ObjectCopier
    {
        /// <summary>
        /// A deep copy made by writing the object to XML and reading it back, so only what the
        /// XML serializer keeps is copied. Null gives null.
        /// </summary>
        public static T CloneXML<T>(this T source)
        {
            if (source == null)
            {
                return default;
            }
            var serializer = new XmlSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
