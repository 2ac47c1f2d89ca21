using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Sizes of the header placed over an opening, measured on its members.
    /// </summary>
    public static class OpeningHeaderExtensions
    {
        /// <summary>
        /// The depth the header's members take up across the header (upwards for a level header);
        /// 0 without members.
        /// </summary>
        public static double GetHeaderHeight(this SharedSegmentAndHeader header, bool getHeaderBraceBeams = true)
        {
            return GetHeight(header?.Header?.GetAllBeams(header.Doc, getHeaderBraceBeams), header?.Fv,
                header?.Header?.GetVectorOfSingleHeaderSegment(header.Fv?.Normal));
        }

        public static double GetTopSupportHeaderHeight(this SharedSegmentAndHeaderSimple topSupportHeader)
        {
            return GetHeight(topSupportHeader?.Header?.GetAllBeams(topSupportHeader.Doc), topSupportHeader?.Fv,
                topSupportHeader?.Header?.GetVectorOfSingleHeaderSegment(topSupportHeader.Fv?.Normal));
        }

        public static double GetBottomOffsetForTopTrimmer(this SharedSegmentAndHeader header, double topOffset, out double bottomFlange)
        {
            return GetBottomOffsetForTopTrimmer(header, topOffset, out bottomFlange, out _);
        }

        /// <summary>
        /// A top trimmer starts on the topmost header member's centre line: at the opening's top
        /// offset plus the header height, less half that member's width (the stud's Bottom Flange,
        /// which the family cuts back by half). The width of the topmost header member and its
        /// index (bottom to top, -1 without members) are handed back.
        /// </summary>
        public static double GetBottomOffsetForTopTrimmer(this SharedSegmentAndHeader header, double topOffset,
            out double lastHeaderElementSideWidth, out int flangeElementIndex, bool recalculateIfNotRotateBySlope = false, bool getHeaderBraceBeams = true)
        {
            List<FamilyInstance> beams = OpeningBeamsByHeight.Get(header?.Header?.GetAllBeams(header.Doc, getHeaderBraceBeams) ?? new List<FamilyInstance>());
            flangeElementIndex = beams.Count - 1;
            lastHeaderElementSideWidth = beams.Any() ? FramingBeamUtils.GetB(beams.Last()) : 0;
            return topOffset + GetHeaderHeight(header, getHeaderBraceBeams) - lastHeaderElementSideWidth / 2;
        }

        /// <summary>
        /// The direction across the header in the frame plane (up for a level header); null when
        /// the header has no segment.
        /// </summary>
        public static XYZ GetVectorOfSingleHeaderSegment(this OpeningHeader header, XYZ normal)
        {
            return GetAcrossVector(header?.TopSegment?.ProfileCurve?.GetVector(), normal);
        }

        internal static XYZ GetAcrossVector(XYZ segmentVector, XYZ normal)
        {
            if (segmentVector == null || normal == null || segmentVector.IsZeroLength())
                return null;

            XYZ across = normal.CrossProduct(segmentVector);
            return across.IsZeroLength() ? null : across.Normalize();
        }

        /// <summary>
        /// Extent of the members along the given direction (the frame's bottom-to-top direction
        /// when none is given): their axes' ends widened by half their width in the frame plane.
        /// </summary>
        internal static double GetHeight(List<FamilyInstance> beams, FrameVectorBase fv, XYZ direction)
        {
            direction = direction ?? fv?.BottomToTop;
            if (beams == null || direction == null)
                return 0;

            double min = double.MaxValue, max = double.MinValue;
            foreach (FamilyInstance beam in beams)
            {
                Curve axis = beam?.GetLocationCurveCurve();
                if (axis == null || !axis.IsBound)
                    continue;

                double halfWidth = FramingBeamUtils.GetB(beam) / 2;
                foreach (XYZ end in new[] { axis.GetEndPoint(0), axis.GetEndPoint(1) })
                {
                    double along = end.DotProduct(direction);
                    min = Math.Min(min, along - halfWidth);
                    max = Math.Max(max, along + halfWidth);
                }
            }
            return max > min ? max - min : 0;
        }
    }
}
