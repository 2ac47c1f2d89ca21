// Stand-in for the Revit host (RevitAPI): the creation calls shared by project (Document.Create) and family
// (Document.FamilyCreate) documents; each adds the new element to the document.
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    public abstract class ItemFactoryBase
    {
        protected readonly Autodesk.Revit.DB.Document Doc;
        internal ItemFactoryBase(Autodesk.Revit.DB.Document document) { Doc = document; }

        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane) =>
            curve is Line line ? new ModelLine(Doc, line, sketchPlane) : new ModelCurve(Doc, curve, sketchPlane);

        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView) =>
            new ReferencePlane(Doc, bubbleEnd, freeEnd, cutVec);

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve) =>
            geometryCurve is Line line ? new DetailLine(Doc, line, view) : new DetailCurve(Doc, geometryCurve, view);

        public Dimension NewDimension(View view, Line line, ReferenceArray references) => new Dimension(Doc, view, line, references, null);
        /// <summary>A spot elevation of the referenced face in the view: at the point, its leader to the end, of the document's first spot type.</summary>
        public SpotDimension NewSpotElevation(View view, Reference reference, XYZ origin, XYZ bend, XYZ end, XYZ refPt, bool hasLeader) =>
            new SpotDimension(Doc, view, reference, origin, hasLeader ? end : origin);

        public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType) =>
            new Dimension(Doc, view, line, references, dimensionType);

        /// <summary>A level-less instance at the point (Revit: ItemFactoryBase.NewFamilyInstance(XYZ, FamilySymbol, StructuralType)).</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Autodesk.Revit.DB.Structure.StructuralType structuralType) =>
            new FamilyInstance(Doc, symbol, new LocationPoint(location), null, null, structuralType);
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(Autodesk.Revit.DB.Document document) : base(document) { }

        public System.Collections.Generic.ICollection<ElementId> NewFamilyInstances2(System.Collections.Generic.List<FamilyInstanceCreationData> dataList) =>
            dataList.Select(d => new FamilyInstance(Doc, d.Symbol, new LocationPoint(d.Location), null, null, d.StructuralType).Id).ToList();
    }
}
