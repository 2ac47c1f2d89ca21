/*
 * Defines the line-based vertical side-faces rule and three variants that differ only in
 * SelectedTabIndex, 1 to 3. All of them use tree node 3, the same rule name and base image, and an
 * X axis placed at Left. The XmlInclude attributes let XmlSerializer read and write any variant
 * where a LineVerticalSideFaces is declared.
 */
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// XmlSerializer handles only the derived types listed here, so any new variant must be added
    /// to this list.
    /// </summary>
    [XmlInclude(typeof(LineVerticalSideFaces2))]

    [XmlInclude(typeof(LineVerticalSideFaces3))]

    [XmlInclude(typeof(LineVerticalSideFaces4))]
    public class LineVerticalSideFaces : LineBasedRule
    {
        public LineVerticalSideFaces()
        {
            // The base rule is tab 0 of tree node 3.
            SelectedTreeNodeIndex = 3;
            SelectedTabIndex = 0;
            RuleName = "LineVerticalSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedVerticalSideFaces_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }
    public class LineVerticalSideFaces2 : LineVerticalSideFaces
    {
        public LineVerticalSideFaces2() : base()
        {
            // base() already assigns these same values, so the repeated assignments change nothing
            // except the tab index, which is 1 here.
            SelectedTreeNodeIndex = 3;
            SelectedTabIndex = 1;
            RuleName = "LineVerticalSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedVerticalSideFaces_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }

    public class LineVerticalSideFaces3 : LineVerticalSideFaces
    {
        public LineVerticalSideFaces3() : base()
        {
            // Identical to the base setup except that it uses tab 2.
            SelectedTreeNodeIndex = 3;
            SelectedTabIndex = 2;
            RuleName = "LineVerticalSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedVerticalSideFaces_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }

    public class LineVerticalSideFaces4 : LineVerticalSideFaces
    {
        public LineVerticalSideFaces4() : base()
        {
            // Identical to the base setup except that it uses tab 3.
            SelectedTreeNodeIndex = 3;
            SelectedTabIndex = 3;
            RuleName = "LineVerticalSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedVerticalSideFaces_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }

}
