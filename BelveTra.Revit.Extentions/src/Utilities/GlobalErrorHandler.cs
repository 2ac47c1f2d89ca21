using Ac.Mui;
using Autodesk.Revit.DB;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Errors that later steps of a tool look at: the last failed serialization, and whether the
    /// project information that tools persist their data in can be reached.
    /// </summary>
    public static class GlobalErrorHandler
    {
        public static bool LastSerializationError { get; private set; }

        public static void SetLastSerializationError()
        {
            LastSerializationError = true;
        }

        public static bool IsProjectInformationAccesibile(Document document, bool showMessage)
        {
            if (document?.ProjectInformation != null)
                return true;
            if (showMessage)
                MessageBoxUtilities.ShowMessage1(Localization.GetString("messageProjectInformationNotAccessible"), MessageBoxIcon.Warning);
            return false;
        }
    }
}
