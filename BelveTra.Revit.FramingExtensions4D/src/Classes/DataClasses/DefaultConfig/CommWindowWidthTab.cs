/*
 * Defines an opening-frame config entry whose second constructor sets TAG and IsVisible, with
 * IsVisible true unless passed otherwise.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class CommWindowWidthTab : DefaultOpeningFrameInfoBase
    {
        public CommWindowWidthTab()
        {
        }

        public CommWindowWidthTab(string tag, bool isVisible = true)
        {
            TAG = tag;
            IsVisible = isVisible;
        }
    }
}
