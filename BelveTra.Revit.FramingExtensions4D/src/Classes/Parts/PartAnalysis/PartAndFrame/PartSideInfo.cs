/*
 * Wraps each curve of one side of a part profile into a PartEdgeInfo tagged with that side's
 * position; a null curve list leaves Edges empty.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    public class PartSideInfo
    {
        public List<PartEdgeInfo> Edges = new List<PartEdgeInfo>();

        public PartSideInfo(List<Curve> bottomCurves, EdgePosition position)
        {
            try
            {
                foreach (var item in bottomCurves)
                {
                    Edges.Add(new PartEdgeInfo(item, position));
                }
            }
            catch
            { }
        }
    }
}
