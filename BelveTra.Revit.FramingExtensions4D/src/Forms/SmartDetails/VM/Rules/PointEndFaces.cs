/*
 * Sets the defaults of the point-based end faces rule: tree node 5, the first tab, its rule name,
 * a localized preview image and an X axis placed at the start.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Rule of the point-based end faces node (tree node 5).
    /// </summary>
    public class PointEndFaces : PointBasedRule
    {
        public PointEndFaces()
        {
            SelectedTreeNodeIndex = 5;
            SelectedTabIndex = 0;
            RuleName = "PointEndFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("PointEndFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Start;
        }
    }
}
