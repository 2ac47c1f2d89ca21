/*
 * Sorts the bounding faces of a solid, as FaceInfo objects, into six directional lists plus lists
 * for corner faces and faces with no known side, and answers questions about where a face, curve,
 * plane or cut sits. The alias properties and GetFacesByPosition link the machining names to the
 * geometric lists: TopSide is Front, TableSide is Back, FenceSide is Top, FenceOpSide is Bottom,
 * Start is Left and End is Right. Contains and Remove match faces by GUID. The geometric tests use
 * FaceUtils, PlaneUtils and PointUtils with fixed tolerances. Every list is a public field, so
 * callers may replace or empty it, and most queries first check it with IsNullOrEmptyIList.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    public class BoundingFaces
    {
        //TopSideFaces
        public List<FaceInfo> TopSideFaces
        {
            // Both accessors go straight to the FrontFaces field, so assigning this property
            // replaces FrontFaces itself and does not copy it.
            get { return FrontFaces; }
            set { FrontFaces = value; }
        }
        //TableSideFaces
        public List<FaceInfo> TableSideFaces
        {
            // Backed by BackFaces; a set replaces that field.
            get { return BackFaces; }
            set { BackFaces = value; }
        }
        //FenceSideFaces
        public List<FaceInfo> FenceSideFaces
        {
            // Backed by TopFaces, so the fence side is stored as the geometric top.
            get { return TopFaces; }
            set { TopFaces = value; }
        }
        //FenceOpSideFaces
        public List<FaceInfo> FenceOpSideFaces
        {
            // Backed by BottomFaces, matching how GetFacesByPosition maps FenceOpSide.
            get { return BottomFaces; }
            set { BottomFaces = value; }
        }
        //StartFaces
        public List<FaceInfo> StartFaces
        {
            // Backed by LeftFaces; StartFaces and LeftFaces are always the same list object.
            get { return LeftFaces; }
            set { LeftFaces = value; }
        }
        //EndFaces
        public List<FaceInfo> EndFaces
        {
            // Backed by RightFaces; a set replaces that field.
            get { return RightFaces; }
            set { RightFaces = value; }
        }

        /// <summary>
        /// Each directional list starts empty, not null, so a new instance can be filled with Add
        /// at once. Callers or GetCopy may later set a list to null.
        /// </summary>
        public List<FaceInfo> FrontFaces = new List<FaceInfo>();
        public List<FaceInfo> BackFaces = new List<FaceInfo>();
        public List<FaceInfo> TopFaces = new List<FaceInfo>();
        public List<FaceInfo> BottomFaces = new List<FaceInfo>();
        public List<FaceInfo> LeftFaces = new List<FaceInfo>();
        public List<FaceInfo> RightFaces = new List<FaceInfo>();

        /// <summary>
        /// CornerFaces is searched by Contains only. AllBoundingFaces, Remove, FindCutPositions and
        /// GetCopy leave it out, so a copy starts with a fresh empty corner list.
        /// </summary>
        public List<FaceInfo> CornerFaces = new List<FaceInfo>();
        public List<FaceInfo> UndefinedSideBoundingFaces = new List<FaceInfo>();

        /// <summary>
        /// Builds a new list on each call in the order bottom, top, back, front, left, right,
        /// undefined. Corner faces are not included. Adding to the result leaves the fields
        /// unchanged, but the FaceInfo objects are shared. A face held in two lists appears twice.
        /// </summary>
        public List<FaceInfo> AllBoundingFaces
        {
            get
            {
                List<FaceInfo> faces = new List<FaceInfo>();

                // Null or empty lists are skipped, so a list a caller set to null does not throw
                // here.
                if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces))
                {
                    faces.AddRange(BottomFaces);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(TopFaces))
                {
                    faces.AddRange(TopFaces);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(BackFaces))
                {
                    faces.AddRange(BackFaces);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces))
                {
                    faces.AddRange(FrontFaces);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(LeftFaces))
                {
                    faces.AddRange(LeftFaces);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(RightFaces))
                {
                    faces.AddRange(RightFaces);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(UndefinedSideBoundingFaces))
                {
                    faces.AddRange(UndefinedSideBoundingFaces);
                }

                return faces;
            }
        }

        public BoundingFaces()
        {

        }

        /// <summary>
        /// Looks for a face with the same GUID in each enabled list and returns true at the first
        /// hit. Each flag can exclude one list, for example checkInCorner false skips CornerFaces.
        /// When a checked list is not empty, faceInfo must not be null, because the lambda reads
        /// faceInfo.GUID.
        /// </summary>
        public bool Contains(FaceInfo faceInfo, bool checkInFront = true, bool checkInBack = true, bool checkInBottom = true, bool checkInTop = true, bool checkInLeft = true, bool checkInRight = true, bool checkInUndefined = true, bool checkInCorner = true)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces) & checkInFront)
            {
                if (FrontFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BackFaces) & checkInBack)
            {
                if (BackFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces) & checkInBottom)
            {
                if (BottomFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(TopFaces) & checkInTop)
            {
                if (TopFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(LeftFaces) & checkInLeft)
            {
                if (LeftFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(RightFaces) & checkInRight)
            {
                if (RightFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(CornerFaces) & checkInCorner)
            {
                if (CornerFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(UndefinedSideBoundingFaces) & checkInUndefined)
            {
                if (UndefinedSideBoundingFaces.Any(x => x.GUID == faceInfo.GUID)) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Searches the lists in the order front, back, bottom, top, left, right, undefined. In the
        /// first list that holds the GUID, it deletes every entry with that GUID and returns true.
        /// Later lists are left as they are: a face stored in both Front and Top is removed from
        /// Front only. CornerFaces has no flag and is never changed here.
        /// </summary>
        public bool Remove(FaceInfo faceInfo, bool checkInFront = true, bool checkInBack = true, bool checkInBottom = true, bool checkInTop = true, bool checkInLeft = true, bool checkInRight = true, bool checkInUndefined = true)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces) & checkInFront)
            {
                if (FrontFaces.Any(x => x.GUID == faceInfo.GUID)) 
                {
                    // RemoveAll drops duplicates with the same GUID in this list, not just the
                    // first one.
                    FrontFaces.RemoveAll(fi => fi.GUID == faceInfo.GUID);
                    return true; 
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BackFaces) & checkInBack)
            {
                if (BackFaces.Any(x => x.GUID == faceInfo.GUID)) 
                {
                    BackFaces.RemoveAll(fi => fi.GUID == faceInfo.GUID);
                    return true; 
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces) & checkInBottom)
            {
                if (BottomFaces.Any(x => x.GUID == faceInfo.GUID)) 
                {
                    BottomFaces.RemoveAll(fi => fi.GUID == faceInfo.GUID);
                    return true; 
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(TopFaces) & checkInTop)
            {
                if (TopFaces.Any(x => x.GUID == faceInfo.GUID)) 
                {
                    TopFaces.RemoveAll(fi => fi.GUID == faceInfo.GUID);
                    return true; 
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(LeftFaces) & checkInLeft)
            {
                if (LeftFaces.Any(x => x.GUID == faceInfo.GUID)) 
                {
                    LeftFaces.RemoveAll(fi => fi.GUID == faceInfo.GUID);
                    return true; 
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(RightFaces) & checkInRight)
            {
                if (RightFaces.Any(x => x.GUID == faceInfo.GUID)) 
                {
                    RightFaces.RemoveAll(fi => fi.GUID == faceInfo.GUID);
                    return true; 
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(UndefinedSideBoundingFaces) & checkInUndefined)
            {
                if (UndefinedSideBoundingFaces.Any(x => x.GUID == faceInfo.GUID)) 
                {
                    UndefinedSideBoundingFaces.RemoveAll(fi => fi.GUID == faceInfo.GUID);
                    return true; 
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a CutPosition for each directional list that holds a face joined to any of the cut
        /// faces, matching cfj.JoinedFace by GUID. Several positions can be returned, in the order
        /// TopSide, TableSide, FenceOpSide, FenceSide, Left, Right. For example, a cut face joined
        /// to one Back face and one Left face gives [TableSide, Left]. A null or empty cutFaces
        /// gives an empty list.
        /// </summary>
        public List<CutPosition> FindCutPositions(List<FaceInfo> cutFaces)
        {
            List<CutPosition> positions = new List<CutPosition>();
            if (!CollectionUtils.IsNullOrEmptyIList(cutFaces))
            {
                if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces))
                {
                    // Each cut face must have a JoinedFaces collection, because Any is called on
                    // it directly.
                    if (cutFaces.Any(cf => cf.JoinedFaces.Any(cfj => FrontFaces.Any(x => x.GUID == cfj.JoinedFace.GUID))))
                    {
                        positions.Add(CutPosition.TopSide);
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(BackFaces))
                {
                    if (cutFaces.Any(cf => cf.JoinedFaces.Any(cfj => BackFaces.Any(x => x.GUID == cfj.JoinedFace.GUID))))
                    {
                        positions.Add(CutPosition.TableSide);
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces))
                {
                    if (cutFaces.Any(cf => cf.JoinedFaces.Any(cfj => BottomFaces.Any(x => x.GUID == cfj.JoinedFace.GUID))))
                    {
                        positions.Add(CutPosition.FenceOpSide);
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(TopFaces))
                {
                    if (cutFaces.Any(cf => cf.JoinedFaces.Any(cfj => TopFaces.Any(x => x.GUID == cfj.JoinedFace.GUID))))
                    {
                        positions.Add(CutPosition.FenceSide);
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(LeftFaces))
                {
                    if (cutFaces.Any(cf => cf.JoinedFaces.Any(cfj => LeftFaces.Any(x => x.GUID == cfj.JoinedFace.GUID))))
                    {
                        positions.Add(CutPosition.Left);
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(RightFaces))
                {
                    if (cutFaces.Any(cf => cf.JoinedFaces.Any(cfj => RightFaces.Any(x => x.GUID == cfj.JoinedFace.GUID))))
                    {
                        positions.Add(CutPosition.Right);
                    }
                }
            }
            return positions;
        }

        /// <summary>
        /// Checks bottom, top, back and front, in that order, and stops at the first list where
        /// some candidate in faces lies on one of its faces. The call passes the bounding face
        /// first and the candidate second. fI is the first such candidate in the order of faces.
        /// Left and right faces are never tested. On false, fI is null and position is None.
        /// </summary>
        public bool FaceIsOnSideFace(List<FaceInfo> faces, out FaceInfo fI, out CutPosition position)
        {
            fI = null;
            position = CutPosition.None;

            if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces))
            {
                // faces must not be null once any of these lists is non-empty. Find returns null
                // on no match, which lets the next list be tried.
                fI = faces.Find(x => BottomFaces.Any(f => FaceUtils.IsOnFace(f.F, x.F)));
                if (fI != null)
                {
                    position = CutPosition.FenceOpSide;
                    return true;
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(TopFaces))
            {
                fI = faces.Find(x => TopFaces.Any(f => FaceUtils.IsOnFace(f.F, x.F)));
                if (fI != null)
                {
                    position = CutPosition.FenceSide;
                    return true;
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BackFaces))
            {
                fI = faces.Find(x => BackFaces.Any(f => FaceUtils.IsOnFace(f.F, x.F)));
                if (fI != null)
                {
                    position = CutPosition.TableSide;
                    return true;
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces))
            {
                fI = faces.Find(x => FrontFaces.Any(f => FaceUtils.IsOnFace(f.F, x.F)));
                if (fI != null)
                {
                    position = CutPosition.TopSide;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws the edges of the six directional lists, with the same flag and value for each
        /// face. Corner and undefined faces are not drawn; DrawUndefinedFaces handles the undefined
        /// list. Unlike the query methods, these lists are used without a null check.
        /// </summary>
        public void DrawFaces(Document doc)
        {
            LeftFaces.ForEach(x => DrawUtils.DrawFaceEadges(doc, x.F, false, 1d));
            RightFaces.ForEach(x => DrawUtils.DrawFaceEadges(doc, x.F, false, 1d));

            BackFaces.ForEach(x => DrawUtils.DrawFaceEadges(doc, x.F, false, 1d));
            FrontFaces.ForEach(x => DrawUtils.DrawFaceEadges(doc, x.F, false, 1d));

            BottomFaces.ForEach(x => DrawUtils.DrawFaceEadges(doc, x.F, false, 1d));
            TopFaces.ForEach(x => DrawUtils.DrawFaceEadges(doc, x.F, false, 1d));
        }

        /// <summary>
        /// Draws only the undefined-side faces, with the same arguments as DrawFaces.
        /// </summary>
        public void DrawUndefinedFaces(Document doc)
        {
            UndefinedSideBoundingFaces.ForEach(x => DrawUtils.DrawFaceEadges(doc, x.F, false, 1d));
        }

        /// <summary>
        /// Returns true when one list, tried in the order bottom, top, back, front, holds every
        /// curve. Each curve may lie on a different face of that list, but all must fall in the
        /// same list. Curves split across Top and Back give false. An empty curves list gives true
        /// as soon as any of the four lists is non-empty, because All is true on an empty sequence.
        /// </summary>
        public bool CurvesAreOnSideFace(List<Curve> curves)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces))
            {
                // 0.0001 is the on-face tolerance for curves, ten times tighter than the plane
                // test in IsAnyFaceOnPlane.
                if (curves.All(x => BottomFaces.Any(f => FaceUtils.IsOnFace(f.F, x, 0.0001))))
                {
                    return true;
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(TopFaces))
            {
                if (curves.All(x => TopFaces.Any(f => FaceUtils.IsOnFace(f.F, x, 0.0001))))
                {
                    return true;
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BackFaces))
            {
                if (curves.All(x => BackFaces.Any(f => FaceUtils.IsOnFace(f.F, x, 0.0001))))
                {
                    return true;
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces))
            {
                if (curves.All(x => FrontFaces.Any(f => FaceUtils.IsOnFace(f.F, x, 0.0001))))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if any bottom, top, back or front face lies on p within 0.001. A null plane gives
        /// false, and left and right faces are not tested.
        /// </summary>
        public bool IsAnyFaceOnPlane(Autodesk.Revit.DB.Plane p)
        {
            if (p != null)
            {
                if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces))
                {
                    if (BottomFaces.Any(f => PlaneUtils.IsFaceOnPlane(f.F, p, false, 0.001)))
                    {
                        return true;
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(TopFaces))
                {
                    if (TopFaces.Any(f => PlaneUtils.IsFaceOnPlane(f.F, p, false, 0.001)))
                    {
                        return true;
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(BackFaces))
                {
                    if (BackFaces.Any(f => PlaneUtils.IsFaceOnPlane(f.F, p, false, 0.001)))
                    {
                        return true;
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces))
                {
                    if (FrontFaces.Any(f => PlaneUtils.IsFaceOnPlane(f.F, p, false, 0.001)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Returns the live list held by this object, not a copy, so changes to the result change
        /// these bounding faces. None, and any position not listed, give null.
        /// </summary>
        public List<FaceInfo> GetFacesByPosition(CutPosition pos)
        {
            switch (pos)
            {
                case CutPosition.TableSide:
                    return BackFaces;
                case CutPosition.FenceOpSide:
                    return BottomFaces;
                case CutPosition.TopSide:
                    return FrontFaces;
                case CutPosition.Left:
                    return LeftFaces;
                case CutPosition.Right:
                    return RightFaces;
                case CutPosition.FenceSide:
                    return TopFaces;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every list is checked with no early return, so a later match overwrites an earlier one.
        /// The effective priority is back, then front, bottom, top, right, left. For example, if
        /// normal matches both a Left face and a Top face, position ends as FenceSide and the plane
        /// comes from the Top face. If nothing matches, position keeps the caller's value.
        /// </summary>
        public Autodesk.Revit.DB.Plane FindPlaneByNormal(XYZ normal, ref CutPosition position)
        {
            FaceInfo fI = null;

            if (!CollectionUtils.IsNullOrEmptyIList(LeftFaces))
            {
                if (LeftFaces.Any(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001)))
                {
                    position = CutPosition.Left;
                    // Within one list, Find returns the first face whose normal matches within
                    // 0.0001, which is the same face that Any found.
                    fI = LeftFaces.Find(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001));
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(RightFaces))
            {
                if (RightFaces.Any(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001)))
                {
                    position = CutPosition.Right;
                    fI = RightFaces.Find(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001));
                }
            }

            if (!CollectionUtils.IsNullOrEmptyIList(TopFaces))
            {
                if (TopFaces.Any(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001)))
                {
                    position = CutPosition.FenceSide;
                    fI = TopFaces.Find(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001));
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces))
            {
                if (BottomFaces.Any(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001)))
                {
                    position = CutPosition.FenceOpSide;
                    fI = BottomFaces.Find(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001));
                }
            }

            if (!CollectionUtils.IsNullOrEmptyIList(FrontFaces))
            {
                if (FrontFaces.Any(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001)))
                {
                    position = CutPosition.TopSide;
                    fI = FrontFaces.Find(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001));
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BackFaces))
            {
                if (BackFaces.Any(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001)))
                {
                    position = CutPosition.TableSide;
                    fI = BackFaces.Find(ff => PointUtils.IsTwoPointsEqualByDoubleComparison(ff.N, normal, 0.0001));
                }
            }

            // The null-conditional gives null when no face matched, so callers must check the
            // result before using the plane.
            return fI?.PlaneByCenter;
        }

        /// <summary>
        /// Gives a shallow copy: each list is new, with null entries dropped, but it holds the same
        /// FaceInfo objects. A list that is null here stays null in the copy.
        /// </summary>
        public BoundingFaces GetCopy()
        {
            // The initializer runs after the field initializers, so it replaces the fresh empty
            // lists. CornerFaces is not assigned and stays empty.
            BoundingFaces bf = new BoundingFaces
            {
                BottomFaces = BottomFaces?.FindAll(x => x != null),
                TopFaces = TopFaces?.FindAll(x => x != null),
                LeftFaces = LeftFaces?.FindAll(x => x != null),
                RightFaces = RightFaces?.FindAll(x => x != null),
                BackFaces = BackFaces?.FindAll(x => x != null),
                FrontFaces = FrontFaces?.FindAll(x => x != null),
                UndefinedSideBoundingFaces = UndefinedSideBoundingFaces?.FindAll(x => x != null)
            };

            return bf;
        }
    }
}
