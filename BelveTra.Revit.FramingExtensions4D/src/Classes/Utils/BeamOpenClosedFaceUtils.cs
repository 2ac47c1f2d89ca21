/*
 * Derives beam side directions and offset lines from a Revit beam instance or type. Face normals
 * come from the facing orientation and are negated for the open side. Offsets come from
 * BeamCreator type values and fall back to half the beam width B. The line helpers shift a given
 * centre line along the facing or hand direction, either by those offsets or by fractions of the
 * height H.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class BeamOpenClosedFaceUtils
    {
        /// <summary>
        /// The closed face's normal is taken to be the instance's facing orientation as returned by
        /// FaceUtils.
        /// </summary>
        public static XYZ GetBeamClosedFaceNormal(FamilyInstance beam)
        {
            return FaceUtils.GetFacingOrientation(beam);
        }

        /// <summary>
        /// Any side other than ClosedFace gets the negated vector, so the two possible results for
        /// one beam point in opposite directions.
        /// </summary>
        public static XYZ GetBeamNeededFaceNormal(FamilyInstance beam, InsertLocation side)
        {
            if (side == InsertLocation.ClosedFace)
                return GetBeamClosedFaceNormal(beam);
            else return GetBeamClosedFaceNormal(beam).Negate();
        }

        /// <summary>
        /// Both GetFaseSideOffset overloads read B from the beam and defer to GetFaceSideOffset;
        /// this instance form passes its Symbol on.
        /// </summary>
        public static void GetFaseSideOffset(this FamilyInstance beam, out double faceOffset, out double cutOffset)
        {
            var b = FramingBeamUtils.GetB(beam);
            GetFaceSideOffset(beam.Symbol, b, out faceOffset, out cutOffset);
        }

        public static void GetFaseSideOffset(FamilySymbol beam, out double faceOffset, out double cutOffset)
        {
            var b = FramingBeamUtils.GetB(beam);
            GetFaceSideOffset(beam, b, out faceOffset, out cutOffset);
        }

        public static void GetFaceSideOffset(FamilySymbol fs, double b, out double faceOffset, out double cutOffset)
        {
            faceOffset = BeamCreator.GetFaceOffset(fs);
            cutOffset = BeamCreator.GetCutOffset(fs);

            // A stored offset equal to zero within IsDoublesEqual tolerance counts as unset and
            // becomes half of b; for example, with b = 0.5 and both stored offsets 0, both results
            // become 0.25, while a stored faceOffset of 0.1 is kept.
            if (faceOffset.IsDoublesEqual(0))
            {
                faceOffset = b / 2;
            }

            if (cutOffset.IsDoublesEqual(0))
            {
                cutOffset = b / 2;
            }
        }

        public static void GetFacingAndCutOffsetLines(this FamilySymbol fs, XYZ facingOrientation, Line lc, out Line facingLine, out Line cutOffsetLine)
        {
            double faceOffset, cutOffset;
            GetFaseSideOffset(fs, out faceOffset, out cutOffset);

            // The two lines sit on opposite sides of lc; with offsets 0.25 and 0.3 and a unit
            // facingOrientation, they end up 0.55 apart.
            facingLine = lc.MoveLine(facingOrientation * faceOffset);
            cutOffsetLine = lc.MoveLine(facingOrientation.Negate() * cutOffset);
        }


        /// <summary>
        /// Produces the same first two lines as the list overload below, but returns them through
        /// out parameters.
        /// </summary>
        public static void GetHandOrientationLines(FamilyInstance beam, Line lc, out Line facingLine, out Line cutOffsetLine)
        {
            var h = FramingBeamUtils.GetH(beam);

            // The cross product is perpendicular to both the facing orientation and lc's
            // direction; its length is the product of their lengths times the sine of their angle,
            // and it is zero when they are parallel.
            var handOrientation = beam.FacingOrientation.CrossProduct(lc.Direction);

            facingLine = lc.MoveLine(handOrientation * h / 2);
            cutOffsetLine = lc.MoveLine(handOrientation.Negate() * h / 2);
        }

        public static List<Line> GetHandOrientationLines(FamilyInstance beam, Line lc)
        {
            var h = FramingBeamUtils.GetH(beam);

            var handOrientation = beam.FacingOrientation.CrossProduct(lc.Direction);

            var facingLine = lc.MoveLine(handOrientation * h / 2);
            var cutOffsetLine = lc.MoveLine(handOrientation.Negate() * h / 2);

            // The list holds eight lines offset from lc by ±h/2, ±h/4, ±h/8 and ±3h/8 in that
            // order; with h = 1 the offsets are 0.5, -0.5, 0.25, -0.25, 0.125, -0.125, 0.375 and
            // -0.375. lc itself is not included.
            return new List<Line>() { facingLine,
                cutOffsetLine,
                lc.MoveLine(handOrientation * h / 4),
                   lc.MoveLine(handOrientation.Negate() * h / 4),
                   lc.MoveLine(handOrientation * h / 8),
                   lc.MoveLine(handOrientation.Negate() * h / 8),
                   lc.MoveLine(handOrientation * h / 8 * 3),
                   lc.MoveLine(handOrientation.Negate() * h / 8 * 3),

            };
        }
    }
}
