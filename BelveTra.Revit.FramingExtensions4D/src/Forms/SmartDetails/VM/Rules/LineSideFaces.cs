/*
 * Defines a line-based side-faces rule and three subclasses that differ only in SelectedTabIndex,
 * from 0 to 3, while sharing the tree node, rule name, image and X axis location. Each subclass
 * constructor runs the base constructor and then assigns the same values again. A change to the
 * shared values must therefore be made in all four constructors, or the subclasses will overwrite
 * it.
 */
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle the numbered subclasses wherever a LineSideFaces is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(LineSideFaces2))]

    [XmlInclude(typeof(LineSideFaces3))]

    [XmlInclude(typeof(LineSideFaces4))]
    public class LineSideFaces : LineBasedRule
    {
        /// <summary>
        /// Tree node 0, tab 0, with the X axis at Left.
        /// </summary>
        public LineSideFaces()
        {
            SelectedTreeNodeIndex = 0;
            SelectedTabIndex = 0;
            RuleName = "LineSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedSideFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }

    /// <summary>
    /// RuleName stays LineSideFaces here, so the name cannot tell the variants apart; only the
    /// runtime type and SelectedTabIndex do.
    /// </summary>
    public class LineSideFaces2 : LineSideFaces
    {
        /// <summary>
        /// Repeats the base values; only SelectedTabIndex differs.
        /// </summary>
        public LineSideFaces2() : base()
        {
            SelectedTreeNodeIndex = 0;
            // This overwrites the 0 set by the base constructor; LineSideFaces3 and LineSideFaces4
            // use 2 and 3 in the same way.
            SelectedTabIndex = 1;
            RuleName = "LineSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedSideFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }

    public class LineSideFaces3 : LineSideFaces
    {
        public LineSideFaces3() : base()
        {
            SelectedTreeNodeIndex = 0;
            SelectedTabIndex = 2;
            RuleName = "LineSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedSideFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }

    public class LineSideFaces4 : LineSideFaces
    {
        public LineSideFaces4() : base()
        {
            SelectedTreeNodeIndex = 0;
            SelectedTabIndex = 3;
            RuleName = "LineSideFaces";
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedSideFacesTree_Tab1_2D_X.png");
            XAxis.Location = Location.Left;
        }
    }
}
