/*
 * Holds a Revit Element and a KeyValue in two public, writable fields, so callers can pass them
 * around as one object.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions.StorageClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util
{
    public class ElementAndKeyValue
    {
        public Element Element;
        public KeyValue KeyValue;

        /// <summary>
        /// Keeps both references exactly as passed; null arguments are stored unchanged.
        /// </summary>
        public ElementAndKeyValue(Element element, KeyValue keyValue)
        {
            Element = element;
            KeyValue = keyValue;
        }
    }
}
