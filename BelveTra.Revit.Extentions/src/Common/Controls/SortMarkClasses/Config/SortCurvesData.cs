using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// A model curve picked to sort by, with the elements found along it in order.
    /// </summary>
    public class SortCurvesData
    {
        public Element CurveElement;
        public Curve Curve;
        public List<ElementData> Elements = new List<ElementData>();

        /// <param name="curve">The curve as it runs in the picked chain; null takes the model curve's own.</param>
        public SortCurvesData(Element curveElement, Curve curve)
        {
            CurveElement = curveElement;
            Curve = curve ?? (curveElement as CurveElement)?.GeometryCurve;
        }
    }

    /// <summary>
    /// An element on a sort curve with its mark and ordering key there.
    /// </summary>
    public class ElementData
    {
        public Element Element;
        public string ElementUID;
        public string SMmark;
        public string OrderingMark;
    }
}
