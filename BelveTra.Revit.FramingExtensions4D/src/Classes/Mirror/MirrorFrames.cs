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
            // MyStrings (the old prompt text) is gone; an empty message makes the selection
            // manager use its own "select wall, stud or opening" prompt. The old
            // refreshRequired: false argument is dropped because the selection manager no longer
            // has that parameter.
            var hosts = FramedHostObjectSelectionManager
                .GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, "");

            MirrorFramesManager mirrorFramesManager = new MirrorFramesManager(uiDoc.Document);
            mirrorFramesManager.MirrorFrames(hosts);

            return Result.Succeeded;
        }
    }
}
