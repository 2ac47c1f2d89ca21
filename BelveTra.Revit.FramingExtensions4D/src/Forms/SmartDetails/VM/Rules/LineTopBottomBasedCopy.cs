/*
 * Defines a line-based copy rule and three variants of it. All four preset the same rule name,
 * tree node index, localized base image and X axis placement, at the bottom and rotated 90
 * degrees. They differ only in the selected tab index, 0 through 3.
 */
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// These attributes let XmlSerializer write and read the three variants wherever the declared
    /// type is LineTopBottomBasedCopy.
    /// </summary>
    [XmlInclude(typeof(LineTopBottomBasedCopy2))]
    [XmlInclude(typeof(LineTopBottomBasedCopy3))]
    [XmlInclude(typeof(LineTopBottomBasedCopy4))]
    public class LineTopBottomBasedCopy : LineBasedRule
    {
        public LineTopBottomBasedCopy()
        {
            SelectedTreeNodeIndex = 0x8;
            SelectedTabIndex = 0x0;
            RuleName = nameof(LineTopBottomBasedCopy);
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBotPerpFaces_Tab1_2D_X.png");
            // XAxis comes from the base rule and must already exist when this constructor runs.
            XAxis.Location = Location.Bottom;
            XAxis.IsRotated90Degrees = true;
        }
    }

    public class LineTopBottomBasedCopy2 : LineTopBottomBasedCopy
    {
        /// <summary>
        /// The base constructor runs first with the same settings, so only SelectedTabIndex ends up
        /// different.
        /// </summary>
        public LineTopBottomBasedCopy2()
        {
            SelectedTreeNodeIndex = 0x8;
            SelectedTabIndex = 0x1;
            // RuleName keeps the base class name, so all four variants report the same rule name.
            RuleName = nameof(LineTopBottomBasedCopy);
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBotPerpFaces_Tab1_2D_X.png");
            XAxis.Location = Location.Bottom;
            XAxis.IsRotated90Degrees = true;
        }
    }

    public class LineTopBottomBasedCopy3 : LineTopBottomBasedCopy
    {
        public LineTopBottomBasedCopy3()
        {
            SelectedTreeNodeIndex = 0x8;
            SelectedTabIndex = 0x2;
            RuleName = nameof(LineTopBottomBasedCopy);
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBotPerpFaces_Tab1_2D_X.png");
            XAxis.Location = Location.Bottom;
            XAxis.IsRotated90Degrees = true;
        }
    }

    public class LineTopBottomBasedCopy4 : LineTopBottomBasedCopy
    {
        public LineTopBottomBasedCopy4()
        {
            SelectedTreeNodeIndex = 0x8;
            SelectedTabIndex = 0x3;
            RuleName = nameof(LineTopBottomBasedCopy);
            BaseImage = LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBotPerpFaces_Tab1_2D_X.png");
            XAxis.Location = Location.Bottom;
            XAxis.IsRotated90Degrees = true;
        }
    }
}
