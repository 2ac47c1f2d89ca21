using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging
{
    public class NoggingUpdaterBase
    {
        /// <summary>
        /// Inserted noggings take precedence at the frame ends: the end members they cross give
        /// way, not the nogging.
        /// </summary>
        public static bool ShouldDeleteFrameEndElements(NoggingInfo noggingInfo)
        {
            return noggingInfo?.InsertNoggings == true;
        }
    }
}
