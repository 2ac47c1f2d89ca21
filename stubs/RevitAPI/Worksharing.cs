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
        /// <summary>A cloud model is opened again through its model path (here its PathName).</summary>
        public bool IsModelInCloud { get; set; }
        public ModelPath GetCloudModelPath() => IsModelInCloud ? new ModelPath(PathName) : null;
    }

    /// <summary>How a document is opened; the stand-in opens every document the same way.</summary>
    public class OpenOptions
    {
    }
}
