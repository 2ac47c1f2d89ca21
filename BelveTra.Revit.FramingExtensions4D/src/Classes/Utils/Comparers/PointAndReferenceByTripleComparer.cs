using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    /// <summary>
    /// Orders PointAndReference items by Point along a main direction, then a secondary one, then a
    /// third, as set up in the constructor.
    /// </summary>
    public class PointAndReferenceByTripleComparer : IComparer<BelveTra.Geometry.DataClasses.PointAndReference>
    {
        #region Fields

        private XYZ_ByTripleDirectionComparer _xyzComparer;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// PointAndReference можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="secondaryDirection"></param>
        /// <param name="thirdDirection"></param>
        public PointAndReferenceByTripleComparer(XYZ direction, XYZ secondaryDirection, XYZ thirdDirection)
        {
            // The fourth argument is passed as null, so the comparer is built only from the three
            // directions given here.
            _xyzComparer = new XYZ_ByTripleDirectionComparer(direction, secondaryDirection, thirdDirection, null);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Any exception during the comparison gives 0, so a pair that fails to compare counts as
        /// equal and is not ordered.
        /// </summary>
        public int Compare(BelveTra.Geometry.DataClasses.PointAndReference x, BelveTra.Geometry.DataClasses.PointAndReference y)
        {
            int result;
            try
            {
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
