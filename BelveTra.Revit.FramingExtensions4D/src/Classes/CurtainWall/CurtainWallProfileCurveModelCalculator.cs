/*
 * Turns a Revit curtain wall's mullions into framing geometry on the frame's datum plane: an
 * outline from the frame mullions, vertical stud segments, support studs and horizontal noggings.
 * The constructor analyzes the host's curtain grid once and caches it in CurtainGridAnalyzed. The
 * instance methods read that cached grid together with the TotalFrame's nogging managers, plate
 * segments and additional-element manager. Whether vertical mullions become whole studs or split
 * support studs depends on IsCurtainWallVerticalsLong, which each method calls again. Support
 * studs are matched to the frame's existing ones by mullion id, horizontal noggings are stretched
 * to wall end studs and merged, and many steps swallow exceptions and fall back to empty or
 * unchanged results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CurtainWall
{
    /// <summary>
    /// Holds one curtain wall's analyzed grid plus the frame and datum plane it is mapped into.
    /// Build one per frame host before calling the instance methods, because they read the grid
    /// captured in the constructor and return empty results or do nothing when the host was not a
    /// curtain wall.
    /// </summary>
    public class CurtainWallProfileCurveModelCalculator
    {
        /// <summary>
        /// Stays null when the host is not a curtain wall; the instance methods test it, or a
        /// member of it, for null before reading it.
        /// </summary>
        CurtainGridObject CurtainGridAnalyzed;
        /// <summary>
        /// Frame whose nogging managers, plate segments and additional elements are read here, and
        /// whose support stud list is rewritten by GetUpdateSupportStudsFromCurtainWall.
        /// </summary>
        TotalFrame _frame;
        /// <summary>
        /// Every mullion curve is projected onto this plane with PushCurveOnPlane; its BottomToTop
        /// orients studs and orders noggings, and its Normal is passed when lines are joined.
        /// </summary>
        FrameDatumPlane _datumPlane;
        /// <summary>
        /// Document passed on when beams are fetched or removed for a segment.
        /// </summary>
        Document _doc;
        /// <summary>
        /// if there present vertical lines that has back and front plates join the ends
        /// </summary>
        bool SplitWallEnds = false;
        /// <summary>
        /// GetVerticalSegmentGroups sets this when a vertical mullion does not become a stud
        /// segment; it does not clear it on later calls, so once true it stays true for this
        /// instance.
        /// </summary>
        public bool IsAtLeastOneVerticalNotStud = false;
        /// <summary>
        /// The grid is analyzed only when CurtainWallAnalyzer reports the host as a curtain wall,
        /// and it is taken from frameHost.ParentHost, while the document comes from frameHost
        /// itself.
        /// </summary>
        public CurtainWallProfileCurveModelCalculator (FramingHost frameHost, FrameDatumPlane datumPlane, TotalFrame frame)
        {
           _doc = frameHost.Document;
            _datumPlane = datumPlane;
            _frame = frame;
            if (CurtainWallAnalyzer.IsCurtainWall(frameHost))
            {
                CurtainGridAnalyzed = GetCurtainWallAnalyzed(frameHost.ParentHost);
                // Runs only after the grid is cached, because it reads CurtainGridAnalyzed;
                // exceptions are caught inside it.
                NullifyTopBottomPlatesIfIsReplacedByNoggings();
            }
                
        }
        
        /// <summary>
        /// Static entry point that analyzes the given wall afresh instead of using a cached grid,
        /// so each call repeats the full curtain wall analysis.
        /// </summary>
        public static CurveArray CalculateProfile(HostObject hostObject)
        {
            CurtainGridObject curtainGridObject = GetCurtainWallAnalyzed(hostObject);
            return CalculateProfile(hostObject, curtainGridObject);
        }

        /// <summary>
        /// Collects the location curves of the frame mullions, skipping mullions without one,
        /// chains them with GetContinuosLinesFromCurveList and wraps the result in a CurveArray.
        /// Any exception is swallowed and the empty array created at the start is returned, so
        /// callers must handle an empty profile.
        /// </summary>
        private static CurveArray CalculateProfile(HostObject hostObject,  CurtainGridObject curtainGridObject)
        {
            CurveArray curveArrayEmpty = new CurveArray();
            try
            {
                List<Curve > lst = new List<Curve>();
                foreach (MullionObject m in curtainGridObject.FrameMullions)
                {
                    if (m.LocationCurveCurve != null)
                    {
                        lst.Add(m.LocationCurveCurve);
                    }
                }
                // The chained list replaces the raw one, so the CurveArray is built from the
                // reordered curves and not from the order of FrameMullions.
                lst = CurveArrayUtils.GetContinuosLinesFromCurveList(lst);
                if (lst.All(x => x is Line))
                {
                    curveArrayEmpty = CurveArrayUtils.GetCurveArray(lst);
                }
                else
                {
                    curveArrayEmpty = CurveArrayUtils.GetCurveArray(lst);
                }
            }
            catch { }    
            return curveArrayEmpty;
        }

        /// <summary>
        /// Each call builds a new UIApplication around the document's Application. The host is cast
        /// with as Wall, so a host that is not a Wall reaches the analyzer as null.
        /// </summary>
        private static CurtainGridObject GetCurtainWallAnalyzed(HostObject hostObject)
        {
            CurtainWallAnalyzer curtainWallAnalyzer = new CurtainWallAnalyzer(new Autodesk.Revit.UI.UIApplication(hostObject.Document.Application));
            return curtainWallAnalyzer.AnalizeCurtainWall(hostObject as Wall);
        }

        /// <summary>
        /// Both groups are created empty and stay empty when studs are disabled, when there is no
        /// grid, or when any step throws. Each interior vertical mullion that lies on a straight
        /// vertical grid line is projected onto the datum plane, turned to run bottom to top, and
        /// added to leftVerticalSegmentGroup.
        /// </summary>
        internal void GetVerticalSegmentGroups (out VerticalFrameSegmentGroup leftVerticalSegmentGroup, out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
        {
            // Read once up front. Null means vertical noggings are off, and true means long
            // verticals; in both cases every matched mullion becomes a segment. False (short bays)
            // sends every mullion to the not-stud branch.
            var CurtainWallVerticalsLong = IsCurtainWallVerticalsLong();
            leftVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Left);
            rightVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Right);
            if (!IsStudsEnabled())
            {
                return;
            }
            try
            {
                CurtainGridObject tempCurtainsGridObject = CurtainGridAnalyzed;
                if (tempCurtainsGridObject?.GridLinesCollectionV != null)
                {
                    var index = 0;
                    // Sorted by ascending length, and index only advances for mullions that become
                    // segments. Example: matched mullions of length 3.0, 1.5 and 2.0 get indices
                    // 1.5→0, 2.0→1, 3.0→2.
                    var mullions = tempCurtainsGridObject.Mullions.Where(x => x.ElementIsVertical).ToList()
                                                         .OrderBy(y => y.LocationCurveCurve.ApproximateLength).ToList();
                    foreach (MullionObject vertMullion in mullions)
                    {
                        // A mullion whose location curve does not equal any vertical grid line
                        // curve gets null here and is treated as not a stud.
                        GridLinesObject linesObject = tempCurtainsGridObject.GridLinesCollectionV.Find(x =>
                                                                CurveUtils.IsCurvesEqual(x.Curve, vertMullion.LocationCurveCurve));
                        if (linesObject != null && (!CurtainWallVerticalsLong.HasValue || CurtainWallVerticalsLong.Value))
                        {
                            // A matched curve that is not a Line is skipped without setting
                            // IsAtLeastOneVerticalNotStud, because the else branch belongs to the
                            // outer condition.
                            if (linesObject.Curve is Line)
                            {
                                VerticalFrameSegment verticalFrameSegment = new VerticalFrameSegment
                                                    (CurveUtils.MakeCurveGoDirection(_datumPlane.PushCurveOnPlane(linesObject.Curve) , _datumPlane.BottomToTop) as Line,
                                                     index++, FrameSide.Right);
                                leftVerticalSegmentGroup.Segments.Add(verticalFrameSegment);
                            }
                               
                        }
                        else
                        {
                            // Reached when no grid line matches or short-bay mode is on;
                            // GetSupportStudsFromCurtainWall turns the same mullions into support
                            // studs.
                            IsAtLeastOneVerticalNotStud = true;
                        }
                    }
                }
            }
            catch { }
        }

        private bool IsHorizontalSegmentFromCurtainWallEnabled()
        {
            // Comparing with == true turns a missing manager list (null) into false, so noggings
            // count as enabled only when at least one manager has InsertNoggings on.
            return _frame.NoggingManagers?.Managers?.Any(nm => nm.Settings.Settings.InsertNoggings) == true;
        }

        private bool IsVerticalSegmentFromCurtainWallEnabled()
        {
            // Works like the horizontal check, but on the vertical nogging managers. These decide
            // whether curtain wall verticals produce support studs and whether short-bay mode
            // applies.
            return _frame.VerticalNoggingManagers?.Managers?.Any(nm => nm.Settings.Settings.InsertNoggings) == true;

        }

        /// <summary>
        /// Returns null when vertical noggings are off or the settings cannot be read. Otherwise it
        /// returns false when any vertical nogging manager uses short bays. Callers treat a value of
        /// false as the short bay mode.
        /// </summary>
        private bool? IsCurtainWallVerticalsLong()
        {
            try
            {
                if (IsVerticalSegmentFromCurtainWallEnabled())
                {
                    // Any short-bay manager makes this false. Example: two managers, one with
                    // short bays, gives Any = true and a return of false. A null Managers list
                    // gives null through the lifted negation.
                    return !_frame.VerticalNoggingManagers?.Managers?.Any(nm => nm.Settings.Settings.IsShortBays());
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// When reading the default stud settings throws, the method falls through and studs are
        /// treated as enabled.
        /// </summary>
        private bool IsStudsEnabled()
        {
            try
            {
                return _frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AddStuds;
            }
            catch
            {

            }
            return true;
        }
        /// <summary>
        /// if the plate in the place of some noggings
        /// </summary>
        private void NullifyTopBottomPlatesIfIsReplacedByNoggings()
        {
            try
            {
                GetTopBottomProfile(CurtainGridAnalyzed, out _, out _);
            }
            catch { }
        }
        /// <summary>
        /// updates segment line if needed, deletes additional supports if it is not needed 
        /// </summary>
        internal void GetUpdateSupportStudsFromCurtainWall ()
        {
            try
            {
                AdditionalElementManager additionalElementManager = _frame.AdditionalElementsManager;
                var oldSupports = _frame.AdditionalElementsManager.VerticalSupportStuds.FindAll(x => x.AdditionalElementTag == "SupportStudFromCurtainWall");
                // Computed before any removal, so the new data is built from the plates and
                // noggings as they stand when this method starts.
                var newSupports = GetSupportStudsFromCurtainWall(additionalElementManager);
                if (oldSupports.Any())
                {
                    if (newSupports.Any())
                    {
                        List<AdditionalVerticalAdditionalStudCreateData> updatedList = new List<AdditionalVerticalAdditionalStudCreateData>();
                        List<AdditionalVerticalAdditionalStudCreateData> newElementDatas = new List<AdditionalVerticalAdditionalStudCreateData> ();
                        foreach (AdditionalVerticalAdditionalStudCreateData needed in newSupports)
                        {
                            List<AdditionalVerticalAdditionalStudCreateData> oldList =
                                oldSupports.FindAll(x => x.CreatedSegment.UID == needed.CreatedSegment.UID);
                            // Exactly one old entry per UID means the mullion gave one stud before
                            // and can be updated in place. Split pieces from short-bay mode share
                            // one UID, so they never take this branch.
                            if (oldList.Count() == 1)
                            {
                                oldList.First().CreatedSegment.ProfileCurve.SetCurve(needed.CreatedSegment.ProfileCurve.GetCurve());
                                oldList.First().StartSegment = needed.StartSegment;
                                oldList.First().EndSegment = needed.EndSegment;
                                oldList.First().Side = needed.Side;
                                // Block and cut type are copied from the first vertical nogging
                                // manager, so a settings change there reaches existing studs on
                                // the next update.
                                NoggingsManager noggingsManager = _frame.VerticalNoggingManagers.Managers.FirstOrDefault();
                                if (noggingsManager != null)
                                {
                                    oldList.First().Settings.Block = noggingsManager.Settings.Block.Block.CloneXML();
                                    oldList.First().CutType = noggingsManager.Settings.Settings.CutType;
                                }
                                updatedList.Add( oldList.First());
                            }
                            else
                            {
                                updatedList.Add(needed);
                                if (oldList.Count() > 1)
                                {
                                    // Several old entries with this UID, for example two pieces of
                                    // one split mullion, are collected here so that their beams
                                    // are removed below. The new data replaces them.
                                    newElementDatas.AddRange(oldList);
                                }
                            }
                        }
                        // Old entries whose UID is in no updated entry belong to mullions that no
                        // longer give a support stud. Example: old UIDs {A, B} and updated {A} →
                        // B's beams are removed.
                        var needRemove =
                          oldSupports.FindAll(x => updatedList.All(y => x.CreatedSegment.UID != y.CreatedSegment.UID));
                        needRemove.ForEach(x => x.CreatedSegment.ProfileCurve.RemoveAllBeams(_doc));
                        newElementDatas.ForEach(x => x.CreatedSegment.ProfileCurve.RemoveAllBeams(_doc));
                        // Every tagged entry is dropped and updatedList is appended. Entries
                        // updated in place are the same objects, so they come back in the order of
                        // newSupports.
                        _frame.AdditionalElementsManager.VerticalSupportStuds.RemoveAll(x => x.AdditionalElementTag == "SupportStudFromCurtainWall");
                        _frame.AdditionalElementsManager.VerticalSupportStuds.AddRange(updatedList);
                    }
                    else
                    {
                        oldSupports.ForEach(x => x.CreatedSegment.ProfileCurve.RemoveAllBeams(_doc));
                        _frame.AdditionalElementsManager.VerticalSupportStuds.RemoveAll(x => x.AdditionalElementTag == "SupportStudFromCurtainWall");
                    }
                }
                else
                {
                    // With no old entries nothing has beams yet, so new data is appended without
                    // any removal.
                    additionalElementManager.VerticalSupportStuds.AddRange(newSupports);
                }
            }
            catch { }
        }

        /// <summary>
        /// Makes support stud data for the vertical mullions that GetVerticalSegmentGroups does not
        /// turn into studs: those matching no vertical grid line, or all of them in short-bay mode.
        /// Each stud's start is attached to a nogging containing its start point, or else to a
        /// bottom plate. Its end is attached to a nogging containing its end point, or else to a
        /// top plate. The result then goes through JoinSplitSupportStudsIfNeeded.
        /// </summary>
        private List<AdditionalVerticalAdditionalStudCreateData> GetSupportStudsFromCurtainWall(AdditionalElementManager additionalElementManager)
        {
            var supportStuds = new List<AdditionalVerticalAdditionalStudCreateData>();
            if (!IsVerticalSegmentFromCurtainWallEnabled())
            {
                return supportStuds;
            }
            bool? CurtainWallVerticalsLong = IsCurtainWallVerticalsLong();
            CurtainGridObject tempCurtainsGridObject = CurtainGridAnalyzed;
            if (tempCurtainsGridObject?.GridLinesCollectionV != null)
            {
                // Noggings come from the first horizontal nogging manager only. The Find calls
                // below dereference this list, and this method has no try of its own.
                var noggings = _frame.NoggingManagers.Managers.FirstOrDefault()?.Noggings;
                var topPlateSegments = _frame.GetTopPlateSegments();
                var bottomPlateSegments = _frame.GetBottomPlateSegments(true);
                // Same shortest-first ordering as in GetVerticalSegmentGroups, so both methods
                // walk the mullions in the same order.
                var mullions = tempCurtainsGridObject.Mullions.Where(x => x.ElementIsVertical).ToList().OrderBy(y => y.LocationCurveCurve.ApproximateLength).ToList();
                if (SplitWallEnds)
                {
                    if (CurtainWallVerticalsLong.HasValue && !CurtainWallVerticalsLong.Value)
                    {
                        // With split wall ends in short-bay mode, the vertical frame mullions are
                        // also turned into support studs, so the wall end sides are carried by
                        // split studs.
                        mullions.AddRange(tempCurtainsGridObject.FrameMullions.FindAll(x => x.ElementIsVertical));
                    }
                }
                foreach (MullionObject vertMullion in mullions)
                {
                    GridLinesObject linesObject = tempCurtainsGridObject.GridLinesCollectionV.Find(x =>
                                                            CurveUtils.IsCurvesEqual(x.Curve, vertMullion.LocationCurveCurve));
                    if ( linesObject == null  || (CurtainWallVerticalsLong.HasValue && !CurtainWallVerticalsLong.Value))
                    {
                        Curve curveOnPlane = _datumPlane.PushCurveOnPlane(vertMullion.LocationCurveCurve);
                        // Endpoint 0 is checked against the noggings and bottom plates, and
                        // endpoint 1 against the noggings and top plates, so the mullion curve's
                        // own direction decides which end counts as the bottom.
                        XYZ start = CurveUtils.GetEndPoint(curveOnPlane, 0);
                        XYZ end = CurveUtils.GetEndPoint(curveOnPlane, 1);
                        LineBeamAndSegmentUID studLineBeamAndSegmentUIDStart  = null;
                        LineBeamAndSegmentUID studLineBeamAndSegmentUIDEnd = null;
                        // Noggings take priority: a plate is only searched when no nogging
                        // contains that endpoint.
                        HorizontalFrameSegment horFrameSegmentStart = noggings.Find(x => x.ProfileCurve.GetCurve().IsPointOnCurve(start));
                        HorizontalFrameSegment horFrameSegmentEnd = noggings.Find(x => x.ProfileCurve.GetCurve().IsPointOnCurve(end));
                        if (horFrameSegmentStart == null)
                        {
                            var segmentFromplates = bottomPlateSegments.Find(x => x.ProfileCurve.GetCurve().IsPointOnCurve(start));
                            if (segmentFromplates != null)
                            {
                                studLineBeamAndSegmentUIDStart = new LineBeamAndSegmentUID(segmentFromplates.ProfileCurve.GetCurve() as Line, segmentFromplates.UID,
                                        segmentFromplates.ProfileCurve.GetAllBeams(_doc).FirstOrDefault(), StudType.BottomStud);
                            }
                        }
                        else
                        {
                            studLineBeamAndSegmentUIDStart = new LineBeamAndSegmentUID(horFrameSegmentStart.ProfileCurve.GetCurve() as Line, horFrameSegmentStart.UID,
                                 horFrameSegmentStart.ProfileCurve.GetAllBeams(_doc).FirstOrDefault(), StudType.NoggingStud);
                        }
                        if (horFrameSegmentEnd == null)
                        {
                            var segmentFromplates = topPlateSegments.Find(x => x.ProfileCurve.GetCurve().IsPointOnCurve(end));
                            if (segmentFromplates != null)
                            {
                                studLineBeamAndSegmentUIDEnd = new LineBeamAndSegmentUID(segmentFromplates.ProfileCurve.GetCurve() as Line, segmentFromplates.UID,
                                        segmentFromplates.ProfileCurve.GetAllBeams(_doc).FirstOrDefault(), StudType.TopStud);
                            }
                        }
                        else
                        {
                            studLineBeamAndSegmentUIDEnd = new LineBeamAndSegmentUID(horFrameSegmentEnd.ProfileCurve.GetCurve() as Line, horFrameSegmentEnd.UID,
                                horFrameSegmentEnd.ProfileCurve.GetAllBeams(_doc).FirstOrDefault(), StudType.NoggingStud);
                        }
                        // Both ends must attach to something; a mullion with a free end gives no
                        // support stud.
                        if (studLineBeamAndSegmentUIDStart != null && studLineBeamAndSegmentUIDEnd != null)
                        {
                            AdditionalVerticalAdditionalStudCreateData data = new AdditionalVerticalAdditionalStudCreateData(additionalElementManager.AdditionalVerElementSettings) 
                                                                    { StartSegment = studLineBeamAndSegmentUIDStart, EndSegment = studLineBeamAndSegmentUIDEnd };
                            NoggingsManager noggingsManager = _frame.VerticalNoggingManagers.Managers.FirstOrDefault();
                            if (noggingsManager != null)
                            {
                                data.Settings.Block = noggingsManager.Settings.Block.Block.CloneXML();
                                data.CutType = noggingsManager.Settings.Settings.CutType;
                            }
                            // UID is the mullion's element id as text, which
                            // GetUpdateSupportStudsFromCurtainWall uses to match new data with
                            // stored entries.
                            data.CreatedSegment = new FrameSegment(_datumPlane.PushCurveOnPlane(vertMullion.LocationCurveCurve));
                            data.CreatedSegment.UID =vertMullion.Id.ToString();
                            data.Settings.LockToElementSettings.LockDirectionForm = Classes.DataClasses.AdditionalElement.Common.MeasureDirection.FromInsertedPoint;
                            data.AdditionalElementTag = "SupportStudFromCurtainWall";
                            // Side is assigned only for frame mullions; data for interior mullions
                            // keeps its default Side.
                            if(vertMullion.isFrame)
                            {
                                if (vertMullion.LeftSideFrame)
                                {
                                    data.Side = FrameSide.Left;
                                }
                                else
                                {
                                    data.Side = FrameSide.Right;
                                }
                            }
                            supportStuds.Add(data);
                        }
                    }
                }
            }
            return JoinSplitSupportStudsIfNeeded(supportStuds, additionalElementManager);

        }

        /// <summary>
        /// In short-bay mode, each support stud that a nogging crosses strictly inside its length
        /// is replaced by two pieces meeting at the crossing. The lower piece ends on the nogging
        /// and the upper piece starts on it. Noggings are handled bottom to top, and pieces are
        /// appended to the list, so later noggings split them again. Example: a stud from 0 to 9
        /// crossing noggings at 3 and 6 becomes [0,3] and [3,9], then [0,3], [3,6] and [6,9]. In
        /// other modes, or on any exception, the list is returned as it stood.
        /// </summary>
        private List<AdditionalVerticalAdditionalStudCreateData> JoinSplitSupportStudsIfNeeded(List<AdditionalVerticalAdditionalStudCreateData> supportStuds, AdditionalElementManager additionalElementManager)
        {
            try
            {
                if (supportStuds.Any())
                {
                    bool? CurtainWallVerticalsLong = IsCurtainWallVerticalsLong();
                    if (CurtainWallVerticalsLong.HasValue && !CurtainWallVerticalsLong.Value)
                    {
                        NoggingsManager noggingsManager = _frame.NoggingManagers.Managers.FirstOrDefault();
                        var noggings = noggingsManager.Noggings;
                        // Ordering along BottomToTop makes each split happen on the piece that
                        // still spans the next nogging up.
                        noggings = noggings.OrderBy(x => x.ProfileCurve.GetCurve(), new CurveByDirectionComparer(_datumPlane.BottomToTop)).ToList();
                        foreach (HorizontalFrameSegment horNogging in noggings)
                        {
                            var horCurve = horNogging.ProfileCurve.GetCurve();
                            // count tracks the growing and shrinking list so the loop also visits
                            // appended pieces. Those pieces end on the nogging they came from, so
                            // that nogging never splits them again.
                            var count = supportStuds.Count;
                            for (int i = 0; i < count; i++)
                            {
                                var supNogging = supportStuds[i];
                                var supCurve = supNogging.CreatedSegment.ProfileCurve.GetCurve();
                                var intersection = IntersectionUtils.GetCurvesIntersectionPoint(horCurve, supCurve);
                                if (intersection != null)
                                {
                                    // A crossing at either end of the stud is skipped, so a stud
                                    // that already starts or ends on this nogging stays whole.
                                    if (!intersection.IsTwoPointsEqual(CurveUtils.GetEndPoint(supCurve, 0)) && !intersection.IsTwoPointsEqual(CurveUtils.GetEndPoint(supCurve, 1)))
                                    {
                                        // When NewLineBound returns null, this lower piece is not
                                        // added.
                                        var leftCurve = LineUtils.NewLineBound(CurveUtils.GetEndPoint(supCurve, 0), intersection);
                                        if (leftCurve != null)
                                        {
                                            var studLineBeamAndSegmentUIDStart = new LineBeamAndSegmentUID(horCurve as Line, horNogging.UID,
                                        horNogging.ProfileCurve.GetAllBeams(_doc).FirstOrDefault(), StudType.NoggingStud);
                                            var newSupport1 = new AdditionalVerticalAdditionalStudCreateData(additionalElementManager.AdditionalVerElementSettings)
                                            { StartSegment = supNogging.StartSegment, EndSegment = studLineBeamAndSegmentUIDStart };
                                            newSupport1.Side = supNogging.Side;
                                            NoggingsManager noggingsManager1 = _frame.VerticalNoggingManagers.Managers.FirstOrDefault();
                                            if (noggingsManager1 != null)
                                            {
                                                newSupport1.Settings.Block = noggingsManager1.Settings.Block.Block.CloneXML();
                                            }
                                            newSupport1.CreatedSegment = new FrameSegment(leftCurve);
                                            // Pieces keep the source mullion's UID, so several
                                            // entries share one id;
                                            // GetUpdateSupportStudsFromCurtainWall treats that as
                                            // the several-matches case.
                                            newSupport1.CreatedSegment.UID = supNogging.CreatedSegment.UID;
                                            newSupport1.Settings.LockToElementSettings.LockDirectionForm = Classes.DataClasses.AdditionalElement.Common.MeasureDirection.FromInsertedPoint;
                                            newSupport1.AdditionalElementTag = "SupportStudFromCurtainWall";
                                            supportStuds.Add(newSupport1);
                                            count++;
                                        }
                                        var rightCurve = LineUtils.NewLineBound(intersection, CurveUtils.GetEndPoint(supCurve, 1));
                                        if (rightCurve != null)
                                        {
                                            var studLineBeamAndSegmentUIDStart = new LineBeamAndSegmentUID(horCurve as Line, horNogging.UID,
                                      horNogging.ProfileCurve.GetAllBeams(_doc).FirstOrDefault(), StudType.NoggingStud);
                                            var newSupport1 = new AdditionalVerticalAdditionalStudCreateData(additionalElementManager.AdditionalVerElementSettings)
                                            { StartSegment = studLineBeamAndSegmentUIDStart, EndSegment = supNogging.EndSegment };
                                            newSupport1.Side = supNogging.Side;
                                            NoggingsManager noggingsManager1 = _frame.VerticalNoggingManagers.Managers.FirstOrDefault();
                                            if (noggingsManager1 != null)
                                            {
                                                newSupport1.Settings.Block = noggingsManager1.Settings.Block.Block.CloneXML();
                                            }
                                            newSupport1.CreatedSegment = new FrameSegment(rightCurve);
                                            newSupport1.CreatedSegment.UID = supNogging.CreatedSegment.UID;
                                            newSupport1.Settings.LockToElementSettings.LockDirectionForm = Classes.DataClasses.AdditionalElement.Common.MeasureDirection.FromInsertedPoint;
                                            newSupport1.AdditionalElementTag = "SupportStudFromCurtainWall";
                                            supportStuds.Add(newSupport1);
                                            count++;
                                        }
                                        // Removing the original shifts the next entry into slot i,
                                        // so i-- makes the loop visit it, and count-- keeps the
                                        // bound matching the shorter list.
                                        supportStuds.RemoveAt(i);
                                        i--;
                                        count--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return supportStuds;
        }


       /// <summary>
       /// gets curtain wall noggins and set theirs start and end according to new lines
       /// </summary>
       /// <returns></returns>
        public List<HorizontalFrameSegment> GetHorizontalNoggings ()
        {
            if(!IsHorizontalSegmentFromCurtainWallEnabled())
            {
                return new List<HorizontalFrameSegment>();
            }
            List<HorizontalFrameSegment> horizontalNoggingsList = new List<HorizontalFrameSegment>();
            CurtainGridObject tempCurtainsGridObject = CurtainGridAnalyzed;
            if (tempCurtainsGridObject != null && tempCurtainsGridObject.Mullions != null)
            {
                var index = 0;
                var dir = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                List<string> frameStartToStart = new List<string>();// - определяем углы по которым не следует соединять
                List<string> frameStartToEnd = new List<string>();
                // Despite the variable name, only mullions that are not vertical pass the next
                // test.
                foreach (MullionObject vertMullion in tempCurtainsGridObject.Mullions)
                {
                    if (vertMullion != null && !vertMullion.ElementIsVertical)
                    {
                        if ((vertMullion.LocationCurveCurve != null) && (vertMullion.LocationCurveCurve is Line))
                        {
                            bool dirSameAsRoof = false;
                            // The out flag from MakeCurveGoDirection tells which way the mullion
                            // curve ended up relative to dir, and it decides below which list
                            // receives the segment's UID.
                            HorizontalFrameSegment horSegment = new HorizontalFrameSegment(_datumPlane.PushCurveOnPlane(
                                     CurveUtils.MakeCurveGoDirection(vertMullion.LocationCurveCurve, dir, out dirSameAsRoof), true) as Line,
                                     index++, FrameSide.Left);
                            // Joins are cleared here and filled only from the vertical lines found
                            // below, so a free end keeps null.
                            horSegment.JoinsToOnStart = null;
                            horSegment.JoinsToOnEnd = null;
                            // Membership in frameStartToStart lets endpoint 0 of the segment move
                            // onto a wall end stud, and membership in frameStartToEnd lets
                            // endpoint 1 move. The flag picks which segment end lies at the
                            // frame's start or end.
                            if (vertMullion.StartFrame)
                            {
                                if (!dirSameAsRoof)
                                {
                                    frameStartToStart.Add(horSegment.UID);
                                }
                                else
                                {
                                    frameStartToEnd.Add(horSegment.UID);
                                }
                            }
                            if (vertMullion.EndFrame)
                            {
                                if (!dirSameAsRoof)
                                {
                                    frameStartToEnd.Add(horSegment.UID);
                                }
                                else
                                {
                                    frameStartToStart.Add(horSegment.UID);
                                }
                            }
                            horizontalNoggingsList.Add(horSegment);
                        }
                    }
                }
                GetTopBottomProfile(tempCurtainsGridObject, out List<Curve> bottomProfile, out List<Curve> topProfile);
                if  (horizontalNoggingsList.Count > 0)
                {
                    // Frame ends are taken even when they have no beams, and support studs are
                    // included, so nogging ends can find the lines they touch.
                    FetchVerticalLinesAndBeamsSettings fetchVerticalLinesAndBeamsSettings = FetchVerticalLinesAndBeamsSettings.GetDefaultSettings();
                    fetchVerticalLinesAndBeamsSettings.TakeFrameEndsEvenIfNoBeamsPresent = true;
                    fetchVerticalLinesAndBeamsSettings.SupportStuds = true;
                    var sheatingSegments = TotalFrameUtils.GetVerticalLinesAndBeams(_frame, _doc, null, fetchVerticalLinesAndBeamsSettings, true);
                    foreach (HorizontalFrameSegment noggingSegment in horizontalNoggingsList)
                    {
                        XYZ pointStartToMove = null;
                        XYZ pointEndToMove = null;
                        XYZ pointToMoveStart = noggingSegment.ProfileCurve.GetStartPoint();
                        XYZ pointToMoveEnd = noggingSegment.ProfileCurve.GetEndPoint();
                        Curve noggingCurve = noggingSegment.ProfileCurve.GetCurve();
                        foreach (LineBeamAndSegmentUID host in sheatingSegments)
                        {
                            // Any vertical line through an endpoint sets that join, and a later
                            // line through the same point replaces it. The loop stops once both
                            // ends are joined, before the wall-end test for that line.
                            bool pointStartOnSheatingLine = host.SegmentLine.IsPointOnCurve(pointToMoveStart);
                            bool pointEndOnSheatingLine = host.SegmentLine.IsPointOnCurve(pointToMoveEnd);
                            if (pointStartOnSheatingLine)
                            {
                                noggingSegment.JoinsToOnStart = host.SegmentBeam;
                            }
                            if (pointEndOnSheatingLine)
                            {
                                noggingSegment.JoinsToOnEnd = host.SegmentBeam;
                            }
                            if (noggingSegment.JoinsToOnStart != null && noggingSegment.JoinsToOnEnd != null)
                            {
                                break;
                            }
                            // Only wall end studs, and only segments marked as touching a frame
                            // end, may move an endpoint.
                            if (host.TypeOfStud == StudType.WallEndStud && (frameStartToStart.Contains(noggingSegment.UID) || frameStartToEnd.Contains(noggingSegment.UID)))
                            {
                                // The nogging is made unbound, so a wall end stud beyond the
                                // current endpoint still gives an intersection to extend to.
                                var intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(host.SegmentLine, CurveUtils.MakeUnbound(noggingCurve));
                                if (intersectionPoint != null)
                                {
                                    // The nearer endpoint decides which end moves; it must also
                                    // match the list the segment is in, otherwise nothing moves.
                                    var intersectionPointIndexOfCurve = PointUtils.GetCurveEndIndexCloserToPoint(noggingCurve, intersectionPoint);
                                    if (frameStartToStart.Contains(noggingSegment.UID) && intersectionPointIndexOfCurve == 0)
                                    {
                                        // The first candidate is always accepted. A later one
                                        // replaces it only when the vector from the earlier point
                                        // to it points along -dir, so the start settles on the
                                        // outermost end stud. Example: with dir +X, a candidate at
                                        // x=0.2 followed by one at x=0.0 moves the start to 0.0.
                                        bool pointSuitable = pointStartToMove == null || VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(pointStartToMove, intersectionPoint), 
                                                                                                                                   dir.Negate(), 0);
                                        if (pointSuitable)
                                        {
                                            pointStartToMove = intersectionPoint;
                                            noggingSegment.JoinsToOnStart = host.SegmentBeam;
                                        }
                                    }
                                    else if (frameStartToEnd.Contains(noggingSegment.UID) && intersectionPointIndexOfCurve == 1)
                                    {
                                        // Mirror of the start case, along dir: a later candidate
                                        // is accepted only when it lies further out past the end.
                                        bool pointSuitable = pointEndToMove == null || VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(pointEndToMove, intersectionPoint), 
                                                                                                                                     dir, 0);
                                        if (pointSuitable)
                                        {
                                            pointEndToMove = intersectionPoint;
                                            noggingSegment.JoinsToOnEnd = host.SegmentBeam;
                                        }
                                    }
                                }
                            }
                        }
                        if (pointStartToMove != null || pointEndToMove != null)
                        {
                            double offsetStart = 0;
                            double offsetEnd = 0;
                            if (pointStartToMove != null)
                            {
                                // Signed distances are measured along the outward direction at
                                // each end. Example: dir +X, start at x=1.0 and target at x=0.8
                                // gives an outward distance of 0.2 at the start.
                                offsetStart = pointToMoveStart.GetDistanceWithSign(pointStartToMove, dir.Negate());
                            }
                            if (pointEndToMove != null)
                            {
                                offsetEnd = pointToMoveEnd.GetDistanceWithSign(pointEndToMove, dir);
                            }
                            // The curve is rebuilt once with both offsets, from the curve read
                            // before the host loop, so an end with no target keeps offset 0.
                            noggingSegment.ProfileCurve.SetCurve(noggingCurve.LenthenCurve(offsetStart, offsetEnd));
                        }
                    }
                }
            }
            return JoinCurtainNoggingsIfNeeded(horizontalNoggingsList);
        }

        /// <summary>
        /// Sorts the frame mullions that have a curve: horizontal ones with ElementIsBottomFrame go
        /// to bottomProfile, every other horizontal one goes to topProfile, and vertical ones are
        /// ignored. The foreach throws when FrameMullions is null.
        /// </summary>
        private static void GetTopBottomProfile(CurtainGridObject curtainGridObject, out List<Curve> bottomProfile, out List<Curve> topProfile)
        {
            topProfile = new List<Curve>();
            bottomProfile = new List<Curve>();
            foreach (MullionObject m in curtainGridObject.FrameMullions)
            {
                if (m.LocationCurveCurve != null)
                {
                    if (!m.ElementIsVertical)
                    {
                        if  (m.ElementIsBottomFrame)
                        {
                            bottomProfile.Add(m.LocationCurveCurve);
                        }
                        else
                        {
                            topProfile.Add(m.LocationCurveCurve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the left or right vertical frame mullion is missing, clears the beam count of the
        /// end segments on the missing side. With both missing, all given segments are cleared.
        /// With one missing, the segment farthest from the mullion that is present is cleared.
        /// Example: the right mullion lies 0.1 and 4.0 from two segments → the one at 4.0 is
        /// cleared. An empty list yields null from LastOrDefault, which SetWallSideToEmpty
        /// tolerates.
        /// </summary>
        internal void SetWallSideToZeroIfNoCurtainLines (List<EndFrameSegment> neededSideSegments)
        {
            try
            {
                if (CurtainGridAnalyzed != null)
                {
                    if (CurtainGridAnalyzed.FrameMullions != null)
                    {
                        MullionObject leftMullion = CurtainGridAnalyzed.FrameMullions.Find(x => x.ElementIsVertical && x.LeftSideFrame);
                        MullionObject rightMullion = CurtainGridAnalyzed.FrameMullions.Find(x => x.ElementIsVertical && !x.LeftSideFrame);

                        if (leftMullion == null || rightMullion == null)
                        {
                            if (leftMullion == null && rightMullion == null)
                            {
                                neededSideSegments.ForEach(x => SetWallSideToEmpty(x));
                            }
                            else if (leftMullion == null)
                            {
                                var seg = neededSideSegments.OrderBy(x => CurveUtils.GetDistanceBetweenParallelLines(rightMullion.LocationCurveCurve, x.ProfileCurve.GetCurve())).LastOrDefault();
                                SetWallSideToEmpty(seg);
                            }
                            else
                            {
                                var seg = neededSideSegments.OrderBy(x => CurveUtils.GetDistanceBetweenParallelLines(leftMullion.LocationCurveCurve, x.ProfileCurve.GetCurve())).LastOrDefault();
                                SetWallSideToEmpty(seg);
                            }
                        }
                        // Split wall ends in short-bay mode clear every end segment, because the
                        // frame mullions were turned into support studs in
                        // GetSupportStudsFromCurtainWall.
                        if (SplitWallEnds)
                        {
                            var CurtainWallVerticalsLong = IsCurtainWallVerticalsLong();
                            if (CurtainWallVerticalsLong.HasValue && !CurtainWallVerticalsLong.Value)
                            {
                                neededSideSegments.ForEach(x => SetWallSideToEmpty(x));
                            }
                        }

                    }
                }
            }
            catch 
            { }
        }

        private static void SetWallSideToEmpty(EndFrameSegment represntedEnd)
        {
            // The null-conditional chain makes a null segment, or one without a custom connection,
            // a no-op.
            represntedEnd?.ConnectionConfig?.CustomConnection?.NullifyBeamCount();
        }

        /// <summary>
        /// True only when the first horizontal nogging manager's Array1 has Number 2 and a spacing
        /// that IsZero reports as zero, meaning two noggings placed at the same position. Every
        /// missing link in the chain gives false.
        /// </summary>
        public static bool IsDoubleCurtainNoggings(TotalFrame totalWallFrame)
        {
             NoggingsManager noggingsManager = totalWallFrame.NoggingManagers?.Managers?.FirstOrDefault();
            if (noggingsManager?.Settings?.Settings?.Array1 != null)
            {
                if (noggingsManager.Settings.Settings.Array1.Number == 2 &&
                    noggingsManager.Settings.Settings.Array1.Spacing.IsZero())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Merges connected noggings unless the first horizontal manager is in short-bay mode. A
        /// missing manager makes the comparison false, so nothing is merged. Each segment absorbs
        /// following segments that connect to it, one at a time, and each absorbed segment is
        /// removed. Example: A[0–1], B[1–2], C[2–3] → A absorbs B, then C, leaving [A–C]. Any
        /// exception returns the list in whatever state it reached.
        /// </summary>
        private List<HorizontalFrameSegment> JoinCurtainNoggingsIfNeeded(List<HorizontalFrameSegment> horizontal)
        {
            try
            {
                if (_frame.NoggingManagers.Managers.FirstOrDefault()?.Settings?.Settings?.IsShortBays() == false)
                {
                    // i holds the last index and drops with each removal, so end stops before
                    // running past the shrinking list.
                    for (int i = horizontal.Count - 1, end = 0; end < i; end++)
                    {
                        var mainLine = horizontal[end].ProfileCurve.GetCurve() as Line;
                        var j = 0;
                        while (JoinFound(horizontal, end, mainLine, ref j))
                        {
                            // The merged line is read again before the next search, so further
                            // joins extend the line already merged.
                            mainLine = horizontal[end].ProfileCurve.GetCurve() as Line;
                            horizontal.RemoveAt(j);
                            i--;
                        }
                    }
                }
            }
            catch { }
            return horizontal;
        }

         /// <summary>
         /// Searches only after position i and stops at the first segment whose connection to
         /// mainLine is EndToStart or EndToEnd. j is left on that segment for the caller to remove.
         /// On a join, segment i gets the merged line, built with JoinLines around the datum
         /// normal, and a join beam copied from segment j. With no match the result is false and j
         /// equals the list count.
         /// </summary>
         private bool JoinFound(List<HorizontalFrameSegment> horizontal, int i, Line mainLine, ref int j)
        {
            j = i + 1;
            bool joined = false;
            for (; j < horizontal.Count; j++)
            {
                var curve = horizontal[j].ProfileCurve.GetCurve() as Line;
                var conn = mainLine.IsConectedOnEnd(curve);
                if (conn == LineConection.EndToStart)
                {
                    horizontal[i].ProfileCurve = new ProfileCurve(mainLine.JoinLines(curve, _datumPlane.Normal));
                    horizontal[i].JoinsToOnStart = horizontal[j].JoinsToOnStart;
                    joined = true;
                }
                else if (conn == LineConection.EndToEnd)
                {
                    horizontal[i].ProfileCurve = new ProfileCurve(mainLine.JoinLines(curve, _datumPlane.Normal));
                    horizontal[i].JoinsToOnEnd = horizontal[j].JoinsToOnStart;
                    joined = true;
                }
                if (joined)
                {
                    break;
                }
            }
            return joined;
        }

    }
}
