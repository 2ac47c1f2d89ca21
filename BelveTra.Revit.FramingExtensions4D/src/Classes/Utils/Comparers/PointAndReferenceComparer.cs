using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    /// <summary>
    /// Orders PointAndReference items by the position of Point along one direction fixed in the
    /// constructor.
    /// </summary>
    public class PointAndReferenceComparer : IComparer<BelveTra.Geometry.DataClasses.PointAndReference>
    {
        #region Fields

        private XYZ_ByDirectionComparer _xyzComparer;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// PointAndReference можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="doc"></param>
        public PointAndReferenceComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        /// <summary>
        /// If the comparison throws, 0 is returned and the two items count as equal, so their
        /// relative order after a sort is not fixed.
        /// </summary>
        public int Compare(BelveTra.Geometry.DataClasses.PointAndReference x, BelveTra.Geometry.DataClasses.PointAndReference y)
        {
            int result;
            try
            {
                // Only Point is compared, so two items at the same point with different references
                // compare equal.
                result = _xyzComparer.Compare(x.Point, y.Point);
            }
            catch
            {
                result = 0;
            }
            return result;
        }
        #endregion
    }
}
