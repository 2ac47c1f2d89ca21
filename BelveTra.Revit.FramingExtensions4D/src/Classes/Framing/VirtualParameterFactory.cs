/*
 * Create always returns a new StudInfoVirtualParametersProvider, whose PersistVirtualParameters
 * passes the element to StudInfo.PersistElementParameters. The formula filler calls it after
 * calculating a plate or stud.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public static class VirtualParameterFactory
    {
        public static IPersistVirtualParameter Create()
        {
            return new StudInfoVirtualParametersProvider();
        }
    }

    public class StudInfoVirtualParametersProvider : IPersistVirtualParameter
    {
        public void PersistVirtualParameters(Element element)
        {
            BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.StudInfo.PersistElementParameters(element);
        }
    }

}
