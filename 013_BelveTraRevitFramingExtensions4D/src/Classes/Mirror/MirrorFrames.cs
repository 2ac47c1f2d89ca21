using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mirror
{
    public class MirrorFrames
    {
        /// <summary>
        /// Always reports success, even when no host is selected.
        /// </summary>
        public static Result PromptToMirrorFrame(UIDocument uiDoc)
        {
            var hosts = FramedHostObjectSelectionManager
                .GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, MyStrings.StudSelectionMessage, refreshRequired: false);

            MirrorFramesManager mirrorFramesManager = new MirrorFramesManager(uiDoc.Document);
            mirrorFramesManager.MirrorFrames(hosts);

            return Result.Succeeded;
        }
    }
}
