/*
 * Derives the planes and in-view lines that bound a parsed beam's measurement in a given view.
 * Provide finds the beam side plane facing the view and asks the parsed beam for the side planes
 * that flank it. SortBoundingPlanesByView then orders the beam's end planes and those side planes
 * into left, right, bottom and top along the view axes. Each sorted plane is intersected with the
 * view plane to give a boundary line. Any missing piece, or any exception, yields null.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.MeasurementsBoundigs;
using BelveTra.Utilities.GenericUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.MeasurementBoundings
{
    public class MeasurementBoundingInfoByParsedBeamAndViewProvider : IValueProvider<IMeasurementBoundingLinesArgs, MeasurementBoundingInfo>
    {
        private DocumentContainer _docH;
        public MeasurementBoundingInfoByParsedBeamAndViewProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public MeasurementBoundingInfo Provide(IMeasurementBoundingLinesArgs item)
        {
            MeasurementBoundingInfo info = null;
            try
            {
                // Any other implementation of the argument interface gets null.
                if (item is ParsedBeamMeasurementBoundingLinesArgs args)
                {
                    View view = item.V;

                    var bp = args.B.BP;

                    // Normals are compared in either sense with a tolerance of 0.0001, so a side
                    // plane facing away from the viewer also matches. If none matches, the result
                    // is null.
                    Plane beamFacingPlane = bp.SidePlanes.Find(sp => VectorUtils.IsVectorsEqualAnySideByPointCompare(sp.Normal, view.ViewDirection, 0.0001));
                    if (beamFacingPlane != null)
                    {
                        var vUp = view.UpDirection;
                        var vR = view.RightDirection;

                        Plane leftP = null;
                        Plane rightP = null;
                        // The parsed beam fills both planes through the ref arguments; both must
                        // be found to continue.
                        bp.FindLeftRightSidePlanesForCutPossition(beamFacingPlane, ref leftP, ref rightP);

                        if (leftP != null && rightP != null)
                        {
                            // The beam's end planes (Left, Right) are passed as the first pair and
                            // the flanking side planes as the second. The sort decides which pair
                            // runs horizontally in the view.
                            var sortedSidePlanes = SortBoundingPlanesByView(view, beamFacingPlane, bp.Left, bp.Right, leftP, rightP);
                            if (sortedSidePlanes != null)
                            {
                                // This plane runs through the view origin, normal to the view
                                // direction. Each boundary line is where a sorted plane cuts it.
                                var viewplane = PlaneUtils.NewPlane(view.ViewDirection, view.Origin);

                                var leftL = IntersectionUtils.PlanePlaneIntersection(sortedSidePlanes.Left, viewplane);
                                var rightL = IntersectionUtils.PlanePlaneIntersection(sortedSidePlanes.Right, viewplane);

                                var btmL = IntersectionUtils.PlanePlaneIntersection(sortedSidePlanes.Bottom, viewplane);
                                var topL = IntersectionUtils.PlanePlaneIntersection(sortedSidePlanes.Top, viewplane);

                                // A plane parallel to the view plane has no intersection line, so
                                // that case leaves info null.
                                if (leftL != null && rightL != null && btmL != null && topL != null)
                                {
                                    info = new MeasurementBoundingInfo()
                                    {
                                        Planes = sortedSidePlanes,
                                        Lines = new MeasurementBoundingLines()
                                        {
                                            Left = leftL,
                                            Right = rightL,
                                            Bottom = btmL,
                                            Top = topL
                                        }
                                    };
                                } // end (leftL != null && rightL != null && btmL != null && topL != null)
                            } // end if (sortedSidePlanes != null)
                        } // end if(leftP != null && rightP != null)
                    } // end beamFacingPlane != null
                } // end item is ParsedBeamMeasurementBoundingLinesArgs

            }
            catch { }
           // null covers a wrong argument type, a missing plane, a failed intersection and any
           // exception thrown inside the try.
           return info;
        }

        /// <summary>
        /// Returns null unless both axis lines hit all four planes.
        /// </summary>
        private MeasurementBoundingPlanes SortBoundingPlanesByView(View view, Plane beamFacingPlane, Plane leftP, Plane rightP, Plane bottomP,Plane topP)
        {
            MeasurementBoundingPlanes ret = null;


            // These are unbounded lines through the view origin, used as horizontal and vertical
            // measuring axes.
            Line viewRight = LineUtils.NewLineUnbound(view.Origin, view.RightDirection);
            Line viewUp = LineUtils.NewLineUnbound(view.Origin, view.UpDirection);

            // When the Right end plane faces along the view's up direction, the axes are swapped.
            // The end planes are then ordered vertically and the side planes horizontally.
            if (VectorUtils.IsVectorsEqualAnySideByPointCompare(view.UpDirection, rightP.Normal, 0.0001))
            {
                SwapUtills.Swap(ref viewRight, ref viewUp);
            }

            // An axis line parallel to a plane gives no point, which makes the method return null.
            var leftIntesectionP = IntersectionUtils.CurvePlaneIntersection(viewRight, leftP, true);
            var rightInterSectionP = IntersectionUtils.CurvePlaneIntersection(viewRight, rightP, true);

            var bottomIntersectionP = IntersectionUtils.CurvePlaneIntersection(viewUp, bottomP, true);
            var topIntersectionP = IntersectionUtils.CurvePlaneIntersection(viewUp, topP, true);

            if (leftIntesectionP != null && rightInterSectionP != null && bottomIntersectionP != null && topIntersectionP != null)
            {
                // The two points are ordered with XYZ_ByDirectionComparer on the axis direction.
                // Whichever sorts first becomes Left (or Bottom below), regardless of which
                // argument it came from.
                var vXlist = new List<Tuple<XYZ, Plane>>() { Tuple.Create(leftIntesectionP, leftP), Tuple.Create(rightInterSectionP, rightP) }
                .OrderBy(x => x.Item1, new XYZ_ByDirectionComparer(viewRight.Direction))
                .ToList();

                var vYlist = new List<Tuple<XYZ, Plane>>() { Tuple.Create(bottomIntersectionP, bottomP), Tuple.Create(topIntersectionP, topP) }
   .OrderBy(x => x.Item1, new XYZ_ByDirectionComparer(viewUp.Direction))
   .ToList();

                // ViewPlane holds the beam face that faces the view, not the plane through the
                // view origin.
                ret = new MeasurementBoundingPlanes() { ViewPlane= beamFacingPlane, Left = vXlist[0].Item2, Right = vXlist[1].Item2, Bottom = vYlist[0].Item2, Top = vYlist[1].Item2 };
            }

            return ret;
        }
    }




}
