using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    /// A cripple member to place: its joint item, the line it is inserted on and the flange depths
    /// of the members at its two ends.
    /// </summary>
    public class AnalyzedCustomJoinItemWithLine
    {
        public CustomJoinItemAnalyzed Item { get; }
        public Line InsertLine { get; }
        public double BottomFlange { get; }
        public double TopFlange { get; }

        public double LineLength => InsertLine?.Length ?? 0;

        public AnalyzedCustomJoinItemWithLine(CustomJoinItemAnalyzed item, Line insertLine, double bottomFlange, double topFlange)
        {
            Item = item;
            InsertLine = insertLine;
            BottomFlange = bottomFlange;
            TopFlange = topFlange;
        }
    }
}
