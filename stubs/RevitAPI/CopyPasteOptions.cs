// Stand-in for the Revit host (RevitAPI): options of copying elements, with the handler asked about duplicate type names.
namespace Autodesk.Revit.DB
{
    public enum DuplicateTypeAction
    {
        Abort,
        UseDestinationTypes
    }

    public class DuplicateTypeNamesHandlerArgs
    {
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class CopyPasteOptions
    {
        private IDuplicateTypeNamesHandler _handler;
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => _handler = handler;
    }
}
