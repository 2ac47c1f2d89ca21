/*
 * Measures a single element through its faces. A FaceSystemMeasure built from those faces supplies
 * the farthest point, the vertex-to-reference map and the left, right, top and bottom face points.
 * The inherited length, width and height curves, when set, narrow the vertices for each dimension
 * to that curve's two endpoints. The element is its own only inner measurable and its own farthest
 * side. It can also draw its curves and face points into the element's document, build an oriented
 * box from the length and width curves, and find the curve that matches a direction.
 */
using BelveTra.CollectionExtensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class ElementWithFaceMeasure : ElementMeasure
    {
        /// <summary>
        /// If set to IfSectionElement we expect earlier dimensions cut this element lengthwise during section view. In that case we should
        /// dimension top and bottom even if general option is set to dimension only left and right.
        /// </summary>
        public SectionElementRotatedStatus SectionElementRotatedStatus = SectionElementRotatedStatus.NonSectionElement;

        /// <summary>
        /// With init true, facesProvider is applied to the element's Instance. The faces are
        /// measured along viewX and the inherited UpDirection, then Initialize runs. With init
        /// false neither step happens and FacesMeasure stays null.
        /// </summary>
        public ElementWithFaceMeasure(
            Factories.Helpers.ElementOrLinkedElement instance,
            Func<Element, ICollection<BelveTra.Geometry.FaceAndTransfom>> facesProvider,
            XYZ viewX,
            XYZ viewY,
            View view,
            bool init = true,
            List<Factories.Helpers.ElementOrLinkedElement> nestedElements = null
        ) : base(instance, viewX, viewY, nestedElements)
        {
            if (init)
            {
                var faceAndTransforms = facesProvider(instance.Instance);
                if (instance == null)
                    throw new ArgumentNullException(nameof(instance), "FamilyInstance cannot be null");
                FacesMeasure = new FaceSystemMeasure(faceAndTransforms, viewX, UpDirection, view, true);
                Initialize();
            }
        }

        /// <summary>
        /// Leaves FacesMeasure null and does not call Initialize.
        /// </summary>
        public ElementWithFaceMeasure(
            Factories.Helpers.ElementOrLinkedElement instance,
            XYZ viewX,
            XYZ viewY
        ) : base(instance, viewX, viewY)
        {
        }

        /// <summary>
        /// Takes a face measure that is already built, so no faces are read here, then runs
        /// Initialize.
        /// </summary>
        public ElementWithFaceMeasure(
            Factories.Helpers.ElementOrLinkedElement instance,
            XYZ viewX,
            XYZ viewY,
            FaceSystemMeasure faceSystemMeasure
        ) : base(instance, viewX, viewY)
        {
            FacesMeasure = faceSystemMeasure;
            Initialize();
        }

        public Base.FaceMeasureBase FacesMeasure { get; protected set; }

        public override IEnumerable<ElementMeasure> GetInnerMeasurables()
        {
            yield return this;
        }

        public override Curve GetLocationCurve()
        {
            // For an element in a linked model, the curve passes through TransformCurveToModel on
            // the link instance before it is returned.
            var curve = BelveTra.Geometry.LocationUtils.GetLocationCurveCurve(this.Element.Instance);
            if (Element.LinkedInstance != null)
            {
                curve = Element.LinkedInstance.TransformCurveToModel(curve);
            }
            return curve;
        }

        public override ElementWithFaceMeasure GetFarestSide(XYZ direction)
        {
            return this;
        }

        public override XYZ GetFarestPoint(XYZ direction)
        {
            return FacesMeasure.GetFarestSide(direction);
        }

        /// <summary>
        /// The vertices are the keys of the face measure's point-to-reference map, so each returned
        /// point has a Reference to dimension to.
        /// </summary>
        public override IEnumerable<XYZ> GetAllVertexes()
        {
            return FacesMeasure.AllReferences.Keys;
        }

        public override IReadOnlyDictionary<XYZ, Reference> GetAllReferences()
        {
            return FacesMeasure.AllReferences;
        }

        public override BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Measurement GetOpeningMeasurements()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// With no dimension line, every face vertex is a candidate; with a line, only its two
        /// endpoints are. For example, when LengthCurve is set, GetLengthVertexes yields exactly
        /// two points instead of all face vertices.
        /// </summary>
        protected IEnumerable<XYZ> GetDimensionVertexes(Line dimensionLine)
        {
            if (dimensionLine == null)
            {
                foreach (var vertex in GetAllVertexes())
                {
                    yield return vertex;
                }
            }
            else
            {
                yield return dimensionLine.GetEndPoint(0);
                yield return dimensionLine.GetEndPoint(1);
            }
        }

        protected override IEnumerable<XYZ> GetHeightVertexes()
        {
            return GetDimensionVertexes(HeightCurve);
        }

        protected override IEnumerable<XYZ> GetLengthVertexes()
        {
            return GetDimensionVertexes(LengthCurve);
        }

        protected override IEnumerable<XYZ> GetWidthVertexes()
        {
            return GetDimensionVertexes(WidthCurve);
        }

        public void DrawDimensionLines()
        {
            Geometry.DrawUtils.DrawLine(this.Element.Instance.Document, LengthCurve);
            Geometry.DrawUtils.DrawLine(this.Element.Instance.Document, WidthCurve);
            Geometry.DrawUtils.DrawLine(this.Element.Instance.Document, HeightCurve);
        }

        public void DrawDimensionPoints()
        {
            Geometry.DrawUtils.DrawPoint(this.Element.Instance.Document, FacesMeasure.Left);
            Geometry.DrawUtils.DrawPoint(this.Element.Instance.Document, FacesMeasure.Right);
            Geometry.DrawUtils.DrawPoint(this.Element.Instance.Document, FacesMeasure.Top);
            Geometry.DrawUtils.DrawPoint(this.Element.Instance.Document, FacesMeasure.Bottom);
        }

        public BelveTra.Geometry.DataClasses.OrientedOutlineBox GetBox()
        {
            // The box is built from the two endpoints of each curve and oriented by RightDirection
            // and UpDirection. If either curve is missing, no box is made and null is returned.
            if (LengthCurve != null && WidthCurve != null)
            {
                return new Geometry.DataClasses.OrientedOutlineBox(
                    new List<XYZ>()
                    {
                        LengthCurve.GetEndPoint(0),
                        LengthCurve.GetEndPoint(1),
                        WidthCurve.GetEndPoint(0),
                        WidthCurve.GetEndPoint(1)
                    },
                    this.RightDirection,
                    this.UpDirection
                );
            }
            return null;
        }

        public Line PickCurveByDirection(XYZ direction)
        {
            // Curves are tried in the order length, width, height, and the first that
            // IsVectorsEqualAnySide accepts against direction is returned. The result is null when
            // none matches or all are unset.
            if (LengthCurve != null && Geometry.VectorUtils.IsVectorsEqualAnySide(LengthCurve.Direction, direction))
            {
                return LengthCurve;
            }
            if (WidthCurve != null && Geometry.VectorUtils.IsVectorsEqualAnySide(WidthCurve.Direction, direction))
            {
                return WidthCurve;
            }
            if (HeightCurve != null && Geometry.VectorUtils.IsVectorsEqualAnySide(HeightCurve.Direction, direction))
            {
                return HeightCurve;
            }
            return null;
        }
    }
}
