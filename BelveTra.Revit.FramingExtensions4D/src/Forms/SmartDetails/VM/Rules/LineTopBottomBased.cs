/*
 * Sets the defaults of the line-based top and bottom faces rule: tree node 2, the first tab, its
 * rule name, a localized preview image and an X axis placed at the bottom.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Rule of the line-based top/bottom faces node (tree node 2).
    /// </summary>
    public class LineTopBottomBased : LineBasedRule
    {
        public LineTopBottomBased()
        {
            SelectedTreeNodeIndex = 2;
            SelectedTabIndex = 0;
            RuleName = "LineTopBottomBased";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBottomFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Bottom;
        }
    }
}
