/*
 * Sets the defaults of the point-based side faces rule: tree node 4, the first tab, its rule name,
 * a localized preview image and an X axis placed on the left.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Rule of the point-based side faces node (tree node 4).
    /// </summary>
    public class PointSideFaces : PointBasedRule
    {
        public PointSideFaces()
        {
            SelectedTreeNodeIndex = 4;
            SelectedTabIndex = 0;
            RuleName = "PointSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("PointSideFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }
}
