using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    /// <summary>
    /// Orders Tuple&lt;XYZ, CurveAndVerticalSegment&gt; items by the position of the XYZ in Item1
    /// along the direction set in the constructor.
    /// </summary>
    public class TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer : IComparer<Tuple<XYZ, DataClasses.CurveAndVerticalSegment>>
    {
        #region Fields

        private XYZ_ByDirectionComparer _xyzComparer;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// Tuple&lt;XYZ, CurveAndVerticalSegment&gt; можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="doc"></param>
        public TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only Item1 decides the order. The segment in Item2 plays no part, so equal points give
        /// 0.
        /// </summary>
        public int Compare(Tuple<XYZ, DataClasses.CurveAndVerticalSegment> x, Tuple<XYZ, DataClasses.CurveAndVerticalSegment> y)
        {
            int result;
            try
            {
                result = _xyzComparer.Compare(x.Item1, y.Item1);
            }
            catch
            {
                // Any exception during the comparison is turned into 0, meaning equal, so a sort
                // still finishes on bad input.
                result = 0;
            }
            return result;
        }
        #endregion
    }
}
