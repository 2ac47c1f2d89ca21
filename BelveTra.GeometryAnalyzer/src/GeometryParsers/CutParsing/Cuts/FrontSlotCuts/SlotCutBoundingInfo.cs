/*
 * Holds the bounds of one slot cut: start and end points, a center line, four corner curves, the
 * four bounding curves at each end, six planes, three direction vectors, and the intersection data
 * and provider arguments they go with. Every member is a settable property with no checks, so the
 * code that fills an instance decides which members are set. The two curve-list properties build a
 * new four-element list on every read, in the order bottom, top, left, right.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
    public class SlotCutBoundingInfo
    {
        public XYZ StartP { get; set; }

        public XYZ EndP { get; set; }
        public Curve CenterLine { get; set; }

        public CutSideBoundingInfo StartBoundingLines { get; set; }
        public Curve TopLeft { get; set; }
        public Curve TopRight { get; set; }
        public Curve BottomLeft { get; set; }
        public Curve BottomRight { get; set; }
        public CutSideBoundingInfo EndBoundingLines { get; set; }
        /// <summary>
        /// Throws NullReferenceException when StartBoundingLines is null, and unset curves come
        /// back as null entries; CurvesOnEnd does the same with EndBoundingLines.
        /// </summary>
        public List<Curve> CurvesOnStart { get { 
                return new List<Curve>() 
                {
                    StartBoundingLines.Bottom,
                    StartBoundingLines.Top,
                    StartBoundingLines.Left,
                    StartBoundingLines.Right
                }; } }
        public List<Curve> CurvesOnEnd { get {                 
                return new List<Curve>() 
                {
                    EndBoundingLines.Bottom,
                    EndBoundingLines.Top,
                    EndBoundingLines.Left,
                    EndBoundingLines.Right
                }; } }

        public Plane StartPlane { get; set; }
        public Plane EndPlane { get; set; }
        public Plane BottomPlane { get; set; }
        public Plane TopPlane { get; set; }
        public Plane LeftPlane { get; set; }
        public Plane RightPlane { get; set; }

        public SlotCutFacePlaneIntersectionsInfo FacesPlanesInterectiosnInfo { get; set; }
        public XYZ CutDirToEndSidePlane { get; set; }
        public XYZ CutDirToRightSidePlane { get; set; }
        public XYZ CutDirToCutPositionPlane { get; set; }
        public SlotBoundingProviderArgs SlotBoundigMainInfo { get; set; }
    }

    /// <summary>
    /// Four curves bounding one end of a slot cut, read in a fixed order by CurvesOnStart and
    /// CurvesOnEnd.
    /// </summary>
    public class CutSideBoundingInfo
    {
        public Curve Bottom { get; set; }
        public Curve Top { get; set; }
        public Curve Left { get; set; }
        public Curve Right { get; set; }
    }
}
