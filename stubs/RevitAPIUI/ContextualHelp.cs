// Stand-in for the Revit host (RevitAPIUI): the help a ribbon button opens on F1.
namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType { Url }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; set; }
    }
}
