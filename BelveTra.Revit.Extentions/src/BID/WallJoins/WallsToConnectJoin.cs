/*
 * Records a snapshot of two walls that are to be joined: their ids, whether their types differ,
 * their flip states and orientations, whether each is straight, and a unit vector along each wall
 * toward the join point. Two constructors fill the same data, one taking end indices and one
 * taking end types; for a T-type connection, the second turns an unset end type into the middle
 * point. IsConnectionEqualTo matches a pair regardless of which wall came first.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using System;

namespace BelveTra.Revit.Extentions.BID.WallJoins
{
    public class WallsToConnectJoin
    {
        /// <summary>
        /// Optional walls given to the constructor for a T-type connection; null when not passed.
        /// </summary>
        public Wall TTypeJoinsTo;
        public Wall TTypeJoiner;

        /// <summary>
        /// True when the stored ids match the two walls in either order, so a pair and its swap
        /// count as the same connection.
        /// </summary>
        public bool IsConnectionEqualTo(Wall w0, Wall w1)
        {
            if(Wall0Id == w0.Id.IntegerValue && Wall1Id == w1.Id.IntegerValue)
            {
                return true;
            }
            else if (Wall1Id == w0.Id.IntegerValue && Wall0Id == w1.Id.IntegerValue)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// -1 marks an end type as unset; the constructor taking end indices leaves both end types
		/// at this value.
		/// </summary>
		public WallEndType Wall0EndType = (WallEndType)(-1);
		public WallEndType Wall1EndType = (WallEndType)(-1);

		public WallConnectionType ConnectionType { get; set; } = WallConnectionType.NoConnection;

        public WallsToConnectJoin(Wall wall0, Wall wall1, int wall0End, int wall1End, XYZ originalPoint, WallConnectionType connectionType, Wall TTypeJoinsTo = null, Wall TTypeJoiner = null)
        {
            this.ConnectionType = connectionType;
            this.TTypeJoinsTo = TTypeJoinsTo;
            this.TTypeJoiner = TTypeJoiner;

            this.Wall0 = wall0;
            this.Wall1 = wall1;

            this._wall0Id = wall0.Id.IntegerValue;
            this._wall1Id = wall1.Id.IntegerValue;
            // The original point has to be set before GetWallVector runs, since both wall vectors
            // are computed from it.
            this._originalPoint = originalPoint;
            // The walls count as different only when their wall type ids differ.
            this._different = !(wall0.WallType.Id == wall1.WallType.Id);

            this._flipped0 = wall0.Flipped;
            this._flipped1 = wall1.Flipped;

            this._orientation0 = wall0.Orientation;
            this._orientation1 = wall1.Orientation;

            this._wallVector0 = GetWallVector(wall0);
            this._wallVector1 = GetWallVector(wall1);

            this._isLine0 = IsLine(wall0);
            this._isLine1 = IsLine(wall1);

            // For an end-to-end connection, the pair counts as L-shaped when the two orientations
            // are perpendicular; for other connection types IsLConnection stays false.
            if(ConnectionType == WallConnectionType.EndToEnd)
            {
                this.IsLConnection = VectorExtentions.IsPerpendicular(Orientation0, Orientation1);
            }
        }

        public WallsToConnectJoin(Wall wall0, Wall wall1, WallEndType wall0EndType, WallEndType wall1EndType, XYZ originalPoint, WallConnectionType connectionType, Wall TTypeJoinsTo = null, Wall TTypeJoiner = null)
        {
            this.ConnectionType = connectionType;
            this.TTypeJoinsTo = TTypeJoinsTo;
            this.TTypeJoiner = TTypeJoiner;

            this.Wall0 = wall0;
            this.Wall1 = wall1;

            this.Wall0EndType = wall0EndType;
            this.Wall1EndType = wall1EndType;

            if (connectionType == WallConnectionType.TType)
            {
                // On a T-type connection, an unset end is taken to be the wall's middle point.
                if ((int)wall0EndType == (-1))
                {
                    this.Wall0EndType = WallEndType.WallsMidlePoint;
                }
                if ((int)wall1EndType == (-1))
                {
                    this.Wall1EndType = WallEndType.WallsMidlePoint;
                }
            }

            this._wall0Id = wall0.Id.IntegerValue;
            this._wall1Id = wall1.Id.IntegerValue;
            this._originalPoint = originalPoint;
            this._different = !(wall0.WallType.Id == wall1.WallType.Id);

            this._flipped0 = wall0.Flipped;
            this._flipped1 = wall1.Flipped;

            this._orientation0 = wall0.Orientation;
            this._orientation1 = wall1.Orientation;

            this._wallVector0 = GetWallVector(wall0);
            this._wallVector1 = GetWallVector(wall1);

            this._isLine0 = IsLine(wall0);
            this._isLine1 = IsLine(wall1);

            if (ConnectionType == WallConnectionType.EndToEnd)
            {
                this.IsLConnection = VectorExtentions.IsPerpendicular(Orientation0, Orientation1);
            }
        }

        public bool IsLConnection { get; set; }

        public Wall Wall0 { get; set; }

        public Wall Wall1 { get;set; }
        
        private bool _isLine0 = false;
        public bool IsLine0 { get { return this._isLine0; } }
        private bool _isLine1 = false;
        public bool IsLine1 { get { return this._isLine1; } }

        private XYZ _wallVector0;
        public XYZ WallVector0 { get { return this._wallVector0; } }
        private XYZ _wallVector1;
        /// <summary>
        /// Unlike WallVector0, this vector can be replaced after construction.
        /// </summary>
        public XYZ WallVector1 { get { return this._wallVector1; } set { this._wallVector1 = value; } }

        /// <summary>
        /// Requires the wall's Location to be a LocationCurve; any other location makes the cast
        /// throw.
        /// </summary>
        private bool IsLine(Wall wall)
        {
            LocationCurve lc = (LocationCurve)wall.Location;
            Curve curve = lc.Curve;
            if(curve is Line)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a unit vector along the wall pointing toward the original point, or null for
        /// curves other than lines and arcs. For a line, it runs from the endpoint farther from the
        /// point: a line from (0,0,0) to (10,0,0) with the point at (10,0,0) gives (1,0,0). For an
        /// arc, it runs from whichever of the points at 0.1 and 0.9 of its normalized parameter
        /// lies nearer the point.
        /// </summary>
        private XYZ GetWallVector(Wall wall)
        {
            LocationCurve lc = (LocationCurve)wall.Location;
            Curve curve = lc.Curve;
            if (curve is Line)
            {
                if((this._originalPoint - curve.GetEndPoint(0)).GetLength() > (this._originalPoint - curve.GetEndPoint(1)).GetLength())
                {
                    return (this._originalPoint - curve.GetEndPoint(0)).Normalize();
                }
                else
                {
                    return (this._originalPoint - curve.GetEndPoint(1)).Normalize();
                }
            }
            else if (curve is Arc)
            {
                Arc arc = (Arc)curve;
                if ((this._originalPoint - arc.Evaluate(0.1, true)).GetLength() < (this._originalPoint - arc.Evaluate(0.9, true)).GetLength())
                {
                    return (this._originalPoint - arc.Evaluate(0.1, true)).Normalize();
                }
                else
                {
                    return (this._originalPoint - arc.Evaluate(0.9, true)).Normalize();
                }
            }
            return null;
        }

        private XYZ _originalPoint;
        public XYZ OriginalPoint { get { return this._originalPoint; } }

        private int _wall0Id;
        public int Wall0Id { get { return _wall0Id; } }
        private int _wall1Id;
        public int Wall1Id { get { return _wall1Id; } }

        private bool _different;
        public bool Different { get { return _different; } }

        private bool _flipped0;
        public bool Flipped0 { get { return _flipped0; } }

        private bool _flipped1;
        public bool Flipped1 { get { return _flipped1; } }

        private XYZ _orientation0;
        public XYZ Orientation0 { get { return _orientation0; } }
        private XYZ _orientation1;
        public XYZ Orientation1 { get { return _orientation1; } }

    }
}
