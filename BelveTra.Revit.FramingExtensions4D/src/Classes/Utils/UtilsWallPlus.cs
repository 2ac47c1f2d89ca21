using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Moving, retyping and turning framing members, and keeping a segment's member slots.
    /// </summary>
    public static class UtilsWallPlus
    {
        /// <summary>
        /// Puts an existing member on a new location curve with the given type; its record in the
        /// segment's framing beams gets the new curve too. Joins at both ends can be disallowed.
        /// </summary>
        /// <summary>
        /// For a framing element held as Element (the cripple updaters): only a family instance
        /// has a location curve to assign; anything else is left as it is.
        /// </summary>
        public static void AssignLocationCurve(this Element beam, Curve curve, FamilySymbol fs = null, FramingBeamsManager framingBeamsManager = null, bool disallowJoins = false)
        {
            if (beam is FamilyInstance familyInstance)
            {
                familyInstance.AssignLocationCurve(curve, fs, framingBeamsManager, disallowJoins);
            }
        }

        public static void AssignLocationCurve(this FamilyInstance beam, Curve curve, FamilySymbol fs = null, FramingBeamsManager framingBeamsManager = null, bool disallowJoins = false)
        {
            if (beam == null || curve == null || !(beam.Location is LocationCurve location)) return;
            if (fs != null && beam.GetTypeId() != fs.Id)
            {
                beam.ChangeTypeId(fs.Id);
            }
            location.Curve = curve;
            if (disallowJoins)
            {
                BeamCreator.DisallowJoins(beam);
            }
            var framingBeam = framingBeamsManager?.Find(beam.UniqueId);
            if (framingBeam != null)
            {
                framingBeam.LocationCurve = new SerializableCurve(curve);
            }
        }

        public static void RemoveAddSegmentFramingBeams(this ProfileSegment segment, int count, Document doc)
        {
            RemoveAddSegmentFramingBeams(segment?.ProfileCurve, count, doc);
        }

        /// <summary>
        /// Makes the number of member slots equal to count: surplus slots lose their members,
        /// missing ones are added empty.
        /// </summary>
        public static void RemoveAddSegmentFramingBeams(ProfileCurve profileCurve, int count, Document doc)
        {
            if (profileCurve?.FramingBeamsMngr == null) return;
            var manager = profileCurve.FramingBeamsMngr;
            if (manager.FramingBeams == null) manager.FramingBeams = new System.Collections.Generic.List<FramingBeam>();
            while (manager.FramingBeams.Count > count)
            {
                manager.FramingBeams[manager.FramingBeams.Count - 1]?.RemoveAll(doc);
                manager.FramingBeams.RemoveAt(manager.FramingBeams.Count - 1);
            }
            while (manager.FramingBeams.Count < count)
            {
                manager.AddEmptyFramingBeam(doc);
            }
        }

        /// <summary>
        /// Turns the member about its own axis so that its facing points along direction (or
        /// against it when exactly one of frame180 and rotate180 is set).
        /// </summary>
        public static void RotateBeamY(bool frame180, Wall wall, FamilyInstance beam, bool rotate180, XYZ direction)
        {
            if (beam == null || direction == null || !(beam.GetLocationCurveCurve() is Line axis)) return;
            var wanted = frame180 ^ rotate180 ? direction.Negate() : direction;
            var angle = beam.FacingOrientation.AngleOnPlaneTo(wanted, axis.Direction);
            if (Math.Abs(angle) > 1e-9 && Math.Abs(angle - 2 * Math.PI) > 1e-9)
            {
                ElementTransformUtils.RotateElement(beam.Document, beam.Id, axis, angle);
            }
        }

        /// <summary>
        /// A steel member's geometry follows its turned position only after regeneration.
        /// </summary>
        public static void RefreshSteelElementRotate(this FamilyInstance beam)
        {
            if (beam != null) DocumentRefreshUtils.RegenerateDocument(beam.Document);
        }

        /// <summary>
        /// The end (0 or 1) of the curve nearest to the point.
        /// </summary>
        public static int GetLocationCurveEndFromPoint(Curve curve, XYZ point)
        {
            return curve.CloserEndToPoint(point);
        }
    }
}
