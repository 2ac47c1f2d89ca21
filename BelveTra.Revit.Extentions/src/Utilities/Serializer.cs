/*
 * Serializes objects to XML text or files by building an XmlSerializer, either for the object's
 * runtime type or for a given type parameter, then handing the work to the shared serializer in
 * BelveTra.Utilities.SerializationUtils. When building the XmlSerializer throws an
 * ExternalException, the error is recorded in GlobalErrorHandler, a localized message is shown,
 * and the call returns with no output: nothing written, or an empty string. Deserialization goes
 * straight to the shared serializer.
 */
using Ac.Mui;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.Utilities
{
    public class Serializer
    {
        public static void SerializeXml(object oSerializationObject, string sFileName)
        {
            XmlSerializer xmlSerializer = null;

            try
            {
                // Only ExternalException is caught here, so other constructor failures, such as
                // InvalidOperationException for a type XmlSerializer cannot handle, reach the
                // caller.
                xmlSerializer = new XmlSerializer(oSerializationObject.GetType());
            }
            catch (ExternalException)
            {
                GlobalErrorHandler.SetLastSerializationError();
                MessageBoxUtilities.ShowTextError(Localization.GetString("message055"));
                return;
            }

            BelveTra.Utilities.SerializationUtils.Serializer.SerializeXMLToFile(oSerializationObject, sFileName, xmlSerializer);
        }

        public static string SerializeXml(object oSerializationObject)
        {
            XmlSerializer xmlSerializer = null;

            try
            {
                xmlSerializer = new XmlSerializer(oSerializationObject.GetType());
            }
            catch (ExternalException)
            {
                GlobalErrorHandler.SetLastSerializationError();
                MessageBoxUtilities.ShowTextError(Localization.GetString("message055"));
                return string.Empty;
            }

            return BelveTra.Utilities.SerializationUtils.Serializer.SerializeXmlToString(oSerializationObject, xmlSerializer);
        }

        public static string SerializeXml<T>(object oSerializationObject)
        {
            XmlSerializer xmlSerializer = null;

            try
            {
                // Builds the serializer for T rather than the runtime type, so the object must be
                // assignable to T and the XML root follows T.
                xmlSerializer = new XmlSerializer(typeof(T));
            }
            catch (ExternalException)
            {
                GlobalErrorHandler.SetLastSerializationError();
                MessageBoxUtilities.ShowTextError(Localization.GetString("message055"));
                return string.Empty;
            }

            return BelveTra.Utilities.SerializationUtils.Serializer.SerializeXmlToString(oSerializationObject, xmlSerializer);
        }

        /// <summary>Reads an object of the type back from the XML text that SerializeXml made.</summary>
        public static object DeserializeXml(string s, System.Type oSerializationClass, bool checkForCanDeserialize = true)
        {
            return BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(s, oSerializationClass, checkForCanDeserialize);
        }
    }
}
