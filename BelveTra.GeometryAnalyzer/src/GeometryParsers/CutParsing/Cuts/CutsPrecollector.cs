using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.VCuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.Utilities.Comparers;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    public class CutsPrecollector : ICutsPrecollector
    {
        private DocumentContainer _docH = null;
        private bool _onlyCutsWithRemainingFaces = false;
        public List<CutInfo> Cuts
        {
            get { return _cuts; }
            set { _cuts = value; }
        }

        private List<CutInfo> _cuts = new List<CutInfo>();

        public CutsPrecollector(DocumentContainer docH, bool onlyCutsWithRemainingFaces = false)
        {
            _docH = docH;
            _onlyCutsWithRemainingFaces = onlyCutsWithRemainingFaces;
        }

        /// <summary>
        /// Entry point. Resets Cuts and then collects cuts in a fixed order: start/end, end V-cuts,
        /// along-side cuts, rip cuts (only when UseBpOriginalGeometry is set), remaining faces,
        /// undefined bounding faces, and finally drill splitting. allFacesCur and bf may be
        /// changed.
        /// </summary>
        public List<CutInfo> CollectPossibleCuts(IParsedElement parsedElement, List<FaceInfo> allFacesCur)
        {
            Cuts = new List<CutInfo>();
            try
            {
                PositionVectors pV = parsedElement.PV;
                BoundingPlanes bp = parsedElement.BP;
                BoundingFaces bf = parsedElement.BF;

                // Faces that lie on no side of the bounding box. They are the input for start/end
                // detection and for the remaining-face analysis.
                List<FaceInfo> remainingFaces = allFacesCur.FindAll(x => !bf.Contains(x, true, true, true, true, true, true, true, true));

                //find start and end
                FindStartEndCleanCutFaces(parsedElement, bp, remainingFaces, ref bf);

                //look for start and end v cuts
                AddEndCuts(parsedElement, bf.LeftFaces, bp, CutPosition.Left, allFacesCur);
                AddEndCuts(parsedElement, bf.RightFaces, bp, CutPosition.Right, allFacesCur);

                //look for along side cuts
                ParseAlongSideCutOfBoundingFaces(bp, bf.BackFaces, CutPosition.TableSide, allFacesCur);
                ParseAlongSideCutOfBoundingFaces(bp, bf.FrontFaces, CutPosition.TopSide, allFacesCur);
                ParseAlongSideCutOfBoundingFaces(bp, bf.TopFaces, CutPosition.FenceSide, allFacesCur);
                ParseAlongSideCutOfBoundingFaces(bp, bf.BottomFaces, CutPosition.FenceOpSide, allFacesCur);

                //look for longitudional cuts (ripping or tapering cut)
                if (parsedElement.UseBpOriginalGeometry)
                {
                    ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.BackFaces, CutPosition.TableSide, allFacesCur);
                    ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.FrontFaces, CutPosition.TopSide, allFacesCur);
                    ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.TopFaces, CutPosition.FenceSide, allFacesCur);
                    ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.BottomFaces, CutPosition.FenceOpSide, allFacesCur);
                }

                if (!remainingFaces.IsNullOrEmptyIList())
                {
                    AnalyzeRemainingFaces(parsedElement, bp, bf, allFacesCur, remainingFaces);

                    if (_onlyCutsWithRemainingFaces)
                    {
                        // Keeps start and end cuts in every case. Any other cut is dropped unless
                        // at least one of its faces is among the remaining faces.
                        _cuts.RemoveAll(c => c.Type != CutType.StartCut && c.Type != CutType.EndCut && !remainingFaces.Any(rf => c.AllFaces.Any(cf => cf.GUID == rf.GUID)));
                    }
                }

                //just in case if there are still some undefined remaining faces, we will try to analyze
                if (!bf.UndefinedSideBoundingFaces.IsNullOrEmptyIList())
                {
                    //check if none of facetype of bounding faces is not an V cut. if is such fact, remove it from bounding faces, as it was an v cut on same plane - no additional cut on such plane
                    bf.UndefinedSideBoundingFaces.RemoveAll(x => Cuts.Any(cut => cut.CutFaces.Any(f => f.GUID == x.GUID) ||
                                                                                            cut.CutFacesOnSamePlanes.Any(f => f.GUID == x.GUID)));

                    //start analyse potential remaining faces on main sides
                    List<CutInfo> remainingCuts = AnalyzeUndefinedFacesInBoundingFaces(bp, bf, allFacesCur);

                    if (!remainingCuts.IsNullOrEmptyIList())
                    {
                        Cuts.AddRange(remainingCuts);
                    }

                    //recheck if none of facetype of bounding faces is not an V cut. if is such fact, remove it from bounding faces, as it was an v cut on same plane - no additional cut on such plane
                    bf.UndefinedSideBoundingFaces.RemoveAll(x => Cuts.Any(cut => cut.CutFaces.Any(f => f.GUID == x.GUID) ||
                                                                                            cut.CutFacesOnSamePlanes.Any(f => f.GUID == x.GUID)));

                    
                    //if we still have undefined sides need to try to fix it
                    //we will try to recalculate corresponding cuts once again
                    if (!(parsedElement.E is Part))
                    {
                        // Second pass for non-Part beams that are not I-beams. It runs when some
                        // bounding faces are still undefined: the cuts are dropped and those faces
                        // are moved into allFacesCur, so the searches run again with them treated
                        // as ordinary faces.
                        if (!bf.UndefinedSideBoundingFaces.IsNullOrEmptyIList() && !BeamUtils.IsIBeamByProfile(parsedElement.E as FamilyInstance))
                        {
                            //clear cuts and add undefined cuts to allfaces
                            Cuts = new List<CutInfo>();
                            var undefinedFaces = bf.UndefinedSideBoundingFaces.Select(x => x).ToList();
                            bf.UndefinedSideBoundingFaces.Clear();
                            // This changes the caller's list, and the final Undifiend filter sees
                            // these added faces.
                            allFacesCur.AddRange(undefinedFaces);

                            //recalculate and find start and end
                            remainingFaces = allFacesCur.FindAll(x => !bf.Contains(x, true, true, true, true, true, true, true, true));

                            //look for start and end v cuts
                            AddEndCuts(parsedElement, bf.LeftFaces, bp, CutPosition.Left, allFacesCur);
                            AddEndCuts(parsedElement, bf.RightFaces, bp, CutPosition.Right, allFacesCur);

                            //inspect for along side cuts
                            ParseAlongSideCutOfBoundingFaces(bp, bf.BackFaces, CutPosition.TableSide, allFacesCur);
                            ParseAlongSideCutOfBoundingFaces(bp, bf.FrontFaces, CutPosition.TopSide, allFacesCur);
                            ParseAlongSideCutOfBoundingFaces(bp, bf.TopFaces, CutPosition.FenceSide, allFacesCur);
                            ParseAlongSideCutOfBoundingFaces(bp, bf.BottomFaces, CutPosition.FenceOpSide, allFacesCur);

                            //look for longitudional cuts (ripping or tapering cut)
                            if (parsedElement.UseBpOriginalGeometry)
                            {
                                ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.BackFaces, CutPosition.TableSide, allFacesCur);
                                ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.FrontFaces, CutPosition.TopSide, allFacesCur);
                                ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.TopFaces, CutPosition.FenceSide, allFacesCur);
                                ParseLongitiudionalSideCutOfBoundingFaces(bp, bf.BottomFaces, CutPosition.FenceOpSide, allFacesCur);
                            }

                            if (!remainingFaces.IsNullOrEmptyIList())
                            {
                                AnalyzeRemainingFaces(parsedElement, bp, bf, allFacesCur, remainingFaces);

                                if (_onlyCutsWithRemainingFaces)
                                {
                                    _cuts.RemoveAll(c => c.Type != CutType.StartCut && c.Type != CutType.EndCut && !remainingFaces.Any(rf => c.AllFaces.Any(cf => cf.GUID == rf.GUID)));
                                }
                            }
                        }
                    }
                }

                if (!Cuts.IsNullOrEmptyIList())
                {
                    //extract drill cut and try to extract possible cut position
                    if (Cuts.Any(x => x.CutFaces.Any(c => c.F is CylindricalFace)))
                    {
                        Cuts = ExtractPossibleDrills(Cuts, bp, bf);
                    }
                }

                foreach (CutInfo cut in Cuts)
                {
                    // Faces of undefined cuts that are no longer in allFacesCur are dropped.
                    if (cut.Type == CutType.Undifiend)
                        cut.CutFaces.RemoveAll(fi => !allFacesCur.Any(ffc => ffc.GUID == fi.GUID));
                }
            }
            catch
            {
            }

            return Cuts;
        }

        private List<CutInfo> AnalyzeUndefinedFacesInBoundingFaces(BoundingPlanes bp, BoundingFaces bf, List<FaceInfo> allFacesCur)
        {
            List<CutInfo> remainingCuts = new List<CutInfo>();

            try
            {
                // Only exactly two planar undefined faces that form a possible V end cut give a
                // cut. Anything else returns an empty list.
                if (!bf.UndefinedSideBoundingFaces.IsNullOrEmptyIList() &&
                    bf.UndefinedSideBoundingFaces.All(f => f.F is PlanarFace) &&
                    bf.UndefinedSideBoundingFaces.Count == 2 &&
                    CutsRecognizeUtils.IsPossibleVEndCut(bp, allFacesCur, bf.UndefinedSideBoundingFaces))
                {
                    //adding v end cut and determine the left and right one
                    CutInfo cutInfo = new CutInfo()
                    {
                        Position = CutPosition.None
                    };
                    cutInfo.Type = CutType.VCut;

                    // Only the first face's centre decides the side. When the distances to the
                    // left and right planes are equal within tolerance, the cut counts as Left.
                    var pointOnVCutFace = bf.UndefinedSideBoundingFaces[0].F.GetFaceCenter();
                    //define is is left or right cut. calculate can solution
                    var projLeft = ProjectionUtils.PointProjectionOnPlane(bp.Left, pointOnVCutFace);
                    var projRight = ProjectionUtils.PointProjectionOnPlane(bp.Right, pointOnVCutFace);
                    var distanceLeft = projLeft.DistanceTo(pointOnVCutFace);
                    var distanceRight = projRight.DistanceTo(pointOnVCutFace);

                    if (distanceLeft < distanceRight || distanceLeft.IsDoublesEqual(distanceRight))
                    {
                        //left cut
                        cutInfo.Position = CutPosition.Left;
                    }
                    else
                    {
                        cutInfo.Position = CutPosition.Right;
                    }

                    cutInfo.MainFace = bf.UndefinedSideBoundingFaces[0];
                    // The cut holds a copy of the bounding-face list, so the later RemoveAll and
                    // Clear on UndefinedSideBoundingFaces leave this cut's faces as they are.
                    cutInfo.CutFaces = bf.UndefinedSideBoundingFaces.ToList();

                    remainingCuts.Add(cutInfo);
                }

            }
            catch 
            {

            }

            return remainingCuts;
        }

        /// <summary>
        /// Groups the end faces by shared plane. Two groups that make a valid V end cut become one
        /// VCut. A group left unpaired becomes a Start or End cut when it is clean. Otherwise it is
        /// removed from faces, which is the caller's bf list.
        /// </summary>
        private void AddEndCuts(IParsedElement parsedElement, List<FaceInfo> faces, BoundingPlanes bp, CutPosition cutPosition, List<FaceInfo> allFacesCur)
        {
            //separate alongside cuts at same bounding faces, if available that faces are on same plane
            List<List<FaceInfo>> separatedFaceGroups = new List<List<FaceInfo>>();
            List<string> passedFaceIds = new List<string>();
            foreach (FaceInfo fI in faces)
            {
                if (!passedFaceIds.Any(x => x == fI.GUID))
                {
                    List<FaceInfo> samePlaneFaces = new List<FaceInfo>();

                    var facePlane = fI.PlaneByCenter;

                    foreach(FaceInfo fIn in faces)
                    {
                        if (!passedFaceIds.Any(x => x == fIn.GUID))
                        {
                            if (facePlane.IsTheSamePlane(fIn.PlaneByCenter))
                            {
                                passedFaceIds.Add(fIn.GUID);
                                samePlaneFaces.Add(fIn);
                            }
                        }
                    }

                    separatedFaceGroups.Add(samePlaneFaces);
                }
            }

            //find possible cut from separated faces ->
            List<int> parsedGroupIndicies = new List<int>();
            // Each group is paired at most once; the indices of both paired groups are recorded.
            // Only the first valid face pair between two groups is used.
            for (int i = 0; i < separatedFaceGroups.Count; i++)
            {
                //check if group is already parsed
                if (!parsedGroupIndicies.Any(x => x == i))
                {
                    //skip already parsed groups
                    List<FaceInfo> groupFaces1 = separatedFaceGroups[i];

                    bool allFacesAreParsedWithNoCut = true;
                    for (int j = 0; j < separatedFaceGroups.Count; j++)
                    {
                        //skip processing comparition on groups on same index within for loops and already compared groups
                        if (i != j && !parsedGroupIndicies.Any(x => x == j))
                        {
                            //ready to compare
                            List<FaceInfo> groupFaces2 = separatedFaceGroups[j];

                            List<string> parsedFaceIndicies = new List<string>();

                            //compare each face from first group with face in second group to find possible tip and tail v cut faces
                            foreach (FaceInfo face1 in groupFaces1)
                            {
                                foreach (FaceInfo face2 in groupFaces2)
                                {
                                    if (face1.GUID != face2.GUID)
                                    {
                                        if (CutsRecognizeUtils.IsPossibleVEndCut(bp, allFacesCur, new List<FaceInfo>() { face1, face2 }))
                                        {
                                            //parse to check if this possible v cut is valid on boundingboxes to avoid undefined cuts at start and end to be index cuts for hare and tongue

                                            if (VCutParserFrontBackHundegger.IsPossibleVCutOnEnd(bp, new List<FaceInfo>() { face1, face2 }, cutPosition))
                                            {
                                                parsedGroupIndicies.Add(i);
                                                parsedGroupIndicies.Add(j);

                                                CutInfo cutInfo = new CutInfo();
                                                cutInfo.MainFace = face1;
                                                cutInfo.Position = cutPosition;
                                                cutInfo.CutFaces = new List<FaceInfo>() { face1, face2 };
                                                cutInfo.CutFacesOnSamePlanes.AddRange(groupFaces1);
                                                cutInfo.CutFacesOnSamePlanes.AddRange(groupFaces2);
                                                cutInfo.Type = CutType.VCut;

                                                Cuts.Add(cutInfo);

                                                allFacesAreParsedWithNoCut = false;

                                                break;
                                            }
                                        }
                                    }
                                }

                                if (!allFacesAreParsedWithNoCut)
                                    break;
                            }
                        }

                        if (!allFacesAreParsedWithNoCut)
                            break;
                    }

                    //everething is parsed and that faces is general start end, not v cut. we need to recheck if it is clean start end
                    //and if not, remove that faces from check
                    if (allFacesAreParsedWithNoCut)
                    {
                        //get first face from group for general info
                        if (CutInfo.CheckIfFacePlaneCutIsClean(groupFaces1[0], parsedElement.Faces, 0.00985))
                        {
                            CutInfo cutInfo = new CutInfo();
                            cutInfo.MainFace = groupFaces1[0];
                            cutInfo.Position = cutPosition;
                            cutInfo.CutFaces = new List<FaceInfo>() { groupFaces1[0] };
                            cutInfo.CutFacesOnSamePlanes.AddRange(groupFaces1);
                            cutInfo.Type = cutPosition == CutPosition.Left ? CutType.StartCut : CutType.EndCut;

                            Cuts.Add(cutInfo);
                        }
                        else
                        {
                            //this is part of another cut
                            //avoid analyzing cuts assigned to this bounding faces
                            faces.RemoveAll(x => groupFaces1.Any(lf => lf.GUID == x.GUID));
                        }
                    }
                }
            }
        }

        private void ParseLongitiudionalSideCutOfBoundingFaces(BoundingPlanes bp, List<FaceInfo> faces, CutPosition cutPosition, List<FaceInfo> allFacesCur)
        {
            try
            {
                var cutPosPlane = bp.GetBoundingPlaneByPosition(cutPosition);
                if (!(cutPosPlane is null))
                {
                    // A rip face faces the same way as its bounding plane, is clean, and does not
                    // lie on that plane. Exactly one such face is needed; two or more give no cut.
                    var longFaces = faces.FindAll(x => x.N.AreEqual(cutPosPlane.Normal) &&
                                                        CutInfo.CheckIfFacePlaneCutIsClean(x, allFacesCur, 0.00985) &&
                                                        !x.C.DistanceTo(cutPosPlane).IsDoubleEqual(0));

                    if (!longFaces.IsNullOrEmptyIList() && longFaces.Count == 1)
                    {
                        //single long face -> single long cut
                        CutInfo cutInfo = new CutInfo()
                        {
                            Position = cutPosition

                        };
                        cutInfo.MainFace = longFaces[0];
                        cutInfo.CutFaces = new List<FaceInfo>() { longFaces[0] };
                        cutInfo.Type = CutType.LongitudinalRipCut;

                        _cuts.Add(cutInfo);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
        }

        private void ParseAlongSideCutOfBoundingFaces(BoundingPlanes bp, List<FaceInfo> faces, CutPosition cutPosition, List<FaceInfo> allFacesCur)
        {
            var cutPosPlane = bp.GetBoundingPlaneByPosition(cutPosition);
            if (!(cutPosPlane is null))
            {
                //in this method we are analyzing for not main planes and bounding faces on that planes.

                //alongSide cut is registered if there are 2+ faces which are not on bounding plane and its normale is like cutPos
                //we need to get only clean cut faces of that plane, as there may be possibility to have an taper along side cut
                // ex. 1/5 taper of plate where is the main cut on 2/5 and 5/5 of planks. in that cae we may catch not clean faces on same plane, but those not in clean state.
                if (faces.Any(x => !x.N.IsAlmostEqualTo(cutPosPlane.Normal))) 
                {
                    //continue with the same plane faces
                    if (faces.Count > 2)
                    {
                        //get clean cut faces
                        var alongFaces = faces.FindAll(x => CutInfo.IsCleanCutFace(x, bp, allFacesCur) && 
                                                            !x.N.IsAlmostEqualTo(cutPosPlane.Normal));

                        // With more than two faces, only the clean tilted ones count, and more
                        // than two of those give no cut. This keeps tapered cuts over several
                        // faces from being split into single cuts.
                        if (!(alongFaces.Count > 2))
                        {
                            //single along face -> single along cut
                            foreach (FaceInfo fI in alongFaces)
                            {
                                if (!fI.N.IsAlmostEqualTo(cutPosPlane.Normal))
                                {
                                    CutInfo cutInfo = new CutInfo();
                                    cutInfo.MainFace = fI;
                                    cutInfo.Position = cutPosition;
                                    cutInfo.CutFaces = new List<FaceInfo>() { fI };
                                    cutInfo.Type = CutType.AlongSideCut;

                                    Cuts.Add(cutInfo);
                                }
                            }
                        }
                    }
                    else
                    {
                        //single along face -> single along cut
                        foreach (FaceInfo fI in faces)
                        {
                            if (!fI.N.IsAlmostEqualTo(cutPosPlane.Normal))
                            {
                                CutInfo cutInfo = new CutInfo();
                                cutInfo.MainFace = fI;
                                cutInfo.Position = cutPosition;
                                // With two or fewer faces, every tilted face gives a cut that
                                // holds all of the side's faces, parallel ones included. Two
                                // tilted faces therefore give two cuts with the same face list.
                                cutInfo.CutFaces = faces.Select(x => x).ToList();
                                cutInfo.Type = CutType.AlongSideCut;

                                Cuts.Add(cutInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds cuts in faces that the bounding-side searches did not claim. It starts from every
        /// face already used by a cut and grows groups of joined faces outward from each side's
        /// faces.
        /// </summary>
        private void AnalyzeRemainingFaces(IParsedElement parsedElement, BoundingPlanes bp, BoundingFaces bf, List<FaceInfo> allFaces, List<FaceInfo> remainingFaces)
        {
            //start analysing remainig faces to parse cuts
            //there may be still 3 possible cases of cuts:
            // - 0. possible main side cut is not recognized as it doesnt satisfy rule as bounding face as not all of touching faces are catched by test as bounstart and bound end
            // - 1. possible missing along side cut - on top, table or bottom.front. (longitidional cuts may be parsed too) 
            // - 2. possible cuts which are used for rounded holes into extrusion elements
            //lets start with 0 part

            List<FaceInfo> alreadyAnalyzedFaces = new List<FaceInfo>();

            //we need to find already analyzed faces
            if (!Cuts.IsNullOrEmptyIList())
            {
                foreach (CutInfo c in Cuts)
                {
                    if (c.MainFace != null)
                    {
                        alreadyAnalyzedFaces.Add(c.MainFace);
                    }

                    if (!c.CutFaces.IsNullOrEmptyIList())
                    {
                        alreadyAnalyzedFaces.AddRange(c.CutFaces);
                    }

                    if (!c.CutFacesOnSamePlanes.IsNullOrEmptyIList())
                    {
                        alreadyAnalyzedFaces.AddRange(c.CutFacesOnSamePlanes);
                    }
                }
            }

            //start the process of analyze remaining faces.
            //look for main side faces
            ParseSideCuts(parsedElement, bf.TopFaces, bp, bf, allFaces, CutPosition.FenceSide, ref alreadyAnalyzedFaces);
            ParseSideCuts(parsedElement, bf.BottomFaces, bp, bf, allFaces, CutPosition.FenceOpSide, ref alreadyAnalyzedFaces);
            ParseSideCuts(parsedElement, bf.FrontFaces, bp, bf, allFaces, CutPosition.TopSide, ref alreadyAnalyzedFaces);
            ParseSideCuts(parsedElement, bf.BackFaces, bp, bf, allFaces, CutPosition.TableSide, ref alreadyAnalyzedFaces);
            ParseSideCuts(parsedElement, bf.LeftFaces, bp, bf, allFaces, CutPosition.Left, ref alreadyAnalyzedFaces);
            ParseSideCuts(parsedElement, bf.RightFaces, bp, bf, allFaces, CutPosition.Right, ref alreadyAnalyzedFaces);
        }

        /// <summary>
        /// /Find start and end cuts by recognition of state: start or end
        /// </summary>
        /// <param name="parsedElement"></param>
        /// <param name="bp"></param>
        /// <param name="allFaces"></param>
        /// <param name="bf"></param>
        private void FindStartEndCleanCutFaces(IParsedElement parsedElement, BoundingPlanes bp, List<FaceInfo> allFaces, ref BoundingFaces bf)
        {
            // Each face that passes the end-cut test becomes its own Start or End cut. It goes to
            // the nearer end plane, with a tie counting as Left.
            foreach (FaceInfo fI in allFaces)
            {
                var cutIsStartOrEnd = CutInfo.IsCutFaceIsEndCut(fI, bp, parsedElement.Faces);
                if (cutIsStartOrEnd)
                {
                    CutInfo cutInfo = new CutInfo();
                    cutInfo.MainFace = fI;
                    cutInfo.CutFaces = new List<FaceInfo>() { fI };

                    var pointOnCutFace = fI.F.GetFaceCenter();
                    //calculate can solution
                    var projLeft = ProjectionUtils.PointProjectionOnPlane(bp.Left, pointOnCutFace);
                    var projRight = ProjectionUtils.PointProjectionOnPlane(bp.Right, pointOnCutFace);

                    var distanceLeft = projLeft.DistanceTo(pointOnCutFace);
                    var distanceRight = projRight.DistanceTo(pointOnCutFace);

                    if (distanceLeft < distanceRight || distanceLeft.IsDoublesEqual(distanceRight))
                    {
                        //left cut
                        cutInfo.Type = CutType.StartCut;
                        cutInfo.Position = CutPosition.Left;
                        bf.LeftFaces.Add(fI);
                    }
                    else
                    {
                        cutInfo.Type = CutType.EndCut;
                        cutInfo.Position = CutPosition.Right;
                        bf.RightFaces.Add(fI);
                    }

                    Cuts.Add(cutInfo);
                }
            }
        }

        private void ParseSideCuts(IParsedElement parsedElement, List<FaceInfo> faces, BoundingPlanes bp, BoundingFaces bf, List<FaceInfo> allFaces, CutPosition cutPosition, ref List<FaceInfo> alreadyAnalyzedFaces)
        {
            if (!faces.IsNullOrEmptyIList())
            {
                foreach (FaceInfo fI in faces)
                {
                    // Joined faces that lie on a bounding side are skipped, so growing the group
                    // never climbs onto the main sides.
                    if (!fI.JoinedFaces.IsNullOrEmptyIList())
                    {
                        //resolve joined faces without bounding faces involved
                        List<JoinedFacesInfo> jFacesCl = new List<JoinedFacesInfo>(fI.JoinedFaces);
                        jFacesCl.RemoveAll(x => bf.Contains(x.JoinedFace, true, true, true, true, true, true, true, true));

                        if (!jFacesCl.IsNullOrEmptyIList())
                        {
                            foreach (JoinedFacesInfo jfi in jFacesCl)
                            {
                                //check if suh face is not already processed and contained in v cut
                                if (!Cuts.Any(c => c.CutFaces.Any(cf => cf.GUID == jfi.JoinedFace.GUID)))
                                {
                                    //!!! DO NOT place it above: check if this joined face is not already anaylized. if is, skip it.
                                    if (!alreadyAnalyzedFaces.Any(x => x.GUID == jfi.JoinedFace.GUID))
                                    {
                                        //adding joinedface to list of already resolved faces
                                        alreadyAnalyzedFaces.Add(jfi.JoinedFace);

                                        //initial list of faces in new cut
                                        List<FaceInfo> facesInCut = new List<FaceInfo>() { jfi.JoinedFace };

                                        //proceed to go deeper and more deeper to the face-by-face and find out if there are still suitable joined faces to create a cut
                                        ProceedSearchForJointFaces(bf, jfi, facesInCut, alreadyAnalyzedFaces);

                                        List<FaceInfo> cFaces = facesInCut.Select(x => x).ToList();

                                        foreach (FaceInfo fI2 in cFaces)
                                        {
                                            var cutIsStartOrEnd = CutInfo.IsCutFaceIsEndCut(fI2, bp, parsedElement.Faces);
                                            if (cutIsStartOrEnd)
                                            {
                                                // End faces found within a joined group become
                                                // separate Start or End cuts and are taken out of
                                                // the group.
                                                facesInCut.RemoveAll(x => x.GUID == fI2.GUID);

                                                CutInfo cutInfo = new CutInfo();
                                                cutInfo.MainFace = fI2;
                                                cutInfo.CutFaces = new List<FaceInfo>() { fI2 };

                                                var pointOnCutFace = fI2.F.GetFaceCenter();
                                                //calculate can solution
                                                var projLeft = ProjectionUtils.PointProjectionOnPlane(bp.Left, pointOnCutFace);
                                                var projRight = ProjectionUtils.PointProjectionOnPlane(bp.Right, pointOnCutFace);

                                                var distanceLeft = projLeft.DistanceTo(pointOnCutFace);
                                                var distanceRight = projRight.DistanceTo(pointOnCutFace);

                                                if (distanceLeft < distanceRight || distanceLeft.IsDoublesEqual(distanceRight))
                                                {
                                                    //left cut
                                                    cutInfo.Type = CutType.StartCut;
                                                    cutInfo.Position = CutPosition.Left;
                                                }
                                                else
                                                {
                                                    cutInfo.Type = CutType.EndCut;
                                                    cutInfo.Position = CutPosition.Right;
                                                }

                                                Cuts.Add(cutInfo);
                                            }
                                        }

                                        if (!facesInCut.IsNullOrEmptyIList())
                                        {
                                            CutInfo cutInfo = new CutInfo()
                                            {
                                                Position = cutPosition
                                            };

                                            // The side face that started the search becomes
                                            // MainFace even though it is not in CutFaces. The cut
                                            // has no Type set here.
                                            cutInfo.MainFace = fI;
                                            cutInfo.CutFaces = facesInCut;
                                            _cuts.Add(cutInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk over joined faces. The shared alreadyAnalyzedFaces list keeps a face
        /// from being visited twice, which also stops loops in the join graph.
        /// </summary>
        private void ProceedSearchForJointFaces(BoundingFaces bf, JoinedFacesInfo jfi, List<FaceInfo> facesInCut, List<FaceInfo> alreadyAnalyzedFaces)
        {
            //search for linked faces to a new cut
            if (jfi != null)
            {
                //resolve joined faces without bounding faces involved
                List<JoinedFacesInfo> jCFaces = new List<JoinedFacesInfo>(jfi.JoinedFace.JoinedFaces);
                jCFaces.RemoveAll(x => bf.Contains(x.JoinedFace, true, true, true, true, true, true, true, true));
                jCFaces.RemoveAll(x => alreadyAnalyzedFaces.Any(a => a.GUID == x.JoinedFace.GUID));

                if (jCFaces.Count > 0)
                {
                    foreach (JoinedFacesInfo sub in jCFaces)
                    {
                        //!!! DO NOT place it above: check if this joined face is not already anaylized. if is, skip it.
                        if (!alreadyAnalyzedFaces.Any(a => a.GUID == sub.JoinedFace.GUID))
                        {
                            alreadyAnalyzedFaces.Add(sub.JoinedFace);
                            facesInCut.Add(sub.JoinedFace);
                            ProceedSearchForJointFaces(bf, sub, facesInCut, alreadyAnalyzedFaces);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list that replaces the cuts. Only cuts that mix cylindrical and
        /// non-cylindrical faces are split up. Pure-cylinder or pure-planar cuts go through
        /// unchanged.
        /// </summary>
        private List<CutInfo> ExtractPossibleDrills(List<CutInfo> cuts, BoundingPlanes bp, BoundingFaces bf)
        {
            List<CutInfo> newCuts = new List<CutInfo>();

            foreach (CutInfo cut in cuts)
            {
                try
                {
                    //analyze not clear faces and try to extract drill cut.
                    if (cut.CutFaces.Any(c => c.F is CylindricalFace) && !cut.CutFaces.All(c => c.F is CylindricalFace))
                    {
                        var cylFaces = cut.CutFaces.Select(x => x).ToList();

                        //possible cut can exists only from faces ex. cylindrical faces
                        List<FaceInfo> cylindricalFaces = cylFaces.FindAll(c => c.F is CylindricalFace);

                        if (!cylindricalFaces.IsNullOrEmptyIList())
                        {
                            //in cut group are any cylindrical faces. they can not be separated at current moment -> may need some other way to know which cylinder corresponds which planar faces?
                            List<Edge> arcEdges = new List<Edge>();
                            cylindricalFaces.ForEach(cF => arcEdges.AddRange(cF.EdgesAll.FindAll(e => e.AsCurve() is Arc)));

                            // Non-cylindrical faces are kept as candidates when they touch an arc
                            // edge of a cylinder or are not joined to any cylinder at all.
                            List<FaceInfo> remainingFaces = cylFaces.FindAll(x => !cylindricalFaces.Any(cF => cF.GUID == x.GUID) &&
                                                                                    (arcEdges.Any(aE => x.IsOnAyEdgeCurve(aE.AsCurve())) ||
                                                                                        !cylindricalFaces.Any(cf => cf.JoinedFaces.Any(jf => jf.JoinedFace.GUID == x.GUID))));

                            if (!remainingFaces.IsNullOrEmptyIList())
                            {
                                //if remainings are faces on cyl, might be sufficient, but the face cant be isolated.
                                //the faces which has edge(s) joined with arcs of cyl faces are not suitable for this analyze
                                var possibleDepthFaces = remainingFaces.FindAll(f => !f.JoinedFaces.Any(
                                                                            jf => remainingFaces.Any(
                                                                                rf => rf.GUID != f.GUID && rf.GUID == jf.JoinedFace.GUID)));

                                remainingFaces.RemoveAll(x => possibleDepthFaces.Any(y => x.GUID == y.GUID));

                                // Everything that is not a remaining candidate is treated as part
                                // of the drill, which includes the cylinders and the depth faces.
                                var possibleDrillFaces = cylFaces.FindAll(x => !remainingFaces.Any(rf => rf.GUID == x.GUID));

                                cylFaces.RemoveAll(x => possibleDrillFaces.Any(y => y.GUID == x.GUID));

                                // When faces are left after taking the drill out, the drill is
                                // split off as its own cut. Otherwise the whole cut is handed to
                                // the grouping by radius and origin.
                                if (!cylFaces.IsNullOrEmptyIList())
                                {
                                    //group
                                    CutPosition oposite = CutPosition.None;
                                    Plane pl = bp.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane((cylindricalFaces[0].F as CylindricalFace).Axis, out oposite, null, true);

                                    if (oposite != CutPosition.None && pl != null)
                                    {
                                        // The main face for the drill is found by a fallback
                                        // chain. It tries bounding faces that hold an arc edge by
                                        // the IsOnFace test, then bounding faces by edge match,
                                        // then the cut's own faces by both tests. The first hit
                                        // wins.
                                        FaceInfo arcFace = bf.AllBoundingFaces.Find(f => arcEdges.Any(e => FaceUtils.IsOnFace(f.F, e.AsCurve(), 0.0001)));
                                        if (arcFace == null)
                                        {
                                            arcFace = FaceInfo.FindFaceByAnyEdge(bf.AllBoundingFaces, arcEdges);
                                            if (arcFace == null)
                                            {
                                                arcFace = cut.CutFaces.Find(f => arcEdges.Any(e => FaceUtils.IsOnFace(f.F, e.AsCurve(), 0.0001)));
                                                if (arcFace == null)
                                                {
                                                    arcFace = FaceInfo.FindFaceByAnyEdge(cut.CutFaces, arcEdges);
                                                }
                                            }
                                        }

                                        if (arcFace != null)
                                        {
                                            CutInfo  new_ci= new CutInfo();
                                            new_ci.CutFaces = possibleDrillFaces;
                            


                                            // Drill cuts split off here are left as Undifiend. The
                                            // final pass in CollectPossibleCuts trims their faces
                                            // against allFacesCur.
                                            new_ci.Type = CutType.Undifiend;
                                            new_ci.Position = oposite;
                                            new_ci.MainFace = arcFace;
                                            newCuts.Add(new_ci);

                                            cut.CutFaces.RemoveAll(x => possibleDrillFaces.Any(y => y.GUID == x.GUID));

                                            // After the drill faces are removed, the cut's
                                            // position is checked against the sides its faces
                                            // still lie on. The opposite side is preferred,
                                            // otherwise the first side found is used.
                                            List<CutPosition> positions = bf.FindCutPositions(cut.CutFaces);

                                            if (!positions.IsNullOrEmptyIList() && !positions.Any(x => x == cut.Position))
                                            {
                                                CutPosition oposite2 = CutInfo.GetOpositePosition(cut.Position);

                                                if (positions.Any(x => x == oposite2))
                                                {
                                                    cut.Position = oposite2;
                                                }
                                                else
                                                {
                                                    cut.Position = positions[0];
                                                }
                                            }

                                            newCuts.Add(cut);

                                            // Skips the final newCuts.Add(cut) below; the cut with
                                            // the drill faces taken out was already added above,
                                            // so running on would list it twice.
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    ExtractPossibleDrillCutsByGroupingCylindricalFaces(bp, newCuts, cut, cylindricalFaces);
                                }
                            }
                            else
                            {
                                ExtractPossibleDrillCutsByGroupingCylindricalFaces(bp, newCuts, cut, cylindricalFaces);
                            }
                        }
                    }
                }
                catch 
                {
                    
                }

                // Reached when no drill was split off, and also after an exception in the block
                // above. The cut is not added here when the grouping helper has already added it.
                if (!newCuts.Any(c => ReferenceEquals(c, cut)))
                    newCuts.Add(cut);
            }

            return newCuts;
        }

        /// <summary>
        /// Splits round holes out of a cut. It looks for cylindrical faces that share radius and
        /// origin, have a full 2π period and whose arc edges close a loop. Each group found becomes
        /// a RoundHole cut, and the reduced parent cut is added once, after the first. Exceptions are swallowed
        /// for each group.
        /// </summary>
        private static void ExtractPossibleDrillCutsByGroupingCylindricalFaces(
                                                                                BoundingPlanes bp, 
                                                                                List<CutInfo> newCuts, 
                                                                                CutInfo cut, 
                                                                                List<FaceInfo> cylindricalFaces)
        {
            //there are still only cylindrical faces -> group cylindrical faces with same radius and origin -> if only 2 faces are contains -> this is a drill cut
            var cylinderGroupsByRadius = cylindricalFaces
                                            .GroupBy(x => (x.F as CylindricalFace).GetCylindricalFaceRadius(), new DoubleEqualityComparer());

            foreach (var cylinderGroup in cylinderGroupsByRadius)
            {
                var cylinderGruopByRadiusList = cylinderGroup.ToList();

                var cylinderGroupsByOrigin = cylinderGruopByRadiusList
                                                    .GroupBy(x => (x.F as CylindricalFace).Origin, new XYZEqualityComparer());

                foreach (var cylinderGroupsByOriginSingle in cylinderGroupsByOrigin)
                {
                    try
                    {
                        //this is a drill
                        if (cylinderGroupsByOriginSingle.Count() > 1)
                        {
                            var oFaces = cylinderGroupsByOriginSingle.ToList();

                            //origin and radius are equals -> lets see if they are really drill
                            var period = (oFaces[0].F as CylindricalFace).get_Period(0);

                            //first of all there need to be an arc edge group at least on one side cyl face of drill face.
                            List<Edge> arcEdges = new List<Edge>();
                            oFaces.ForEach(cF => arcEdges.AddRange(cF.EdgesAll.FindAll(e => e.AsCurve() is Arc)));

                            bool hasClosedArcLoop = false;
                            // Looks for any two arc edges that together close a loop within a
                            // tolerance of 0.0001. The break only leaves the inner loop; once the
                            // flag is set, the outer loop keeps scanning.
                            for (int i = 0; i < arcEdges.Count; i++)
                            {
                                for (int j = 0; j < arcEdges.Count; j++)
                                {
                                    if (i != j &&
                                        CurveUtils.CheckIfLoopIsClosed(new List<Curve>() { arcEdges[i].AsCurve(), arcEdges[j].AsCurve() }, null, 0.0001))
                                    {
                                        hasClosedArcLoop = true;
                                        break;
                                    }
                                }
                            }

                            if (hasClosedArcLoop)
                            {
                                //its about drills -> fr now mus of the drill and part of the drill period is 2pi and all cyl faces period is equals - this is drill side cut.
                                if (period.IsDoublesEqual(2 * Math.PI) && oFaces.All(x => (oFaces[0].F as CylindricalFace).get_Period(0).IsDoublesEqual(period)))
                                {
                                    CutPosition oposite = CutPosition.None;
                                    // The drill direction comes from the axis of the first
                                    // cylindrical face of the whole cut, not of this group. All
                                    // recognised holes in one cut therefore get the same position.
                                    Plane pl = bp.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane((cylindricalFaces[0].F as CylindricalFace).Axis, out oposite, null, true);

                                    if (oposite != CutPosition.None && pl != null)
                                    {
                                        CutInfo new_ci = new CutInfo();
                                        new_ci.CutFaces = oFaces;

                      

                                        new_ci.Type = CutType.RoundHole;
                                        new_ci.Position = oposite;
   
                                        newCuts.Add(new_ci);
                                        // The parent cut is added once, after the first qualifying
                                        // cylinder group; later groups only take faces from it.
                                        cut.CutFaces.RemoveAll(x => oFaces.Any(y => y.GUID == x.GUID));
                                        if (!newCuts.Any(c => ReferenceEquals(c, cut)))
                                            newCuts.Add(cut);
                                    }
                                }
                            }
                        }
                    }
                    catch 
                    {

                    }
                }
            }
        }
    }
}
