/*
 * Sill layered list that adds the public ExtendSillHeaderIfAvailable field, which is true by
 * default and is written by the XML serializer.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    public class SillLayeredTypes<T>: LayeredTypes<T> where T: SerializedType
    {
        public bool ExtendSillHeaderIfAvailable = true;

        public SillLayeredTypes()
        { }
    }
}
