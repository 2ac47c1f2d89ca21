// Stand-in for the Revit host (RevitAPI): the kind of a curve element (model or detail curve) and the
// filter that passes curve elements of one kind.
namespace Autodesk.Revit.DB
{
    public enum CurveElementType { Invalid = -1, ModelCurve = 0, DetailCurve = 1 }

    public class CurveElementFilter : ElementFilter
    {
        private readonly CurveElementType _type;
        public CurveElementFilter(CurveElementType curveElementType) { _type = curveElementType; }
        public override bool PassesFilter(Element element) =>
            (element is ModelCurve ? CurveElementType.ModelCurve : element is DetailCurve ? CurveElementType.DetailCurve : CurveElementType.Invalid) == _type;
    }
}
