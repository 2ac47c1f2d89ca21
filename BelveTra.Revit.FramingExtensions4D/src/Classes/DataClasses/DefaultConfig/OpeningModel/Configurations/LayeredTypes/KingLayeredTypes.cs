/*
 * King stud layered list; it adds nothing to LayeredTypes<T>.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    public class KingLayeredTypes<T>: LayeredTypes<T> where T: SerializedType
    {
        public KingLayeredTypes()
        { }
    }
}
