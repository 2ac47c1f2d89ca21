/*
 * Declares a trimmer layered list with no extra members, plus HasTrimmers. HasTrimmers is true
 * when any layer reports trimmers, and returns false instead of throwing when current or its Types
 * is null.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    public class JoinedTrimmerLayeredTypes<T>: TrimmerLayeredTypes<T> where T: SerializedType
    {
        public JoinedTrimmerLayeredTypes()
        { }
    }

    public static class JoinedTrimmerLayeredTypesExtensionMethods
    {
        public static bool HasTrimmers(this JoinedTrimmerLayeredTypes<SerializedTrimmerItem> current)
        {
            try
            {
                return current.Types.Any(x => x.HasTrimmers());
            }
            catch
            {
                return false;
            }
        }
    }
}
