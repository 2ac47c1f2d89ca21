/*
 * A plain tree tab that sets only a caption and a tag and has no hover images. Note that its
 * constructor takes displayName before tag.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs
{
    public class TreeWindowTab : TreeViewTabProviderBase
    {
        public TreeWindowTab(string displayName, string tag)
            : base()
        {
            TAG = tag;
            DisplayName = displayName;
        }
    }
}
