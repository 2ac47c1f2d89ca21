/*
 * Creates the fourth-priority tab for line-based end faces. After the base constructor runs, it
 * overrides the tag, a numbered label and the inner image with the end-faces picture used by the
 * whole family.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
	public class LineEndFacesTab4 : MouseMoveChangeImageTabBase
	{
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		public LineEndFacesTab4() : base()
		{
			TAG = "LineEndFacesTab4";
			// A lookup result of "Detail Priority" gives the label "Detail Priority 4"; only the
			// lookup part can vary by language.
			DisplayName = Ac.Mui.Localization.GetString("labelDetailPriority", "Detail Priority") + " 4";

			// The file name is identical to the other end-faces tabs, so this tab shows the same
			// picture.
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
