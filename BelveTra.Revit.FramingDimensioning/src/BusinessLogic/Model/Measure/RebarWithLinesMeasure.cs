/*
 * Measure for a rebar drawn from its lines rather than faces: FacesMeasure is a RebarFaceMeasure
 * with no face and an identity transform, so its edges come from the rebar's lines in the view.
 * The element is its own only inner measurable and its own farthest side; vertexes and references
 * are the keys and entries of the face measure's reference map, and the height, length and width
 * vertexes come from the matching curves.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.ReferencePlanesUtilities;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class RebarWithLinesMeasure : ElementWithFaceMeasure
    {
        public RebarWithLinesMeasure(ElementOrLinkedElement instance,
            Func<Element, ICollection<FaceAndTransfom>> facesProvider,
            XYZ viewX,
            XYZ viewY,
            View view) : base(instance, viewX, viewY)
        {
            if (instance == null)
                throw new ArgumentNullException("instance", "FamilyInstance cannot be null");
            // A null face makes RebarFaceMeasure read edges from the rebar lines; UpDirection from
            // the base serves as the vertical.
            this.FacesMeasure = new RebarFaceMeasure(instance.Instance, view, null, Transform.Identity, viewX, this.UpDirection);
            this.Initialize();
        }

        public override IEnumerable<ElementMeasure> GetInnerMeasurables()
        {
            yield return this;
        }

        public override Curve GetLocationCurve()
        {
            return this.Element.Instance.GetLocationCurveCurve();
        }
        

        public override ElementWithFaceMeasure GetFarestSide(XYZ direction)
        {
            return this;
        }
        public override XYZ GetFarestPoint(XYZ direction)
        {
            return FacesMeasure.GetFarestSide(direction);
        }
        public override IEnumerable<XYZ> GetAllVertexes()
        {
            return FacesMeasure.AllReferences.Keys;
        }
        public override IReadOnlyDictionary<XYZ, Reference> GetAllReferences()
        {
            return FacesMeasure.AllReferences;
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
    }
}
