/*
 * Keeps a record of one wall end: its original endpoint, whether it was shortened or lengthened
 * and by what gap, and which wall ends it joins. The point is set by the constructor or
 * SetOrgPoint and read back by GetOrgPoint, which RestoreOriginal uses to rebuild a straight
 * location line with that end moved back. The join list grows through AddJoiningWall. The other
 * methods resolve its ids against a document, and the shortened checks read each joined wall's own
 * stored end records through WallJoinsPersistance. Public fields and a parameterless constructor
 * let the record be built empty and filled field by field.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using BelveTra.ElementUtils.WallUtils;
using static BelveTra.ElementUtils.WallUtilities;

namespace BelveTra.Revit.Extentions.BID.WallJoins
{
    /// <summary>
    /// Per-end record kept with a wall so the end can be put back. The original point is held as
    /// three doubles rather than an XYZ, and Ver marks the record layout.
    /// </summary>
    public class WallEndInformation
    {
        /// <summary>
        /// Read back from a joined wall's shortened end record by
        /// GetFirstConnectingShorthenedWallGap; the constructor defaults it to 0.
        /// </summary>
        public double GapDistance;

        public double OrgPointX;
        public double OrgPointY;
        public double OrgPointZ;

        public WallEndType EndType;

        /// <summary>
        /// Each entry holds the joined wall's id as an integer and the end type of that wall, which
        /// is the key into that wall's own stored end records.
        /// </summary>
        public List<IdWallEndType> JoinsTo;

        public bool Shortened;
        public bool Lengthened;

        public double Ver = 1;

        public WallEndInformation()
        { }

        public WallEndInformation(XYZ point, WallEndType endType, bool shortened, bool lengthened, double gapDistance = 0)
        {
            GapDistance = gapDistance;

            // A null point leaves the original point at 0,0,0.
            if (point != null)
            {
                OrgPointX = point.X;
                OrgPointY = point.Y;
                OrgPointZ = point.Z;
            }

            EndType = endType;

            Shortened = shortened;
            Lengthened = lengthened;
        }

        //********************* 
        public void AddJoiningWall(IdWallEndType joiningWall)
        {
            // JoinsTo stays null until the first join is added. GetJoiningWalls returns an empty list
            // then; the other Get methods and the Is methods below iterate it without a null check.
            if (JoinsTo == null)
            {
                JoinsTo = new List<IdWallEndType>
                {
                    joiningWall
                };
            }
            else
            {
                JoinsTo.Add(joiningWall);
            }
        }
        //********************* 
        public XYZ GetOrgPoint()
        {
            XYZ point;

            try
            {
                // The coordinate fields default to 0, so a record whose point was never set
                // returns the origin rather than null; null comes back only if constructing the
                // XYZ throws.
                point = new XYZ(OrgPointX, OrgPointY, OrgPointZ);
            }
            catch
            {
                point = null;
            }

            return point;
        }
        //********************* 
        public List<Wall> GetJoiningWalls(Document doc)
        {
            var retvalList = new List<Wall>();

            if (JoinsTo == null)
            {
                return retvalList;
            }

            foreach (var j in JoinsTo)
            {
                // Walls that no longer exist in the document are skipped, so the result can be
                // shorter than JoinsTo.
                var wall = GetWall(new ElementId(j.IdInt), doc);

                if (wall != null)
                {
                    retvalList.Add(wall);
                }
            }

            return retvalList;
        }

        //********************* 
        public List<Wall> GetMiddleJoiningWalls(Document doc)
        {
            var retvalList = new List<Wall>();

            // Keeps only entries whose recorded end type is Middle; walls missing from the
            // document are skipped as in GetJoiningWalls.
            foreach (var j in JoinsTo)
            {
                if (j.EndType == WallEndType.Middle)
                {
                    var wall = GetWall(new ElementId(j.IdInt), doc);

                    if (wall != null)
                    {
                        retvalList.Add(wall);
                    }
                }
            }

            return retvalList;
        }

        //********************* 
        public void RestoreOriginal(ElementId id, UIApplication uiApp, WallEndType endType)
        {
            // The wall is looked up in the active document; if it is missing or its location is
            // not a Line, nothing changes.
            var wall = GetWall(id, uiApp.ActiveUIDocument.Document);

            if (wall != null)
            {
                var lc = LocationUtils.GetLocationCurve(wall);

                if (lc.Curve is Line)
                {
                    var orgPoint = GetOrgPoint();

                    // Begin replaces endpoint 0 and keeps endpoint 1, End does the reverse, and
                    // any other end type leaves the curve alone. Example: a line (0,0,0)-(10,0,0)
                    // with stored point (-2,0,0) and Begin becomes (-2,0,0)-(10,0,0). Setting
                    // lc.Curve edits the wall, so Revit requires an open transaction.
                    if (endType == WallEndType.Begin)
                    {
                        lc.Curve = LineUtils.NewLineBound(orgPoint, CurveUtils.GetEndPoint(lc.Curve, 1));

                    }
                    else if (endType == WallEndType.End)
                    {
                        lc.Curve = LineUtils.NewLineBound(CurveUtils.GetEndPoint(lc.Curve, 0), orgPoint);
                    }
                }
            }
        }

        //********************* 
        internal bool IsShorthenedAndConnectingShorthenedToo(Document doc)
        {
            // True only when this end was shortened and at least one joined wall's recorded end
            // was shortened too.
            if (Shortened)
            {
                return IsConnectingWallsShorthened(doc);
            }

            return false;
        }

        //********************* 
        internal bool IsConnectingWallsShorthened(Document doc)
        {
            // Returns on the first joined wall whose matching end record is shortened, so the
            // order of JoinsTo decides which wall answers.
            foreach (var j in JoinsTo)
            {
                var wall = j.GetWall(doc);

                if (wall != null)
                {
                    // Joined walls with no stored join information return null here and are passed
                    // over.
                    var wallEnds = WallJoinsPersistance.GetWallJoinInformation(wall);

                    if (wallEnds != null)
                    {
                        try
                        {
                            // A joined end with no stored record throws on lookup; the empty catch
                            // treats that as not shortened.
                            var wallEnd = wallEnds.wallEnds[j.EndType];
                            if (wallEnd.Shortened)
                            {
                                return true;
                            }
                        }
                        catch
                        { }
                    }
                }
            }

            return false;
        }

        //********************* 
        internal void SetOrgPoint(XYZ point)
        {
            // Unlike the constructor, this does not check for null, so point must be set.
            OrgPointX = point.X;
            OrgPointY = point.Y;
            OrgPointZ = point.Z;
        }


        //********************* 
        internal double GetFirstConnectingShorthenedWallGap(Document doc)
        {
            // Walks the joins like IsConnectingWallsShorthened but returns the gap of the first
            // shortened joined end; 0 means either none is shortened or that end's gap is 0.
            foreach (var j in JoinsTo)
            {
                var wall = j.GetWall(doc);

                if (wall != null)
                {
                    var wallEnds = WallJoinsPersistance.GetWallJoinInformation(wall);

                    if (wallEnds != null)
                    {
                        try
                        {
                            // Only KeyNotFoundException from a missing end key is caught below;
                            // any other exception reaches the caller, unlike the bare catch in
                            // IsConnectingWallsShorthened.
                            var wallEnd = wallEnds.wallEnds[j.EndType];
                            if (wallEnd.Shortened)
                            {
                                return wallEnds.wallEnds[j.EndType].GapDistance;
                            }
                        }
                        catch (KeyNotFoundException)
                        { }
                    }
                }
            }

            return 0;
        }
    }
}
