using BelveTra.ElementUtils.GeometryUtils;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure
{
    /// <summary>
    /// Structure for storing the overall dimensions of all measured objects in the current view;
    /// This structure makes sense only for the plan projection!
    /// Properties define two strokes:
    /// Left-Right - this is a horizontal line
    /// Bottom-Top - this is a vertical line
    /// Strokes may be spaced apart, the structure will continue to exist
    /// Example: Left-Right are the minimal and maximal X coordinates of all points of all included objects;
    /// and  Bottom-Top respectively this is for Y coordinates.
    /// </summary>
    public class GabaritOfMeasuredObject
    {
        public XYZ Left;
        public XYZ Right;
        public XYZ Top;
        public XYZ Bottom;

        /// <summary>
        /// At the issue of the auto dimension, in the process of creating the dimension line,
        /// in view of transformation operations with points or heavy curves such as arc is possible
        /// a distortion of even short strokes. Therefore, for more accurate results, it is better to
        /// use already prepared data from ElementGeometryIDCollection.LeftToRight
        /// and ElementGeometryIDCollection.BottomToTop
        /// </summary>
        /// <param name="leftToRight"></param>
        /// <param name="bottomToTop"></param>
        public GabaritOfMeasuredObject(Line leftToRight, Line bottomToTop)
        {
            // A null line leaves its pair of points null, so one axis can be set without the
            // other.
            if(leftToRight != null)
            {
                // Endpoint 0 and 1 are taken as Left and Right directly, so the line must already
                // run from smaller to larger X.
                this.Left = leftToRight.GetEndPoint(0);
                this.Right = leftToRight.GetEndPoint(1);
            }

            if(bottomToTop != null)
            {
                // Likewise the bottom-to-top line must run from smaller to larger Y.
                this.Bottom = bottomToTop.GetEndPoint(0);
                this.Top = bottomToTop.GetEndPoint(1);
            }
        }

        public GabaritOfMeasuredObject(MostDistantPointsInView points)
        {
            // With null points all four extents stay null.
            if (points != null)
            {
                this.Left = points.Left;
                this.Right = points.Right;
                this.Bottom = points.Bottom;
                this.Top = points.Top;
            }
        }
    }
}
