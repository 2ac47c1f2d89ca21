/*
 * Holds the join types detected for a part's start and end; each stays ALL unless detection
 * changes it.
 */
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Parts
{
    public class PartEndConnectionBySplitLineResults
    {
        public WallJoinType StartJoinType = WallJoinType.ALL;
        public WallJoinType EndJoinType = WallJoinType.ALL;
    }
}
