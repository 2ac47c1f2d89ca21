using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings
{
    /// <summary>
    /// Orders hits along a ray: by the position of the point along the direction, nearest first.
    /// The document is not needed for that.
    /// </summary>
    public class PointAndElementByDirectionComparer : IComparer<PointAndElement>
    {
        private readonly XYZ _direction;

        public PointAndElementByDirectionComparer(XYZ direction, Document doc)
        {
            _direction = direction;
        }

        public int Compare(PointAndElement x, PointAndElement y)
        {
            return x.Point.DotProduct(_direction).CompareTo(y.Point.DotProduct(_direction));
        }
    }
}
