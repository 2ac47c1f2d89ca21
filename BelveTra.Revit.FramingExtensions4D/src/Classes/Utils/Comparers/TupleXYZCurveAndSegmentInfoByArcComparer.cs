/*
 * Sorts pairs of a point and its segment info by where the point falls along an arc. The
 * constructor works out the arc's plane once, and each comparison projects both points onto that
 * plane, turns them into raw parameters on the arc, and compares those parameters within a
 * tolerance. Any exception during a comparison, including one caused by a null arc, makes the pair
 * compare as equal.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers
{
    public class TupleXYZCurveAndSegmentInfoByArcComparer : IComparer<Tuple<XYZ, DataClasses.CurveAndSegmentInfo>>
    {
        #region Fields

        private XYZ_ByDirectionComparer _xyzComparer;
        private Arc arc;
        private XYZ arcStartPoint;
        private Plane arcPlane;

        #endregion

        #region ctor
        /// <summary>
        /// ctor 
        /// Выбранное напрвление между назначением точек устанавливается в ctor
        /// Tuple&lt;XYZ, CurveAndSegmentInfo&gt; можна сравнить с другим таким образом исходя из геометрии на выбранном notion направление между назнаением точек
        /// </summary>
        /// <param name="arc"></param>
        /// <param name="direction"></param>
        /// <param name="doc"></param>
        public TupleXYZCurveAndSegmentInfoByArcComparer(Arc arc, XYZ direction, Document doc)
        {
            this.arc = arc;
            // The start point and plane are derived only when an arc is given; with a null arc
            // they stay null.
            if (arc != null)
            {
                arcStartPoint = arc.Evaluate(0d, false);
                arcPlane = CurveUtils.GetArcPlane(arc);
            }
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }
        #endregion

        #region Methods
        public int Compare(Tuple<XYZ, DataClasses.CurveAndSegmentInfo> x, Tuple<XYZ, DataClasses.CurveAndSegmentInfo> y)
        {
            int result;
            try
            {
                // Both points are projected onto the arc's plane first, so points lying off that
                // plane are placed by their in-plane position.
                XYZ xPointProjectedAtPlane = ProjectionUtils.PointProjectionOnPlane(arcPlane, x.Item1);
                XYZ yPointProjectedAtPlane = ProjectionUtils.PointProjectionOnPlane(arcPlane, y.Item1);
                double rawParamX = arc.GetRawParameterByPoint(xPointProjectedAtPlane);
                double rawParamY = arc.GetRawParameterByPoint(yPointProjectedAtPlane);

                // Parameters equal within the DoubleUtilities tolerance give 0; otherwise the
                // larger raw parameter sorts later. For example, 1.2 against 0.7 gives 1.
                result = DoubleUtilities.IsDoublesEqual(rawParamX, rawParamY) ? 0 : rawParamX > rawParamY ? 1 : -1;
                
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
