using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    /// <summary>
    /// The braces of a frame and the settings new braces and corner braces get.
    /// </summary>
    public class BracingManager
    {
        public BracingInfo BracingSettings { get; set; }
        public BracingInfo CornerBracingSettings { get; set; }
        public List<DiagonalFrameSegment> Braces { get; set; } = new List<DiagonalFrameSegment>();

        public BracingManager()
        {
        }

        public BracingManager(BracingInfo bracingSettings, BracingInfo cornerBracingSettings)
        {
            BracingSettings = bracingSettings;
            CornerBracingSettings = cornerBracingSettings;
        }

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            return Braces.Where(x => x != null).SelectMany(x => x.GetAllBeams(doc)).ToList();
        }

        public DiagonalFrameSegment GetBraceByBeamUid(string uid)
        {
            return Braces.FirstOrDefault(x => x?.ProfileCurve?.IsBeamPresent(uid) == true);
        }

        /// <summary>
        /// Moves both ends of a brace from the corners it spans into the bay: along the brace's
        /// horizontal direction by the horizontal offset and up or down by the vertical offset.
        /// </summary>
        public static void ApplyBraceOffsets(TotalFrame frame, XYZ vector, XYZ vector2DXY,
            BracingPickedPointInfo startInfo, BracingPickedPointInfo endInfo, ref XYZ pointTop, ref XYZ pointBottom,
            Element left, Element top, Element rightTop, Element bottomRight, BracingInfo settings, bool drawFromTopToBottom)
        {
            if (settings == null || pointTop == null || pointBottom == null)
            {
                return;
            }
            XYZ horizontal = vector2DXY != null && vector2DXY.GetLength() > 1e-9 ? vector2DXY.Normalize() : XYZ.Zero;
            XYZ vertical = pointBottom.Z < pointTop.Z ? XYZ.BasisZ.Negate() : XYZ.BasisZ;
            XYZ move = horizontal * settings.HorizontalOffset + vertical * settings.VerticalOffset;
            pointTop = pointTop + move;
            pointBottom = pointBottom - move;
        }

        /// <summary>
        /// A support (knee) brace starts at the corner of the post and the beam it supports: one end
        /// goes along the beam by the horizontal offset, the other down the post by the vertical
        /// offset.
        /// </summary>
        public static void ApplyBraceOffsetsForSupports(TotalFrame frame, XYZ vector, XYZ vector2DXY,
            BracingPickedPointInfo startInfo, BracingPickedPointInfo endInfo, ref XYZ pointTop, ref XYZ pointBottom,
            Curve left, Curve top, Curve rightTop, Curve bottomRight, BracingInfo settings, bool drawFromTopToBottom)
        {
            if (settings == null || pointTop == null)
            {
                return;
            }
            XYZ corner = pointTop;
            pointTop = corner + AwayFrom(corner, top) * settings.HorizontalOffset;
            pointBottom = corner + AwayFrom(corner, left) * settings.VerticalOffset;
        }

        private static XYZ AwayFrom(XYZ corner, Curve curve)
        {
            if (curve == null)
            {
                return XYZ.Zero;
            }
            XYZ p0 = curve.GetEndPoint(0);
            XYZ p1 = curve.GetEndPoint(1);
            XYZ far = p0.DistanceTo(corner) > p1.DistanceTo(corner) ? p0 : p1;
            XYZ dir = far - corner;
            return dir.GetLength() > 1e-9 ? dir.Normalize() : XYZ.Zero;
        }
    }
}
