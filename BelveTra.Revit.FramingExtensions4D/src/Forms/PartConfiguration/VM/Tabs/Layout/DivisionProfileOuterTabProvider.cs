/*
 * Defines five sheathing layout tabs that differ only in tag, caption and image set. Each takes
 * its images from this assembly's SheathingLayout resource folder. The pattern is fixed
 * throughout: inner tabs use the "globalCaptionInnerSheating" caption with
 * Sheathing_LayoutTree_Tab1, and outer tabs use "globalCaptionOuterSheating" with
 * Sheathing_LayoutTree_Tab2. Captions are looked up by code alone, with no default text. Every
 * constructor assigns the image path and name before calling SetDefaultImages.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Layout
{
    /// <summary>
    /// Outer-sheathing tab tagged "DivisionProfileTab". It is the only tab in this group with that
    /// tag, and it uses the same caption and images as the other outer tabs.
    /// </summary>
    public class DivisionProfileOuterTabProvider : MouseMoveChangeImageTabBase
    {
        public DivisionProfileOuterTabProvider()
        {
            TAG = "DivisionProfileTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionOuterSheating");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\SheathingLayout\";
            BaseImageName = "Sheathing_LayoutTree_Tab2";
            SetDefaultImages();
        }

        public void RefreshTabImages(BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheathingConfigurationVM settings)
        {
            try
            {

            }
            catch { }
        }
    }

    /// <summary>
    /// Inner half of the "SheatingMarkTab" pair. It shares its tag with
    /// SheatingMarkOuterTabProvider, so the two differ only in caption and image set.
    /// </summary>
    public class SheatingMarkInnerTabProvider : MouseMoveChangeImageTabBase
    {
        public SheatingMarkInnerTabProvider()
        {
            TAG = "SheatingMarkTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionInnerSheating");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\SheathingLayout\";
            BaseImageName = "Sheathing_LayoutTree_Tab1";
            SetDefaultImages();
        }

        public void RefreshTabImages(BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheathingConfigurationVM settings)
        {
            try
            {

            }
            catch { }
        }
    }

    /// <summary>
    /// Outer half of the "SheatingMarkTab" pair, using the outer caption and the Tab2 images.
    /// </summary>
    public class SheatingMarkOuterTabProvider : MouseMoveChangeImageTabBase
    {
        public SheatingMarkOuterTabProvider()
        {
            TAG = "SheatingMarkTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionOuterSheating");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\SheathingLayout\";
            BaseImageName = "Sheathing_LayoutTree_Tab2";
            SetDefaultImages();
        }

        public void RefreshTabImages(BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheathingConfigurationVM settings)
        {
            try
            {

            }
            catch { }
        }
    }

    /// <summary>
    /// Inner half of the "SheathingLayoutTab" pair. Note the spelling "Sheathing" in this tag,
    /// against "Sheating" in the mark tabs' tag. It uses the inner caption and the Tab1 images.
    /// </summary>
    public class SheatingLayoutInnerTabProvider : MouseMoveChangeImageTabBase
    {
        public SheatingLayoutInnerTabProvider()
        {
            TAG = "SheathingLayoutTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionInnerSheating");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\SheathingLayout\";
            BaseImageName = "Sheathing_LayoutTree_Tab1";
            SetDefaultImages();
        }

        public void RefreshTabImages(BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheathingConfigurationVM settings)
        {
            try
            {

            }
            catch { }
        }
    }

    /// <summary>
    /// Outer half of the "SheathingLayoutTab" pair, identical in caption and images to the other
    /// outer tabs here.
    /// </summary>
    public class SheatingLayoutOuterTabProvider : MouseMoveChangeImageTabBase
    {
        public SheatingLayoutOuterTabProvider()
        {
            TAG = "SheathingLayoutTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionOuterSheating");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\SheathingLayout\";
            BaseImageName = "Sheathing_LayoutTree_Tab2";
            SetDefaultImages();
        }

        public void RefreshTabImages(BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheathingConfigurationVM settings)
        {
            try
            {

            }
            catch { }
        }
    }
}
