/*
 * Orders PointAndItem entries by comparing their Point values with an XYZ_ByDirectionComparer made
 * once from the direction passed to the constructor.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Comparers;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace BelveTra.ElementUtils.Comparers
{
    public class PointAndEdgeDirectionComaparer : IComparer<PointAndItem>
    {
        readonly XYZ_ByDirectionComparer _xyzComparer;
        public PointAndEdgeDirectionComaparer(XYZ direction)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        public int Compare(PointAndItem x, PointAndItem y)
        {
            try
            {
                return _xyzComparer.Compare(x.Point, y.Point);
            }
            catch { }
            // Any exception while comparing, such as from a null entry, ranks the pair as equal.
            return 0;
        }
    }
}
