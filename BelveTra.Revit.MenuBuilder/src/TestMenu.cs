/*
 * Builds a fixed sample ribbon directly through the Revit API without the Panel and Command
 * descriptions: one new panel holding one pulldown with one push button, with images from the
 * project resources. It never looks for existing controls, so each call asks Revit to create the
 * panel again.
 */
using System.Resources;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelveTra.Revit.MenuBuilder
{
    public class TestMenu
    {
        public static void Create(Autodesk.Revit.UI.UIControlledApplication application)
        {
            Autodesk.Revit.UI.RibbonPanel panel = application.CreateRibbonPanel("RibbonPanel.Name");
            panel.Title = "RibbonPanel.Title";

            // Test pulldown button...........................

            Autodesk.Revit.UI.PulldownButtonData pulldownButtonData =
               new Autodesk.Revit.UI.PulldownButtonData("PulldownButtonData.Name", "PulldownButtonData.Text");

            // Images and tooltip go on the data object before AddItem, so the pulldown is created
            // with them already set.
            pulldownButtonData.Image = BitmapToImageSource(Properties.Resources.PulldownButtonData_Image);
            pulldownButtonData.LongDescription = "PulldownButtonData.LongDescription";
            pulldownButtonData.ToolTip = "PulldownButtonData.ToolTip";
            pulldownButtonData.ToolTipImage = BitmapToImageSource(Properties.Resources.PulldownButtonData_ToolTipImage);


            Autodesk.Revit.UI.PulldownButton pulldownButton = panel.AddItem(pulldownButtonData) as Autodesk.Revit.UI.PulldownButton;

            // Test push button .............................

            Autodesk.Revit.UI.PushButtonData pushButtonData =
               new Autodesk.Revit.UI.PushButtonData
               (
                   "PushButtonData.Name",
                   "PushButtonData.Text",
                   "PushButtonData.AssemblyName",
                   "PushButtonData.ClassName"
               );

            pushButtonData.Image = BitmapToImageSource(Properties.Resources.PushButtonData_Image);
            pushButtonData.LongDescription = "PushButtonData.LongDescription";
            pushButtonData.ToolTip = "pushButtonData.ToolTip";
            pushButtonData.ToolTipImage = BitmapToImageSource(Properties.Resources.PushButtonData_ToolTipImage);

            // Added to the pulldown returned by AddItem, which puts it in the dropdown list rather
            // than directly on the panel.
            Autodesk.Revit.UI.PushButton pushButton = pulldownButton.AddPushButton(pushButtonData);

        }

        /// <summary>
        /// Same HBITMAP conversion as in MenuCreator but without a null check, so every resource
        /// passed in must be non-null.
        /// </summary>
        private static ImageSource BitmapToImageSource(System.Drawing.Bitmap image)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        image.GetHbitmap(),
                        System.IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
