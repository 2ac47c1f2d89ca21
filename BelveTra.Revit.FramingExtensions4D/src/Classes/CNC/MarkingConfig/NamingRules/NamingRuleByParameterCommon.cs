/*
 * Extends the parameter naming rule with settings for marking and position printing. These cover
 * whether members and their positions are marked or printed, and which layout side marks and
 * projected positions use, with sides defaulting to Outer. They also include options for rotated
 * and cut-end elements, side arrows and moving overlapping marks. The class holds these settings
 * only and adds no behaviour.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules
{
    public class NamingRuleByParameterCommon : NamingRuleByParameter
    {
        /// <summary>
        /// Member marking and position printing, including rotated and cut-end elements, are on by
        /// default. Position marking and all projection options are off by default.
        /// </summary>
        public bool MarkMembers { get; set; } = true;
        public bool MarkPositionMembers { get; set; }
        private bool _enableMarkPositionMembers = true;
        /// <summary>
        /// The getter returns true whatever was assigned. The setter only stores the value in
        /// _enableMarkPositionMembers.
        /// </summary>
        public bool EnableMarkPositionMembers { get { return true; } set { _enableMarkPositionMembers = value; } }

        public bool PrintMembersPositions { get; set; } = true;

        public bool IncludeRotatedPrintElementPositions { get; set; } = true;
        public bool IncludeWithCutEndsPrintElementPositions { get; set; } = true;
        public bool PrintMembersPositionsProjectedToSide { get; set; }
        public bool ProjectMembersLeftSidePositionsToSide { get; set; }
        public bool ProjectMembersRightSidePositionsToSide { get; set; }

        /// <summary>
        /// Target sides for projected member positions. There is one general setting and one each
        /// for the left and right sides, all starting at Outer.
        /// </summary>
        private LayoutMarkingSideEnum _membersPositionsProjectedToSide = LayoutMarkingSideEnum.Outer;
        private LayoutMarkingSideEnum _membersLeftPositionsProjectedToSide = LayoutMarkingSideEnum.Outer;
        private LayoutMarkingSideEnum _membersRightPositionsProjectedToSide = LayoutMarkingSideEnum.Outer;

        public LayoutMarkingSideEnum MembersPositionsProjectedToSide
        {
            get { return _membersPositionsProjectedToSide; }
            set { _membersPositionsProjectedToSide = value; }
        }

        public LayoutMarkingSideEnum MembersLeftPositionsProjectedToSide
        {
            get { return _membersLeftPositionsProjectedToSide; }
            set { _membersLeftPositionsProjectedToSide = value; }
        }

        public LayoutMarkingSideEnum MembersRightPositionsProjectedToSide
        {
            get { return _membersRightPositionsProjectedToSide; }
            set { _membersRightPositionsProjectedToSide = value; }
        }

        /// <summary>
        /// Sides for member marks and position marks, both starting at Outer.
        /// </summary>
        private LayoutMarkingSideEnum _markingSide = LayoutMarkingSideEnum.Outer;
        private LayoutMarkingSideEnum _markPositionSide = LayoutMarkingSideEnum.Outer;

        public LayoutMarkingSideEnum MarkingSide
        {
            get { return _markingSide; }
            set { _markingSide = value; }
        }
        public LayoutMarkingSideEnum MarkPositionSide
        {
            get { return _markPositionSide; }
            set { _markPositionSide = value; }
        }
        public bool PrintSidePositionArrows { get; set; }
        public bool MoveOverlappingPositionMarks { get; set; }
        
        /// <summary>
        /// Side choices offered for projection, Outer and Inner. The list is excluded from XML, so
        /// a loaded instance keeps these two defaults.
        /// </summary>
        private List<LayoutMarkingSideEnum> _projectionSides = new List<LayoutMarkingSideEnum>() { LayoutMarkingSideEnum.Outer, LayoutMarkingSideEnum.Inner };
        [System.Xml.Serialization.XmlIgnore]
        public List<LayoutMarkingSideEnum> ProjectionSides
        {
            get { return _projectionSides; }
            set { _projectionSides = value; }
        }

    }
}
