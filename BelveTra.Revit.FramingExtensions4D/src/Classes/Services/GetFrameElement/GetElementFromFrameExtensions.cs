/*
 * Collects one side's beams from a frame, left or right, by walking each matching vertical segment
 * group's segments and flattening the beams each segment returns.
 */
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement
{
    public static class GetElementFromFrameExtensions
    {
        public static IEnumerable<FamilyInstance> GetLeftStuds(this TotalFrame frame, Document doc)
        {
            return frame.GetStudsBySide(doc, FrameSide.Left);
        }

        public static IEnumerable<FamilyInstance> GetRightStuds(this TotalFrame frame, Document doc)
        {
            return frame.GetStudsBySide(doc, FrameSide.Right);
        }
        private static IEnumerable<FamilyInstance> GetStudsBySide(this TotalFrame frame, Document doc, FrameSide frameSide)
        {
            // A null frame, group list, group segment list, segment or segment result gives an
            // empty sequence instead of throwing. The group filter runs at once, but GetAllBeams
            // is called on doc only when the result is enumerated.
            return frame?.VerticalSegmentGroups?.FindAll(x => x.Side == frameSide)?.
                SelectMany(gr =>
                {
                    return gr.Segments?.SelectMany(seg => seg?.GetAllBeams(doc) ?? Enumerable.Empty<FamilyInstance>())
                        ?? Enumerable.Empty<FamilyInstance>();
                }) ?? Enumerable.Empty<FamilyInstance>();
        }
    }
}
