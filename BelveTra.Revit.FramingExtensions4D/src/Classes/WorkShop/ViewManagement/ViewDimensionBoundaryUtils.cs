using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement
{
    /// <summary>
    /// The boundaries of the dimensions drawn in views: the ends of their lines and their text
    /// positions.
    /// </summary>
    public static class ViewDimensionBoundaryUtils
    {
        /// <summary>Null when the view has no dimension.</summary>
        public static ViewDimensionBoundary GetViewDimensionsBoundary(Document doc, View view, double offset)
        {
            var points = new List<XYZ>();
            foreach (var dimension in new FilteredElementCollector(doc, view.Id).OfClass(typeof(Dimension)).Cast<Dimension>().Where(x => x.OwnerViewId == view.Id))
            {
                if (dimension.Curve != null && dimension.Curve.IsBound)
                {
                    points.Add(dimension.Curve.GetEndPoint(0));
                    points.Add(dimension.Curve.GetEndPoint(1));
                }
                points.Add(dimension.TextPosition);
            }

            return ViewDimensionBoundary.FromPoints(view, points.Where(x => x != null).ToList(), offset);
        }

        public static List<ViewDimensionBoundary> GetDimensionBoundaries(Document doc, List<View> views)
        {
            return views.Select(x => GetViewDimensionsBoundary(doc, x, 0)).Where(x => x != null).ToList();
        }
    }
}
