/*
 * Defines the line-based end-faces rule and three variants that differ only in SelectedTabIndex, 1
 * to 3. All of them use tree node 1, the same rule name and base image, and an X axis at Start.
 * The XmlInclude attributes let XmlSerializer read and write any variant where a LineEndFaces is
 * declared.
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
    [XmlInclude(typeof(LineEndFaces2))]

    [XmlInclude(typeof(LineEndFaces3))]

    [XmlInclude(typeof(LineEndFaces4))]
    public class LineEndFaces : LineBasedRule
    {
        public LineEndFaces()
        {
            // The base rule is tab 0 of tree node 1.
            SelectedTreeNodeIndex = 1;
            SelectedTabIndex = 0;
            RuleName = "LineEndFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedEndFacesTree_Tab1_2D_X.png");

            XAxis.Location = Location.Start;
        }
    }
    public class LineEndFaces2 : LineEndFaces
    {
        public LineEndFaces2() : base()
        {
            // base() already assigns these same values, so the repeated assignments change nothing
            // except the tab index, which is 1 here.
            SelectedTreeNodeIndex = 1;
            SelectedTabIndex = 1;
            RuleName = "LineEndFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedEndFacesTree_Tab1_2D_X.png");

            XAxis.Location = Location.Start;
        }
    }

    public class LineEndFaces3 : LineEndFaces
    {
        public LineEndFaces3() : base()
        {
            // Identical to the base setup except that it uses tab 2.
            SelectedTreeNodeIndex = 1;
            SelectedTabIndex = 2;
            RuleName = "LineEndFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedEndFacesTree_Tab1_2D_X.png");

            XAxis.Location = Location.Start;
        }
    }

    public class LineEndFaces4 : LineEndFaces
    {
        public LineEndFaces4() : base()
        {
            // Identical to the base setup except that it uses tab 3.
            SelectedTreeNodeIndex = 1;
            SelectedTabIndex = 3;
            RuleName = "LineEndFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedEndFacesTree_Tab1_2D_X.png");

            XAxis.Location = Location.Start;
        }
    }

}
