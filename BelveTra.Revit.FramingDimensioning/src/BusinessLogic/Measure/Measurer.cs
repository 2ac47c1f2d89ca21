/*
 * Turns element faces and grouped measurables into dimension Measurement lists laid out in a
 * view's plane. The constructor captures the view and its right and up vectors, and ViewDirection
 * and GetViewTransform are derived from them on each use. Measure groups measurables by element
 * instance and runs the measurement strategy for each group. It can attach nearby measurements and
 * an outline to the first measurement, then hands the group's results to the join strategy.
 * MeasureFacesJoined combines overall size dimensions from MeasureFacesSize with per-normal face
 * groups measured through the private MeasureFaces.
 */
using BelveTra.BimCore;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure
{
    public class Measurer : IMeasurer
    {
        /// <summary>
        /// Passed to face system measures and rebar face measures, and read for the right and up
        /// vectors when the outline extremes are found.
        /// </summary>
        private View _view;
        /// <summary>
        /// Groups face normals in MeasureFacesJoined, so faces whose normals this comparer treats
        /// as equal share one group.
        /// </summary>
        private IEqualityComparer<XYZ> _pointEqualityComparer;
        /// <summary>
        /// Geometry options with ComputeReferences set, so geometry fetched with them carries
        /// References that dimensions can attach to.
        /// </summary>
        private Autodesk.Revit.DB.Options _facesGetOptions;

        public XYZ RightDirection { get; private set; }
        public XYZ UpDirection { get; private set; }
        /// <summary>
        /// Right × Up, recomputed on every read; for a plan view with Right (1,0,0) and Up (0,1,0)
        /// this is (0,0,1).
        /// </summary>
        public XYZ ViewDirection => RightDirection.CrossProduct(UpDirection);
        public XYZ Origin { get; private set; }

        public Measurer(View view)
        {
            // A null view also throws here, because the null-conditional makes both checks null;
            // the exception carries an empty parameter name.
            if (view?.RightDirection == null || view?.UpDirection == null)
            {
                throw new ArgumentNullException("", "Right direction and up direction can't be null");
            }

            Origin = view.Origin;
            RightDirection = view.RightDirection;
            UpDirection = view.UpDirection;

            _view = view;

            Initialize();
        }

        private void Initialize()
        {
            _pointEqualityComparer = new PointEqualityComparer();

            _facesGetOptions = new Autodesk.Revit.DB.Options
            {
                ComputeReferences = true
            };

            // Initialize runs after the constructor copies view.Origin, so Origin always ends as
            // XYZ.Zero.
            Origin = XYZ.Zero;
        }

        public IEnumerable<Measurement> Measure(IEnumerable<Model.Measure.ElementWithFaceMeasure> measureElements, ElementMeasureBase wholeSystem, IMeasurementStrategy measruementStrategy, IMeasurementJoinStrategy measurementJoinStrategy, IEqualityComparer<Element> elementEqualityComparer)
        {
            List<Measurement> result = new List<Measurement>();

            // Grouping by element instance under the caller's comparer lets the strategy see all
            // entries of one element together; entries the comparer calls equal merge into one
            // group.
            var items = measureElements.GroupBy(m => m.Element.Instance, elementEqualityComparer);
            foreach (var item in items)
            {
                var measurements = measruementStrategy.Measure(item);

                // An element that yields no measurements contributes nothing and is never passed
                // to the join strategy.
                if (measurements.Count == 0)
                {
                    continue;
                }

                // Joining is done per element against the whole system, and the joined lists are
                // concatenated in group order.
                result.AddRange(measurementJoinStrategy.JoinMeasurements(measurements, wholeSystem));
            }

            return result;
        }

        /// <summary>
        /// Measures many combined measurables with pack of rules to measure it.
        /// </summary>
        /// <param name="measureInfo"></param>
        /// <returns></returns>
        public IEnumerable<Measurement> Measure(MeasurementInfo measureInfo)
        {
            List<Measurement> result = new List<Measurement>();

            foreach (var item in measureInfo.Measurables.GroupBy(m => m.Element.Instance, measureInfo.ElementEqualityComparer))
            {
                //Does the work
                var measurements = measureInfo.MeasurementStrategy.Measure(item);
                

                if (measurements.Count == 0)
                {
                    continue;
                }

                // Nearby measurables and the outline are handled only when Nearest is set;
                // otherwise the group goes straight to joining.
                if (measureInfo.Nearest != null)
                {
                    // Count is above zero here, so the first measurement exists, and every nearby
                    // measurement and the side manager go onto it.
                    var mainMesaurement = measurements.FirstOrDefault();
                    foreach (var nearest in measureInfo.Nearest.Near)
                    {
                        // Each nearby measurable is measured on its own with its own strategy; the
                        // side manager is reassigned on every pass with the same value.
                        mainMesaurement.AddRange(nearest.MeasurementStrategy.Measure(new List<ElementMeasureBase> { nearest.Measurable }));
                        mainMesaurement.MoveToSideManager = measureInfo.Nearest.MoveToSideManager;
                    }

                    // Any exception while building the outline is swallowed, leaving Gabarit as it
                    // was, and the group is still joined.
                    try
                    {
                        // With a width curve, the outline comes straight from the first item's
                        // length and width curves.
                        if (item.FirstOrDefault()?.WidthCurve != null)
                        {
                            mainMesaurement.Gabarit = new GabaritOfMeasuredObject(item.FirstOrDefault()?.LengthCurve, item.FirstOrDefault()?.WidthCurve);
                        }
                        else
                        {
                            ElementOrLinkedElement linked = item.FirstOrDefault().Element;
                            // Otherwise the outline comes from the element's geometry lines that
                            // carry a Reference. Each line is moved by its own transform first and
                            // then by the link transform, because the link transform is the left
                            // operand of Multiply.
                            List<Tuple<Line, Transform>> referencedLines = LineUtils.GetLinesAntTransformsAll(linked.Instance, out Transform transform, true, _view).Where(l => l.Item1.Reference != null).ToList();
                            List<XYZ> points = LineUtils.GetPointsOfCurves(referencedLines.Select(x => x.Item1.CreateTransformed(linked.GetLinkedTransform().Multiply(x.Item2))).ToList());
                            // The extremes of these points along the view's right and up
                            // directions form the outline.
                            MostDistantPointsInView boundary = ElementGeometryBoundaryUtils.GetMostDistantPoints(points, _view.RightDirection, _view.UpDirection);
                            mainMesaurement.Gabarit = new GabaritOfMeasuredObject(boundary);
                        }
                    }
                    catch
                    {

                    }
                }
                result.AddRange(measureInfo.MeasurementJoinStrategy.JoinMeasurements(measurements, measureInfo.WholeSystem));
            }

            return result;
        }

        /// <summary>
        /// Returns measurements of xyz for left-bottom corner right-top.
        /// Bottom is measured by up direction of current view.
        /// </summary>
        /// <param name="facesToMeasure"></param>
        /// <returns></returns>
        public FacesMeasurement MeasureFacesJoined(IEnumerable<FaceAndTransfom> facesToMeasure, Element element, Model.Rule.ElementMeasureRule rule)
        {
            // The overall horizontal and vertical size dimensions come from MeasureFacesSize, and
            // faceSize is null-checked before its parts are read.
            var faceSize = MeasureFacesSize(facesToMeasure, element, rule);
            // Normals are taken at UV zero and turned into world space by the face's transform
            // (identity when T is null), so faces of one world orientation group together.
            var groupedFacesByNormal = facesToMeasure.GroupBy(f => (f.T ?? Transform.Identity).OfVector(f.Face.ComputeNormal(UV.Zero)), _pointEqualityComparer);


            // MeasureFaces is an iterator, so its face measures are built only when its sequence
            // is enumerated.
            return new Model.DTOs.FacesMeasurement(MeasureFaces(groupedFacesByNormal), 
                faceSize?.Horizontal, faceSize?.Vertical);
        }

        /// <summary>
        /// Returns length measurements of given faces.
        /// </summary>
        /// <param name="facesToMeasure"></param>
        /// <returns></returns>
        public FacesMeasurement MeasureFaces(IEnumerable<FaceAndTransfom> facesToMeasure)
        {
            // Faces whose normal is parallel to the view direction are dropped. For the rest,
            // normal × ViewDirection gives an in-plane measuring direction; with normal (1,0,0)
            // and view direction (0,0,1), that is (0,-1,0).
            var faces = facesToMeasure.Select(f => new { FaceInfo = f, faceNormal = f.GetNormal() })
                .Where(f => !f.faceNormal.IsParallel(ViewDirection))
                .Select(f =>
                {
                    // Rebar and RebarInSystem faces get a RebarFaceMeasure, which also receives
                    // the element and the view; all other faces use a plain FaceMeasure.
                    if(f.FaceInfo.Element is Rebar || f.FaceInfo.Element is RebarInSystem)
                    {
                        return new RebarFaceMeasure(f.FaceInfo.Element, _view, f.FaceInfo.Face, f.FaceInfo.T ?? Transform.Identity, f.faceNormal.CrossProduct(ViewDirection), ViewDirection) as FaceMeasure;
                    }

                    return new FaceMeasure(f.FaceInfo.Face, f.FaceInfo.T ?? Transform.Identity,
                    f.faceNormal.CrossProduct(ViewDirection), ViewDirection, true);
                    }
                    );

            // Only the per-face length measurements carry data, and both size slots get
            // measurements built from zero vectors.
            return new FacesMeasurement(faces.Select(f => f.GetLengthMeasurement()),
                new Measurement(XYZ.Zero, XYZ.Zero),
                new Measurement(XYZ.Zero, XYZ.Zero));
        }

        private IEnumerable<Measurement> MeasureFaces(IEnumerable<IGrouping<XYZ, FaceAndTransfom>> groupedFacesByNormal)
        {
            // The view transform has a zero origin and the basis right, up and view direction, so
            // its inverse re-expresses a normal in view coordinates.
            Transform viewTransform = GetViewTransform();
            Transform inverseTransform = viewTransform.Inverse;

            List<Measurement> measureLines = new List<Measurement>();

            foreach (var facesGroup in groupedFacesByNormal.Where(f => !ViewDirection.IsParallel(f.Key)))
            {
                var measureDirection = facesGroup.Key;
                var transformed = inverseTransform.OfVector(measureDirection);
                // A nonzero Z means the normal leaves the view plane, so the group is skipped. In
                // a plan view, normal (1,0,0) gives Z 0 and is measured, while a tilted
                // (0.7,0,0.7) gives Z 0.7 and is not.
                if (!transformed.Z.IsDoublesEqual(0d))
                {
                    continue;
                }

                // The measuring direction is normal × view direction, lying in the view plane. The
                // joined results come from MeasureJoinRuleByDirection and are yielded one by one.
                FaceSystemMeasure facesMeasure = new FaceSystemMeasure(facesGroup,
                            measureDirection.CrossProduct(ViewDirection), ViewDirection, _view, true);
                var horizontalMeasurementsByDirection = facesMeasure.GetJoinedLengthMeasurement(new MeasureJoinRuleByDirection());

                foreach (var mesaurement in horizontalMeasurementsByDirection)
                {
                    yield return mesaurement;
                }
            }
        }

        private MeasurementPair MeasureFacesSize(IEnumerable<FaceAndTransfom> faces, Element element, ElementMeasureRule rule)
        {
            // The default case measures left to right along RightDirection and bottom to top along
            // UpDirection.
            FaceMeasureBase faceMeasure = new FaceSystemMeasure(faces,
                RightDirection, UpDirection, _view, true);

            // Structural framing whose location vector is not vertical takes the sloped path;
            // vertical framing and other categories keep the default.
            if (element.IsElementOfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming)
                && !element.GetVectorOfElementLocationCurve().IsVertical()) //это раскос
            {
                XYZ main = element.GetVectorOfElementLocationCurve();
                // RightDirection × UpDirection = ViewDirection.
                XYZ viewDirection = RightDirection.CrossProduct(UpDirection);
                // perpendicular lies in the view plane at right angles to main. In a plan view,
                // main (1,0,0) and view direction (0,0,1) give main × view = (0,-1,0), which is
                // negated to (0,1,0).
                XYZ perpendicular = main.CrossProduct(viewDirection).Negate();

                // Each vector is compared with XYZ.Zero at tolerance 0.0001 before the sloped path
                // is taken; a main parallel to the view direction makes the cross product, and so
                // perpendicular, zero.
                if(!main.IsVectorsEqualAnySideByPointCompare(XYZ.Zero, 0.0001) &&
                    !viewDirection.IsVectorsEqualAnySideByPointCompare(XYZ.Zero, 0.0001) &&
                    !perpendicular.IsVectorsEqualAnySideByPointCompare(XYZ.Zero, 0.0001))
                {
                    faceMeasure = new FaceSystemMeasureWithInvisibleLinesForSloped(element, faces, main, perpendicular, _view);
                    // The horizontal size is measured as a total length along main with
                    // perpendicular as the edge key. The vertical size is measured along
                    // perpendicular, with main as the edge key.
                    var result = new Model.DTOs.MeasurementPair(

                        MeasureFacesSize(faceMeasure, faceMeasure.Left, faceMeasure.Right, RightDirection, UpDirection, true, main, perpendicular),
                        MeasureFacesSize(faceMeasure, faceMeasure.Bottom, faceMeasure.Top, UpDirection, -RightDirection, false, perpendicular, main)
                        );

                    // Reference points are ordered with XYZ_ByDirectionComparer over UpDirection.
                    // Top puts the horizontal total on the last point, and any other side puts it
                    // on the first; an empty set passes null to MoveTo.
                    var orderedTotalHorizontal = faceMeasure.AllReferences.Keys.OrderBy(x => x, new XYZ_ByDirectionComparer(UpDirection));
                    if (rule.HorizontalTotalDimensionSide == VerticalDirection.Top)
                    {
                        result.Horizontal.MoveTo(orderedTotalHorizontal.LastOrDefault());
                    }
                    else
                    {
                        result.Horizontal.MoveTo(orderedTotalHorizontal.FirstOrDefault());
                    }


                    // The same ordering is taken over RightDirection for the vertical total: Left
                    // takes the first point, and any other side takes the last.
                    var orderedTotalVertical = faceMeasure.AllReferences.Keys.OrderBy(x => x, new XYZ_ByDirectionComparer(RightDirection));
                    if (rule.VerticalTotalDimensionSide == HorizontalDirection.Left)
                    {
                        result.Vertical.MoveTo(orderedTotalVertical.FirstOrDefault());
                    }
                    else
                    {
                        result.Vertical.MoveTo(orderedTotalVertical.LastOrDefault());
                    }

                    return result;

                }

            }

            var defaultResult = new Model.DTOs.MeasurementPair(

                MeasureFacesSize(faceMeasure, faceMeasure.Left, faceMeasure.Right, RightDirection, UpDirection, false),
                MeasureFacesSize(faceMeasure, faceMeasure.Bottom, faceMeasure.Top, UpDirection, -RightDirection)
                );

            // Each default total is placed at a point of the other: horizontal at the vertical's
            // last measure, and vertical at the horizontal's first.
            defaultResult.Horizontal.MoveTo(defaultResult.Vertical.LastMeasure);
            defaultResult.Vertical.MoveTo(defaultResult.Horizontal.FirstMeasure);

            return defaultResult;
        }

        private Measurement MeasureFacesSize(FaceMeasureBase faceMeasure, XYZ left, XYZ right, XYZ orderDirection, XYZ direction,
             bool isTotalLength = false, XYZ measurementDirectionForSlopedStrFraming = null, XYZ perpendicularToMeasureForSlopedStrFraming = null)
        {
            // orderDirection and direction go straight to the Measurement constructor; the two
            // sloped directions are used only on the sloped branch.
            Measurement measurement = new Measurement(orderDirection, direction);

            if(faceMeasure is FaceSystemMeasureWithInvisibleLinesForSloped)
            {
                Reference leftReference;
                FaceSystemMeasureWithInvisibleLinesForSloped actual = faceMeasure as FaceSystemMeasureWithInvisibleLinesForSloped;
                // For a total length, the start reference from the sloped measure wins. When it is
                // null, an edge keyed by the perpendicular direction is used, then the plain point
                // reference.
                if (isTotalLength == true)
                {
                    leftReference = actual.GetStartReferenceOfTotalLengthDimension();
                    if(leftReference == null)
                    {
                        if (faceMeasure.PointEdges[left].ContainsKey(perpendicularToMeasureForSlopedStrFraming))
                        {
                            leftReference = faceMeasure.PointEdges[left][perpendicularToMeasureForSlopedStrFraming].Reference;
                        }
                        else
                        {
                            leftReference = faceMeasure.GetPointReference(left);
                        }

                    }
                    measurement.Add(left, leftReference);
                }
                else
                {
                    // A non-total left end starts from the point reference and switches to the
                    // edge reference keyed by the perpendicular direction when that point has one.
                    leftReference = faceMeasure.GetPointReference(left);

                    if (faceMeasure.PointEdges[left].ContainsKey(perpendicularToMeasureForSlopedStrFraming))
                    {
                        leftReference = faceMeasure.PointEdges[left][perpendicularToMeasureForSlopedStrFraming].Reference;
                    }
                    measurement.Add(left, leftReference);

                }

                // The right end uses the same point-then-edge rule whether or not this is a total
                // length.
                Reference rightReference = faceMeasure.GetPointReference(right);

                if (faceMeasure.PointEdges[right].ContainsKey(perpendicularToMeasureForSlopedStrFraming))
                {
                    rightReference = faceMeasure.PointEdges[right][perpendicularToMeasureForSlopedStrFraming].Reference;
                }

                measurement.Add(right, rightReference);
                // The measurement is tagged Sloped and keeps the real measuring axis and its
                // perpendicular.
                measurement.MeasurementCategoryType = Enums.MeasurementCategory.Sloped;
                measurement.RealMeasurementDirectionInSlopedStrFraming = measurementDirectionForSlopedStrFraming;
                measurement.PerpendicularToRealMeasurementDirectionInSlopedStrFraming = perpendicularToMeasureForSlopedStrFraming;

                return measurement;
            }
            else
            {
                Func<XYZ, Reference> selector;
                // Edge references keyed by direction are used only when both ends have one, so the
                // two ends never mix edge and point references.
                if (faceMeasure.PointEdges[left].ContainsKey(direction) && faceMeasure.PointEdges[right].ContainsKey(direction))
                {
                    selector = p => faceMeasure.PointEdges[p][direction].Reference;
                }
                else
                {
                    selector = p => faceMeasure.GetPointReference(p);
                }

                measurement.Add(left, selector.Invoke(left));
                measurement.Add(right, selector.Invoke(right));
                return measurement;
            }

            

        }

        private Transform GetViewTransform()
        {
            Transform result = Transform.Identity;
            // The origin stays zero from Identity, so this transform only rotates into the view
            // frame.
            result.BasisX = RightDirection;
            result.BasisY = UpDirection;
            result.BasisZ = result.BasisX.CrossProduct(result.BasisY);

            return result;
        }
    }
}
