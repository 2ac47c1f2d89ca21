using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    /// <summary>
    /// Orders Tuple&lt;XYZ, CurveAndSegmentInfo&gt; items by where the XYZ in Item1 falls along the
    /// direction set in the constructor.
    /// </summary>
    public class TupleXYZCurveAndSegmentInfoByDirectionComparer : IComparer<Tuple<XYZ, DataClasses.CurveAndSegmentInfo>>
    {
        #region Fields

        private XYZ_ByDirectionComparer _xyzComparer;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// Tuple&lt;XYZ, CurveAndSegmentInfo&gt; можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="doc"></param>
        public TupleXYZCurveAndSegmentInfoByDirectionComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The CurveAndSegmentInfo in Item2 is ignored, so items that share a point compare equal.
        /// </summary>
        public int Compare(Tuple<XYZ, DataClasses.CurveAndSegmentInfo> x, Tuple<XYZ, DataClasses.CurveAndSegmentInfo> y)
        {
            int result;
            try
            {
                result = _xyzComparer.Compare(x.Item1, y.Item1);
            }
            catch
            {
                // If the comparison throws, for example on a null tuple or point, the pair
                // compares as equal (0).
                result = 0;
            }
            return result;
        }
        #endregion
    }
}
