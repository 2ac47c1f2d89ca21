/*
 * Creates the first tab for line-based end faces. The base constructor runs first, then this
 * constructor sets the tab's tag and its inner image. Unlike the numbered priority tabs, it sets
 * no display name, so the label stays whatever the base class leaves.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class LineEndFacesTab : MouseMoveChangeImageTabBase
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public LineEndFacesTab() : base()
        {
            TAG = "LineEndFacesTab";

            // The pack URI points into this assembly's resources, so the picture must be compiled
            // into it under this folder. The full path is the folder followed by whatever name
            // GetLocalizedFileName returns for the PNG.
            TabInnerImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\"
                 + @"Forms\SmartDetails\Resources\Images\Tabs\" + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedEndFacesTree_Tab1_2D_X.png");
        }

        public void RefreshTabImages(SmartDetailsConfiguration settings)
        {
            try
            {

            }
            catch (Exception ex)
            { }
        }
    }
}
