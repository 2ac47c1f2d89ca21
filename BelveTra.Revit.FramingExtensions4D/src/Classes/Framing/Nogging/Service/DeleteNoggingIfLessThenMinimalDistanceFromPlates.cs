/*
 * Checks whether a nogging comes too near the frame's plates. The frame's top and bottom plate
 * beams are collected once, when the object is built, with null entries dropped. Each check then
 * tests the nogging's outline-based box against those plates.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service
{
    /// <summary>
    /// Finds the noggings that come too near the frame's top or bottom plates: those whose box
    /// meets a plate's box.
    /// </summary>
    public class DeleteNoggingIfLessThenMinimalDistanceFromPlates
    {
        private readonly List<FamilyInstance> _plates;

        public DeleteNoggingIfLessThenMinimalDistanceFromPlates(TotalFrame frame, FramingHost frameHost)
        {
            var doc = frameHost.Document;
            _plates = frame.GetAllTopPlateBeams(doc).Concat(frame.GetAllBottomPlateBeams(doc)).Where(x => x != null).ToList();
        }

        public bool IsNoggingIntersectingPlate(FamilyInstance nogging)
        {
            // A null nogging, or one without an outline, counts as not meeting any plate.
            var outline = nogging?.GetOutline();
            if (outline == null) return false;
            var filter = new BoundingBoxIntersectsFilter(outline);
            // A plate with the nogging's own Id is skipped.
            return _plates.Any(x => x.Id != nogging.Id && filter.PassesFilter(x));
        }
    }
}
