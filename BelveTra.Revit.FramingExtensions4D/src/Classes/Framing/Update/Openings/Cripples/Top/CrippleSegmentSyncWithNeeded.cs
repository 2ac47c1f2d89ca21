/*
 * Brings the cripple manager's left segments into line with a freshly calculated set. Sync first
 * trims or extends the manager's list to the calculated count, deleting from the document the
 * beams of any segments it drops. It then rebuilds every slot with CloneWithUID, pairing the
 * calculated segment with the segment already at that index, and stores the list as the left
 * studs' segments.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    public class CrippleSegmentSyncWithNeeded
    {
        private readonly CrippleStudManager _crippleStudManager;
        private readonly ICrippleSegmentsCalculator _calculator;
        private readonly Autodesk.Revit.DB.Document _doc;

        public CrippleSegmentSyncWithNeeded(CrippleStudManager crippleStudManager, ICrippleSegmentsCalculator calculator, Autodesk.Revit.DB.Document doc)
        {
            _crippleStudManager = crippleStudManager;
            _calculator = calculator;
            _doc = doc;
        }

        public void Sync(CripplePlacementData placementData)
        {
            List<VerticalFrameSegment> lastnData = _calculator.Calculate(placementData); 
            List<VerticalFrameSegment> needed = _crippleStudManager.GetLeftSegments();
            
            if (needed.Count > lastnData.Count)
            {
                // Example: with 5 existing and 3 calculated segments, the beams of existing
                // segments 3 and 4 are deleted before those entries are removed; in the reverse
                // case, calculated segments 3 and 4 are appended.
                needed.GetRange(lastnData.Count, needed.Count - lastnData.Count)
                    .ForEach(x => x.RemoveAllBeams(_doc));
                needed.RemoveRange(lastnData.Count, needed.Count - lastnData.Count);

            }
            else if (needed.Count < lastnData.Count)
            {
                needed.AddRange(lastnData.GetRange(needed.Count, lastnData.Count - needed.Count));
            }

            for (int i = 0; i < needed.Count; i++)
            {
                // Appended entries are calculated segments, so for those slots CloneWithUID
                // receives the same segment it is called on.
                needed[i] = lastnData[i].CloneWithUID(needed[i]);
            }

            _crippleStudManager.LeftStuds.Segments = needed;
        }
    }
}
