using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;

namespace BelveTra.Revit.Extentions.MEP
{
    /// <summary>
    /// The direction in which a system tree is walked: along the flow (supply), against it
    /// (return), or both ways.
    /// </summary>
    public class TreeWalkDirection
    {
        public enum Direction
        {
            Supply,
            Return,
            Bidirectional
        }

        public Direction WalkDirection { get; set; }

        public TreeWalkDirection(Direction direction)
        {
            WalkDirection = direction;
        }

        /// <summary>
        /// The text a system type name holds on this side (SystemGlobalParameters); empty for a
        /// walk both ways, which every name contains.
        /// </summary>
        public string GetDirection()
        {
            switch (WalkDirection)
            {
                case Direction.Supply: return SystemGlobalParameters.supplyDirection;
                case Direction.Return: return SystemGlobalParameters.returnDirection;
                default: return string.Empty;
            }
        }

        /// <summary>The connector direction the walk leaves an element by: along the flow on the supply side, against it on the return side.</summary>
        public FlowDirectionType GetFlowOut()
        {
            return WalkDirection == Direction.Return ? FlowDirectionType.In : FlowDirectionType.Out;
        }

        /// <summary>The connector direction the walk enters the next element by.</summary>
        public FlowDirectionType GetFlowIn()
        {
            return WalkDirection == Direction.Return ? FlowDirectionType.Out : FlowDirectionType.In;
        }
    }
}
