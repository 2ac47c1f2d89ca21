using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    /// <summary>
    /// Orders VerticalFrameSegment items by where the end point returned by
    /// ProfileCurve.GetEndPoint falls along the direction set in the constructor.
    /// </summary>
    public class VerticalFrameSegmentByDirectionComparer : IComparer<VerticalFrameSegment>
    {
        #region Fields

        private XYZ_ByDirectionComparer _xyzComparer;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// VerticalFrameSegment можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="doc"></param>
        public VerticalFrameSegmentByDirectionComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        /// <summary>
        /// If ProfileCurve is null or the comparison throws, the result is 0 and the two segments
        /// count as equal in a sort.
        /// </summary>
        public int Compare(VerticalFrameSegment x, VerticalFrameSegment y)
        {
            int result;
            try
            {
                // Both sides use the same end-point call, so segments are ranked by one end only.
                result = _xyzComparer.Compare(x.ProfileCurve.GetEndPoint(), y.ProfileCurve.GetEndPoint());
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
