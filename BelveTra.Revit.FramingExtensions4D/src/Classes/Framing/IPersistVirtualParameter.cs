using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    /// <summary>
    /// Stores the virtual (non-Revit) parameters of a framing member with the element.
    /// </summary>
    public interface IPersistVirtualParameter
    {
        void PersistVirtualParameters(Element element);
    }
}
