/*
 * Rebuilds every framing member of one framed layer of a Revit host and saves the result back on
 * the host. Each public update first binds the updater to a TotalFrame through Init, which builds
 * a WallFramingManager. The update then runs side segments, a first pass over bottom plates, pads,
 * top plates and covers, openings, T joins, ridges and studs, then second plate passes, additional
 * elements, noggings, bracing, coping, details and marks, and finally persists the frame. Helper
 * updaters get this instance and read its shared state back: the frame, its manager, the split
 * lists and the opening boxes. Split lists must be prepared before any plate updater is created.
 * The user's cancel is checked between steps, and most steps swallow their own exceptions.
 * Alignment entry points derive stud spacing from a main frame or from external studs before
 * updating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.CollectionExtensions;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.AdditionalStud;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.AdditionalOpeningUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameIntersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingRules;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.MiddleStudRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Mirror.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Document = Autodesk.Revit.DB.Document;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Implements IFrameUpdate. One instance holds the state of one frame update: the host, the
    /// current TotalFrame, its WallFramingManager, the split lists and the opening boxes. Helper
    /// updaters receive this instance and read that state back through its public members, so those
    /// members must be set (normally by Init) before the helpers run.
    /// </summary>
    public class FramingUpdater : IFrameUpdate
    {
        /// <summary>
        /// Hook set through SetBeforeHorizontalAdditionalCallback. UpdateAdditionalElements invokes
        /// it with the framing manager after the additional-elements manager is initialised and
        /// before any additional stud, horizontal, support stud or block updater runs. Null means
        /// no hook.
        /// </summary>
        private Action<WallFramingManager> _onBeforeUpdateHorizontalAdditional;
        /// <summary>
        /// Boxes handed to the plate updater factories and to the top/bottom offset calculations.
        /// UpdateFrame replaces the list with the protection boxes of the current run after the
        /// studs are updated, so updaters created earlier in the same run were given the list held
        /// before that point.
        /// </summary>
        public List<OrientedXYZBox> OpeningBoxes
        {
            get => _openingBoxes;
            set => _openingBoxes = value;
        }

        private List<OrientedXYZBox> _openingBoxes = new List<OrientedXYZBox>();
        /// <summary>
        /// Opening boxes built from elements. UpdateFrame copies them from FrameBoxes after the
        /// stud update, and GetOpeningBoxesFromElements fills them on demand when the list is
        /// empty.
        /// </summary>
        private List<OrientedBoundingBoxFromElements> _openingBoxesFromElements = new List<OrientedBoundingBoxFromElements>();
        public Document Doc
        {
            get => _doc;
            set => _doc = value;
        }
        
        /// <summary>
        /// Document and host are set by the private constructor that every public constructor
        /// chains to.
        /// </summary>
        private Document _doc;
        private FramingHost _frameHost;
        /// <summary>
        /// Frame currently being updated. Init, UpdateFrame and each alignment entry point reassign
        /// it, so after any of them the instance works on that frame until the next assignment.
        /// </summary>
        public TotalFrame _frame;
        /// <summary>
        /// Framing manager for _frame. Init builds it from MainLayer and the frame's default info;
        /// the alignment entry points build their own from the frame's main layer. Most methods
        /// below dereference it without a null check, so one of those must run first.
        /// </summary>
        public WallFramingManager _frameManager;
        /// <summary>
        /// Profile of the host in the chosen layer, set once by a constructor. Its ProfilePlane is
        /// the common plane for stud alignment, and its NeededLayer is the layer looked up on walls
        /// joined in a T.
        /// </summary>
        private readonly HostObjectProfileInLayer _wallsProfile;
        /// <summary>
        /// Layer passed to every WallFramingManager that Init builds. It can be null when neither
        /// the caller nor the host's core layer provides one.
        /// </summary>
        public CompoundStructureLayerInfo MainLayer;

        /// <summary>
        /// T-join split requests rebuilt by PrepareSplitInfo from the wall connections.
        /// UpdateTJoins reads the gap splits in this list to decide whether each T join is allowed.
        /// </summary>
        public List<SegmentSplitInfo> _neededTJoinSplits;
        /// <summary>
        /// Top and bottom plate split requests. PrepareSplitInfo rebuilds them, and UpdateFrame
        /// rebuilds them again after studs and sides are updated, then pushes them into the plate
        /// updaters it created earlier.
        /// </summary>
        public List<SegmentSplitInfo> _neededTopBottomPlateSplits;
        /// <summary>
        /// Created once per UpdateFrame run. Its BeforeUpdate can cancel the run, and its
        /// AfterUpdate is called from the finally block.
        /// </summary>
        private FrameInGroupUpdater _frameInGroupUpdateHelper;

        /// <summary>
        /// Created in UpdateFrame before ridge studs are made and shared by every RidgeStudUpdater
        /// of that run. At the end of the run it reconnects plates when ridges are configured.
        /// </summary>
        public DeleteRidgeReconnectPlates DeletedRidgeManager;
        /// <summary>
        /// Cache for GetFramePolygon. The polygon is built on the first call and then reused for
        /// the life of this instance.
        /// </summary>
        private FramePolygon _framePolygon;
        /// <summary>
        /// Boxes for openings, protection areas and middle studs in the current run. UpdateFrame
        /// reassigns it after ridge work and extends it with middle stud boxes before studs are
        /// placed.
        /// </summary>
        public FrameBoxes FrameBoxes;

        /// <summary>
        /// Static, so a value set here is seen by every FramingUpdater in the process.
        /// </summary>
        public static bool UpdatingLeft = true;
        public static bool UPDATE_RIDGE_BEAMS = true;

        /// <summary>
        /// Creates or repositions up to four kinds of details on the current frame, in this order:
        /// vertical holes, details on horizontals, details on studs and joists, then additional
        /// details. Each step runs in its own try block, so a failure in one does not prevent the
        /// next. The flag forces the first three steps even when their settings do not ask for
        /// position updates. Returns true when the user cancelled through the progress dialog.
        /// </summary>
        public bool UpdateDetails(bool isRunningFromSeparateAddDetailsCommand)
        {
            // Commits the pending work of the shared transaction before any detail is placed.
            GlobalTransaction.CommitTransactionWallPlus();

            try
            {
                // A missing manager or missing settings skips the step through the
                // null-conditional. Otherwise the step runs when UpdateHolesPositions is set or
                // when the method was called from the separate add-details command.
                if (_frame.VerticalHoleManager?.VertHoleSettings != null &&
                    (_frame.VerticalHoleManager.VertHoleSettings.UpdateHolesPositions || isRunningFromSeparateAddDetailsCommand))
                {
                    Progress.SetComment(Localization.GetString("messageUpdatingVerticalHoles"));
                    // Regenerates so the updater reads geometry that reflects the framing changes
                    // made before this call.
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    var verticalHolesUpdater = new VerticalHolesUpdater(_frameManager.DatumPlane, _frame, _frameManager.FrameHost, isRunningFromSeparateAddDetailsCommand);
                    verticalHolesUpdater.CreateUpdateHoles(_frameManager.FrameHost.Document, _frameManager.FrameHostProfile, this, null, null);
                }
            }
            catch { }

            // Stops between steps when the user pressed cancel; returning true tells the caller
            // the work was interrupted.
            if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            try
            {
                if (_frame.DetailsOnHorizontalManager?.VertHoleSettings != null &&
                    (_frame.DetailsOnHorizontalManager.VertHoleSettings.UpdateHolesPositions || isRunningFromSeparateAddDetailsCommand))
                {
                    Progress.SetComment(Localization.GetString("messageUpdatingDetailsOnHor"));
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    var detailsOnHorizontalUpdater = new DetailsOnHorizontalUpdater(_frameManager.DatumPlane, _frame, _frameManager.FrameHost, isRunningFromSeparateAddDetailsCommand);
                    detailsOnHorizontalUpdater.CreateUpdateHoles(_frameManager.FrameHost.Document, _frameManager.FrameHostProfile, this);
                }
            }
            catch { }

            if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            try
            {
                if (_frame.DetailsOnStudsJoistsManager?.VertHoleSettings != null &&
                    (_frame.DetailsOnStudsJoistsManager.VertHoleSettings.UpdateHolesPositions || isRunningFromSeparateAddDetailsCommand))
                {
                    Progress.SetComment(FramingLocalizationUtils.GetString("messageUpdatingDetailsOnStuds", ""));
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    var detailsOnStudsUpdater = new DetailsOnStudsJoistsUpdater(_frameManager.DatumPlane, _frame, _frameManager.FrameHost, isRunningFromSeparateAddDetailsCommand);
                    detailsOnStudsUpdater.CreateUpdateHoles(_frameManager.FrameHost.Document, _frameManager.FrameHostProfile, this, null, null);
                }
            }
            catch { }

            try
            {
                // Runs when additional-detail settings exist or the separate command asked for it.
                // The creator is given the first additional tab, or null when there are no tabs.
                if (_frame.AdditionalDetailsManager?.Settings != null || isRunningFromSeparateAddDetailsCommand)
                {
                    Progress.SetComment(FramingLocalizationUtils.GetString("messageUpdatingDetailsOnStuds", ""));
                    var additionalDetailsCreator = new AdditionalDetailsCreator(_frameManager, _frame.AdditionalDetailsManager.Settings.AdditionalTabs.FirstOrDefault());
                    additionalDetailsCreator.Create(_frame.AdditionalDetailsManager);
                }
            }
            catch { }

            // Reports a cancel that happened during the last steps. Returns false otherwise,
            // including when steps failed.
            return Progress.IsShown && Progress.WasTerminatedByUser;
        }

        /// <summary>
        /// Replaces any earlier hook; passing null removes it.
        /// </summary>
        public void SetBeforeHorizontalAdditionalCallback(Action<WallFramingManager> callback)
        {
            _onBeforeUpdateHorizontalAdditional = callback;
        }

        /// <summary>
        /// Updates the additional elements of a frame in a fixed order: vertical additional studs,
        /// horizontal additional groups, vertical support studs, then blocks. The opening box
        /// arguments come from the caller rather than from this instance's fields, while the block
        /// updater uses the frame polygon cached on this instance.
        /// </summary>
        public void UpdateAdditionalElements(TotalFrame frame, WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            // Makes sure the additional manager exists before any updater reads it.
            frame.InitAdditionalManagerIfEmpty();
            _onBeforeUpdateHorizontalAdditional?.Invoke(frameManager);

            new AdditionalStudUpdater(frameManager.FrameHost.Document).UpdateVerticalAdditionalElements(this, frame, frameManager, openingBoxes, openingBoxesFromElements);
            new AdditionalHorizontalGroupUpdater(this).UpdateHorizontalAdditionalElements(frame, frameManager, openingBoxes);
            new AdditionalVerticalSupportStudGroupUpdater(this).UpdateSupportStuds(openingBoxes, openingBoxesFromElements);
            // The polygon is built from this updater's state on first use, so _frame and
            // _frameManager must already describe this frame.
            new AdditionalBlockUpdater(frameManager, GetFramePolygon()).Update();
        }

        /// <summary>
        /// Aligns the studs of the first frame in allignFrame to a stud of that frame, identified
        /// by its unique id. Frames must hold at least one entry, because index 0 is read before
        /// the try block. Returns true when the user had already cancelled, otherwise the result of
        /// the alignment; any exception gives false.
        /// </summary>
        public bool UpdateStudAlignmentBySelectedStud(Document doc, WallAndFrames allignFrame, WallAndFrames allignWithFrame, string studUid)
        {
            var result = false;
            // A fresh manager with no default info and no frame is built from the frame's main
            // layer. It becomes this instance's manager before the alignment runs.
            var framingManager = new WallFramingManager(_frameHost, allignFrame.Frames[0].LayerInfo.MainLayer, null, null);
            if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            _frameManager = framingManager;
            _frame = allignFrame.Frames[0];

            try
            {
                if (allignFrame.Frames[0] != null)
                {
                    // The segment can be null; the delegated method then searches again by beam
                    // id.
                    var selectedStudSegment = SegmentsInFameExtensions.SearchVerticalStud(allignFrame.Frames[0], studUid);
                    result = UpdateStudAllignementBySelectedStudREFACTOR(doc, allignFrame, allignWithFrame, studUid, framingManager, selectedStudSegment, _wallsProfile.ProfilePlane);
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Follows the same path as UpdateStudAlignmentBySelectedStud: the same preconditions, the
        /// same state changes and the same delegated alignment with SpacingType.Both.
        /// </summary>
        public bool AllignCripples(Document doc, WallAndFrames allignFrame, WallAndFrames allignWithFrame, string studUID)
        {
            var result = false;
            var framingManager = new WallFramingManager(_frameHost, allignFrame.Frames[0].LayerInfo.MainLayer, null, null);
            if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            _frameManager = framingManager;
            _frame = allignFrame.Frames[0];

            try
            {
                if (allignFrame.Frames[0] != null)
                {
                    var selectedStudSegment = SegmentsInFameExtensions.SearchVerticalStud(allignFrame.Frames[0], studUID);
                    result = UpdateStudAllignementBySelectedStudREFACTOR(doc, allignFrame, allignWithFrame, studUID, framingManager, selectedStudSegment, _wallsProfile.ProfilePlane);
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Aligns the first frame of allignFrame to a stud element that need not belong to it. The
        /// stud's line comes from its location, with columns handled through GetColumnLine, and the
        /// alignment uses SpacingType.Start. Returns true on an earlier cancel and false on any
        /// exception.
        /// </summary>
        public bool UpdateStudAllignementByExternalStud(Document doc, WallAndFrames allignFrame, WallAndFrames allignWithFrame, Element stud)
        {
            var result = false;
            var framingManager = new WallFramingManager(_frameHost, allignFrame.Frames[0].LayerInfo.MainLayer, null, null);
            if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            _frameManager = framingManager;
            _frame = allignFrame.Frames[0];

            try
            {
                if (_frame != null)
                {
                    var studCurve = GetLocationCurveCurve(stud);
                    result = FrameAllignUtils.UpdateStudAllignement(this, doc, _frame, allignWithFrame, stud.UniqueId, framingManager,
                        _wallsProfile.ProfilePlane, studCurve, null, Config.SpacingType.Start, false, true);
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Columns are placed by a point rather than a curve, so a vertical line is built for them;
        /// other elements use their location curve.
        /// </summary>
        private static Curve GetLocationCurveCurve(Element stud)
        {
            if (CategoryUtils.IsElementOfCategory(stud, new[] { BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_Columns }))
            {
                return GetColumnLine(stud);
            }

            return LocationUtils.GetLocationCurveCurve(stud);
        }

        /// <summary>
        /// Builds a vertical line through a column's location point up to the top of the column's
        /// bounding box, or down to its bottom when the point already sits at the top. Example: a
        /// location point at Z 10 with a box from Z 0 to 10 makes the top end equal the point, so
        /// the line runs from Z 10 down to Z 0. Without a location point the location curve is used
        /// when it is a Line, otherwise the result is null.
        /// </summary>
        private static Line GetColumnLine(Element column)
        {
            Line columnLine = null;
            var boundingBox = column.get_BoundingBox(null);
            var locationPoint = LocationUtils.GetLocationPointPoint(column);

            if (locationPoint != null)
            {
                var endPoint = new XYZ(locationPoint.X, locationPoint.Y, boundingBox.Max.Z);
                // Avoids a zero-length line when the column's location point is at its top.
                if (endPoint.IsAlmostEqualTo(locationPoint))
                {
                    endPoint = new XYZ(locationPoint.X, locationPoint.Y, boundingBox.Min.Z);
                }

                columnLine = LineUtils.NewLineBound(locationPoint, endPoint);
            }
            else
            {
                columnLine = LocationUtils.GetLocationCurveCurve(column) as Line;
            }

            return columnLine;
        }

        /// <summary>
        /// Aligns the first frame to an external line, shifted sideways by half a stud width before
        /// use. The shift is applyHalfBOffsetToSide times B/2, so the vector's length scales it:
        /// with B 0.15 and a unit vector along X, the line moves 0.075 along X. The alignment
        /// passes an empty stud id and SpacingType.Start.
        /// </summary>
        public bool AlignStudsBySelectedStudFaceAndExternalFace(Document doc, WallAndFrames allignFrame, WallAndFrames allignWithFrame, Line lineToAllignTo, XYZ applyHalfBOffsetToSide)
        {
            var result = false;
            var framingManager = new WallFramingManager(_frameHost, allignFrame.Frames[0].LayerInfo.MainLayer, null, null);
            if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            _frameManager = framingManager;
            _frame = allignFrame.Frames[0];

            try
            {
                if (_frame != null)
                {
                    lineToAllignTo = lineToAllignTo.CreateTransformed(
                        Transform.CreateTranslation(applyHalfBOffsetToSide * framingManager.FramingSymbols.VerticalStudSymbol.B / 2)) as Line;

                    result = FrameAllignUtils.UpdateStudAllignement(this, doc, _frame, allignWithFrame, "", framingManager,
                        _wallsProfile.ProfilePlane, lineToAllignTo, null, Config.SpacingType.Start, false, true);
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Aligns the first frame between two external stud elements using SpacingType.Both. Before
        /// aligning, it checks whether both studs sit in the same framed host and whether that host
        /// is this updater's host. Any failure in that check leaves the flag false.
        /// </summary>
        public bool UpdateStudAllignementByTwoExternalStud(Document doc, WallAndFrames allignFrame, WallAndFrames allignWithFrame, Element stud1, Element stud2)
        {
            var result = false;
            var framingManager = new WallFramingManager(_frameHost, allignFrame.Frames[0].LayerInfo.MainLayer, null, null);
            if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            _frameManager = framingManager;
            _frame = allignFrame.Frames[0];

            try
            {
                if (_frame != null)
                {
                    var studCurve = GetLocationCurveCurve(stud1);
                    var studCurve2 = GetLocationCurveCurve(stud2);

                    var studsAreFromSameFrameHost = false;
                    try
                    {
                        var firstStudHost = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(stud1);
                        if (firstStudHost != null)
                        {
                            var secondStudHost = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(stud2);
                            if (secondStudHost != null && firstStudHost.DirectFrameHost.Id == secondStudHost.DirectFrameHost.Id)
                            {
                                // True only when both studs share one direct host and that host is
                                // the one this updater was built for.
                                studsAreFromSameFrameHost = secondStudHost.DirectFrameHost.Id == _frameHost.DirectFrameHost.Id;
                            }
                        }
                    }
                    catch { }

                    result = UpdateStudAlignmentByTwoExternalStuds(doc, _frame, allignWithFrame, framingManager, studCurve, studCurve2,
                        studsAreFromSameFrameHost, stud1.UniqueId);
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Public entry for two-line alignment with a manager already built. The flag tells
        /// FrameAllignUtils that the external studs come from other frames in the same host as the
        /// selected frame.
        /// </summary>
        public bool UpdateStudAlignmentByTwoExternalStuds(Document doc, TotalFrame allignFrame, WallAndFrames allignWithFrame, WallFramingManager framingManager, Curve studCurve, Curve studCurve2, bool externalStudsAreFromOtherFramesInSameFrameHostAsSelectedframe, string stud1UniqueId)
        {
            return FrameAllignUtils.UpdateStudAllignement(this, doc, allignFrame, allignWithFrame, stud1UniqueId, framingManager,
                _wallsProfile.ProfilePlane, studCurve, studCurve2, Config.SpacingType.Both,
                externalStudsAreFromOtherFramesInSameFrameHostAsSelectedframe, true);
        }

        /// <summary>
        /// Resolves the stud segment, falling back to a lookup by beam id when none was passed, and
        /// aligns only when a segment is found; otherwise it returns false. The line used for
        /// alignment is the location curve of the element with that id in the document, not the
        /// segment's profile curve.
        /// </summary>
        private bool UpdateStudAllignementBySelectedStudREFACTOR(Document doc, WallAndFrames allignFrame, WallAndFrames allignWithFrame, string studUID, WallFramingManager wallFramingMngr, VerticalFrameSegment vfs, FrameDatumPlane commonPlane)
        {
            var result = false;
            var frame = allignFrame.Frames[0];

            if (vfs == null)
            {
                vfs = SegmentsInFameExtensions.FindVerticalSegmentByBeamUid(frame, studUID);
            }

            if (vfs != null)
            {
                var studCurve = LocationUtils.GetLocationCurveCurve(CollectorUtils.GetElement(doc, studUID));
                result = FrameAllignUtils.UpdateStudAllignement(this, doc, frame, allignWithFrame, studUID, wallFramingMngr,
                    commonPlane, studCurve, null, Config.SpacingType.Both, false, true);
            }

            return result;
        }

        /// <summary>
        /// Aligns frameToAlign to mainFrame and updates it straight away; the outputs about the
        /// locked centre point are discarded.
        /// </summary>
        public bool UpdateStudAllignement(Document doc, TotalFrame frameToAllign, TotalFrame mainFrame, FramingHost frameHost)
        {
            return AlignByMainFrame(doc, frameToAllign, mainFrame, frameHost, true, out _, out _);
        }

        /// <summary>
        /// Copies the stud layout of mainFrame onto frameToAlign by recomputing its spacing values
        /// from where mainFrame's studs lie between frameToAlign's sides, then optionally runs
        /// UpdateFrame. _frameManager must already be set, since its stud width and profile top
        /// centre point are read. A null frame on either side ends in the catch or in the
        /// missing-side check, so the method returns false with the outputs left at false and null.
        /// The outputs report whether the top profile centre point should stay locked and where it
        /// is.
        /// </summary>
        public bool AlignByMainFrame(Document doc, TotalFrame frameToAlign, TotalFrame mainFrame, FramingHost frameHost, bool launchUpdateOperation, out bool isProfileCenterPointLocked, out XYZ topProfileCenterPoint)
        {
            isProfileCenterPointLocked = false;
            topProfileCenterPoint = null;
            var result = false;

            try
            {
                if (frameToAlign != null && mainFrame != null)
                {
                    // The spacing type is copied first, so both the opening-based branch and the
                    // spacing choice further down use the main frame's type.
                    frameToAlign.CommonWallFrameInfo.StudSpacingType = mainFrame.CommonWallFrameInfo.StudSpacingType;
                    var toolSettings = ToolSettings.GetConfig();

                    // When studs are aligned by openings, only the spacing value is copied and the
                    // geometric computation below is skipped.
                    if (StudsBetweenOpeningOptions.IsAlignByOpenings(frameToAlign))
                    {
                        frameToAlign.CommonWallFrameInfo.Spacing = mainFrame.CommonWallFrameInfo.Spacing;
                        if (launchUpdateOperation)
                        {
                            result = UpdateFrame(frameToAlign, true, null, false, _frameManager.ProfileTopCenterPoint, false);
                        }

                        return result;
                    }
                }

                var startSide = FrameSide.Left;
                var endSide = FrameSide.Right;
                // Both the left and the right side segment are needed to measure the frame;
                // without either, the method returns false.
                var startSegment = frameToAlign.SideSegments.Find(x => x.Side == startSide);
                var endSegment = frameToAlign.SideSegments.Find(x => x.Side == endSide);

                if (endSegment != null && startSegment != null)
                {
                    var startLine = startSegment.ProfileCurve.GetLine();
                    var endLine = endSegment.ProfileCurve.GetLine();
                    var studWidth = _frameManager.FramingSymbols.VerticalStudSymbol.B;
                    var startHalfWidth = studWidth / 2;
                    var endHalfWidth = studWidth / 2;
                    var frameWidth = 0d;

                    try
                    {
                        // The measured width includes the half widths of the side members, which
                        // come back through the out arguments. If this throws or returns 0, the
                        // fallback below is used.
                        frameWidth = TotalFrameUtils.GetFrameWidth(doc, frameToAlign.SideSegments, null, frameToAlign, out startHalfWidth, out endHalfWidth);
                    }
                    catch { }

                    if (frameWidth == 0)
                    {
                        frameWidth = IntersectUtil.GetDistanceBetweenParallelLines(doc, startLine, endLine) + studWidth;
                        startHalfWidth = studWidth / 2;
                        endHalfWidth = studWidth / 2;
                    }

                    var profilePlane = _wallsProfile.ProfilePlane;
                    Curve studProfileCurve = null;
                    Curve studProfileCurve2 = null;
                    // Side lines are projected onto the common profile plane so they can be
                    // compared with the main frame's stud lines.
                    var startProjection = profilePlane.LineProjectationOnPlane(startLine);
                    var endProjection = profilePlane.LineProjectationOnPlane(endLine);
                    var mainDirection = mainFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                    // Finds the main frame's stud lines that lie between the two projected sides.
                    // The second line is only filled for the Both and FreeBoth spacing types.
                    GetStuds(doc, mainFrame, startProjection, endProjection, mainDirection, out var firstStudUid, out var secondStudUid, ref studProfileCurve, ref studProfileCurve2);

                    var studsOnRightSide = false;
                    var studsOnLeftSide = false;

                    try
                    {
                        if (studProfileCurve != null && studProfileCurve2 != null)
                        {
                            // Sorts the two stud lines along this frame's start-to-end direction,
                            // so the first is the one nearer the start.
                            var comparer = new CurveByDirectionComparer(frameToAlign.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), false);
                            var studCurves = new List<Curve> { studProfileCurve, studProfileCurve2 };
                            studCurves.Sort(comparer);
                            studProfileCurve = studCurves[0];
                            studProfileCurve2 = studCurves[1];

                            // When both studs belong to the same side group of the main frame,
                            // that side is remembered. It later decides which main frame value
                            // replaces the start distance.
                            if (IsFirstAndSecondStudFromSameSide(firstStudUid, secondStudUid, mainFrame, out var studsSide))
                            {
                                if (studsSide == FrameSide.Left)
                                {
                                    studsOnLeftSide = true;
                                }
                                else if (studsSide == FrameSide.Right)
                                {
                                    studsOnRightSide = true;
                                }
                            }
                        }
                    }
                    catch { }

                    // Stud, start and end points are projected onto the profile plane and given a
                    // Z of 0 before the distances are measured.
                    var studPoint = PointUtils.GetXYZWithZ(profilePlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(studProfileCurve, 0)), 0);
                    var startPoint = PointUtils.GetXYZWithZ(profilePlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(startLine, 0)), 0);
                    var endPoint = PointUtils.GetXYZWithZ(profilePlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(endLine, 0)), 0);
                    var startOffset = frameToAlign.GetSideOffset(startSide);
                    var endOffset = frameToAlign.GetSideOffset(endSide);

                    // Measures where the stud lies relative to the start and the end, taking the
                    // side offsets and half widths into account; only the start and end distances
                    // are kept.
                    FrameAllignUtils.GetDLRs(frameToAlign, startHalfWidth, endHalfWidth, frameWidth, studPoint, startPoint, endPoint,
                        startOffset, endOffset, out _, out var distanceFromStart, out var distanceFromEnd);

                    // The second stud's distance from the end sets the right-side value when two
                    // studs were found.
                    var secondDistanceFromEnd = 0d;
                    if (studProfileCurve2 != null)
                    {
                        var secondStudPoint = PointUtils.GetXYZWithZ(profilePlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(studProfileCurve2, 0)), 0);
                        FrameAllignUtils.GetDLRs(frameToAlign, startHalfWidth, endHalfWidth, frameWidth, secondStudPoint, startPoint, endPoint,
                            startOffset, endOffset, out _, out _, out secondDistanceFromEnd);
                    }

                    // The spacing value depends on the spacing type: from start uses the start
                    // distance, from end uses the end distance, and Both and FreeBoth use the
                    // larger of the two. Example: 0.4 from the start and 0.6 from the end under
                    // Both gives 0.6. Other types leave the spacing unchanged.
                    var spacingType = frameToAlign.CommonWallFrameInfo.StudSpacingType;
                    if (Config.SpacingTypeExtensions.IsFromStart(spacingType))
                    {
                        frameToAlign.CommonWallFrameInfo.Spacing = distanceFromStart;
                    }
                    else if (Config.SpacingTypeExtensions.IsFromEnd(spacingType))
                    {
                        frameToAlign.CommonWallFrameInfo.Spacing = distanceFromEnd;
                    }
                    else if (spacingType == Config.SpacingType.Both || spacingType == Config.SpacingType.FreeBoth)
                    {
                        frameToAlign.CommonWallFrameInfo.Spacing = Math.Max(distanceFromStart, distanceFromEnd);
                    }

                    // With two studs the type becomes FreeBoth, so the left and right distances
                    // can differ, and the right distance is set from the second stud.
                    if (studProfileCurve2 != null)
                    {
                        frameToAlign.CommonWallFrameInfo.StudSpacingType = Config.SpacingType.FreeBoth;
                        frameToAlign.CommonWallFrameInfo.SetDGLR(FrameSide.Right, secondDistanceFromEnd);
                    }

                    // The start side distance is written before RecalculateDGR1 so the
                    // recalculation uses it; the side-specific overrides below are applied
                    // afterwards.
                    frameToAlign.CommonWallFrameInfo.SetDGLR(startSide, distanceFromStart);
                    frameToAlign.RecalculateDGR1(frameWidth, null);

                    // When both found studs lie in one side group of the main frame, the start
                    // distance is taken directly from the main frame's DGL1 (right side) or DGR1
                    // (left side) instead.
                    if (studProfileCurve2 != null)
                    {
                        if (studsOnRightSide)
                        {
                            frameToAlign.CommonWallFrameInfo.SetDGLR(startSide, mainFrame.CommonWallFrameInfo.DGL1);
                        }

                        if (studsOnLeftSide)
                        {
                            frameToAlign.CommonWallFrameInfo.SetDGLR(startSide, mainFrame.CommonWallFrameInfo.DGR1);
                        }

                        // For a non-default configuration type, the main frame's own manager
                        // supplies the top profile centre point, projected onto this profile
                        // plane. It also supplies the stud placement span used to ask whether a
                        // centre stud is needed.
                        if (frameToAlign.GetConfigurationType() != default(Config.ConfigurationType))
                        {
                            var mainFrameManager = new WallFramingManager(_frameHost, mainFrame.LayerInfo.MainLayer, null, null);
                            _frameManager.ProfileTopCenterPoint = profilePlane.PointProjectionOnPlane(mainFrameManager.ProfileTopCenterPoint);

                            var mainFrameDirection = mainFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                            XYZ studsStartPoint = null;
                            XYZ studsEndPoint = null;
                            mainFrameManager.GetStartEndPointsForVerticalStudPlacement(mainFrame, mainFrameDirection, ref studsStartPoint, ref studsEndPoint);

                            // The placement span is shrunk by the main frame's side offsets: the
                            // start point moves forward along the direction and the end point
                            // moves backward. Example: offsets of 0.1 and 0.2 on a span of 4.0
                            // leave 3.7.
                            studsStartPoint += mainFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ() * mainFrame.GetSideOffset(FrameSide.Left);
                            studsEndPoint += mainFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ().Negate() * mainFrame.GetSideOffset(FrameSide.Right);

                            var studsDistance = _frameManager.DatumPlane.GetDistanceOnSurface(studsStartPoint, studsEndPoint, mainFrame.CommonWallFrameInfo.FrameV.LeftToRight);
                            if (_frameManager.IsStudInCenterNeeded(mainFrame.CommonWallFrameInfo.SPLM, mainFrame, studsDistance))
                            {
                                // The flag tells the later update that a centre stud is required
                                // because the main frame's span needs one.
                                frameToAlign.CommonWallFrameInfo.StudOnCenterIsRequiredByAllign = true;
                            }

                            // Stores the centre point's distance from the start along the frame's
                            // left-to-right direction, minus the start half width.
                            frameToAlign.CommonWallFrameInfo.TopProfileCenterPointDistanceFromStart =
                                PointUtils.GetDistance(startPoint, _frameManager.ProfileTopCenterPoint, _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight, 0) - startHalfWidth;
                        }
                    }

                    // The centre point counts as locked only when two studs were found, which
                    // matches the FreeBoth case above.
                    isProfileCenterPointLocked = studProfileCurve2 != null;
                    topProfileCenterPoint = _frameManager.ProfileTopCenterPoint;

                    // UpdateFrame writes the point and the lock flag onto its newly built manager
                    // before it updates the frame.
                    if (launchUpdateOperation)
                    {
                        result = UpdateFrame(frameToAlign, true, null, isProfileCenterPointLocked, topProfileCenterPoint, false);
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Returns the main frame's stud lines that lie between the two side lines. The stud id
        /// outputs are always set to "-1"; the lines come from GetVirtualStuds.
        /// </summary>
        private static void GetStuds(Document doc, TotalFrame mainFrame, Line startL, Line endL, XYZ vec, out string firstStudUid, out string secondStudUid, ref Curve studProfileCurve, ref Curve studProfileCurve2)
        {
            var studBeams = TotalFrameGetElementsExtensions.GetStudBeams(mainFrame, doc);
            firstStudUid = "-1";
            secondStudUid = "-1";

            GetVirtualStuds(doc, mainFrame, startL, endL, vec, ref studProfileCurve, out studProfileCurve2);
        }

        /// <summary>
        /// Searches the main frame's vertical segments for stud lines between startL and endL,
        /// measured along vec. For Both and FreeBoth spacing it returns the first matching segment
        /// from each end of the list. Otherwise it returns only one line: the second matching
        /// segment, or the first when only one matches. Any exception leaves the lines found so
        /// far.
        /// </summary>
        private static void GetVirtualStuds(Document doc, TotalFrame mainFrame, Line startL, Line endL, XYZ vec, ref Curve studProfileCurve, out Curve studProfileCurve2)
        {
            studProfileCurve2 = null;

            try
            {
                var verticalSegments = OpeningUpdater.GetVerticalSegments(doc, mainFrame, WallFramingManager.GetFrameManager(mainFrame, doc));

                // A stud lies between the sides when its signed distances from the two side lines
                // differ in sign. Example: with sides at 0 and 5 along vec, a stud at 2 gives
                // opposite signs and a stud at 7 gives equal signs.
                bool LiesBetweenSides(Line studLine)
                {
                    var studPoint = CurveUtils.GetEndPoint(studLine, 0);
                    var beforeStart = PointUtils.GetDistanceWithSign(CurveUtils.GetEndPoint(startL, 0), studPoint, vec) < 0;
                    var beforeEnd = PointUtils.GetDistanceWithSign(CurveUtils.GetEndPoint(endL, 0), studPoint, vec) < 0;
                    return beforeStart != beforeEnd;
                }

                var spacingType = mainFrame.CommonWallFrameInfo.StudSpacingType;
                if (spacingType == Config.SpacingType.Both || spacingType == Config.SpacingType.FreeBoth)
                {
                    foreach (var segment in verticalSegments)
                    {
                        var studLine = segment.ProfileCurve.GetLine();
                        if (LiesBetweenSides(studLine))
                        {
                            studProfileCurve = studLine;
                            break;
                        }
                    }

                    // Reverses the list in place so the next loop finds the match nearest the
                    // other end. With only one stud between the sides, both lines are the same.
                    verticalSegments.Reverse();

                    foreach (var segment in verticalSegments)
                    {
                        var studLine = segment.ProfileCurve.GetLine();
                        if (LiesBetweenSides(studLine))
                        {
                            studProfileCurve2 = studLine;
                            break;
                        }
                    }
                }
                else
                {
                    // Only one line is returned here: the second stud between the sides, skipping
                    // the first. Example: matches at positions 1, 2 and 3 give the stud at 2,
                    // while a single match at 1 gives that stud.
                    VerticalFrameSegment firstSegmentBetween = null;
                    foreach (var segment in verticalSegments)
                    {
                        var studLine = segment.ProfileCurve.GetLine();
                        if (!LiesBetweenSides(studLine))
                        {
                            continue;
                        }

                        if (firstSegmentBetween == null)
                        {
                            firstSegmentBetween = segment;
                        }
                        else
                        {
                            studProfileCurve = studLine;
                            break;
                        }
                    }

                    if (studProfileCurve == null && firstSegmentBetween != null)
                    {
                        studProfileCurve = firstSegmentBetween.ProfileCurve.GetLine();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Tells whether both stud ids have beams in the main frame's left group, or both in its
        /// right group; left is checked first. Returns false with side Undefined when either id is
        /// blank, the groups are missing, the studs are split across sides, or an exception occurs.
        /// </summary>
        private bool IsFirstAndSecondStudFromSameSide(string firstStudUid, string secondStudUid, TotalFrame mainFrame, out FrameSide side)
        {
            side = FrameSide.Undefined;

            // A group holds a stud when any of its segments has a beams manager that reports the
            // id.
            bool HasBeam(VerticalFrameSegmentGroup group, string studUid)
            {
                return group.Segments.Any(x => x.ProfileCurve?.FramingBeamsMngr != null && x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(firstStudUid) && !string.IsNullOrWhiteSpace(secondStudUid) && mainFrame.VerticalSegmentGroups != null)
                {
                    var leftGroup = mainFrame.VerticalSegmentGroups.Find(x => x.Side == FrameSide.Left);
                    var rightGroup = mainFrame.VerticalSegmentGroups.Find(x => x.Side == FrameSide.Right);

                    if (leftGroup != null && HasBeam(leftGroup, firstStudUid) && HasBeam(leftGroup, secondStudUid))
                    {
                        side = FrameSide.Left;
                        return true;
                    }

                    if (rightGroup != null && HasBeam(rightGroup, firstStudUid) && HasBeam(rightGroup, secondStudUid))
                    {
                        side = FrameSide.Right;
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Builds an updater for the frame and calls Init, so _frame and _frameManager are ready
        /// for the public update methods.
        /// </summary>
        public static FramingUpdater GetUpdaterForFrame(FramingHost frameHost, TotalFrame frame)
        {
            var upd = new FramingUpdater(frameHost, frame);
            upd.Init(frame);
            return upd;
        }

        /// <summary>
        /// Takes the document, main layer, configuration type and current-layer-profile tool
        /// setting from the frame itself.
        /// </summary>
        public FramingUpdater(FramingHost frameHost, TotalFrame frame) : this(
            frameHost.Document,
            frameHost,
            frame.LayerInfo.MainLayer,
            frame.GetConfigurationType(),
            frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile, frame)
        {

        }

        /// <summary>
        /// Chooses the layer to frame: the given one, or the core layer of the parent host when
        /// none is given. If both are missing, MainLayer stays null. The profile in that layer is
        /// then built, using the frame's offset info when a frame is supplied.
        /// </summary>
        public FramingUpdater(Document doc, FramingHost frameHost, CompoundStructureLayerInfo layer, Config.ConfigurationType ct, bool useCurrentLayerAsProfileface = false, TotalFrame frame = null) : this(doc, frameHost, ct)
        {
            if (layer == null)
            {
                var keeper = frameHost.ParentHost.GetCoreLayer(false);
                if (keeper != null) { layer = keeper; }
            }

            MainLayer = layer;
            _wallsProfile = HostObjectProfileInLayerUtils.GetFrameHostsProfileInLayer(_frameHost, layer, useCurrentLayerAsProfileface,
                                                                  frame?.GetOffsetInfo());
        }

        /// <summary>
        /// Uses a prebuilt profile and takes MainLayer from the layer that profile was built for.
        /// </summary>
        public FramingUpdater(Document doc, FramingHost frameHost, Config.ConfigurationType ct, HostObjectProfileInLayer wallsProfile)
            : this(doc, frameHost, ct)
        {
            _wallsProfile = wallsProfile;
            MainLayer = _wallsProfile.NeededLayer;
        }

        /// <summary>
        /// Shared base of all constructors. Besides storing the document and host, it sets the
        /// static FramingSymbolUtils.CurrentFrameHost, so creating any updater changes that static
        /// value for all code that reads it.
        /// </summary>
        private FramingUpdater(Document doc, FramingHost frameHost, Config.ConfigurationType ct)
        {
            _doc = doc;
            _frameHost = frameHost;
            FramingSymbolUtils.CurrentFrameHost = frameHost.DirectFrameHost;
        }

        /// <summary>
        /// Runs the full update with its own progress dialog and no extra split.
        /// </summary>
        public bool Update(TotalFrame frame)
        {
            return UpdateFrame(frame, true, null);
        }

        /// <summary>
        /// Rebuilds every framing member of a frame in a fixed order. Returns true when the run
        /// stopped early because the user cancelled or the nogging update asked to stop. Returns
        /// false when it finished, when the frame is null, when the group pre-update check aborts,
        /// or when an exception reached the outer catch. Optional arguments let AlignByMainFrame
        /// lock the top profile centre point, and let a caller add one T-join split and clear grid
        /// alignment.
        /// </summary>
        public bool UpdateFrame(TotalFrame totalWallFrame,
                                bool startProgress = true,
                                SegmentSplitInfo splitInfo = null,
                                bool isProfileCenterPointLocked = false,
                                XYZ topProfileCenterPoint = null,
                                bool allignWithGridWasCleared = false)
        {
            // Shows a progress dialog only when asked; the finally block hides it under the same
            // condition.
            StartProgress(startProgress);

            // The material and class cache is shared across the process and filled only when
            // empty.
            if (GLOBAL_SETTINGS.GlobalBeamsCache == null)
            {
                GLOBAL_SETTINGS.GlobalBeamsCache =
                    DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
            }

            try
            {
                // A frame without common info cannot be updated, so the method returns false
                // before Init.
                if (totalWallFrame == null || totalWallFrame.CommonWallFrameInfo == null)
                {
                    return false;
                }

                // A host mirrored from another is detected through its stored original host id.
                // Such frames only get their marks refreshed; none of their members are rebuilt.
                var repository = new MirroredFrameHostInfoProvider();
                var persistanceItem = repository.Provide(_frameHost.DirectFrameHost);
                var isMirrored = !string.IsNullOrWhiteSpace(persistanceItem?.OriginalHost);
                if (isMirrored)
                {
                    Init(totalWallFrame);

                    var needToAbort = UpdateMirrored(totalWallFrame);
                    return needToAbort;
                }


                var ct = totalWallFrame.GetConfigurationType();

                // Openings of the host are auto-joined only for wood configurations, and this
                // happens before Init builds the manager.
                if (ct == Config.ConfigurationType.Wood) 
                {
                    JoinedOpeningManager.AutoJoinFrameHostOpenings(_frameHost, new UIDocument(_doc));
                }

                // Rebuilds _frameManager and its needed bottom profile model for this frame; every
                // step below relies on it.
                Init(totalWallFrame);

                // Group handling runs before and after the update. A true result from BeforeUpdate
                // ends the run with false.
                _frameInGroupUpdateHelper = new FrameInGroupUpdater(_frameManager,Localization.GetString("messageUpdatingFrame"));
                var abort = _frameInGroupUpdateHelper.BeforeUpdate();
                if (abort)
                {
                    return false;
                }

                // Clears side segments when the frame has a side cut-out opening, before any side
                // processing.
                SideCutOutOpeningManager.NulifySidesIfHasSideCutOutOpening(_frameManager);

                // Only AlignByMainFrame passes a locked point. The point and the lock flag are
                // written to the new manager before the sides and plates are computed.
                if (isProfileCenterPointLocked)
                {
                    _frameManager.ProfileTopCenterPoint = topProfileCenterPoint;
                    _frameManager.ProfileTopCenterPointIsLocked = true;
                }

                var wallFrameModel = _frameManager.CurtainWallModel;
                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Alignment with the main frame is applied before side segments and plates are
                // rebuilt, so the new spacing is in place for every later step.
                FrameAllignUtils.AllignWithMainFrame(_frameManager, this);                     

                // Set when the caller cleared grid alignment; the frame's default stud info is
                // switched off to match.
                if(allignWithGridWasCleared){
                    _frameManager.Frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AllignWithGrid = false;
                }

                _frameManager.AllignFramingByBasePointIfNeeded();

                // First side pass: side segments and their beams, then the top centre point and
                // the V-join values.
                UpdateSideSegments(totalWallFrame);
                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Split lists must be ready before any plate updater is created, because each
                // factory receives them.
                PrepareSplitInfo(splitInfo);

                // First bottom-plate pass, not marked as the final round. The current model and
                // the updater are kept for the second pass, which runs after openings, studs and
                // sides are done.
                UpdateBottomPlates(out var currentBottomPlateProfileModel, out var bottomProfileUpdater, false);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // The bottom segments of the top pad get their own first pass; the same updater
                // runs again later with isBottomPlate false.
                var currentTopPadBottomProfileModel = _frame.GetCurrentBottomPadProfileModel();
                var topPadBottomSegmentUpdater = BottomProfileUpdaterFactory.Create(_frame, _frameManager, OpeningBoxes, _neededTJoinSplits,
                    _neededTopBottomPlateSplits, SetFlangeForTop, true);

                topPadBottomSegmentUpdater.UpdateBottomSegments(currentTopPadBottomProfileModel, _frameManager.GetNeededBottomProfileModel(true), true, true, false, false, false);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // First top-plate pass. The model read before the update and the updater are both
                // kept for the second pass.
                UpdateTopPlates(out var neededTopProfileModel, out var topProfileUpdater);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Top cover segments are updated with the side width reported by their own
                // updater.
                var currentTopCoverProfileModel = _frame.GetCurrentTopCoverProfileModel();
                var topCoverProfileUpdater = TopProfileUpdaterFactory.Create(_frameManager, OpeningBoxes, _neededTJoinSplits, _neededTopBottomPlateSplits,
                                                                             SetFlangeForTop, true);
                topCoverProfileUpdater.Update(currentTopCoverProfileModel,
                                         _frameManager.GetNeededTopProfileModel(true,
                                             topCoverProfileUpdater.GetTopCoverSideWidth()),
                                         true, false, false, false, true);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                Progress.SetComment(Localization.GetString("messageUpdatingFrameOpenings"));
                // Openings are rebuilt after the first plate passes, using this updater's state.
                OpeningUpdater.UpdateOpenings(this);


                // The needed bottom profile model is recomputed after the openings, with the same
                // calculator Init uses; the second bottom-plate pass reads this value.
                _frameManager.NeededBottomProfileModel = new BottomProfileModelCalculator(_frameManager.DatumPlane, null,
                            _frameManager.FrameHostProfile.GetCurrentLayer(), _frame, _frameManager.FrameHost,
                            _frameManager.FrameHostProfile.GetCurrentLayerWidth(),
                            _frameManager.ProfileCurvesWithJoinedSlopedFaceInfo).GetBottomProfileModel(_frameManager.FrameHostProfileCurveModel, _frameManager.TmpFrame.Center, false, null);


                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                Progress.SetComment(Localization.GetString("messageUpdatingTJoins"));

                // Real opening boxes are collected first; this call also sets the manager's
                // protection bounds, which the ridge manager reads below. The protection boxes
                // derived from them limit T joins and ridge studs.
                var openingBoxes = FrameBoxes.GetRealOpeningBoxesAndSetProtectionBounds(_frameManager);
                var protectionBoxes = FrameBoxes.GetOpeningBoxes(_frameManager, openingBoxes);


                // T joins are updated before ridges and studs.
                UpdateT(protectionBoxes);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // A new ridge manager is built for each run from the protection boxes and bounds.
                // It must exist before UpateProfileNodes, which hands it to each ridge helper.
                DeletedRidgeManager = new DeleteRidgeReconnectPlates(_frameHost.Document,_frame.CommonWallFrameInfo.FrameV,protectionBoxes,_frameManager.ProtectionBounds);

                var ridgeStudUpdater = new RidgeStudUpdater(_frameManager,protectionBoxes, DeletedRidgeManager);

                // Ridge studs are first created from the host profile; profile nodes then add the
                // top and bottom ridge studs.
                ridgeStudUpdater.AutoCreateRidgeStuds(_frameManager.FrameHostProfile.Profile);

                UpateProfileNodes(_frame);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                Progress.SetComment(Localization.GetString("messageUpdatingFrameVertical"));
                // DGR1 is recalculated from the current side segments before the stud boxes are
                // built.
                _frame.RecalculateDGR1(_doc, _frame.SideSegments, _wallsProfile, _frame);
                // The box set is rebuilt at this point, after T joins and ridges have been placed.
                FrameBoxes  = FrameBoxes.GetBoxes(_frameManager);

                // Middle studs are placed first and their boxes are added next, so the general
                // stud updater that follows receives them.
                MiddleStudUpdater updater = new MiddleStudUpdater(_frameManager, FrameBoxes);
                updater.CreateUpdate();


                FrameBoxes.AddMiddleStudBoxes(_frameManager);

                var studsUpdater = StudUpdaterFactory.Create(_frameManager, FrameBoxes);
                studsUpdater.UpdateStuds();

                // In the steel tool the studs are updated a second time after a regenerate.
                if (GLOBAL_STATE.IsSteelTool())
                {
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    studsUpdater.UpdateStuds();
                }

                // From here on, OpeningBoxes and the element-based boxes hold this run's
                // protection boxes. Plate updaters created later, including those used by the
                // offset calculations, receive them.
                _openingBoxesFromElements = FrameBoxes.OpeningBoxesFromElements;
                _openingBoxes = FrameBoxes.ProtectionBoxes;

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                Progress.SetComment(Localization.GetString("messageUpdatingFrameSides"));

                // Second side pass: the joins of the side segments are found again, and the side
                // beams and V-join values are refreshed after the studs changed.
                ReUpdateSides(_frame, _frameManager);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                Progress.SetComment(Localization.GetString("messageUpdatingFrameBottom"));

                // Plate splits are recalculated now that the studs exist. Splits tied to a stud
                // that no longer exists are removed, and the rest get a plane at the stud's
                // current location. The new list is pushed into the two updaters created earlier.
                _neededTopBottomPlateSplits = RecalculateNeedTopBottomPlateSplits();
                bottomProfileUpdater._neededTopBottomPlateSplits = _neededTopBottomPlateSplits;
                topProfileUpdater._neededTopBottomPlateSplits = _neededTopBottomPlateSplits;

                // Second bottom-plate pass, against the model recomputed after the openings.
                bottomProfileUpdater.UpdateBottomSegments(currentBottomPlateProfileModel,
                                                          _frameManager.NeededBottomProfileModel, true,
                                                          false,false,true);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Second pass for the bottom segments of the top pad.
                topPadBottomSegmentUpdater.UpdateBottomSegments(currentTopPadBottomProfileModel, _frameManager.GetNeededBottomProfileModel(true), isBottomPlate: false);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                Progress.SetComment(Localization.GetString("messageUpdatingFrameTop"));

                // Second top-plate pass: the model read before the first pass is the current
                // model, and the manager's needed model is the target.
                topProfileUpdater.Update(neededTopProfileModel, _frameManager.NeededTopProfileModel, true, true, false, true, true);


                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Second top cover pass, ignoring flange widths.
                topCoverProfileUpdater.Update(currentTopCoverProfileModel,
                                              _frameManager.GetNeededTopProfileModel(true,
                                                  topCoverProfileUpdater.GetTopCoverSideWidth()),
                                                  ignoreFlangeWidths: true);

                // When ridges are configured, ridge studs and profile-node studs are rebuilt after
                // the plates, and then plates around deleted ridges are reconnected.
                if (_frame.GetDefaultFrameInfo().RidgeSettings.IsAnyRidges())
                {
                    new RidgeStudUpdater(_frameManager, protectionBoxes, DeletedRidgeManager).AutoCreateRidgeStuds(_frameManager.FrameHostProfile.Profile);
                    UpateProfileNodes(_frame);
                    DeletedRidgeManager.Reconnect(_doc);
                }

                try
                {
                    // T joins of type T2YP0X1ZB get a second update after the plates; other types
                    // are updated only once, earlier in the run.
                    if (_frame.TJoinsManger!=null && _frame.TJoinsManger.TJoins.Any(x => x.JoinType == TJoinType.T2YP0X1ZB))
                    {
                        UpdateTJoins(_frame, _frameManager.FramingSymbols.VerticalStudSymbol.B, protectionBoxes);
                    }
                }
                catch {}
                
                // Opening boxes without height or width. The version without splitting is kept for
                // the real-height boxes below.
                var openingBoxesWithoutSplitBySegment = FrameBoxes.GetOpeningBoxesNoHeightWidth(_frameManager, out var openingBoxesWithoutSplit);

                try
                {
                    // Additional elements are updated only when the frame has a manager for them;
                    // failures are swallowed.
                    if (_frame.AdditionalElementsManager != null)
                    {
                        Progress.SetComment(Localization.GetString("messageUpdatingAdditionalElements"));
                        UpdateAdditionalElements(_frame, _frameManager, openingBoxesWithoutSplitBySegment,
                            _openingBoxesFromElements);
                    }
                }
                catch { }
                
                // Real-height protection boxes feed the nogging update.
                var protectionBoxes2 = FrameBoxes.GetOpeningBoxesRealHeight(_frameManager, openingBoxesWithoutSplit, out var success);

                // Headers and sills are extended before the noggings, and start and end data are
                // recalculated when needed.
                ExtendSillHeaderIfNeeded(totalWallFrame);

                var newOpeningBoxesFromElements = new List<OrientedBoundingBoxFromElements>();
                // Noggings are updated in one pass. A true result ends the run with true, the same
                // result as a user cancel, while the finally block still hides progress and runs
                // the group AfterUpdate.
                var noggingsUpdaterManager = new UpdateNoggingsProcessMixupManager(this);
                var needToStop = noggingsUpdaterManager.UpdateAllNoggings(openingBoxes,protectionBoxes2,newOpeningBoxesFromElements);
                if (needToStop)
                {
                    return true;
                }

                // Curtain-wall hosts get their support studs updated here, whether or not the
                // frame has an additional elements manager.
                if (CurtainWallAnalyzer.IsCurtainWall(_frameHost))
                {
                    var supportStudUpdater = new AdditionalVerticalSupportStudGroupUpdater(this);
                    supportStudUpdater.UpdateSupportStuds(openingBoxesWithoutSplitBySegment, _openingBoxesFromElements);
                }

                try
                {
                    // V-join values are refreshed after the noggings.
                    UpdateVJoinParameters(_frame);
                }
                catch { }

                try
                {
                    // First bracing pass; bracing is updated again after coping.
                    if (_frame.BracingManager != null)
                    {
                        Progress.SetComment(Localization.GetString("messageUpdatingBracing"));
                        var braceUpdater = new BraceUpdater(_frameManager);
                        braceUpdater.UpdateBracing(_frame, openingBoxesWithoutSplitBySegment);
                    }
                }
                catch { }

                // Brace groups have no local try block. An exception here reaches the outer catch,
                // skips every later step including persisting, and the method returns false.
                if (_frame.BracingGroupManager != null)
                {
                    var braceGroupUpdater = new BraceGroupUpdater(_frame, _frameHost,
                                                                  _frameManager.FramingSymbols.VerticalStudSymbol.Symbol, true);

                    braceGroupUpdater.UpdateBraceGroups();
                }

                // Vertical free noggings come after bracing and reuse the element boxes collected
                // by the nogging update.
                noggingsUpdaterManager.UpdateVerticalFreeNoggings(openingBoxes,newOpeningBoxesFromElements);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // When the curtain wall model has a vertical that is not a stud, the noggings of
                // the first nogging manager are updated once more with empty box lists.
                if (_frameManager.CurtainWallModel.IsAtLeastOneVerticalNotStud)
                {
                    noggingsUpdaterManager.UpdateNoggings(_frame.NoggingManagers.Managers.FirstOrDefault(),
                                                          _frame, _frameManager, new List<OrientedXYZBox>(), new List<OrientedXYZBox>(), false, _frameManager.FramingSymbols.VerticalStudSymbol.Symbol
                                                          , newOpeningBoxesFromElements
                                                          , null
                                                          );
                }


                // Top cripples are updated for openings that carry support noggings above them.
                var supportNoggingsUpdaterManager = new OpeningUpdaterSupportNoggingsOnTop(_frameManager.Frame, _frameManager.FrameHost, _frameManager);
                supportNoggingsUpdaterManager.UpdateTopCripplesIfHasSupportNoggingsAbove(_frameManager.Frame.FrameOpenings);

                // Numbering, the section rotation of horizontals on sloped floors, triangle plate
                // positions, slope and panel extensions follow once every member exists.
                new VerticalElementNumbering().SortVerticalElements(_frame, _doc);

                BeamCreator.FixSlopedFloorHorizontalsSectionRotationParameter(_frame, _doc);
                new TopBottomTriangleManager(_frameManager).FixTopBottomPlatesPositionsForTriangle();
                
                SlopeAngleCalculator.SetSlopeWithGround(_frameManager, _doc);

                MakePanelExtensions();
                

                // Build-in-place flags are cleared and the document is regenerated before
                // parameter formulas are calculated.
                new NulifyBuildInPlaceParameters(_frame, _doc).SetBuildInPlaceToFalse();
                DocumentRefreshUtils.RegenerateDocument(_doc);
                BeamAutoParameterFiller.AutoCalculateFormulas(_frame, _doc);

                // The shared transaction is committed before coping.
                GlobalTransaction.CommitTransactionWallPlus();

                var frameCutter = new FrameCutter(_frame, _frameHost);
                frameCutter.UpdateCoping();

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Second bracing pass, after coping.
                try
                {
                    if (_frame.BracingManager != null)
                    {
                        var braceUpdater = new BraceUpdater(_frameManager);
                        braceUpdater.UpdateBracing(_frame, openingBoxesWithoutSplitBySegment);
                    }
                }
                catch { }

                Progress.SetComment(Localization.GetString("messageUpdatingTopBottomMitter"));
                // Top and bottom beams are mitered.
                MiterUtils.MiterTopBottomBeams(_frame, _doc);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // When the frame asks for it, all details are deleted and recreated. With the flag
                // false, only the detail types whose settings ask for position updates are
                // recreated, plus additional details.
                if (_frame.FrameDetailsId.UpdateDetailsWithFrameUpdate)
                {
                    DeleteAllDetails(_frame, _doc);
                    var userAbort = UpdateDetails(false);
                }

                // Vertical beams get the current layer width, then the placement direction and the
                // marks are set.
                _frameManager.SetCurrentlayerWidthToVerticalBeams();

                new SetElementPlacementDirection(_frame, _frameManager.FrameHost.Document).SetPlacementDirection();

                Progress.SetComment(Localization.GetString("messageUpdatingMark"));
                GetFrameMarker().SetFramingMark(_frame);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Notifies the manager that the layer frame is finished before the frame data is
                // saved.
                _frameManager.OnLayerFrameFinishedOrUpdated();


                // Saves the frame data on the host; a cancel after this point still returns true.
                PersistChanges();

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }
            }
            catch { }
            finally
            {
                // Progress is hidden only when this call showed it, then the group helper's
                // AfterUpdate runs; errors in either are swallowed.
                try
                {
                    if (startProgress)
                    {
                        Progress.Hide(true);
                    }

                    _frameInGroupUpdateHelper.AfterUpdate();
                }
                catch { }
            }

            // Reached after a normal finish and after any exception caught above.
            return false;
        }

        /// <summary>
        /// Mirrored frames only get their marks refreshed; returns true when the user cancelled.
        /// </summary>
        private bool UpdateMirrored(TotalFrame frame)
        {
            try
            {
                GetFrameMarker().SetFramingMark(frame);
            }
            catch { }

            return Progress.IsShown && Progress.WasTerminatedByUser;
        }

        /// <summary>
        /// Marker for the current frame and host; call it only after _frame is set.
        /// </summary>
        public FrameMarker GetFrameMarker()
        {
            return FrameMarker.GetFrameMarker(_frame, _frameHost);
        }

        public static FrameMarker GetFrameMarker(FramingUpdater updater)
        {
            return updater.GetFrameMarker();
        }

        /// <summary>
        /// Updates T joins around the given boxes; the steel tool runs the update twice.
        /// </summary>
        public void UpdateT(List<OrientedXYZBox> openingBoxes)
        {
            UpdateTJoins(_frame, _frameManager.FramingSymbols.VerticalStudSymbol.B, openingBoxes);
            if (GLOBAL_STATE.IsSteelTool())
            {
                UpdateTJoins(_frame, _frameManager.FramingSymbols.VerticalStudSymbol.B, openingBoxes);
            }
        }

        /// <summary>
        /// Persists _frame on the host under the layer of the manager's frame.
        /// </summary>
        public void PersistChanges()
        {
            Progress.SetComment(Localization.GetString("messageSavingFrame"));
            _frame.PersistOn(_frameHost, _frameManager.Frame.LayerInfo.MainLayer);
        }

        /// <summary>
        /// Updates the side segments of _frame, which Init set, then recomputes the top profile
        /// centre point and refreshes the V-join values of the given frame. In UpdateFrame both
        /// frames are the same object.
        /// </summary>
        public void UpdateSideSegments(TotalFrame totalWallFrame, bool isFinalUpdateRound = true, bool isShortUpdate = false)
        {
            Progress.SetComment(Localization.GetString("messageUpdatingFrameSides"));
            UpdateSideSegments(_frame, _frameManager, isFinalUpdateRound, isShortUpdate);

            _frameManager.ProfileTopCenterPoint = _frameManager.GetProfileTopCenterPoint();
            UpdateVJoinParameters(totalWallFrame);
        }

        /// <summary>
        /// Fast path that rebuilds only the bottom plates: Init, split lists, one bottom-plate pass
        /// marked as final, optional coping, mitering, bottom stud marks, then saving. Returns true
        /// only on a user cancel; exceptions are swallowed and give false.
        /// </summary>
        public bool ShortBottomPlatesUpdate(TotalFrame totalWallFrame, bool startProgress = true)
        {
            try
            {
                StartProgress(startProgress);
                if (GLOBAL_SETTINGS.GlobalBeamsCache == null)
                {
                    GLOBAL_SETTINGS.GlobalBeamsCache =
                        DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
                }

                Init(totalWallFrame);
                PrepareSplitInfo(null);
                UpdateBottomPlates(out var currentBottomPlateProfileModel, out var bottomProfileUpdater, true);
                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                // Coping between top and bottom runs after a regenerate, and only when the tool
                // settings turn on coping or cutting.
                if (totalWallFrame.CommonWallFrameInfo.ToolsSettings.UseCopingOrCutting)
                {
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    totalWallFrame.CopeBeamsBetweenTopAndBottom(_doc);
                }


                MiterUtils.MiterTopBottomBeams(_frame, _doc);
                // Only bottom plate beams are marked again, with the bottom stud type.
                GetFrameMarker().SetFramingMark(totalWallFrame.GetAllBottomPlateBeams(_doc, true), StudType.BottomStud);

                Progress.SetComment(Localization.GetString("messageSavingFrame"));
                _frame.PersistOn(_frameHost, _frameManager.Frame.LayerInfo.MainLayer);
                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }
            }
            catch
            {
                
            }
            finally
            {
                try
                {
                    if (startProgress)
                    {
                        Progress.Hide(true);
                    }
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Fast path for the bottom segments of the top pad. It follows the same sequence as
        /// ShortBottomPlatesUpdate, but uses the pad updater, does no mitering and applies
        /// BottomPad marks.
        /// </summary>
        public bool ShortBottomPadUpdate(TotalFrame totalWallFrame, bool startProgress = true)
        {
            try
            {
                StartProgress(startProgress);
                if (GLOBAL_SETTINGS.GlobalBeamsCache == null)
                {
                    GLOBAL_SETTINGS.GlobalBeamsCache =
                        DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
                }

                Init(totalWallFrame);
                PrepareSplitInfo(null);
                // The pad updater is created with the same boxes, splits and flange callback as
                // the pad pass of the full update.
                var topPadBottomSegmentUpdater = BottomProfileUpdaterFactory.Create(_frame, _frameManager, OpeningBoxes, _neededTJoinSplits,
                                                                                    _neededTopBottomPlateSplits, SetFlangeForTop, true);
                var currentTopPadBottomProfileModel = _frame.GetCurrentBottomPadProfileModel();
                var neededBottomProfileModel = _frameManager.GetNeededBottomProfileModel(true);
                topPadBottomSegmentUpdater.UpdateBottomSegments(currentTopPadBottomProfileModel, neededBottomProfileModel, isBottomPlate: false);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                if (totalWallFrame.CommonWallFrameInfo.ToolsSettings.UseCopingOrCutting)
                {
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    totalWallFrame.CopeBeamsBetweenTopAndBottom(_doc);
                }

                // Beams returned as bottom plate beams are marked with the BottomPad type.
                GetFrameMarker().SetFramingMark(totalWallFrame.GetAllBottomPlateBeams(_doc, true), StudType.BottomPad);

                Progress.SetComment(Localization.GetString("messageSavingFrame"));
                _frame.PersistOn(_frameHost, _frameManager.Frame.LayerInfo.MainLayer);
                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

            }
            catch
            {

            }
            finally
            {
                try
                {
                    if (startProgress)
                    {
                        Progress.Hide(true);
                    }
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Fast path for top plates: Init, split lists, one top-plate pass, optional coping,
        /// mitering, TopStud marks, then saving.
        /// </summary>
        public bool ShortTopPlatesUpdate(TotalFrame totalWallFrame, bool startProgress = true)
        {
            try
            {
                StartProgress(startProgress);
                if (GLOBAL_SETTINGS.GlobalBeamsCache == null)
                {
                    GLOBAL_SETTINGS.GlobalBeamsCache =
                        DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
                }

                Init(totalWallFrame);
                PrepareSplitInfo(null);
                UpdateTopPlates(out var neededTopProfileModel, out var topProfileUpdater);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                if (totalWallFrame.CommonWallFrameInfo.ToolsSettings.UseCopingOrCutting)
                {
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    totalWallFrame.CopeBeamsBetweenTopAndBottom(_doc);
                }

                MiterUtils.MiterTopBottomBeams(_frame, _doc);
                // Only top plate beams are marked again, as TopStud.
                GetFrameMarker().SetFramingMark(totalWallFrame.GetAllTopPlateBeams(_doc, true), StudType.TopStud);

                Progress.SetComment(Localization.GetString("messageSavingFrame"));
                _frame.PersistOn(_frameHost, _frameManager.Frame.LayerInfo.MainLayer);
                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }
            }
            catch
            {

            }
            finally
            {
                try
                {
                    if (startProgress)
                    {
                        Progress.Hide(true);
                    }
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Fast path for top cover plates. It follows ShortTopPlatesUpdate but uses the top cover
        /// updater with flange widths ignored.
        /// </summary>
        public bool ShortTopCoverPlatesUpdate(TotalFrame totalWallFrame, bool startProgress = true)
        {
            try
            {
                StartProgress(startProgress);
                if (GLOBAL_SETTINGS.GlobalBeamsCache == null)
                {
                    GLOBAL_SETTINGS.GlobalBeamsCache =
                        DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
                }

                Init(totalWallFrame);
                PrepareSplitInfo(null);

                var currentTopCoverProfileModel = _frame.GetCurrentTopCoverProfileModel();

                var topCoverProfileUpdater = TopProfileUpdaterFactory.Create(_frameManager, OpeningBoxes, _neededTJoinSplits,
                                                                             _neededTopBottomPlateSplits,
                                                                             SetFlangeForTop, true);
                topCoverProfileUpdater.Update(currentTopCoverProfileModel,
                                         _frameManager.GetNeededTopProfileModel(true,
                                             topCoverProfileUpdater.GetTopCoverSideWidth()),
                                         ignoreFlangeWidths: true);

                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }

                if (totalWallFrame.CommonWallFrameInfo.ToolsSettings.UseCopingOrCutting)
                {
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    totalWallFrame.CopeBeamsBetweenTopAndBottom(_doc);
                }

                MiterUtils.MiterTopBottomBeams(_frame, _doc);
                // Marks the beams returned by GetAllTopPlateBeams as TopStud, as
                // ShortTopPlatesUpdate does.
                GetFrameMarker().SetFramingMark(totalWallFrame.GetAllTopPlateBeams(_doc, true), StudType.TopStud);

                Progress.SetComment(Localization.GetString("messageSavingFrame"));
                _frame.PersistOn(_frameHost, _frameManager.Frame.LayerInfo.MainLayer);
                if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }
            }
            catch
            {

            }
            finally
            {
                try
                {
                    if (startProgress)
                    {
                        Progress.Hide(true);
                    }
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Reads the frame's current top-plate model, creates the top plate updater with this
        /// instance's boxes, splits and flange callback, and moves the plates toward the manager's
        /// needed model. Both outputs are returned so UpdateFrame can run a second pass with the
        /// same objects.
        /// </summary>
        private void UpdateTopPlates(out TopProfileModel currentTopPlateProfileModel, out TopProfileUpdater topProfileUpdater)
        {
            Progress.SetComment(Localization.GetString("messageUpdatingFrameTop"));
            currentTopPlateProfileModel = _frame.GetCurrentTopPlatesProfileModel();
            topProfileUpdater = TopProfileUpdaterFactory.Create(_frameManager, OpeningBoxes,
                _neededTJoinSplits, _neededTopBottomPlateSplits, SetFlangeForTop, false);
            topProfileUpdater.Update(currentTopPlateProfileModel, _frameManager.NeededTopProfileModel, true, false, false, true, true);
        }

        /// <summary>
        /// Same as UpdateTopPlates but for bottom plates, targeting the needed bottom model that
        /// Init computed. The flag marks whether this pass is the final round.
        /// </summary>
        private void UpdateBottomPlates(out BottomProfileModel currentBottomPlateProfileModel, out BottomProfileUpdater bottomProfileUpdater, bool isFinalRoundOfUpdate = true)
        {
            Progress.SetComment(Localization.GetString("messageUpdatingFrameBottom"));
            currentBottomPlateProfileModel = _frame.GetCurrentBottomPlatesBottomProfileModel();
            var neededBottomProfileModel = _frameManager.NeededBottomProfileModel;
            bottomProfileUpdater = BottomProfileUpdaterFactory.Create(_frame, _frameManager, OpeningBoxes,
                _neededTJoinSplits,
                _neededTopBottomPlateSplits, SetFlangeForTop, false);
            bool left = true;
            bottomProfileUpdater.UpdateBottomSegments(currentBottomPlateProfileModel, neededBottomProfileModel, left, true, false, true, isFinalRoundOfUpdate);
        }

        /// <summary>
        /// Rebuilds both split lists, then adds the caller's split as a T-join split. It is added
        /// only when neither core end of the wall connection is a V join and no existing split
        /// names the same T joiner. Any exception leaves the split out.
        /// </summary>
        public void PrepareSplitInfo(SegmentSplitInfo splitInfo)
        {
            _neededTJoinSplits = RecalculateNeedSplits(_frameManager.WallConnectionInfo);
            _neededTopBottomPlateSplits = RecalculateNeedTopBottomPlateSplits();

            try
            {
                if (splitInfo != null &&
                    !_frameManager.WallConnectionInfo.CoreStartInfo._wallJoinType.IsVJoin() &&
                    !_frameManager.WallConnectionInfo.CoreEndInfo._wallJoinType.IsVJoin())
                {
                    // Duplicates are found by comparing the T joiner id setting as strings.
                    if (!_neededTJoinSplits.Any(x =>
                                                    x.Settings != null &&
                                                    (x.Settings[SettingsConstants.TJoinnerUID]).ToString() ==
                                                    (splitInfo.Settings[SettingsConstants.TJoinnerUID]).ToString()))
                    {
                        _neededTJoinSplits.Add(splitInfo);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Binds this updater to a frame: applies the frame's default info, builds a new manager
        /// for MainLayer, computes the needed bottom profile model from the host profile, and
        /// passes the loaded frame to the opening-as-stud helper. Call it before any method that
        /// uses _frameManager.
        /// </summary>
        public void Init(TotalFrame frame)
        {
            _frame = frame;
            // Default info is applied first because the manager below is built from
            // _frame.DefaultFrameInfo.
            _frame.SetDefault(_frame.GetDefaultFrameInfo(), false, false);

            _frameManager = new WallFramingManager(_frameHost, MainLayer, _frame.DefaultFrameInfo, frame: _frame);
            _frameManager.NeededBottomProfileModel = new BottomProfileModelCalculator(_frameManager.DatumPlane, null,
                                                                                      _frameManager.FrameHostProfile.GetCurrentLayer(), _frame, _frameManager.FrameHost,_frameManager.FrameHostProfile.GetCurrentLayerWidth(),
                                                                                      _frameManager.ProfileCurvesWithJoinedSlopedFaceInfo).GetBottomProfileModel(_frameManager.FrameHostProfileCurveModel, _frameManager.TmpFrame.Center, false, null);

            OpeningConfigAsStudHelper.OnFrameDeserialized(frame);
        }

        /// <summary>
        /// Returns a new empty list unless getForReal is true. Otherwise the cached list is filled
        /// from FrameBoxes when it is empty. A null cache is returned as null, because the
        /// null-conditional comparison is then false.
        /// </summary>
        public List<OrientedBoundingBoxFromElements> GetOpeningBoxesFromElements(bool getForReal = false)
        {
            if (!getForReal)
            {
                return new List<OrientedBoundingBoxFromElements>();
            }

            if (_openingBoxesFromElements?.Any() == false)
            {
                _openingBoxesFromElements = FrameBoxes.GetOpeningBoxesFromElements(_frameManager);
            }

            return _openingBoxesFromElements;
        }

        /// <summary>
        /// Deletes the elements of the four detail managers in order: details on horizontals,
        /// vertical holes, details on studs and joists, then additional details. All four share one
        /// try block, so a failure stops the remaining deletions.
        /// </summary>
        public static void DeleteAllDetails(TotalFrame frame, Document doc)
        {
            try
            {
                var containsDetails = false;

                FrameDeleter.Delete(frame.DetailsOnHorizontalManager, doc);
                FrameDeleter.Delete(frame.VerticalHoleManager, doc);
                FrameDeleter.Delete(frame.DetailsOnStudsJoistsManager, doc);

                FrameDeleter.Delete(frame.AdditionalDetailsManager, doc);
            }
            catch { }
        }

        /// <summary>
        /// Extends opening headers and sills where required, then recalculates the frame's start
        /// and end data when the sides changed, when the frame has openings, or when ridges are
        /// configured.
        /// </summary>
        private void ExtendSillHeaderIfNeeded(TotalFrame totalWallFrame)
        {
            var needToRecalculateSides = new ExtendOpeningUtils(_frame, _frameManager.FrameHostProfile.ProfilePlane, _frame.FrameOpenings, _frameManager.FrameHost, this).
                ExtendHeaderSillIfNeeded(true);

            var intersector = new FrameIntersector(_frame, _frameManager.FrameHost.Document);
            if ( (needToRecalculateSides || _frame.HasFrameOpenings()) || totalWallFrame.GetDefaultFrameInfo().RidgeSettings.IsAnyRidges())
            {
                intersector.RecalculateStartEndData(needToRecalculateSides);
            }
        }

        /// <summary>
        /// Splits and extends panels at T joins, then extends top and bottom members. Each step has
        /// its own try block, so a failure in one does not block the other.
        /// </summary>
        private void MakePanelExtensions()
        {
            try
            {
                var tJPanelS = new TJoinPanelSplitter(_frame, _frameManager.WallConnectionInfo,
                    _frameManager.FrameHostProfile);
                tJPanelS.ExtendToAndSplit();
            }
            catch
            {
                
            }

            try
            {
                var tbExt = new TopBottomExtender(_frame, _frameManager.WallConnectionInfo, _frameManager.FrameHostProfile);
                tbExt.Extend();
            }
            catch { }
        }

        /// <summary>
        /// Builds the plate split list from the frame's stored splits plus the splits from
        /// frame-end settings. Stud-based splits follow their stud: a split whose stud element is
        /// gone is removed from the frame, otherwise its plane is rebuilt from the start-to-end
        /// direction and the stud's start point. Splits with a free-distance auto split point get
        /// their plane rebuilt from that point. Any failure returns an empty list.
        /// </summary>
        private List<SegmentSplitInfo> RecalculateNeedTopBottomPlateSplits()
        {
            List<SegmentSplitInfo> result;
            try
            {
                // Walks backwards so RemoveAt does not shift entries still to be visited. Example:
                // for splits [A, B] where A's stud is deleted, B is rebuilt at index 1 and then A
                // is removed at index 0.
                for (var i = _frame.SplitsOfFrame.Splits.Count - 1; i >= 0; i--)
                {
                    var v = _frame.SplitsOfFrame.Splits[i];

                    if  (v.Settings != null && (v.Settings).ContainsKey(SettingsConstants.SplitingStudUID))
                    {
                        var neededStud = CollectorUtils.GetElement(_doc, (v.Settings)[SettingsConstants.SplitingStudUID].ToString());
                        if (neededStud == null)
                        {
                            _frame.SplitsOfFrame.Splits.RemoveAt(i);
                        }
                        else
                        {
                            // The plane passes through the start of the stud's location curve, so
                            // the split moves with the stud.
                            v.SplitPlane = new FrameDatumPlane(_frameHost,
                                                               PlaneUtils.NewPlane(
                                                                   _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                                                                   CurveUtils.GetEndPoint(
                                                                       LocationUtils.GetLocationCurveCurve(neededStud), 0)));
                        }
                    }
                    else if ((v.Settings?.ContainsKey(SettingsConstants.SplitReasonIsAutoPlateSplitWithFreeDistance) ?? false) &&
                        (v.Settings).ContainsKey(SettingsConstants.AutoPlateSplitWithFreeDistanceSplitPoint))
                    {
                        try
                        {
                            // The stored split point is read back as a serialized point; a failure
                            // leaves the previous plane in place.
                            v.SplitPlane = new FrameDatumPlane(_frameHost, PlaneUtils.NewPlane(_frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), v.GetSerializedSetting<BelveTra.Revit.Extentions.Serialization.XYZ>(SettingsConstants.AutoPlateSplitWithFreeDistanceSplitPoint).GetXYZ()));
                        }
                        catch { }
                    }
                }

                // Copies the stored splits, so the frame-end splits added next are not stored on
                // the frame.
                result = _frame.SplitsOfFrame.Splits.ToList();
                result.AddRange(new PlateSplitFromFrameEnds(_frameManager).ApplyFrameEndsSplitSettings());
            }
            catch
            {
                result = new List<SegmentSplitInfo>();
            }

            return result;
        }

        /// <summary>
        /// Shows the progress dialog when asked, first hiding any dialog already shown so only one
        /// is open. An empty title is replaced by the generic frame update message. Errors are
        /// swallowed.
        /// </summary>
        public static void StartProgress(bool startProgress, string title = "", bool showCancelButton = true)
        {
            try
            {
                if (startProgress)
                {
                    if (Progress.IsShown)
                    {
                        Progress.Hide(true);
                    }

                    if (string.IsNullOrWhiteSpace(title))
                    {
                        title = Localization.GetString("messageUpdatingFrame");
                    }
                    Progress.Show(title, true);
                    if (showCancelButton)
                    {
                        Progress.ShowCancelButton();
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// General Algorithm:
        /// 1. Find layer which was split in T interseption now
        /// 2. Find joined frame and get split segment from it.
        /// 3. Check if joined frame peaces split lines gaps  are present on current frame
        /// 4. Return new split list
        /// </summary>
        /// <returns></returns>

        public List<SegmentSplitInfo> RecalculateNeedSplits(CoreConnectionInfo coreInfo)
        {
            // Collects the plate splits needed where other walls meet this wall in a T. Each
            // connecting wall is handled in its own try block, so a failing wall is skipped.
            var res = new List<SegmentSplitInfo>();
            try
            {
                // Only wall hosts are handled; any other host returns the empty list.
                if (_frameHost.ParentHost is Wall)
                {
                    // Each entry names a wall that joins this one in a T, together with the type
                    // of that connection.
                    var wallAndIntegers = _doc.GetTTypeConnectionsFromWall(_frameHost.DirectFrameHost as Wall);
                    foreach (var wai in wallAndIntegers)
                    {
                        try
                        {
                            //2
                            var profileIntersecting =
                                HostObjectProfileInLayerUtils.GetFrameHostsProfileInLayer(wai.Wall, _wallsProfile.NeededLayer);
                            // The connecting wall's profile is taken in the same layer as this
                            // updater's profile.
                            var intersectingLayer = profileIntersecting.GetCurrentLayer();

                            // When the configuration needs splits for T joins, a gap split is
                            // built from the gap the connecting wall leaves in this layer.
                            // Otherwise a top plate split is built only when the connecting frame
                            // can be extended into this one.
                            if (!LayerJoinUtilities.IsTJoinAllowedWithoutSplits(_frame.GetConfigurationType()))
                            {
                                // Face connections with a gap get no split here.
                                if (wai._connectionType == WallConnectionType.T_OnFaceWithGap)
                                {
                                    continue;
                                }

                                var gapsFromJoiner = LayerJoinUtilities.GetGapFromTConnectingWall(_frameHost.ParentHost, wai.Wall, _frameManager.FrameHostProfile.GetCurrentLayer(), wai, _frameManager.DatumPlane.BottomToTop);
                                // The gaps are measured with the datum plane's bottom-to-top
                                // direction and merged along the host's left-to-right direction.
                                // The split plane passes through the merged gap's midpoint with
                                // the connecting profile's normal, and the split offset is the
                                // merged width.
                                var gapsFromJoinerCorcus = gapsFromJoiner.CombineGaps(_frameHost.Fv.LeftToRight);

                                var gaspBetweenLayer = new SegmentSplitInfo();
                                gaspBetweenLayer.SplitPlateType = SplitPlateTypes.OneWithNumber;
                                gaspBetweenLayer.SplitPlane = new FrameDatumPlane(profileIntersecting.Host,
                                                                                  PlaneUtils.NewPlane(
                                                                                      profileIntersecting.ProfilePlane.Normal,
                                                                                      gapsFromJoinerCorcus.MidPoint));
                                gaspBetweenLayer.SplitOffset = gapsFromJoinerCorcus.Width;

                                // The settings carry the connecting wall's id, which
                                // PrepareSplitInfo and UpdateTJoins match against, and ask for
                                // both top and bottom to be split.
                                gaspBetweenLayer.Settings.Add(SettingsConstants.PlateNumber, -99);
                                gaspBetweenLayer.Settings.Add(SettingsConstants.TJoinnerUID, wai.Wall.UniqueId);
                                gaspBetweenLayer.Settings.Add(SettingsConstants.SplitTop, true);
                                gaspBetweenLayer.Settings.Add(SettingsConstants.SplitBottom, true);
                                gaspBetweenLayer.Settings.Add(SettingsConstants.SplitReasonIsTJoinWithGap,
                                                              wai._connectionType == WallConnectionType.T_OnFaceWithGap);

                                gaspBetweenLayer.SplitReason = SplitReasons.GapInLayer;

                                // A split whose plane is at zero distance from one already
                                // collected is not added again, so two walls meeting at the same
                                // place give one split.
                                var nearlyExist = res.Any(x =>
                                                              ((x.SplitPlane.FramePlane
                                                                  .GetDistanceBetweenPlanes(gaspBetweenLayer.SplitPlane
                                                                      .FramePlane))).IsZero());

                                if (!nearlyExist)
                                {
                                    res.Add(gaspBetweenLayer);
                                }
                            }
                            else
                            {
                                // Needs the intersecting layer, and no V join at either core end
                                // of this wall.
                                if (intersectingLayer != null && !coreInfo.CoreStartInfo._wallJoinType.IsVJoin() && !coreInfo.CoreEndInfo._wallJoinType.IsVJoin() )
                                {
                                    //3
                                    var intersectingFrames = wai.Wall.GetTotalFramesFromElement();
                                    // The connecting wall's frame in the matching layer is found
                                    // by comparing layers; without such a frame nothing is added.
                                    var intersectingFrame =
                                        intersectingFrames?.Find(x => LayerComparer.IsEqual(_doc, x.LayerInfo, intersectingLayer));

                                    if (intersectingFrame != null)
                                    {
                                        // Splits only when both checks allow the top to be
                                        // extended; the bottom is split as well when the bottom
                                        // may be extended. The split lies on the connecting
                                        // profile plane, with the connecting frame's top plate
                                        // height as its offset.
                                        if (TopBottomExtender.ValidateForExtendingTop(intersectingFrame, 1) &&
                                            TopBottomExtender.ValidateForExtendingTop(_frame, intersectingFrame))
                                        {
                                            var top_plate_split_info = new SegmentSplitInfo
                                            {
                                                SplitPlateType = SplitPlateTypes.OneWithNumber,
                                                SplitPlane = profileIntersecting.ProfilePlane,
                                                SplitOffset = intersectingFrame.GetTop_Plate_h()
                                            };

                                            // The split targets plate row 0 and names the
                                            // connecting wall.
                                            top_plate_split_info.Settings.Add(SettingsConstants.PlateRowNumber, 0);
                                            top_plate_split_info.Settings.Add(SettingsConstants.TJoinnerUID, wai.Wall.UniqueId);
                                            top_plate_split_info.Settings.Add(SettingsConstants.SplitTop, true);
                                            top_plate_split_info.Settings.Add(SettingsConstants.SplitBottom,
                                                                              TopBottomExtender
                                                                                  .ValidateForExtendingBottom(_frame,
                                                                                      intersectingFrame));

                                            var similarExist = res.Any(x =>
                                                                           ((x.SplitPlane.FramePlane
                                                                               .GetDistanceBetweenPlanes(top_plate_split_info.SplitPlane.FramePlane))).IsZero());
                                            if (!similarExist)
                                            {
                                                res.Add(top_plate_split_info);
                                            }
                                        }
                                    }
                                }

                            }


                        }
                        catch { }
                    }
                }
            }
            catch { }

            return res;
        }

        /// <summary>
        /// Returns the cached polygon, building it from this updater on first use.
        /// </summary>
        public FramePolygon GetFramePolygon()
        {
            if (_framePolygon == null)
            {
                _framePolygon = FramePolygon.GetFramePolygon(this);
            }

            return _framePolygon;
        }

        /// <summary>
        /// Creates or updates ridge studs at the frame's top and bottom profile nodes; nothing
        /// happens unless at least one of the two lists has nodes. Studs at top nodes avoid the
        /// opening boxes and, for wall hosts, the wall end and T-join boxes. Studs at bottom nodes
        /// also avoid the ridge boxes derived from the top nodes. Each node gets its own ridge
        /// helper, all sharing DeletedRidgeManager.
        /// </summary>
        public void UpateProfileNodes(TotalFrame frame)
        {
            try
            {
                if (frame != null)
                {
                    if ((frame.TopProfileNodes != null && frame.TopProfileNodes.Count > 0) || (frame.BottomProfileNodes != null && frame.BottomProfileNodes.Count > 0))
                    {
                        bool ignoreAngleSplit = true;

                        // Opening boxes form the base keep-out set; wall end and T-join boxes are
                        // added only for wall hosts, each in its own try block.
                        List<OrientedXYZBox> openingBoxes =
                            OrientedXyzBoxUtils.GetOpeningBoxes(frame, _frameHost.Document, false, true, false, true, null);

                        if (_frameHost.ParentHost is Wall)
                        {
                            try
                            {
                                var boxes = OrientedXyzBoxUtils.GetWallEndBoxes(_frameHost.Document, _frameHost.ParentHost as Wall,
                                    frame.SideSegments, frame, _frameManager.FrameHostProfile);
                                openingBoxes.AddRange(boxes);
                            }
                            catch { }


                            try
                            {
                                var boxes = OrientedXyzBoxUtils.GetTJoinBoxes(_frameHost.Document, _frameHost.ParentHost as Wall,
                                    frame.TJoinsManger, frame, _frameManager.CurrentLayerWidth);
                                openingBoxes.AddRange(boxes);
                            }
                            catch { }
                        }

                        try
                        {
                            foreach (var tNode in frame.TopProfileNodes)
                            {
                                // A new ridge helper is made for each node, all sharing the same
                                // keep-out boxes and ridge manager.
                                RidgeStudUpdater ridgeHelper = new RidgeStudUpdater(_frameManager,
                                                      openingBoxes, DeletedRidgeManager);
                                ridgeHelper.CreateUpdateTopRidgeStuds(tNode.Ridge, tNode);
                            }
                        }
                        catch { }

                        try
                        {
                            List<OrientedXYZBox> openingBoxesWithRidges = new List<OrientedXYZBox>();
                            openingBoxesWithRidges.AddRange(openingBoxes);

                            // Ridge boxes come from the top nodes, so the bottom ridge studs also
                            // receive the areas of the top ridges.
                            var ridgeBoxes = OrientedXyzBoxUtils.GetRidgeBoxes(_frameHost.Document, frame.TopProfileNodes,
                                frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), _frameHost.Fv.Normal, _frameHost);
                            openingBoxesWithRidges.AddRange(ridgeBoxes);

                            foreach (var bNode in frame.BottomProfileNodes)
                            {
                                RidgeStudUpdater ridgeHelper = new RidgeStudUpdater(_frameManager,
                                                      openingBoxesWithRidges, DeletedRidgeManager);
                                ridgeHelper.CreateUpdateBottomRidgeStuds(bNode.Ridge, bNode);
                            }
                        }
                        catch { }

                    }
                }

            }
            catch { }
        }

        /// <summary>
        /// Brings the frame's T joins in line with the walls that currently meet this wall; only
        /// wall hosts are handled. Existing cross joins are deleted so they are rebuilt from the
        /// current connections, and missing joins are added with the default T join type and
        /// connection config. Joins whose wall no longer meets this one are deleted, and non-cross
        /// joins get a fresh centre line. Each needed join is then created or updated, or deleted
        /// when AllowTJoin refuses it. _neededTJoinSplits must be prepared first, because its gap
        /// splits decide AllowTJoin.
        /// </summary>
        public void UpdateTJoins(TotalFrame totalWallFrame, double verticalStudB, List<OrientedXYZBox> openingBoxes)
        {
            try
            {
                if (_frameHost.ParentHost is Wall)
                {
                    // A frame without a T join manager gets an empty one.
                    if (totalWallFrame.TJoinsManger == null)
                    {
                        totalWallFrame.TJoinsManger = new TJoinManager()
                        { TJoins = new List<TJoinInfo>() };
                    }

                    // Needed joins are computed from the document using the vertical stud width
                    // and this host's profile.
                    List<WallAndInteger> neededTTypeJoins = TJoinManager.GetNeededTTypeJoins(_doc, _frameHost, verticalStudB, 
                        _frameManager.FrameHostProfile, totalWallFrame);

                    // Backward loop, so RemoveAt keeps the remaining indices valid. Cross
                    // connections are removed on every call and added again below when still
                    // needed.
                    for (int i = totalWallFrame.TJoinsManger.TJoins.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            var currentTjoin = totalWallFrame.TJoinsManger.TJoins[i];
                            if (currentTjoin.TConnectionType == TJoinConnectionType.Cross)
                            {
                                FrameDeleter.Delete(currentTjoin, Doc);
                                totalWallFrame.TJoinsManger.TJoins.RemoveAt(i);
                            }
                        }
                        catch { }
                    }

                    // A cross join expands into its CrossJoins entries. A join is added only when
                    // no existing join names the same connecting wall.
                    foreach (var neededtJoinInfo in neededTTypeJoins)
                    {
                        if (neededtJoinInfo.IsCrossJoin)
                        {
                            foreach (var crossJoin in neededtJoinInfo.CrossJoins)
                            {
                                if (totalWallFrame.TJoinsManger.TJoins.All(x => x.ConnectorWallUID != crossJoin.Info.Wall.UniqueId))
                                {
                                    // New joins take the default T join type and connection config
                                    // of the frame's default info.
                                    var createdInfo = TotalFrameUtils.CreateTJoinInfo(crossJoin.Info, _doc, _frameHost, crossJoin.Info.Wall, totalWallFrame.GetDefaultFrameInfo().DefaultWallFrame.TJoinType, _wallsProfile);
                                    createdInfo.ConnectionConfig = totalWallFrame.GetDefaultFrameInfo().DefaultWallFrame.TConnectionConfig;
                                    totalWallFrame.TJoinsManger.TJoins.Add(createdInfo);
                                }
                            }
                        }
                        else
                        {
                            if (totalWallFrame.TJoinsManger.TJoins.All(x => x.ConnectorWallUID != neededtJoinInfo.Wall.UniqueId))
                            {
                                var createdInfo = TotalFrameUtils.CreateTJoinInfo(neededtJoinInfo, _doc, _frameHost, neededtJoinInfo.Wall, totalWallFrame.GetDefaultFrameInfo().DefaultWallFrame.TJoinType, _wallsProfile);
                                createdInfo.ConnectionConfig = totalWallFrame.GetDefaultFrameInfo().DefaultWallFrame.TConnectionConfig;
                                totalWallFrame.TJoinsManger.TJoins.Add(createdInfo);
                            }
                        }
                    }

                    // Existing joins are matched to needed ones by connecting wall id. Joins with
                    // no match are deleted from the document and from the list.
                    for (int i = totalWallFrame.TJoinsManger.TJoins.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            var currentTJoinInfo = totalWallFrame.TJoinsManger.TJoins[i];
                            WallAndInteger needed = null;
                            try
                            {
                                needed = neededTTypeJoins.Find(x => x.Wall.UniqueId == currentTJoinInfo.ConnectorWallUID);
                                if (needed == null)
                                {
                                    // A wall may be needed only as an entry of a cross join, so
                                    // cross entries are searched when there is no direct match.
                                    var son = neededTTypeJoins.Where(x => x.IsCrossJoin).SelectMany(x => x.CrossJoins)
                                        .FirstOrDefault(x => x.Info.Wall.UniqueId == currentTJoinInfo.ConnectorWallUID);
                                    if (son != null)
                                    {
                                        needed = son.Info;
                                    }
                                }
                            }
                            catch { }

                            if (needed == null)
                            {
                                FrameDeleter.Delete(currentTJoinInfo, Doc);
                                totalWallFrame.TJoinsManger.TJoins.RemoveAt(i);
                                continue;
                            }

                            // Non-cross joins get their centre curve recomputed from the matched
                            // needed join.
                            if (currentTJoinInfo.TConnectionType != TJoinConnectionType.Cross)
                            {
                                totalWallFrame.TJoinsManger.TJoins[i].CenterSegment.ProfileCurve.SetCurve(TotalFrameUtils.GetCenterLine(needed, _doc, _frameHost, needed.Wall, _wallsProfile)); 
                            }
                        }
                        catch { }
                    }

                    // For each needed join, the gap splits named after its wall decide whether it
                    // may stay. Allowed joins are queued with the first such split, or null, and
                    // refused joins are marked "DELETE".
                    foreach (var needed in neededTTypeJoins)
                    {
                        List<Tuple<TJoinInfo, SegmentSplitInfo>> createUpdatePackages = new List<Tuple<TJoinInfo, SegmentSplitInfo>>();
                        if (needed.IsCrossJoin)
                        {
                            foreach (var crossJoin in needed.CrossJoins)
                            {
                                var existing = totalWallFrame.TJoinsManger.TJoins.FirstOrDefault(x =>
                                                                                                     x.ConnectorWallUID ==
                                                                                                     crossJoin.Info.Wall
                                                                                                         .UniqueId);

                                // Gap splits are those with SplitReasons.GapInLayer whose T joiner
                                // setting equals the join's connecting wall id.
                                var needed2 = _neededTJoinSplits.FindAll(x =>
                                                                              x.SplitReason ==
                                                                              SplitReasons.GapInLayer && x.GetSetting(
                                                                                  SettingsConstants.TJoinnerUID) ==
                                                                              existing.ConnectorWallUID);

                                // Each cross entry is judged separately, with its own gap splits
                                // and its own connection.
                                var allowTJoin = AllowTJoin(totalWallFrame, needed2, crossJoin.Info, _frameManager);

                                SegmentSplitInfo info = null;
                                if (needed2.Count > 0)
                                {
                                    info = needed2[0];
                                }

                                if (allowTJoin)
                                {
                                    createUpdatePackages.Add(new Tuple<TJoinInfo, SegmentSplitInfo>(existing, info));
                                }
                                else
                                {
                                    // Refused joins are only marked here; the marked entries are
                                    // cleared after every entry of this needed join has been
                                    // handled.
                                    existing.ConnectorWallUID = "DELETE";
                                }
                            }
                        }
                        else
                        {
                            var existing = totalWallFrame.TJoinsManger.TJoins.FirstOrDefault(x =>
                                                                                                 x.ConnectorWallUID ==
                                                                                                 needed.Wall.UniqueId);

                            var needed2 = _neededTJoinSplits.FindAll(x =>
                                                                         x.SplitReason == SplitReasons.GapInLayer &&
                                                                         x.GetSetting(SettingsConstants.TJoinnerUID) ==
                                                                         existing.ConnectorWallUID);

                            var allowTJoin = AllowTJoin(totalWallFrame, needed2, needed, _frameManager);

                            SegmentSplitInfo info = null;
                            if (needed2.Count > 0)
                            {
                                info = needed2[0];
                            }

                            if (allowTJoin)
                            {
                                createUpdatePackages.Add(new Tuple<TJoinInfo, SegmentSplitInfo>(existing, info));
                            }
                            else
                            {
                                existing.ConnectorWallUID = "DELETE";
                            }
                        }



                        // Marked joins lose their beams and are removed from the list before the
                        // queued joins are created or updated.
                        totalWallFrame.TJoinsManger.TJoins.Where(x => x.ConnectorWallUID == "DELETE").ForEachExt(x => x.CenterSegment.RemoveAllBeams(Doc));
                        totalWallFrame.TJoinsManger.TJoins.RemoveAll(x => x.ConnectorWallUID == "DELETE");

                        if (createUpdatePackages.Any())
                        {
                            // Created or updated with the host level, the given opening boxes and
                            // this profile.
                            TJoinUpdater.CreateUpdateTJoin(_frameHost, _doc, totalWallFrame, createUpdatePackages,
                                                           _frameManager.FrameHostLevel, openingBoxes, _wallsProfile);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Decides whether a T join is kept. It is allowed when gap splits exist for the joining
        /// wall, or when the configuration allows T joins without splits. For a face connection
        /// with a gap, the answer is replaced by IsTjoinNeededForTwithGap whenever it was refused
        /// or the configuration allows joins without splits. Example: splits required and one gap
        /// split present gives allowed, with no replacement. Splits required, no gap split and a
        /// plain T gives refused.
        /// </summary>
        public static bool AllowTJoin(TotalFrame totalWallFrame, List<SegmentSplitInfo> gapByTJoiner, WallAndInteger wai, WallFramingManager framingManager)
        {
            var isTJoinAllowedWithoutSplits = LayerJoinUtilities.IsTJoinAllowedWithoutSplits(totalWallFrame.GetConfigurationType());
            bool allowTJoin = gapByTJoiner.Count > 0 || isTJoinAllowedWithoutSplits;

            if (!allowTJoin || isTJoinAllowedWithoutSplits)
            {
                if (wai._connectionType == WallConnectionType.T_OnFaceWithGap)
                {
                    allowTJoin = LayerJoinUtilities.IsTjoinNeededForTwithGap(framingManager.FrameHost.ParentHost, wai._wall0,
                                                      framingManager.FrameHostProfile.GetCurrentLayer(), wai, framingManager.DatumPlane.BottomToTop);
                }
            }

            return allowTJoin;
        }

        /// <summary>
        /// Regenerates first so side joins are found on current geometry, then refreshes the side
        /// beams and V-join values; errors are swallowed.
        /// </summary>
        public void ReUpdateSides(TotalFrame totalWallFrame, WallFramingManager wallFramingMngr)
        {
            try
            {
                DocumentRefreshUtils.RegenerateDocument(_frameHost.Document);
                totalWallFrame.FindSideSegmentsJoinsTo(wallFramingMngr.FrameHost.Document);
                UpdateSideSegmentsTopBottomJoin(totalWallFrame);
            }
            catch { }
        }

        /// <summary>
        /// Brings the frame's side segments in line with the host; a null side list is left alone.
        /// An empty list is filled from the calculator, side cut-outs are cleared, and the ends are
        /// computed again as a full update rather than a short one. When the newest ends exist, the
        /// current segments are updated from them, extended by the main frame and cleared for side
        /// cut-outs again, and then their beams are updated.
        /// </summary>
        public void UpdateSideSegments(TotalFrame totalWallFrame, WallFramingManager wallFramingMngr, bool isFinalUpdateRound = true, bool isShortUpdate = false)
        {
            try
            {
                if (totalWallFrame.SideSegments != null)
                {
                    var frameEndsCalculator = new FrameEndsCalculator(wallFramingMngr);
                    var newestEnds = frameEndsCalculator.
                        GetFrameHostSideSegments(isShortUpdate);

                    if (totalWallFrame.SideSegments == null || (totalWallFrame.SideSegments != null && totalWallFrame.SideSegments.Count == 0))
                    {
                        totalWallFrame.SideSegments = newestEnds;

                        // Side cut-outs are cleared on the segments just assigned, then the ends
                        // are recomputed as a full update and assigned again.
                        SideCutOutOpeningManager.NulifySidesIfHasSideCutOutOpening(_frameManager);
                        newestEnds = frameEndsCalculator.GetFrameHostSideSegments(false);
                        SideCutOutOpeningManager.NulifySidesIfHasSideCutOutOpening(_frameManager);

                        totalWallFrame.SideSegments = newestEnds;
                    }

                    wallFramingMngr.CurtainWallModel.SetWallSideToZeroIfNoCurtainLines(totalWallFrame.SideSegments);

                    if (newestEnds != null && newestEnds.Count > 0)
                    {
                        EndSegmentUpdaterUtils.UpdateCurrentFromNeeded(newestEnds, totalWallFrame.SideSegments, _doc);
                        new RecalculateFrameEndsExtensionByMainFrame(wallFramingMngr).RecalculateFrameExtensionByMainFrame(totalWallFrame.SideSegments);
                        SideCutOutOpeningManager.NulifySidesIfHasSideCutOutOpening(wallFramingMngr);

                        // Side beams are rebuilt last, after all segment data is settled.
                        totalWallFrame.SideSegments.ForEach(x => UpdateSide(x, isFinalUpdateRound));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Updates each side segment's beams and then the V-join values; the V-join step runs even
        /// when a side update failed.
        /// </summary>
        public void UpdateSideSegmentsTopBottomJoin(TotalFrame totalWallFrame)
        {
            try
            {
                if (totalWallFrame.SideSegments != null && totalWallFrame.SideSegments.Count > 0)
                {
                    foreach (var e in totalWallFrame.SideSegments)
                    {
                        UpdateSide(e);
                    }
                }
            }
            catch { }

            UpdateVJoinParameters(totalWallFrame);
        }

        /// <summary>
        /// For each side segment, sets the V-join or F-join values on its beams, then the plate
        /// shortening or lengthening from the wall end.
        /// </summary>
        public void UpdateVJoinParameters(TotalFrame totalWallFrame)
        {
            try
            {
                if (totalWallFrame.SideSegments != null && totalWallFrame.SideSegments.Count > 0)
                {
                    var pplShortener = new PlateShortenFromFrameEnds(_frameManager);

                    foreach (var e in totalWallFrame.SideSegments)
                    {
                        UpdateVJoinParameters(e);
                        pplShortener.UpdatePlateShortenParameterOrLengthenFromWallEnd(e);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Flange callback passed to every plate updater. It picks side segment 0 for the start
        /// flange and side segment 1 for the end flange, and records that side's first beam as the
        /// plate's join target. It returns twice the side family symbol offset. Returns 0 when the
        /// side has no first beam, when its beams were removed by another element and none remain,
        /// or on any error, including a list with fewer than two side segments.
        /// </summary>
        public double SetFlangeForTop(bool startFlange, ProfileSegment topBottomSegment)
        {
            try
            {
                var endFrameSegment = _frame.SideSegments[0];

                if (!startFlange)
                {
                    endFrameSegment = _frame.SideSegments[1];
                }

                FamilySymbol fsSide = null;
                var f = endFrameSegment.GetFirstFramingBeam(_doc);
                if (f != null)
                {
                    var hasCategory = false;
                    try
                    {
                        // A throw while reading the category counts as no category.
                        hasCategory = f.Category != null;
                    }
                    catch { }

                    if (hasCategory)
                    {
                        try
                        {
                            // The join target is recorded only when the plate touches the side or
                            // when the newer detection mode is switched on globally.
                            if (IsSegmentsJoining(topBottomSegment, endFrameSegment) || FullTopBottomProfileUpdaterBase.IsNewWayOfDetectingLengthenParametersForSplitted)
                            {
                                if (startFlange)
                                {
                                    topBottomSegment.JoinsToOnStart = f;
                                }
                                else
                                {
                                    topBottomSegment.JoinsToOnEnd = f;
                                }
                            }
                        }
                        catch { }
                    }

                    var side = FrameSide.Left;

                    if (!startFlange)
                    {
                        side = FrameSide.Right;
                    }

                    // A side whose beams were deleted by another element gives no flange once none
                    // of its beams remain.
                    if (!string.IsNullOrWhiteSpace(endFrameSegment.ThisElementUidDeletedThisFrameEndBeams))
                    {
                        if (!endFrameSegment.GetAllBeams(_doc).Any())
                        {
                            return 0;
                        }
                    }

                    // The offset is doubled for the flange width. Example: an offset of 0.06 gives
                    // 0.12.
                    return new FrameEndsCalculator(_frameManager).GetSideFamilySymbolOffset(side, 0) * 2;
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// True when any endpoint of the side segment is within a distance of 1 of any endpoint of
        /// the plate segment.
        /// </summary>
        private static bool IsSegmentsJoining(ProfileSegment topBottomSegment, EndFrameSegment frameEndSegment)
        {
            return frameEndSegment.ProfileCurve.GetStartPoint().DistanceTo(topBottomSegment.ProfileCurve.GetStartPoint()) < 1
                   || frameEndSegment.ProfileCurve.GetEndPoint().DistanceTo(topBottomSegment.ProfileCurve.GetStartPoint()) < 1
                   || frameEndSegment.ProfileCurve.GetStartPoint().DistanceTo(topBottomSegment.ProfileCurve.GetEndPoint()) < 1
                   || frameEndSegment.ProfileCurve.GetEndPoint().DistanceTo(topBottomSegment.ProfileCurve.GetEndPoint()) < 1;
        }

        /// <summary>
        /// Rebuilds the side's profile beams through the custom join framer; a null side is ignored
        /// and errors are swallowed.
        /// </summary>
        private void UpdateSide(EndFrameSegment frameEnd, bool isFinalUpdateRound = true)
        {
            try
            {
                if (frameEnd != null)
                {
                    CustomJoinFramer custom = new CustomJoinFramer(_frameManager);
                    custom.UpdateSideProfileBeams(_frameHost, _doc, frameEnd, _frameManager.FrameHostLevel, _frame);
                }
            }
            catch { }
        }

        /// <summary>
        /// For V joins, sets the V connection values on each side beam from half the angle between
        /// the connecting walls and the top/bottom angle, and marks whether the plates are mitered.
        /// For F joins, clears the mitered flag and sets the join angle on each beam. Other join
        /// types are left unchanged.
        /// </summary>
        private void UpdateVJoinParameters(EndFrameSegment sideSegment)
        {
            if (sideSegment.JoinType.IsVJoin())
            {
                try
                {
                    double halfAngle = 0;

                    // Example: walls meeting at 90 give a half angle of 45.
                    halfAngle = sideSegment.AngleBetweenConnectingWalls / 2;

                    double angle = sideSegment.GetAngleForTopBottomBeams();

                    var beams = sideSegment.GetAllBeams(_doc);

                    foreach (var e in beams)
                    {
                        // Each beam gets the V connection values and the mitered flag from the
                        // side's V-join data.
                        sideSegment.SetVConnectionParameters(_frame, e, angle, halfAngle, _doc);
                        e.SetParameterValue("Mitered Top&Bottom Plates", sideSegment.VJoinData.IsVJoinAndMittered());
                    }

                    if (!beams.Any())
                    {
                        // Without beams, the values are still applied once with a null beam.
                        sideSegment.SetVConnectionParameters(_frame, null, angle, halfAngle, _doc);
                    }
                }
                catch { }
            }
            else
            {
                try
                {
                    if (sideSegment.JoinType.IsFJoin())
                    {
                        var beams = sideSegment.GetAllBeams(_doc);

                        foreach (var f in beams)
                        {
                            f.SetParameterValue("Mitered Top&Bottom Plates", false);

                            // Left sides measure the angle along the start-to-end direction with
                            // the start parameter; right sides use the opposite direction and the
                            // end parameter.
                            if (sideSegment.Side == FrameSide.Left)
                            {
                                VJoinUpdaterUtils.SetVJoinAngleForTopBotomBeamsJoiningSide(_frame, f, sideSegment.AngleBetweenConnectingWalls, _doc,
                                    _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), GLOBAL_PARAMETERS.V_JOIN_ANGLE_START, sideSegment);
                            }
                            else
                            {
                                VJoinUpdaterUtils.SetVJoinAngleForTopBotomBeamsJoiningSide(_frame, f, sideSegment.AngleBetweenConnectingWalls, _doc,
                                    _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ().Negate(), GLOBAL_PARAMETERS.V_JOIN_ANGLE_END, sideSegment);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Computes the insert lines of the needed top and bottom plates after offsets are applied
        /// to the manager's needed models. Each list holds the left group's segments in order,
        /// followed by the right group's segments in reverse. Top and bottom run in separate try
        /// blocks, so a failure in one still leaves the other's lines.
        /// </summary>
        public void CalculateTopBottomLinesWithOffset(out List<Curve> topCurvesWithOfffsets, out List<Curve> bottomCurvesWithOfffsets)
        {
            topCurvesWithOfffsets = new List<Curve>();
            bottomCurvesWithOfffsets = new List<Curve>();
            int frToVerify = 0;

            double debug_breakLimit = 0;
            bool debug = false;
            try
            {

                var topProfileUpdater = TopProfileUpdaterFactory.Create(_frameManager, OpeningBoxes, _neededTJoinSplits,
                                                                        _neededTopBottomPlateSplits,
                                                                        SetFlangeForTop, false);
                // Offsets are applied with the frame's top slope rotation setting before the
                // insert lines are read.
                topProfileUpdater.ApplyOffsets(_frameManager.NeededTopProfileModel, true, _frameManager.Frame.IsTopRotateBySlope());

                foreach (var topProfileSegment in _frameManager.NeededTopProfileModel.LeftSegmentGroup.Segments)
                {
                    topCurvesWithOfffsets.Add(new TopProfileInsertLineCalculator(_frameManager, 0).GetTopInsertCurve(topProfileSegment, PlateInsertLineType.FirstBeamBottom));
                }

                // ToList copies the segments before Reverse, so the model's own list keeps its
                // order.
                var currentRightSegments = _frameManager.NeededTopProfileModel.RightSegmentGroup.Segments.ToList();
                currentRightSegments.Reverse();

                foreach (var topProfileSegment in currentRightSegments)
                {
                    topCurvesWithOfffsets.Add(new TopProfileInsertLineCalculator(_frameManager, 0).GetTopInsertCurve(topProfileSegment, PlateInsertLineType.FirstBeamBottom));
                }
            }
            catch { }


            try
            {
                var topProfileUpdater = BottomProfileUpdaterFactory.Create(_frame, _frameManager, OpeningBoxes, _neededTJoinSplits,
                                                                           _neededTopBottomPlateSplits,
                                                                           SetFlangeForTop, false);
                topProfileUpdater.ApplyOffsets(_frameManager.NeededBottomProfileModel, true, _frame.IsBottomRotateBySlope());



                var bInserter = new BottomProfileInsertLineCalculator(_frameManager, 0);


                foreach (var topProfileSegment in _frameManager.NeededBottomProfileModel.LeftSegmentGroup.Segments)
                {
                    bottomCurvesWithOfffsets.Add(bInserter.GetBottomSegmentInsertCurve2(topProfileSegment, PlateInsertLineType.FirstBeamBottom));
                }

                var currentRightSegments = _frameManager.NeededBottomProfileModel.RightSegmentGroup.Segments.
                    ToList();
                currentRightSegments.Reverse();

                foreach (var topProfileSegment in currentRightSegments)
                {
                    bottomCurvesWithOfffsets.Add(bInserter.GetBottomSegmentInsertCurve2(topProfileSegment, PlateInsertLineType.FirstBeamBottom));
                }
            }
            catch { }
        }

        /// <summary>
        /// Same as CalculateTopBottomLinesWithOffset, except that a bottom segment with an uncut
        /// version marked for placement contributes the insert line of that uncut segment.
        /// </summary>
        public void CalculateTopBottomLinesWithOffsetV2(out List<Curve> topCurvesWithOfffsets, out List<Curve> bottomCurvesWithOfffsets)
        {
            topCurvesWithOfffsets = new List<Curve>();
            bottomCurvesWithOfffsets = new List<Curve>();
            int frToVerify = 0;

            try
            {

                var topProfileUpdater = TopProfileUpdaterFactory.Create(_frameManager, OpeningBoxes, _neededTJoinSplits,
                                                                        _neededTopBottomPlateSplits,
                                                                        SetFlangeForTop, false);
                topProfileUpdater.ApplyOffsets(_frameManager.NeededTopProfileModel, true, _frameManager.Frame.IsTopRotateBySlope());

                foreach (var topProfileSegment in _frameManager.NeededTopProfileModel.LeftSegmentGroup.Segments)
                {
                    topCurvesWithOfffsets.Add(new TopProfileInsertLineCalculator(_frameManager, 0).GetTopInsertCurve(topProfileSegment, PlateInsertLineType.FirstBeamBottom));
                }

                var currentRightSegments = _frameManager.NeededTopProfileModel.RightSegmentGroup.Segments.ToList();
                currentRightSegments.Reverse();

                foreach (var topProfileSegment in currentRightSegments)
                {
                    topCurvesWithOfffsets.Add(new TopProfileInsertLineCalculator(_frameManager, 0).GetTopInsertCurve(topProfileSegment, PlateInsertLineType.FirstBeamBottom));
                }
            }
            catch { }


            try
            {
                var topProfileUpdater = BottomProfileUpdaterFactory.Create(_frame, _frameManager, OpeningBoxes, _neededTJoinSplits,
                                                                           _neededTopBottomPlateSplits,
                                                                           SetFlangeForTop, false);
                topProfileUpdater.ApplyOffsets(_frameManager.NeededBottomProfileModel, true, _frame.IsBottomRotateBySlope());

                var bInserter = new BottomProfileInsertLineCalculator(_frameManager, 0);


                foreach (var topProfileSegment in _frameManager.NeededBottomProfileModel.LeftSegmentGroup.Segments)
                {
                    if (
                        topProfileSegment.UnCutSegment != null && topProfileSegment.PlaceUncutSegment)
                    {
                        // A bottom segment placed uncut contributes the insert line of its uncut
                        // version.
                        bottomCurvesWithOfffsets.Add(bInserter.GetBottomSegmentInsertCurve2(topProfileSegment.UnCutSegment, PlateInsertLineType.FirstBeamBottom));
                    }
                    else
                    {
                        bottomCurvesWithOfffsets.Add(bInserter.GetBottomSegmentInsertCurve2(topProfileSegment, PlateInsertLineType.FirstBeamBottom));
                    }
                }

                var currentRightSegments = _frameManager.NeededBottomProfileModel.RightSegmentGroup.Segments.
                    ToList();

                currentRightSegments.Reverse();

                foreach (var topProfileSegment in currentRightSegments)
                {
                    if (
                        topProfileSegment.UnCutSegment != null && topProfileSegment.PlaceUncutSegment)
                    {
                        bottomCurvesWithOfffsets.Add(bInserter.GetBottomSegmentInsertCurve2(topProfileSegment.UnCutSegment, PlateInsertLineType.FirstBeamBottom));

                    }
                    else
                    {
                        bottomCurvesWithOfffsets.Add(bInserter.GetBottomSegmentInsertCurve2(topProfileSegment, PlateInsertLineType.FirstBeamBottom));

                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Deletes the frame through FrameDeleter. The progress dialog is shown directly, without
        /// first hiding one already open, and is hidden in the finally block when this call showed
        /// it. Deletion errors are swallowed.
        /// </summary>
        public void DeleteFrame(TotalFrame totalWallFrame, bool startProgress = true)
        {
            try
            {
                if (startProgress)
                {
                    Progress.Show(Localization.GetString("messageDeletingFrame"), true);
                    Progress.ShowCancelButton();
                }
            }
            catch { }

            try
            {

                var deleter = new FrameDeleter(_doc);
                deleter.Delete(totalWallFrame);
            }
            catch { }
            finally
            {
                if (startProgress)
                {
                    Progress.Hide(true);
                }
            }
        }
    }
}
