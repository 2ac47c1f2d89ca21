using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.CopyUtils
{
    /// <summary>
    /// Accepts duplicate type names quietly when copying: the destination's types are used.
    /// </summary>
    public class HideAndAcceptDuplicateTypeNamesHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
