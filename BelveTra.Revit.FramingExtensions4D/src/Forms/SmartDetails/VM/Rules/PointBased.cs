using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Rule of the point-based top/bottom node (tree node 6) and of its split variant.
    /// </summary>
    public class PointBased : PointBasedRule
    {
        public PointBased()
        {
            SelectedTreeNodeIndex = 6;
            SelectedTabIndex = 0;
            RuleName = "PointBased";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("PointTopBottomFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Bottom;
        }
    }
}
