// Stand-in for the Revit host (RevitAPI): model paths and worksharing. A workshared document names the
// central model it was taken from; a model path is shown to the user as its plain file path.
namespace Autodesk.Revit.DB
{
    public class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path?.Path;
    }

    public partial class Document
    {
        /// <summary>The central model's file path; a document with one is workshared.</summary>
        public string CentralModelPath { get; set; }
        public bool IsWorkshared => !string.IsNullOrEmpty(CentralModelPath);
        public ModelPath GetWorksharingCentralModelPath() => IsWorkshared ? new ModelPath(CentralModelPath) : null;
    }
}
