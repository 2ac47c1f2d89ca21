using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Service.Interfaces
{
    public interface IElementPicker
    {
        /// <summary>
        /// The element the user picks; null when the pick is cancelled.
        /// </summary>
        Element PickElement();
    }
}
