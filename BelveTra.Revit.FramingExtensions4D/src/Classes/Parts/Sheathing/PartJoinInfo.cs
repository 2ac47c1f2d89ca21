/*
 * Holds the end points and wall-join data of one sheathing part, plus flags and the wall and layer
 * widths. RecalculateJoinInfo checks each end's join by projecting the part's end onto a plane
 * through the matching end of the join's first wall. If the measured distance is more than twice
 * WidthOfWall, that join becomes a T hard connection. Flip exchanges the start and end data.
 */
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Utilities.GenericUtils;

using Autodesk.Revit.DB;

using WallJoinType = BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.WallJoinType;
using WallJoinInfo = BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinInfo;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing
{
    public class PartJoinInfo
    {
        public bool IsFirst { get; set; } = true;
        public bool IsOuter { get; set; } = false;
        /// <summary>
        /// Sets the threshold in RecalculateJoin; at the default of zero, any positive distance
        /// turns a join into a T.
        /// </summary>
        public double WidthOfWall { get; set; } = 0;
        public double WidthOfLayer { get; set; } = 0;
        public PartJoinInfo()
        {

        }

        XYZ partEndPoint;
        public XYZ PartEndPoint
        {
            get { return partEndPoint; }
            set { partEndPoint = value; }
        }

        XYZ partStartPoint;
        public XYZ PartStartPoint
        {
            get { return partStartPoint; }
            set { partStartPoint = value; }
        }

        public XYZ PartTopStartPoint { get; set; }
        public XYZ PartTopEndPoint { get; set; }

        WallJoinInfo startJoinInfo;
        public WallJoinInfo StartJoinInfo
        {
            get { return startJoinInfo; }
            set { startJoinInfo = value; }
        }

        WallJoinInfo endJoinInfo;
        public WallJoinInfo EndJoinInfo
        {
            get { return endJoinInfo; }
            set { endJoinInfo = value; }
        }

        public bool IsFromCoreLayer { get; set; }


        /// <summary>
        /// The start join is tested against the part's start point and the wall's start; the end
        /// join is tested against the part's end point and the wall's end.
        /// </summary>
        internal void RecalculateJoinInfo()
        {
            RecalculateJoin(this.StartJoinInfo, this.PartStartPoint);
            RecalculateJoin(this.EndJoinInfo, this.PartEndPoint, true);
        }

        private void RecalculateJoin(WallJoinInfo join, XYZ partEndPointInJoin, bool isEnd = false)
        {
            try
            {
                if (join != null && partEndPointInJoin != null && join._wall0 != null)
                {
                    Curve wall0Curve = join._wall0.GetLocationCurveCurve();
                    XYZ vectorOfCurve = wall0Curve.GetVectorOfCurve();
                    // These indices choose which curve end counts as the wall's start and which as
                    // its end, rather than relying on curve order.
                    CoreConnectionInfo.GetWallStartEndPoints(join._wall0, out var wall0StartPointIndex, out var wall0EndPointIndex);
                    XYZ wall0Point = CurveUtils.GetEndPoint(wall0Curve, wall0StartPointIndex);

                    if (isEnd)
                    {
                        wall0Point = CurveUtils.GetEndPoint(wall0Curve, wall0EndPointIndex);
                    }

                    Plane joinPlane = BelveTra.Geometry.PlaneUtils.NewPlane(join._wall0.GetWallNormal(), wall0Point);

                    // The plane is built from the wall normal, so projecting onto it removes the
                    // part's offset along that normal before the distance is measured.
                    XYZ joinPointOnWall = ProjectionUtils.PointProjectionOnPlane(joinPlane, partEndPointInJoin);
                    var distance1 = wall0Point.GetDistance(joinPointOnWall, vectorOfCurve);

                    // With WidthOfWall 0.5, a distance of 1.2 exceeds 1.0, so the join type and
                    // connection type are set to T.
                    if (distance1 > this.WidthOfWall * 2)
                    {
                        join._wall0JoinType = WallJoinType.T;
                        join._connectionType = WallConnectionType.TypeT_HardConnection;
                    }
                }
            }
            catch
            {

            }
        }

        internal void Flip()
        {
            try
            {
                // Joins and points are swapped together so each join stays paired with the point
                // it is tested against.
                SwapUtills.Swap(ref this.startJoinInfo, ref this.endJoinInfo);
                SwapUtills.Swap(ref this.partStartPoint, ref this.partEndPoint);
            }
            catch
            {

            }
        }
    }

    
}
