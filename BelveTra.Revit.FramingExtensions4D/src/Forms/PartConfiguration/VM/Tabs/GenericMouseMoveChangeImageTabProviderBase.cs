/*
 * Lets a caller build a hover-image tab from a tag, caption, image folder and base name without
 * writing a subclass. All four values are set before SetDefaultImages, because it builds the image
 * URIs from them.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs
{
    public class GenericMouseMoveChangeImageTabProviderBase : MouseMoveChangeImageTabBase
    {
        public GenericMouseMoveChangeImageTabProviderBase(string tag, string displayName, string baseImagePath, string baseImageName)
            : base()
        {
            TAG = tag;
            DisplayName = displayName;
            this.BaseImagePath = baseImagePath;
            this.BaseImageName = baseImageName;

            this.SetDefaultImages();
        }
    }
}
