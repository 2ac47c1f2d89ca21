using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers {
    /// <summary>
    /// Orders LineBeamAndSegmentUID items by where the start point of SegmentLine falls along the
    /// direction given to the constructor.
    /// </summary>
    public class LineBeamAndSegmentUIDByDirectionComparer : IComparer<LineBeamAndSegmentUID> {
        #region Fields

        private XYZ_ByDirectionComparer _xyzComparer;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// LineBeamAndSegmentUID можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="direction"></param>
        public LineBeamAndSegmentUIDByDirectionComparer(XYZ direction) {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Any failure while reading or comparing the points returns 0, so the pair counts as equal
        /// and a sort does not stop on one bad item.
        /// </summary>
        public int Compare(LineBeamAndSegmentUID x, LineBeamAndSegmentUID y) {
            int result;
            try {
                // Only end point 0 of each SegmentLine is compared.
                result = _xyzComparer.Compare(CurveUtils.GetEndPoint(x.SegmentLine, 0), CurveUtils.GetEndPoint(y.SegmentLine, 0));
            } catch {
                result = 0;
            }
            return result;
        }
        #endregion
    }
}
