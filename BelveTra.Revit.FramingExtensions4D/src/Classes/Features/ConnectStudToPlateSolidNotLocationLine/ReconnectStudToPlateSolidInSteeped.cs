/*
 * Shortens wall-frame studs so they end at the solid geometry of stepped bottom and top plates.
 * Reconnect first pairs each plate segment that has a connected element with that element's
 * solid-based location curve, projected onto the frame's datum plane. For each stud beam it then
 * finds the highest bottom plate and the lowest top plate it crosses, skipping the plates the stud
 * segment already belongs to. It trims the stud's location line to a plane through each crossing
 * point, bottom first and then top.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Features.ConnectStudToPlateSolidNotLocationLine
{
    public class ReconnectStudToPlateSolidInSteeped
    {
        #region Private Fields

        /// <summary>
        /// Supplies the frame, host document, datum plane and frame vectors used for every
        /// projection, ordering and cut plane here.
        /// </summary>
        private readonly WallFramingManager _frameManager;

        #endregion Private Fields

        #region Public Constructors

        public ReconnectStudToPlateSolidInSteeped(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Does nothing unless the ReintersectStudsWithPlatesSolids tool setting is on. Plate
        /// curves are collected once, before the loop, and shared by all studs.
        /// </summary>
        public void Reconnect()
        {
            // Any exception ends the whole pass without a report, and trims already written to
            // earlier studs are not undone here.
            try
            {
                if (_frameManager.Frame.CommonWallFrameInfo.ToolsSettings.ReintersectStudsWithPlatesSolids)
                {
                    var solidLengthenedBottomSegments = GetSolidLengthenedSegments(_frameManager.Frame.GetBottomPlateSegments(true));
                    var solidLengthenedTopSegments = GetSolidLengthenedSegments(_frameManager.Frame.GetTopPlateSegments());
                    
                    foreach (var studSegment in _frameManager.Frame.GetStudSegments(false))
                    {
                        foreach (var studBeam in studSegment.GetAllBeams(_frameManager.FrameHost.Document))
                        {
                            
                            Line studLcLine = studBeam.GetLocationCurveLine();
                            // Projecting onto the datum plane puts the stud axis in the same plane
                            // as the plate curves, so crossings are sought between coplanar
                            // curves.
                            Line studLcLineOnFramePlane = _frameManager.DatumPlane.PushCurveOnPlane(studLcLine, false) as Line;
                            ReconnectStudToPlateSolidInSteeped.IntersectionAndLengthenedSegment higherIntersection = GetHigherIntersectedBottomPlate(solidLengthenedBottomSegments, studLcLineOnFramePlane, studSegment, studBeam, studLcLineOnFramePlane);
                            if (higherIntersection != null)
                            {
                                // The normal is perpendicular to both the plate's profile
                                // direction and the frame normal. The bottom case negates it and
                                // the top case does not, so the two cut planes face opposite ways.
                                Plane plane = Plane.CreateByNormalAndOrigin(higherIntersection.SolidLengthenedSegment.PlateSegment.ProfileCurve.GetVector().CrossProduct(_frameManager.FrameHost.Fv.Normal).Negate(), higherIntersection.Intersection);
                                Trim(studLcLine, plane, studBeam);
                            }
                            // The top-plate check uses the original line, not the one trimmed by
                            // the bottom plate above. The trim itself starts from the stud's current
                            // location line, so a bottom trim is kept.
                            ReconnectStudToPlateSolidInSteeped.IntersectionAndLengthenedSegment lowerIntersection = GetLowerIntersectedTopPlate(solidLengthenedTopSegments, studLcLineOnFramePlane, studSegment, studBeam, studLcLineOnFramePlane);
                            if (lowerIntersection != null)
                            {
                                Plane plane1 = Plane.CreateByNormalAndOrigin(lowerIntersection.SolidLengthenedSegment.PlateSegment.ProfileCurve.GetVector().CrossProduct(_frameManager.FrameHost.Fv.Normal), lowerIntersection.Intersection);

                                Trim(studBeam.GetLocationCurveLine(), plane1, studBeam);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Writes the location curve only when the trimmed line differs from the input beyond the
        /// 0.0001 tolerance, so a stud that already ends at the plane is left untouched.
        /// </summary>
        private static void Trim(Line beamLcLine, Plane reconnectToPlane, FamilyInstance studBeam)
        {
            Line newLine = beamLcLine.TrimLineToPlane(reconnectToPlane, true);
            if (!beamLcLine.IsCurvesEqual(newLine, 0.0001))
            {
                studBeam.SetLocationCurveCurveIfCurvesDiffers(newLine);
            }
        }

        /// <summary>
        /// Returns the lowest top plate the stud crosses, or null if none does. The comparer is
        /// given the downward direction, so LastOrDefault takes the point furthest down. For
        /// example, crossings at heights 3.0 and 2.4 sort as 3.0 then 2.4, and 2.4 is chosen. The
        /// stud's own top plate, matched by TopUID, is excluded.
        /// </summary>
        private IntersectionAndLengthenedSegment GetLowerIntersectedTopPlate(List<SegmentCustomBlockAndConnectedElement> solidLengthenedTopSegments, Line beamLcLineOnFramePlane, VerticalFrameSegment studSegment, FamilyInstance studBeam, Line studLcLine)
        {
            Line facingLine;
            Line cutOffsetLine;
            // Facing and cut-offset lines come from the stud's symbol and facing orientation. They
            // let a plate that misses the stud axis but crosses the stud's outline still count.
            studBeam.Symbol.GetFacingAndCutOffsetLines(studBeam.FacingOrientation, studLcLine, out facingLine, out cutOffsetLine);
            // Each line is projected onto the datum plane like the plate curves, and the as cast
            // yields null for any result that is not a Line.
            facingLine = _frameManager.DatumPlane.PushCurveOnPlane(facingLine, false) as Line;
            cutOffsetLine = _frameManager.DatumPlane.PushCurveOnPlane(cutOffsetLine, false) as Line;

            var intersectionAndSegments = solidLengthenedTopSegments
                .Select(x => new IntersectionAndLengthenedSegment(GetIntersection(beamLcLineOnFramePlane, facingLine, cutOffsetLine, x), x))
                .Where(x => x.Intersection != null && x.SolidLengthenedSegment.PlateSegment.UID != studSegment.TopUID)
                .OrderBy(x => x.Intersection, new XYZ_ByDirectionComparer(_frameManager.FrameHost.Fv.BottomToTop.Negate()));

            return intersectionAndSegments.LastOrDefault();
        }

        /// <summary>
        /// Mirrors the top-plate search. Ordering runs bottom to top, so the last element is the
        /// highest crossing, and the stud's own bottom plate, matched by BottomUID, is skipped.
        /// </summary>
        private IntersectionAndLengthenedSegment GetHigherIntersectedBottomPlate(List<SegmentCustomBlockAndConnectedElement> solidLengthenedBottomSegments, Curve beamLcLineOnFramePlane, VerticalFrameSegment studSegment, FamilyInstance studBeam, Line studLcLine)
        {
            Line facingLine;
            Line cutOffsetLine;
            studBeam.Symbol.GetFacingAndCutOffsetLines(studBeam.FacingOrientation, studLcLine, out facingLine, out cutOffsetLine);
            facingLine = _frameManager.DatumPlane.PushCurveOnPlane(facingLine, false) as Line;
            cutOffsetLine = _frameManager.DatumPlane.PushCurveOnPlane(cutOffsetLine, false) as Line;


            var intersectionAndSegments = solidLengthenedBottomSegments
                .Select(x => new IntersectionAndLengthenedSegment(GetIntersection(beamLcLineOnFramePlane, facingLine, cutOffsetLine, x), x))
                .Where(x => x.Intersection != null && x.SolidLengthenedSegment.PlateSegment.UID != studSegment.BottomUID)
                .OrderBy(x => x.Intersection, new XYZ_ByDirectionComparer(_frameManager.FrameHost.Fv.BottomToTop));

            return intersectionAndSegments.LastOrDefault();
        }

        /// <summary>
        /// Tries the stud axis first, then the facing line, then the cut-offset line. It returns
        /// the first crossing with the plate's solid-based curve, or null if none of the three
        /// crosses it.
        /// </summary>
        private static XYZ GetIntersection(Curve beamLcLineOnFramePlane, Curve facingCurve, Curve cutOffsetCurve, SegmentCustomBlockAndConnectedElement x)
        { 
            XYZ intersection = x.SolidLengthenedCurve.GetCurvesIntersectionPoint(beamLcLineOnFramePlane, null);
            if (intersection == null)
                intersection = x.SolidLengthenedCurve.GetCurvesIntersectionPoint(facingCurve, null);
            if (intersection == null)
                intersection = x.SolidLengthenedCurve.GetCurvesIntersectionPoint(cutOffsetCurve, null);
            return intersection;
        }

        /// <summary>
        /// Plate segments whose connected-element lookup yields no element are dropped, so such
        /// plates can never stop a stud. The method is used for both bottom and top plates.
        /// </summary>
        private List<SegmentCustomBlockAndConnectedElement> GetSolidLengthenedSegments(List<ProfileSegment> bottomPlateSegments)
        {
            var solidLengthenedSegments = new List<ReconnectStudToPlateSolidInSteeped.SegmentCustomBlockAndConnectedElement>();
            foreach (var plateSegment in bottomPlateSegments)
            {
                var pointAndElement = ProfileInsertLineCalculator.GetConnectedElement(_frameManager.Frame, _frameManager.FrameHost.Document, plateSegment, StudType.BottomStud);
                if (pointAndElement?.Element != null)
                {
                    // The element's location line is rebuilt from its solid and then projected
                    // onto the datum plane, matching how the stud lines are projected.
                    Curve curve = pointAndElement.Element.GetLocationLineBySolid();
                    curve = _frameManager.DatumPlane.PushCurveOnPlane(curve, false);
                    solidLengthenedSegments.Add(new ReconnectStudToPlateSolidInSteeped.SegmentCustomBlockAndConnectedElement(plateSegment, pointAndElement, curve));
                }
            }

            return solidLengthenedSegments;
        }

        #endregion Private Methods

        #region Public Classes

        /// <summary>
        /// Pairs a crossing point with its plate. Intersection may be null when built, and the
        /// callers filter those out.
        /// </summary>
        public class IntersectionAndLengthenedSegment
        {
            public XYZ Intersection { get; }
            public SegmentCustomBlockAndConnectedElement SolidLengthenedSegment { get; }

            public IntersectionAndLengthenedSegment(XYZ intersection, SegmentCustomBlockAndConnectedElement solidLengthenedSegment)
            {
                Intersection = intersection;
                SolidLengthenedSegment = solidLengthenedSegment;
            }
        }
        /// <summary>
        /// Holds a plate segment, the connected element found for it, and that element's projected
        /// solid-based curve, which is the curve crossings are tested against.
        /// </summary>
        public class SegmentCustomBlockAndConnectedElement
        {
            public ProfileSegment PlateSegment;
            PointAndElement StudConnectedElement;
            public Curve SolidLengthenedCurve;

            public SegmentCustomBlockAndConnectedElement(ProfileSegment plateSegment, PointAndElement studConnectedElement, Curve solidLengthenedCurve)
            {
                this.PlateSegment = plateSegment;
                this.StudConnectedElement = studConnectedElement;
                this.SolidLengthenedCurve = solidLengthenedCurve;
            }
        }
        #endregion Public Classes
    }
}
