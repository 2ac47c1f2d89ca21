using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    /// <summary>
    /// Orders CurveAndVerticalSegment items by where the start point of their curve C falls along
    /// the direction given to the constructor.
    /// </summary>
    public class CurveAndVerticalSegmentByDirectionComparer : IComparer<DataClasses.CurveAndVerticalSegment>
    {
        #region Fields

        private XYZ_ByDirectionComparer _xyzComparer;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// CurveAndVerticalSegment можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="doc"></param>
        public CurveAndVerticalSegmentByDirectionComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Any exception while reading either start point or comparing makes the pair compare as
        /// equal (0), so a bad item keeps no fixed place in a sort.
        /// </summary>
        public int Compare(DataClasses.CurveAndVerticalSegment x, DataClasses.CurveAndVerticalSegment y)
        {
            int result;
            try
            {
                // Only end point 0 is used, so two curves that start at the same place compare
                // equal whatever their length or end.
                result = _xyzComparer.Compare(CurveUtils.GetEndPoint(x.C, 0), CurveUtils.GetEndPoint(y.C, 0));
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
