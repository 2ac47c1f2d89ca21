using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    /// <summary>
    /// Orders CurveAndVerticalSegment items by the start point of curve C along the direction set
    /// in the constructor.
    /// </summary>
    public class CurveAndVerticalFrameSegmentByDirectionComparer : IComparer<CurveAndVerticalSegment>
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
        public CurveAndVerticalFrameSegmentByDirectionComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Any exception during the comparison returns 0, so a failing pair counts as equal and its
        /// order after a sort is not fixed.
        /// </summary>
        public int Compare(CurveAndVerticalSegment x, CurveAndVerticalSegment y)
        {
            int result;
            try
            {
                // Only end point 0 is used, so curves that share a start point compare equal.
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
