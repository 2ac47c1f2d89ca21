/*
 * Describes one wall end in a wall join. It extends WallJoinInfo with the wall, the end index, a
 * cross-join flag and the list of TJoinCrossMember cores that meet there. GetCrossJoinMainCoreLine
 * reads that list to find the widest core and report its curve and wall.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public class WallAndInteger : WallJoinInfo
    {
        public Wall Wall
        {
            get { return _wall; }
            set { _wall = value; }
        }

        public int WallEnd
        {
            get { return _wallEnd; }
            set { _wallEnd = value; }
        }

        public bool IsCrossJoin
        {
            get { return _isCrossJoin; }
            set { _isCrossJoin = value; }
        }

        public List<TJoinCrossMember> CrossJoins
        {
            get { return _crossJoins; }
            set { _crossJoins = value; }
        }
        Wall _wall;
        int _wallEnd;
        bool _isCrossJoin = false;

        /// <summary>
        /// Has no initializer, so CrossJoins is null until it is assigned. In that case
        /// GetCrossJoinMainCoreLine returns null through its catch.
        /// </summary>
        List<TJoinCrossMember> _crossJoins;


        /// <summary>
        /// Sets only Wall and WallEnd. The base WallJoinInfo is built with its parameterless
        /// constructor, and IsCrossJoin stays false.
        /// </summary>
        public WallAndInteger(Wall wall, int end)
        {
            Wall = wall;
            WallEnd = end;
        }


        /// <summary>
        /// Passes every argument to WallJoinInfo and mirrors wall0 and wall0End into Wall and
        /// WallEnd, so this object describes the first wall's end.
        /// </summary>
        public WallAndInteger(Wall wall0, Wall wall1, WallConnectionType wct, WallJoinType wallJoinType, WallJoinType wall0jt, WallJoinType wall1jt, int wall0End, int wall1End)
            : base(wall0, wall1, wct, wallJoinType, wall0jt, wall1jt, wall0End, wall1End)
        {
            Wall = wall0;
            WallEnd = wall0End;
        }

        /// <summary>
        /// Returns null, with a null wall, unless IsCrossJoin is true. Otherwise the member with
        /// the largest CoreWidth wins, and the strict comparison keeps the first of equal widths:
        /// widths 0.3, 0.5, 0.5 select the second member. The out wall is that member's
        /// Info._wall0.
        /// </summary>
        public Curve GetCrossJoinMainCoreLine(out Wall wall)
        {
            wall = null;
            Curve mainCore = null;

            try
            {
                if (IsCrossJoin)
                {
                    // Starting at double.MinValue means the first non-null member is always taken,
                    // even when its width is 0.
                    double maxCoreWidth = double.MinValue;
                    foreach (var item in CrossJoins)
                    {
                        if (item != null)
                        {
                            if (item.CoreWidth > maxCoreWidth)
                            {
                                try
                                {
                                    maxCoreWidth = item.CoreWidth;
                                    mainCore = item.CoreCurve;
                                    wall = item.Info._wall0;
                                }
                                catch
                                {

                                }

                            }
                        }
                    }

                }
            }
            catch
            {

            }

            return mainCore;
        }
    }
}
