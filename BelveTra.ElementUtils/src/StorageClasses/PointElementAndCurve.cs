namespace BelveTra.ElementUtils.StorageClasses
{
    using BelveTra.Geometry;
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;

    /// <summary>
    /// Provides storage for point, element and curve pair.
    /// </summary>
    public class PointElementAndCurve
    {
        #region Public fields

        public XYZ Point;
        public Curve oCurve;
        public Element Element;
        /// <summary>
        /// Not set by any constructor; it stays null until a caller fills it.
        /// </summary>
        public XYZ RecalulatedPoint;

        #endregion Public fields

        #region ctors

        public PointElementAndCurve()
        { }

        /// <summary>
        /// Create an instance of PointElementAndCurve class with the supplied info.
        /// </summary>
        /// <param name="point">Point.</param>
        /// <param name="curve">Curve.</param>
        /// <param name="element">Element.</param>
        public PointElementAndCurve(XYZ point, Curve curve, Element element)
        {
            this.Point = point;
            this.oCurve = curve;
            this.Element = element;
        }
        #endregion ctors

        #region Static methods

        /// <summary>
        /// Converts a simple List of XYZ into List of PointElementAndCurve class.
        /// </summary>
        /// <param name="points">List of XYZ to convert.</param>
        /// <returns>List of PointElementAndCurve.</returns>
        public static List<PointElementAndCurve> ConvertToList(List<XYZ> points)
        {
            try
            {
                // A null or empty list gives null, not an empty list, so callers must check for
                // null.
                if (!CollectionUtils.IsNullOrEmptyIList(points))
                {
                    List<PointElementAndCurve> pointsAndElement = new List<PointElementAndCurve>();
                    // Only the point is filled; curve and element stay null.
                    points.ForEach(p => pointsAndElement.Add(new PointElementAndCurve(p, null, null)));

                    return pointsAndElement;
                }
            }
            catch { }

            return null;
        }

        #endregion Static methods
    }

    /// <summary>
    /// Provides storage for endpoint/element pairs.
    /// </summary>
    /// <typeparam name="T">Storeable element type.</typeparam>
    public class EndPointAndElement<T> where T : Element
    {
        #region Public fields

        /// <summary>
        /// End point index as given; nothing checks its range.
        /// </summary>
        public int EndPoint;
        public T Element;

        #endregion Public fields

        #region ctors

        /// <summary>
        /// Create an instance of EndPointAndElement class for endpoint/element pair.
        /// </summary>
        /// <param name="endPoint">Endpoint to store.</param>
        /// <param name="element">Element to store.</param>
        public EndPointAndElement(int endPoint, T element)
        {
            this.EndPoint = endPoint;
            this.Element = element;
        }

        #endregion ctors
    }
}
