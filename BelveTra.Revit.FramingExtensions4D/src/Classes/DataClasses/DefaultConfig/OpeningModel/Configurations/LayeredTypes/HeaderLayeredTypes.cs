/*
 * Header layered list that adds nothing to LayeredTypes<T>; XmlInclude makes the non-generic
 * LayeredTypes known to the XML serializer.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    [XmlInclude(typeof(LayeredTypes))]
    public class HeaderLayeredTypes<T>: LayeredTypes<T> where T: SerializedType
    {
        public HeaderLayeredTypes()
        { }
    }
}
