/*
 * Builds an in-memory outline of one wall frame that nogging placement is then measured against.
 * The outline holds the plates as top and bottom profiles, the frame ends as side profile, and
 * lists of vertical and horizontal stop members, plus protection and allowed boxes around
 * openings. The constructor makes the bottom and top profile updaters and calls Init. Init fills
 * the plates first, because later steps clip opening boundaries against them. Vertical-nogging
 * studs then gather horizontal members, headers and sills, while other studs gather studs, ridges,
 * T-joins and opening side boundaries. Every step appends to the shared Outer profile and box
 * lists, and GetCalculated wraps the result.
 */
#region Namespaces
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using System.Linq;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;


#endregion
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile
{
    /// <summary>
    /// Everything the model holds is collected while the constructor runs. Afterwards callers read
    /// Outer, the three box lists and GetCalculated, which turns the outline into a calculated
    /// profile using the same frame, plane and bridging mode.
    /// </summary>
    public class FrameAsCurveModel
    {
        /// <summary>
        /// The frame whose plates, studs, openings, T-joins and additional elements are read.
        /// FillTopBottomAndSide may also replace its top and bottom profile nodes when a plate
        /// profile has to be filled from the needed profile model.
        /// </summary>
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        /// <summary>
        /// Only passed on to the calculated profile in GetCalculated. No step in the collection
        /// uses it.
        /// </summary>
        private readonly FrameDatumPlane _profilePlane;

        /// <summary>
        /// Set at the start of Init from the frame's start-to-end direction. Left boundaries move
        /// along its negation and right boundaries along it, so every outward offset in the opening
        /// steps depends on it being set first.
        /// </summary>
        private XYZ _frameStartToEndDir;

        /// <summary>
        /// Taken from the framing manager's datum plane in the constructor. Used for the 50-high
        /// cripple bands of joined openings and for the short T-join uprights.
        /// </summary>
        private readonly XYZ _frameBottomToTopDirection;
        /// <summary>
        /// The settings of the nogging being placed. Its stud type picks the path in Init, and its
        /// limits, bay type and cripple-crossing flags steer the opening boundaries and boxes.
        /// </summary>
        public NoggingInfo _noggingInfo;

        /// <summary>
        /// Read by the opening steps to suppress the virtual boundary pair of an opening.
        /// AddOpeningVerticalsKingOrTrimmer may set it for a triangular opening, and
        /// AddOpeningVerticals puts the caller's value back after each opening.
        /// </summary>
        private bool _dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = false;

        /// <summary>
        /// Source of the datum plane, the frame host and the needed profile models. The plate lines
        /// used for clipping are also read through it.
        /// </summary>
        private readonly WallFramingManager _frameManager;

        /// <summary>
        /// When true, Short mode adds each opening stud beam as its own segment holding only that
        /// beam, instead of adding the opening segment once. The constructor forces it on for the
        /// SplitAtDouble bay type.
        /// </summary>
        private readonly bool _includeAllKingStuds = false;
        /// <summary>
        /// Passed on only to the top cripple segments and ridges, when they are added as separate
        /// vertical segments.
        /// </summary>
        public readonly bool allowDiagonalCriples = false;

        /// <summary>
        /// The mode given to the constructor, kept for GetCalculated. Init works on its own copy,
        /// so forcing Short for split noggings or Long for openings never changes this field.
        /// </summary>
        private NoggingBridgingMode _applyBridging;
        /// <summary>
        /// Replaced with a new outline at the start of Init. All collection steps append to its
        /// lists.
        /// </summary>
        public OuterProfile Outer { get; set; }

        public List<CurveAndVerticalSegment> VerticalSegments { get; set; } = new List<CurveAndVerticalSegment>();

        /// <summary>
        /// Gates the vertical support studs in FillVerticalStudsRidgesAndAdditionalVertical. Each
        /// stud must also pass AdditionalSupportFilter.
        /// </summary>
        public bool AddSupportStuds = false;
        /// <summary>
        /// Accepts every support stud unless the constructor receives a filter.
        /// </summary>
        public Predicate<AdditionalVerticalAdditionalStudCreateData> AdditionalSupportFilter = (x) => true;

        /// <summary>
        /// In AddTJoin, true gives each T-join beam its own beam manager. False shares the centre
        /// segment's manager, unless the join has a layer gap. The constructor's default for it is
        /// true.
        /// </summary>
        public bool ADD_SEPARATE_T_BEAMS = false;

        /// <summary>
        /// If used for nogging open box around it i.e.
        /// </summary>
        public List<OrientedXYZBox> ProtectionBoxesCripples = new List<OrientedXYZBox>();
        /// <summary>
        /// Boxes that block nogging at openings. It receives SkipOpenings boxes, joined-opening
        /// middle gaps, T-join gaps, and cripple boxes when the virtual segment is suppressed.
        /// </summary>
        public List<OrientedXYZBox> ProtectionBoxesOpenings = new List<OrientedXYZBox>();

        /// <summary>
        /// If used for nogging, create intersection and split nogging for boxes specified as allowed
        /// </summary>
        public List<OrientedXYZBox> AllowedBoxes = new List<OrientedXYZBox>();

        /// <summary>
        /// The options are copied into fields, and the two profile updaters are built from the
        /// framing updater's opening boxes and split lists before Init runs. Both updaters are
        /// created with false as their last argument.
        /// </summary>
        public FrameAsCurveModel(NoggingInfo noggingInfo, Document doc, TotalFrame frame,
                                 FrameDatumPlane profilePlane, WallFramingManager frameManager,
                                 FramingUpdater framingUpdater,
                                 NoggingBridgingMode applyBridging,
                                 bool addSeparateTBeams = true,
                                 bool includeAllKingStuds = false, bool allowDiagonalCriples = false,
                                 bool dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = false,
                                 bool addSupportStuds = false,
                                 Predicate<AdditionalVerticalAdditionalStudCreateData> aditionalSupportFilter = null,
                                 Predicate<AdditionalElementCreateData> additionalHorizontalElementFilter = null,
                                 Func<List<NoggingsManager>, List<NoggingsManager>> filterNoggingManagers = null,
            Func<Curve, AdditionalElementCreateData, Curve> transformAdditionalSplitCrossedStudsCurve = null)
        {
            // The mode is stored before Init so GetCalculated later sees the caller's mode.
            _applyBridging = applyBridging;
            // A null filter keeps the accept-all default of AdditionalSupportFilter.
            if (aditionalSupportFilter != null)
                AdditionalSupportFilter = aditionalSupportFilter;
            _noggingInfo = noggingInfo;
            _frame = frame;
            _doc = doc;
            _profilePlane = profilePlane;
            _frameManager = frameManager;
            // Fixed at construction from the datum plane, unlike the start-to-end direction, which
            // Init reads from the frame.
            _frameBottomToTopDirection = frameManager.DatumPlane.BottomToTop;
            _includeAllKingStuds = includeAllKingStuds;
            this.allowDiagonalCriples = allowDiagonalCriples;
            _dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers;
            AddSupportStuds = addSupportStuds;
            ADD_SEPARATE_T_BEAMS = addSeparateTBeams;

            // Split-at-double bays need every king stud as a separate stop, so the field is
            // switched on whatever the argument said.
            if (_noggingInfo.BayType == NoggingBayType.SplitAtDouble)
            {
                _includeAllKingStuds = true;
            }

            // The bottom updater takes the frame as well as the manager, while the top one takes
            // only the manager. Each is used only when its plate profile is empty and has to be
            // filled from the needed profile model.
            BottomProfileUpdater bottomProfileUpdater = BottomProfileUpdaterFactory.Create(frame, frameManager, framingUpdater.OpeningBoxes, framingUpdater._neededTJoinSplits, framingUpdater._neededTopBottomPlateSplits,
                framingUpdater.SetFlangeForTop, false);
            TopProfileUpdater topProfileUpdater = TopProfileUpdaterFactory.Create(frameManager, framingUpdater.OpeningBoxes, framingUpdater._neededTJoinSplits,
                        framingUpdater._neededTopBottomPlateSplits, framingUpdater.SetFlangeForTop, false);

            // Init receives applyBridging as a plain argument, so any change it makes stays local
            // to that call.
            Init(bottomProfileUpdater, topProfileUpdater, applyBridging, additionalHorizontalElementFilter, filterNoggingManagers, includeAllKingStuds, transformAdditionalSplitCrossedStudsCurve);
        }

        /// <summary>
        /// Order matters here. Plates and sides go in first, because every opening boundary is
        /// clipped to them. Then the stud type selects the horizontal-stop path or the
        /// vertical-stop path.
        /// </summary>
        private void Init(BottomProfileUpdater bottomProfileUpdater, TopProfileUpdater topProfileUpdater, NoggingBridgingMode applyBridging,
            Predicate<AdditionalElementCreateData> additionalHorizontalElementFilter, Func<List<NoggingsManager>, List<NoggingsManager>> filterNoggingManagers = null, bool includeOnlyMostOutsidKings = false,
            Func<Curve, AdditionalElementCreateData, Curve> transformAdditionalSplitCrossedStudsCurve = null)
        {
            // Any exception leaves the model partly filled, with no error reported.
            try
            {
                // Must run before any offset step, since the left and right boundary moves read
                // this field.
                _frameStartToEndDir = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                // Only the vertical list is created here. The plate and side lists are set by
                // FillTopBottomAndSide right after.
                Outer = new OuterProfile() { VerticalsAndOpenings = new List<Tuple<VerticalFrameSegment, string, string>>() };

                // TryToLethneTheeseToTopBottom reads Outer.BottomProfile and TopProfile, so
                // running this later would leave opening boundaries unclipped.
                FillTopBottomAndSide(_frameManager, bottomProfileUpdater, topProfileUpdater);

                // Vertical noggings are stopped by horizontal members, so this path gathers
                // horizontals, opening headers and sills, and T-join gap boxes instead of studs.
                if (_noggingInfo.StudsType.IsVerticalNogging())
                {
                    Predicate<Element> filterElement = null;

                    // When other elements split this nogging, the mode is forced to Short. Only
                    // elements marked with the split parameter are then taken as horizontal stops.
                    if (_noggingInfo.OtherElementsSplitsThisNogging)
                    {

                        applyBridging = NoggingBridgingMode.Short;

                        filterElement = (Element e) => e.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.SplitPart);
                    }

                    // By default, only managers whose nogging splits others are used, unless this
                    // nogging is split by others, in which case all are. A null input returns
                    // null.
                    Func<List<NoggingsManager>, List<NoggingsManager>> defaultFilterNoggingManagers = (List<NoggingsManager> nms) =>
                        nms?.Where(nm => nm.Settings.Settings.ThisElementsSplitsOtherNoggings || this._noggingInfo.OtherElementsSplitsThisNogging).ToList();

                    // A filter from the caller replaces the default completely, so the
                    // split-others rule above does not apply to it.
                    if (filterNoggingManagers == null)
                    {
                        filterNoggingManagers = defaultFilterNoggingManagers;
                    }

                    // Additional elements and noggings are added only in Short mode.
                    FillHorizontalNoggingsAndAdditionalHorizontal(applyBridging, additionalHorizontalElementFilter, filterNoggingManagers,
                        transformAdditionalSplitCrossedStudsCurve, filterElement);
                    // Headers and sills are added after the horizontal members. The same call also
                    // builds the opening boxes that the placement limits need.
                    AddOpeningHorizontals();

                    // T-join gaps become protection boxes only in this path. The stud path adds
                    // T-join members as verticals instead.
                    AddTJoinProtectionBoxes();
                }
                else
                {
                    // Only non-diagonal noggings can gather horizontal stops here. Diagonal
                    // noggings go straight to the vertical members.
                    if (_noggingInfo.DiagonalSettings.PlacementType == DiagonalNoggingPlacementType.None)
                    {
                        // Long-bay horizontal nogging is stopped only by diagonal managers listed
                        // before this one. If this nogging is not in the list, no managers are
                        // used.
                        if (_noggingInfo.IsLongBays())
                        {
                            filterNoggingManagers = (List<NoggingsManager> noggingmanagers) =>
                            {
                                List<NoggingsManager> managers = new List<NoggingsManager>();
                                // For example, with managers in the order diagonal A, plain B,
                                // this nogging, diagonal C, only A is returned: B is not diagonal
                                // and C comes after this nogging.
                                int idx = noggingmanagers.FindIndex(x => x.Settings.Settings == this._noggingInfo);
                                if (idx != -1)
                                {
                                    for (int i = 0; i < idx; i++)
                                    {
                                        if (noggingmanagers[i].Settings.Settings.DiagonalSettings.PlacementType != DiagonalNoggingPlacementType.None)
                                        {
                                            managers.Add(noggingmanagers[i]);
                                        }
                                    }
                                }
                                return managers;
                            };

                            // No element filter is passed, so every beam of the chosen managers
                            // becomes a stop.
                            FillHorizontalNoggings(filterNoggingManagers);
                        }
                    }


                    // Studs, ridges and additional verticals are added only in Short mode. In this
                    // path the mode is the constructor's, because only the vertical-nogging path
                    // forces Short.
                    FillVerticalStudsRidgesAndAdditionalVertical(applyBridging);
                    // T-joins use the frame's start-to-end direction to keep only beams that face
                    // along the frame.
                    AddTJoin(applyBridging, this._frameStartToEndDir);

                    // Besides the opening side boundaries, this step also builds the
                    // placement-limit boxes for the stud path.
                    AddOpeningVerticals(applyBridging);

                    // Headers and sills are added as horizontals in the stud path only when an
                    // opening or a joined member has a sloped top or bottom.
                    if (HasOpeningsWithSlopedHeaderSill())
                    {
                        AddOpeningHorizontals();
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Returns false when the frame has no openings, and also when any check throws.
        /// </summary>
        private bool HasOpeningsWithSlopedHeaderSill()
        {
            try
            {
                // Joined openings count as sloped when any member is, not only when the join
                // itself is.
                var isSloped = new Predicate<FrameOpening>(x => x.OpeningInfo.IsOpeningTopOrBottomSloped(_frame.CommonWallFrameInfo.FrameV));

                // For example, two level openings joined with one sloped member make the whole
                // join count as sloped, so headers and sills are added.
                return _frame.FrameOpenings.Any(x => isSloped(x) || (x.IsJoinedOpening() && x.JoinedOpening.OpeningsInJoin.Any(y => isSloped(y))));
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// In Long mode neither additional horizontals nor noggings are added. Only plates, sides
        /// and, where added, opening headers and sills then bound the nogging.
        /// </summary>
        private void FillHorizontalNoggingsAndAdditionalHorizontal(NoggingBridgingMode applyBridging,
            Predicate<AdditionalElementCreateData> additionalHorizontalElementFilter,
            Func<List<NoggingsManager>, List<NoggingsManager>> filterNoggingManagers = null,
            Func<Curve, AdditionalElementCreateData, Curve> transformAdditionalSplitCrossedStudsCurve = null, Predicate<Element> filterElement = null)
        {
            if (applyBridging == NoggingBridgingMode.Short)
            {
                // Additional horizontals go into the list before noggings, so list order follows
                // this call order.
                FillHorizontalAdditional(additionalHorizontalElementFilter, transformAdditionalSplitCrossedStudsCurve);
                FillHorizontalNoggings(filterNoggingManagers, filterElement);
            }
        }

        /// <summary>
        /// Each beam of each accepted horizontal additional element becomes its own horizontal
        /// segment, linked to the element's beam manager. A failure inside one element skips that
        /// element's remaining beams but not the next element.
        /// </summary>
        private void FillHorizontalAdditional(Predicate<AdditionalElementCreateData> additionalHorizontalElementFilter,
            Func<Curve, AdditionalElementCreateData, Curve> transformAdditionalSplitCrossedStudsCurve)
        {
            try
            {
                // A null filter accepts every element.
                if (additionalHorizontalElementFilter == null)
                {
                    additionalHorizontalElementFilter = (AdditionalElementCreateData x) => true;
                }

                // A null transform leaves each curve as it is.
                if (transformAdditionalSplitCrossedStudsCurve == null)
                {
                    transformAdditionalSplitCrossedStudsCurve = (Curve c, AdditionalElementCreateData seg) => c;
                }

                // GetAllHorizontal is only called when the Horizontal collection exists.
                if (_frame.AdditionalElementsManager?.Horizontal != null)
                {
                    foreach (var e in _frame.AdditionalElementsManager.GetAllHorizontal())
                    {
                        try
                        {
                            if (additionalHorizontalElementFilter(e))
                            {
                                // Elements without a created segment have no beams to add and are
                                // passed over.
                                if (e != null && e.CreatedSegment != null)
                                {
                                    foreach (var i in e.CreatedSegment.GetAllBeams(_doc))
                                    {
                                        Curve cu = i.GetLocationCurveCurve();
                                        // The transform applies only to elements split vertically,
                                        // and defaults to the identity.
                                        if (e.SplitCrossedStuds && e.SplitCrossedStudsVertically)
                                        {
                                            cu = transformAdditionalSplitCrossedStudsCurve(cu, e);
                                        }

                                        // Horizontal members are also wrapped as
                                        // VerticalFrameSegment, with the same index and side used
                                        // for every member in this file.
                                        var vfs = new VerticalFrameSegment(cu, 0, FrameSide.Left);

                                        // The segment takes the element's beam manager, so the
                                        // placed stop stays linked to the created element rather
                                        // than to a single beam.
                                        vfs.ProfileCurve.FramingBeamsMngr = e.CreatedSegment.ProfileCurve.FramingBeamsMngr;

                                        // This tag marks sloped or vertical splitting. On roofs,
                                        // other splitting elements get the no-flange tag instead.
                                        if ((e.SplitCrossedStuds && e.SplitCrossedStudsVertically) || e.SplitCrossedStuds && e.NoggingSettings.Settings.RotateBySlope)
                                        {
                                            vfs.TMP_TAG = GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVertically;
                                        }
                                        else if (e.SplitCrossedStuds && GLOBAL_STATE.IsRoof())
                                        {
                                            vfs.TMP_TAG = GLOBAL_PARAMETERS.IsSplittingElementDoNotSetFalanges;
                                        }

                                        // The end plane is set only for splitting elements,
                                        // whichever tag they received above.
                                        if (e.SplitCrossedStuds)
                                        {
                                            try
                                            {
                                                // The end plane is perpendicular to the element in
                                                // the frame plane, through its start point. If it
                                                // cannot be built, the segment has no such plane.
                                                vfs.CurveFacePlane = new EndLengthen(Plane.CreateByNormalAndOrigin(cu.GetVectorOfCurve().CrossProduct(_frame.CommonWallFrameInfo.FrameV.Normal), cu.GetEndPoint(0)), EndLengthenType.AutoCalculatedFromProfile);
                                            }
                                            catch { }
                                        }

                                        // The second item is null because these members belong to
                                        // no opening.
                                        Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, null));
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
            catch
            {
            }
        }

        /// <summary>
        /// Each beam of each nogging segment the frame returns after the manager filter becomes a
        /// horizontal stop. The segment's beam manager is linked to it, and the opening UID is
        /// null.
        /// </summary>
        private void FillHorizontalNoggings(Func<List<NoggingsManager>, List<NoggingsManager>> filterNoggingManagers = null, Predicate<Element> filterElement = null)
        {
            try
            {
                // A null element filter accepts every beam.
                if (filterElement == null) filterElement = (Element e) => true;
                // The manager filter decides whose segments come back. In the vertical-nogging
                // path it is either the caller's filter or the default split rule.
                var hfsList = _frame.GetAllNoggingSegments(
                    filterNoggingManagers);
                foreach (var hfs in hfsList)
                {
                    foreach (var fb in hfs.GetAllBeams(_doc))
                    {
                        if (filterElement(fb))
                        {
                            // The beam's own location curve is used, so split noggings give one
                            // stop per piece.
                            var vfs = new VerticalFrameSegment(fb.GetLocationCurveCurve(), 0, FrameSide.Left);
                            vfs.ProfileCurve.FramingBeamsMngr = hfs.ProfileCurve.FramingBeamsMngr;
                            Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, null));
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// FixNoOpenings runs first. Then, for each opening, headers are added before sills and the
        /// placement-limit boxes last. A failure in one opening skips the rest of that opening
        /// only.
        /// </summary>
        private void AddOpeningHorizontals()
        {
            try
            {
                bool IsJoinOpeningsEnabled = _noggingInfo.Limits.IsJoinOpeningsEnabled();

                // This must run before the loop, since a frame without openings never enters it.
                FixNoOpenings();

                foreach (FrameOpening fOpening in _frame.FrameOpenings)
                {
                    try
                    {
                        // Header members are added before sill members, so list order is header
                        // then sill for each opening.
                        AddHeaderHorizontals(fOpening);
                        AddSillHorizontals(fOpening);

                        // Runs after the members, so the opening's boxes are built whatever the
                        // members produced.
                        AddBoxesFromOpeningForPlacementLimits(fOpening);
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For example, with the OnlyOpenings limit and no openings, the allowed list would
        /// otherwise stay empty. That would not mark the frame as having nothing allowed.
        /// </summary>
        private void FixNoOpenings()
        {
            // When limits allow nogging only at some kind of opening and there are none, an empty
            // allowed box far away is added, so no nogging is allowed at all.
            if (_frame.HasFrameOpenings() == false &&
                    NoggingPlacementLimitsUtils.AllowsOnlyOnSomeKindOfOpening(
                        _noggingInfo.Limits.PlacementLimits))
            {
                AddInvalidAllowedBox();
            }
        }

        /// <summary>
        /// Each call adds one more box. The method is called from several places, so a frame can
        /// hold several of these boxes.
        /// </summary>
        private void AddInvalidAllowedBox()
        {
            // The box collapses to one point, so it cannot contain real geometry but still makes
            // the allowed list non-empty.
            var P = new XYZ(-100, -100, -100);
            // The direction arguments are fixed global axes. They do not matter for a box with no
            // size.
            var box = new OrientedXYZBox(P, P, P, P, XYZ.BasisY, XYZ.BasisX, false);
            AllowedBoxes.Add(box);
        }

        /// <summary>
        /// Builds one box from the opening's offset side lines, reaching from bottom plate to top
        /// plate, and files it by placement limit. SkipOpenings makes it protection. OnlyOpenings
        /// or a matching category makes it allowed when the width passes, and the invalid box
        /// otherwise. RemoveAtOpenings adds only the middle boxes.
        /// </summary>
        private void AddBoxesFromOpeningForPlacementLimits(FrameOpening fOpening)
        {
            // Middle gap boxes of joined openings are added under every placement limit, including
            // RemoveAtOpenings.
            AddMiddleProtectionBoxes(fOpening);

            if (this._noggingInfo.Limits.PlacementLimits != NoggingPlacementLimits.RemoveAtOpenings)
            {
                Line leftCurve, rightCurve;

                // For a join, the outermost left and right member openings give the box's sides,
                // so the box spans the whole join.
                if (fOpening.IsJoinedOpening())
                {
                    var leftOpening = fOpening.JoinedOpening.GetMostLeftOpening();
                    var rightOpening = fOpening.JoinedOpening.GetMostRightOpening();

                    leftCurve = leftOpening.OpeningInfo.GetLeftCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, leftOpening, true, true);
                    rightCurve = rightOpening.OpeningInfo.GetRightCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, rightOpening, true, true);
                }
                else
                {
                    leftCurve = fOpening.OpeningInfo.GetLeftCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, fOpening, true, true);
                    rightCurve = fOpening.OpeningInfo.GetRightCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, fOpening, true, true);
                }

                // The sides are lengthened by 50 before clipping, so they cross the plates.
                leftCurve = leftCurve.LengthenLine(50, 50);
                rightCurve = rightCurve.LengthenLine(50, 50);

                // The clip flags returned are not needed here. The box only takes the clipped end
                // points, which lie on the plates.
                TryToLethneTheeseToTopBottom(ref leftCurve, ref rightCurve);

                // The corners are given as left bottom, left top, right bottom, right top. The
                // axes are the frame host's normal and the start-to-end direction.
                OrientedXYZBox box = new OrientedXYZBox(leftCurve.GetEndPoint(0), leftCurve.GetEndPoint(1), rightCurve.GetEndPoint(0), rightCurve.GetEndPoint(1), _frameManager.FrameHost.Fv.Normal, this._frameStartToEndDir, false);
                // The tag and opening UID let later steps match the box to its opening and kind.
                box.Tag = "BoxIsOpeningSideWithOffsetNoElements";
                box.OpeningUID = fOpening.OpeningInfo.OpeningUID;

                // SkipOpenings protects the whole opening with no width check.
                if (this._noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.SkipOpenings)
                {
                    ProtectionBoxesOpenings.Add(box);
                }
                else if (this._noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.OnlyOpenings)
                {
                    // The width is measured along the frame between the lower ends of the side
                    // lines and checked against the length limits. A failing width adds the empty
                    // box.
                    double distance = leftCurve.GetEndPoint(0).GetDistance(rightCurve.GetEndPoint(0), this._frameStartToEndDir);

                    // For example, side lines whose lower ends are 900 apart along the frame give
                    // a distance of 900, and the box is kept only if the length limits accept 900.
                    if (_noggingInfo.Limits.AllowLength(distance))
                    {
                        AllowedBoxes.Add(box);
                    }
                    else
                    {
                        AddInvalidAllowedBox();
                    }
                }
                else
                {
                    // For category limits, a joined opening passes if any single member has an
                    // allowed category.
                    bool hasValidOpeningBic = false;

                    // The flag holds the result of the last member checked, so it is true only if
                    // the loop stopped on a match.
                    if (fOpening.IsJoinedOpening())
                    {
                        var singles = fOpening.GetSingleFrameOpenings(false);

                        foreach (var item in singles)
                        {
                            // Each member's category comes from the document, one member at a
                            // time.
                            BuiltInCategory openingBic = item.GetOpeningCategory(_doc);
                            hasValidOpeningBic = IsAllowedThroughOpening(openingBic);
                            if (hasValidOpeningBic) break;
                        }
                    }
                    else
                    {
                        BuiltInCategory openingBic = fOpening.GetOpeningCategory(_doc);
                        hasValidOpeningBic = IsAllowedThroughOpening(openingBic);
                    }

                    if (hasValidOpeningBic)
                    {
                        // The width check is the same as for the OnlyOpenings limit, applied only
                        // after the category has matched.
                        double distance = leftCurve.GetEndPoint(0).GetDistance(rightCurve.GetEndPoint(0), this._frameStartToEndDir);

                        if (_noggingInfo.Limits.AllowLength(distance))
                        {
                            AllowedBoxes.Add(box);
                        }
                        else
                        {
                            AddInvalidAllowedBox();
                        }
                    }
                    else
                    {
                        // A category that does not match also adds the invalid box, so every
                        // opening leaves either a real or an invalid allowed box.
                        AddInvalidAllowedBox();
                    }
                }
            }
        }

        /// <summary>
        /// Runs once after the opening loop when join mode is on. It adds the collected vertical
        /// bounds to Outer, then the middle boxes for every opening, then files one box per merged
        /// left and right bound from NoggingsThroughOpenings.
        /// </summary>
        private void AddBoxesFromOpeningForPlacementLimitsJoinOpenings(List<VerticalOpeningNoggingBounds> allVerticalOpeningBounds)
        {
            try
            {
                AddVerticalOpeningBoundsToOuterVerticals(allVerticalOpeningBounds);

                // Middle boxes are added for every opening here, because the per-opening box step
                // is skipped in join mode.
                _frame.FrameOpenings.ForEach((FrameOpening fOpening) => AddMiddleProtectionBoxes(fOpening));

                var noggingsThroughOpenings = new NoggingsThroughOpenings(_noggingInfo);

                // The bounds are computed from all openings at once, so neighbouring openings can
                // share one box.
                var leftRightBounds = noggingsThroughOpenings.GetBounds(_frame.FrameOpenings, _frame.CommonWallFrameInfo.FrameV);

                foreach (var item in leftRightBounds)
                {
                    var leftCurve = item.Left;
                    var rightCurve = item.Right;

                    // Unlike the single-opening path, the lines are not lengthened by 50 first.
                    // They are clipped only where they already cross a plate.
                    TryToLethneTheeseToTopBottom(ref leftCurve, ref rightCurve);

                    // This box uses the frame's FrameV normal, while the single-opening boxes use
                    // the frame host's normal.
                    OrientedXYZBox box = new OrientedXYZBox(leftCurve.GetEndPoint(0), leftCurve.GetEndPoint(1), rightCurve.GetEndPoint(0), rightCurve.GetEndPoint(1), _frame.CommonWallFrameInfo.FrameV.Normal, this._frameStartToEndDir, false);

                    // Here only the skip and only-openings limits make boxes. Category limits add
                    // nothing in join mode.
                    if (this._noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.SkipOpenings)
                    {
                        ProtectionBoxesOpenings.Add(box);
                    }
                    else if (this._noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.OnlyOpenings)
                    {
                        double distance = leftCurve.GetEndPoint(0).GetDistance(rightCurve.GetEndPoint(0), this._frameStartToEndDir);

                        if (_noggingInfo.Limits.AllowLength(distance))
                        {
                            // Only allowed boxes get the bound's opening UID. Protection boxes in
                            // join mode carry none.
                            box.OpeningUID = item.OpeningUid;
                            AllowedBoxes.Add(box);
                        }
                        else
                        {
                            AddInvalidAllowedBox();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The raw per-opening bounds go through NoggingsThroughOpeningsVertical first. Only the
        /// bounds it returns are added to Outer.
        /// </summary>
        private void AddVerticalOpeningBoundsToOuterVerticals(List<VerticalOpeningNoggingBounds> allVerticalOpeningBounds)
        {
            try
            {
                var leftRightBoundsVertical = new NoggingsThroughOpeningsVertical(_noggingInfo).GetBounds(allVerticalOpeningBounds, _frame.CommonWallFrameInfo.FrameV);

                foreach (var item in leftRightBoundsVertical)
                {
                    // A bound may have only one side. A null side, or a null bound, is skipped.
                    if (item?.Left != null)
                    {
                        Outer.VerticalsAndOpenings.Add(item.Left);
                    }

                    if (item?.Right != null)
                    {
                        Outer.VerticalsAndOpenings.Add(item.Right);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only joined openings produce middle boxes. A single opening adds nothing here.
        /// </summary>
        private void AddMiddleProtectionBoxes(FrameOpening fOpening)
        {
            try
            {
                if (fOpening.IsJoinedOpening())
                {
                    // The loop runs by index, because the trimmer lookup takes the member's
                    // position within the join.
                    for (int i = 0; i < fOpening.JoinedOpening.OpeningsInJoin.Count; i++)
                    {
                        // The return value is unused. The call is made for its callback, which
                        // adds the middle protection boxes.
                        var trimmers = fOpening.JoinedOpening.GetLeftRightTrimmersOrKingsOfSingleOpening(i, AddMiddleProtectionBox, this._doc, _frame);
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Each category limit matches its own kind only: doors, windows, or other openings as
        /// judged by GlobalOpeningSettings. Every other limit value returns false.
        /// </summary>
        private bool IsAllowedThroughOpening(BuiltInCategory openingBic)
        {
            bool IsAllowedThroughOpening =
                (_noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.OnlyDoorsCat && openingBic == BuiltInCategory.OST_Doors) ||
                (_noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.OnlyWindowsCat && openingBic == BuiltInCategory.OST_Windows) ||
                (_noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.OnlyOpeningsCat && GlobalOpeningSettings.IsNonDoorWindowOpening(openingBic));

            return IsAllowedThroughOpening;
        }

        /// <summary>
        /// Every crossing plate updates the line, so the last plate crossed in list order sets the
        /// final end. Bottom clipping keeps the top point, and top clipping keeps the bottom point.
        /// </summary>
        private ExtendedInfoLR TryToLethneTheeseToTopBottom(ref Line leftCurve, ref Line rightCurve)
        {
            // All four flags start false. Each one is set once any plate cuts that end, and
            // callers use them to lengthen cut lines at the same ends.
            var extendedInfo = new ExtendedInfoLR();

            try
            {
                // Bottom plates are handled before top plates, so a line that crosses both keeps
                // the bottom cut and then gets its top cut.
                foreach (var item in Outer.BottomProfile)
                {
                    // The plate line is read without beams. A plate with no line gives null and is
                    // passed over.
                    var crv = TotalFrame.GetBottomSegmentLineForNoggingsNoBeams(_frameManager, _frameManager.FrameHost.Document, item, _frame, _frameManager.DatumPlane, false);
                    if (crv != null)
                    {
                        // When no point comes back, the plate and the side do not meet and that
                        // side stays as it is.
                        var left = IntersectionUtils.GetCurvesIntersectionPoint(crv, leftCurve);
                        var right = IntersectionUtils.GetCurvesIntersectionPoint(crv, rightCurve);

                        if (left != null)
                        {
                            // For example, a side running from 50 below a plate to 2450 above it
                            // becomes a line from the plate up to 2450, because the top end is
                            // kept.
                            leftCurve = LineUtils.NewLineBound(left, leftCurve.GetEndPoint(1));
                            extendedInfo.LeftBottomExtended = true;
                        }

                        if (right != null)
                        {
                            rightCurve = LineUtils.NewLineBound(right, rightCurve.GetEndPoint(1));
                            extendedInfo.RightBottomExtended = true;
                        }
                    }
                }

                foreach (var item in Outer.TopProfile)
                {
                    // The top plate line is read the same way as the bottom one, without beams.
                    var crv = TotalFrame.GetTopSegmentLineForNoggingsNoBeams(_frameManager, _frameManager.FrameHost.Document, item, _frame, _frameManager.DatumPlane, false);

                    if (crv != null)
                    {
                        var left = IntersectionUtils.GetCurvesIntersectionPoint(crv, leftCurve);
                        var right = IntersectionUtils.GetCurvesIntersectionPoint(crv, rightCurve);

                        if (left != null)
                        {
                            // Here the bottom end is kept and the intersection becomes the new top
                            // end.
                            leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0), left);
                            extendedInfo.LeftTopExtended = true;
                        }

                        if (right != null)
                        {
                            rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0), right);
                            extendedInfo.RightTopExtended = true;
                        }
                    }
                }
            }
            catch
            {
            }

            // The flags are returned even after an exception, so they reflect the cuts made before
            // it.
            return extendedInfo;
        }

        /// <summary>
        /// Picks the sill member for an opening in a fixed order: the lowest sill beam, then
        /// sill-frame beams or shifted sill curves, then the custom sill line or the opening's
        /// bottom curve. Joined openings add one segment per shared sill instead. Every segment
        /// carries the opening UID.
        /// </summary>
        private void AddSillHorizontals(FrameOpening fOpening)
        {
            try
            {
                if (fOpening.IsJoinedOpening())
                {
                    // Each shared sill segment of the join gives one horizontal stop.
                    foreach (var shSill in fOpening.JoinedOpening.SillPool.SharedSegments)
                    {
                        bool rotateBySlope = false;

                        try
                        {
                            // A sill or header counts as sloped when its segment is not parallel
                            // to the frame's left-to-right direction. If reading it fails, it
                            // counts as level.
                            rotateBySlope =
                                !shSill.SharedSegment.SharedSegment.Segment.ProfileCurve.GetVector().
                               IsVectorsEqualAnySide(this._frame.CommonWallFrameInfo.FrameV.LeftToRight);
                        }
                        catch
                        {
                        }

                        bool hasBeams = false;

                        try
                        {
                            // If this read throws, the sill counts as having no beams and its
                            // profile line is used.
                            hasBeams = shSill.Sill.BottomSegment.ProfileCurve.HasFramingBeams();
                        }
                        catch { }

                        // Joined sills carry the UID of the opening being processed, not of a
                        // single member.
                        string openingUID = fOpening.OpeningInfo.OpeningUID;

                        if (hasBeams)
                        {
                            // The second argument to the lowest-beam lookup is true only in this
                            // joined path.
                            var beam = shSill.Sill.GetMostBottomSillBeam(_doc, true);
                            if (beam != null)
                            {
                                var vfs = new VerticalFrameSegment(beam.GetLocationCurveCurve(), 0, FrameSide.Left); vfs.ProfileCurve.FramingBeamsMngr = shSill.Sill.BottomSegment.ProfileCurve.FramingBeamsMngr;
                                if (rotateBySlope)
                                {
                                    vfs.TMP_TAG = "SlopedHeaderSill";
                                }
                                Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                            }
                        }
                        else
                        {
                            // Without beams the shared sill's own profile line is used, with no
                            // shift by the bottom offset.
                            var curve = shSill.Sill.BottomSegment.ProfileCurve.GetLine();
                            VerticalFrameSegment vfs = new VerticalFrameSegment(curve, 0, FrameSide.Left);
                            if (rotateBySlope)
                            {
                                vfs.TMP_TAG = "SlopedHeaderSill";
                            }
                            Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                        }
                    }
                }
                else
                {
                    bool hasBeams = false;

                    try
                    {
                        // As in the joined case, a failed read means no beams.
                        hasBeams = fOpening.OpeningSill.BottomSegment.ProfileCurve.HasFramingBeams();
                    }
                    catch
                    {
                    }

                    string openingUID = fOpening.OpeningInfo.OpeningUID;

                    if (hasBeams)
                    {
                        // If no beam is found even though the profile has beams, nothing is added
                        // for this sill.
                        var beam = fOpening.GetMostBottomSillBeam(_doc);
                        if (beam != null)
                        {
                            var vfs = new VerticalFrameSegment(beam.GetLocationCurveCurve(), 0, FrameSide.Left);
                            vfs.ProfileCurve.FramingBeamsMngr = fOpening.OpeningSill.BottomSegment.ProfileCurve.FramingBeamsMngr;
                            Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                        }
                    }
                    else
                    {
                        // A sill frame exists only for some openings. Without one, the plain sill
                        // line below is used.
                        if (fOpening.DoesSillFrameExists(_frame.CommonWallFrameInfo.FrameV))
                        {
                            foreach (var sillSegment in fOpening.SillFrame.GetAllSegments(true))
                            {
                                // Only the first beam of each sill-frame segment is used.
                                var sillBeam = sillSegment.GetAllBeams(_doc).FirstOrDefault();
                                if (sillBeam != null)
                                {
                                    var vfs = new VerticalFrameSegment(sillBeam.GetLocationCurveCurve(), 0, FrameSide.Left);
                                    // Sill frame segments are always tagged sloped, whether they
                                    // are or not.
                                    vfs.TMP_TAG = "SlopedHeaderSill";
                                    vfs.ProfileCurve.FramingBeamsMngr = sillSegment.ProfileCurve.FramingBeamsMngr;
                                    Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                                }
                                else
                                {
                                    // Without a beam, the profile curve is moved down by the
                                    // bottom offset, so it lies where the sill would be.
                                    var crv = sillSegment.ProfileCurve.GetCurve().
                                        CreateTransformed(Transform.CreateTranslation(_frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate() * fOpening.GetBottomOffset(true)));

                                    var vfs = new VerticalFrameSegment(crv, 0, FrameSide.Left);
                                    vfs.TMP_TAG = "SlopedHeaderSill";
                                    Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                                }
                            }
                        }
                        else
                        {
                            // The custom sill line is preferred; the opening's offset bottom curve
                            // is the fallback.
                            var Sill = CustomSillFramer.GetSillLine(fOpening, _frame, _doc);
                            // When the custom sill framer gives no line, the opening's offset
                            // bottom curve is used instead.
                            if (Sill == null)
                            {
                                Sill = fOpening.OpeningInfo.GetBottomCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, fOpening, true);
                            }
                            // This fallback segment gets neither a tag nor a beam manager.
                            var Sills = new VerticalFrameSegment(Sill, 0, FrameSide.Left);
                            Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(Sills, openingUID));
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirrors AddSillHorizontals for the top of the opening, using header beams and curves.
        /// For joined openings and beam-carrying single openings, it also adds top support beams.
        /// </summary>
        private void AddHeaderHorizontals(FrameOpening fOpening)
        {
            try
            {
                if (fOpening.IsJoinedOpening())
                {
                    // Each shared header segment of the join gives one horizontal stop.
                    foreach (var shHeader in fOpening.JoinedOpening.HeaderPool.SharedSegments)
                    {
                        bool rotateBySlope = false;

                        try
                        {
                            // The slope test is the same as for sills: not parallel to the frame's
                            // left-to-right direction means sloped.
                            rotateBySlope =
                                !shHeader.SharedSegment.SharedSegment.Segment.ProfileCurve.GetVector().
                               IsVectorsEqualAnySide(this._frame.CommonWallFrameInfo.FrameV.LeftToRight);
                        }
                        catch
                        {
                        }

                        bool hasBeams = false;

                        try
                        {
                            // A failed read counts as no beams, and the header's profile line is
                            // used.
                            hasBeams = shHeader.Header.TopSegment.ProfileCurve.HasFramingBeams();
                        }
                        catch { }

                        string openingUID = fOpening.OpeningInfo.OpeningUID;

                        if (hasBeams)
                        {
                            // The first header beam stands for the whole header.
                            var beam = shHeader.Header.GetFirstHeaderBeam(this._doc);
                            if (beam != null)
                            {
                                var vfs = new VerticalFrameSegment(beam.GetLocationCurveCurve(), 0, FrameSide.Left); vfs.ProfileCurve.FramingBeamsMngr = shHeader.Header.TopSegment.ProfileCurve.FramingBeamsMngr;
                                if (rotateBySlope)
                                {
                                    vfs.TMP_TAG = "SlopedHeaderSill";
                                }
                                Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                            }
                        }
                        else
                        {
                            // Without beams the shared header's profile line is used as it is.
                            var curve = shHeader.Header.TopSegment.ProfileCurve.GetLine();
                            VerticalFrameSegment vfs = new VerticalFrameSegment(curve, 0, FrameSide.Left); if (rotateBySlope)
                            {
                                vfs.TMP_TAG = "SlopedHeaderSill";
                            }
                            Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                        }
                    }

                    // Top supports need a beam. Without one nothing is added, and these segments
                    // get no slope tag.
                    foreach (var shHeader in fOpening.JoinedOpening.TopSupportPool.SharedSegments)
                    {
                        string openingUID = fOpening.OpeningInfo.OpeningUID;

                        var beam = shHeader.Header.GetFirstHeaderBeam(this._doc);
                        if (beam != null)
                        {
                            var vfs = new VerticalFrameSegment(beam.GetLocationCurveCurve(), 0, FrameSide.Left);
                            vfs.ProfileCurve.FramingBeamsMngr = shHeader.Header.TopSegment.ProfileCurve.FramingBeamsMngr;
                            Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                        }
                    }
                }
                else
                {
                    bool hasBeams = false;

                    try
                    {
                        // A failed read counts as no beams.
                        hasBeams = fOpening.OpeningHeader.TopSegment.ProfileCurve.HasFramingBeams();
                    }
                    catch { }

                    string openingUID = fOpening.OpeningInfo.OpeningUID;

                    if (hasBeams)
                    {
                        // The first header beam stands for the header, linked to the header's
                        // top-segment manager.
                        var beam = fOpening.OpeningHeader.GetFirstHeaderBeam(_doc);
                        if (beam != null)
                        {
                            var vfs = new VerticalFrameSegment(beam.GetLocationCurveCurve(), 0, FrameSide.Left); vfs.ProfileCurve.FramingBeamsMngr = fOpening.OpeningHeader.TopSegment.ProfileCurve.FramingBeamsMngr;
                            Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                        }

                        // The top support header is read without a null check. If it is missing,
                        // the catch drops it with no message.
                        beam = fOpening.TopSupportHeader.GetFirstHeaderBeam(_doc);
                        if (beam != null)
                        {
                            var vfs = new VerticalFrameSegment(beam.GetLocationCurveCurve(), 0, FrameSide.Left); vfs.ProfileCurve.FramingBeamsMngr = fOpening.TopSupportHeader.TopSegment.ProfileCurve.FramingBeamsMngr; Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                        }
                    }
                    else
                    {
                        // With no header beams, a header frame is tried before the plain top
                        // curve.
                        if (fOpening.DoesHeaderFrameExists(_frame.CommonWallFrameInfo.FrameV))
                        {
                            foreach (var sillSegment in fOpening.HeaderFrame.GetAllSegments(true))
                            {
                                // Only the first beam of each header-frame segment is used.
                                var sillBeam = sillSegment.GetAllBeams(_doc).FirstOrDefault();
                                if (sillBeam != null)
                                {
                                    var vfs = new VerticalFrameSegment(sillBeam.GetLocationCurveCurve(), 0, FrameSide.Left);
                                    vfs.ProfileCurve.FramingBeamsMngr = sillSegment.ProfileCurve.FramingBeamsMngr;
                                    // Header-frame segments are always tagged as sloped, as the
                                    // sill-frame segments are.
                                    vfs.TMP_TAG = "SlopedHeaderSill";
                                    Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                                }
                                else
                                {
                                    // The header curve is moved up by the top offset, mirroring
                                    // the sill case.
                                    var crv = sillSegment.ProfileCurve.GetCurve().
                                            CreateTransformed(Transform.CreateTranslation(_frame.CommonWallFrameInfo.FrameV.BottomToTop * fOpening.GetTopOffset(true)));

                                    var vfs = new VerticalFrameSegment(crv, 0, FrameSide.Left);
                                    vfs.TMP_TAG = "SlopedHeaderSill"; Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                                }
                            }
                        }
                        else
                        {
                            // The fallback uses the top curve with both offsets and gets neither a
                            // tag nor a beam manager.
                            var curve = fOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets(_frame.CommonWallFrameInfo.FrameV, fOpening, true, true, true);
                            VerticalFrameSegment vfs = new VerticalFrameSegment(curve, 0, FrameSide.Left); Outer.HorizontalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string>(vfs, openingUID));
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds the side boundaries of openings as verticals in three steps. First come the real
        /// opening studs in Short mode, or otherwise the members that deleted frame end beams. Then
        /// each opening goes through the king and trimmer boundary pass with its placement-limit
        /// boxes. Last, if the caller's mode was Short, cripple and trimmer segments tagged by kind
        /// are added.
        /// </summary>
        private void AddOpeningVerticals(NoggingBridgingMode applyBridging)
        {
            // In Short mode the real opening studs come from the frame. When all king studs are
            // included, each beam becomes its own segment with just that beam; otherwise the whole
            // segment is added once if it has any beams.
            if (applyBridging == NoggingBridgingMode.Short)
            {
                // Each tuple holds the segment and two strings, which are passed on to Outer
                // unchanged.
                var openingVerticalSegmentsWithOpeningUid = _frame.GetAllOpeningVerticalSegmentsWithOpeningUid(true);
                foreach (var item in openingVerticalSegmentsWithOpeningUid)
                {
                    if (item.Item1 != null)
                    {
                        var fbList = item.Item1.GetAllBeams(_doc);
                        if (_includeAllKingStuds)
                        {
                            foreach (var fb in fbList)
                            {
                                // Only line curves give a usable segment here.
                                var cu = fb.GetLocationCurveCurve() as Line;
                                VerticalFrameSegment vfs = new VerticalFrameSegment(cu, 0, FrameSide.Left);
                                vfs.TMP_TAG = item.Item1.TMP_TAG;
                                // Each segment holds just its own beam with an empty string, and
                                // keeps the source segment's tag.
                                vfs.ProfileCurve.FramingBeamsMngr.FramingBeams.Add(new FramingBeam(fb, ""));
                                Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(vfs, item.Item2, item.Item3));
                            }
                        }
                        else
                        {
                            if (fbList != null && fbList.Count > 0)
                            {
                                // Otherwise the opening segment itself is added, once, if it has
                                // any beams.
                                Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(item.Item1, item.Item2, item.Item3));
                            }
                        }

                    }
                }
            }
            else
            {
                try
                {
                    // In other modes, only elements named by side segments as having deleted this
                    // frame's end beams are added as verticals, so nogging can still stop against
                    // them.
                    foreach (var item in this._frame.SideSegments.FindAll(x => !string.IsNullOrWhiteSpace(x.ThisElementUidDeletedThisFrameEndBeams)))
                    {
                        // Only family instances are added. Any other element, or none, is passed
                        // over.
                        var el = CollectorUtils.GetElement(this._doc, item.ThisElementUidDeletedThisFrameEndBeams) as FamilyInstance;
                        if (el != null)
                        {
                            var vfs = new VerticalFrameSegment(el.GetLocationCurveCurve(), 0, FrameSide.Left);
                            // A fresh manager holds just this element, so the stop stays linked to
                            // it.
                            vfs.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(new FramingBeam(el, ""));
                            Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(vfs, null, null));
                        }
                    }
                }
                catch
                {
                }
            }

            // The mode is saved because the opening loop can overwrite it.
            var tmpApplyBridging = applyBridging;

            // One try covers the whole opening loop, so a failure ends the loop for all later
            // openings.
            try
            {
                // The invalid allowed box is added here as well as in AddOpeningHorizontals. When
                // both run, a frame without openings gets two such boxes.
                FixNoOpenings();

                // Join mode decides whether boxes and bounds are built per opening or once for all
                // openings after the loop.
                bool IsJoinOpeningsEnabled = _noggingInfo.Limits.IsJoinOpeningsEnabled();

                // Bounds collected here are used only when join mode is on.
                var allVerticalOpeningBounds = new List<VerticalOpeningNoggingBounds>();

                // A triangular opening sets the flag for itself only, so it is set back after each.
                var dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = _dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers;

                // Openings are taken in the frame's list order, which matters because the mode
                // carries over from one opening to the next.
                foreach (FrameOpening fOpening in _frame.FrameOpenings)
                {
                    // The mode is threaded through each opening, so one opening can switch later
                    // openings to Long. Line 994 restores it for the cripple and trimmer pass.
                    applyBridging = this.AddOpeningVerticalsKingOrTrimmer(applyBridging, fOpening, out List<VerticalOpeningNoggingBounds> verticalBounds);
                    // The value is restored right after each call, so the box step below and the
                    // next opening see the caller's value.
                    _dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers;

                    // Without join mode, each opening gets its own boxes and bounds right away.
                    // With join mode, the bounds are collected and handled once after the loop.
                    if (!IsJoinOpeningsEnabled)
                    {
                        // This call also adds the middle gap boxes and, when there are no
                        // openings, nothing at all, since the loop is not entered.
                        AddBoxesFromOpeningForPlacementLimits(fOpening);

                        if (verticalBounds != null)
                        {
                            foreach (var item in verticalBounds)
                            {
                                if (item?.Left != null)
                                {
                                    Outer.VerticalsAndOpenings.Add(item.Left);
                                }

                                if (item?.Right != null)
                                {
                                    Outer.VerticalsAndOpenings.Add(item.Right);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (verticalBounds != null)
                        {
                            // The bounds wait for the joined pass after the loop, where they are
                            // merged before being added.
                            allVerticalOpeningBounds.AddRange(verticalBounds);
                        }
                    }
                }

                if (IsJoinOpeningsEnabled)
                {
                    // In join mode the collected bounds and all boxes are added here in one pass.
                    AddBoxesFromOpeningForPlacementLimitsJoinOpenings(allVerticalOpeningBounds);
                }
            }
            catch
            {
            }

            // Cripples and trimmers are added only when the caller's original mode was Short,
            // whatever the loop switched to.
            applyBridging = tmpApplyBridging;
            // The cripple and trimmer pass below runs only for the caller's Short mode.
            if (applyBridging == NoggingBridgingMode.Short)
            {
                #region Cripple

                try
                {
                    foreach (FrameOpening fOpening in _frame.FrameOpenings)
                    {
                        // The opening's own UID is attached to every cripple and trimmer segment
                        // it adds.
                        string openingUid = fOpening.OpeningInfo.OpeningUID;

                        try
                        {
                            // The null-conditional operator skips a missing manager. A null
                            // segment list would throw, and the try then drops only the bottom
                            // cripples of this opening.
                            fOpening.BottomCrippleStudsManager
                                ?.GetAllSegments().ForEach(x =>
                                    x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_BOTTOM_CRIPPLE_TAG, openingUid));

                            // Joined openings also add their members' bottom cripples, with the
                            // join's UID passed as an extra argument.
                            if (fOpening.IsJoinedOpening())
                            {
                                fOpening.JoinedOpening.GetAllBottomCrippleSegments().ForEach(x =>
                                         x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_BOTTOM_CRIPPLE_TAG, openingUid, fOpening.JoinedOpening?.OpeningUid));
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            // allowDiagonalCriples is passed only for top cripples, since diagonal
                            // cripples are handled there.
                            fOpening.TopCrippleStudsManager
                                ?.GetAllSegments().ForEach(x =>
                                        x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_TOP_CRIPPLE_TAG, openingUid, null, this.allowDiagonalCriples));

                            // HeaderFrame and SillFrame are not null-checked. If either is null,
                            // the try ends early and the sill cripple ridges and joined top
                            // cripples are skipped.
                            fOpening.HeaderFrame.TopCripleRidges?.CrippleRidges.ForEach(x =>
                                    x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_TOP_CRIPPLE_TAG, openingUid, null, this.allowDiagonalCriples));

                            fOpening.SillFrame.TopCripleRidges?.CrippleRidges.ForEach(x =>
                                    x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_TOP_CRIPPLE_TAG, openingUid, null, this.allowDiagonalCriples));

                            if (fOpening.IsJoinedOpening())
                            {
                                // The joined top cripples get both the opening's UID and the
                                // join's UID.
                                fOpening.JoinedOpening.GetAllTopCrippleSegments().ForEach(x =>
                                            x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_TOP_CRIPPLE_TAG, openingUid, fOpening.JoinedOpening?.OpeningUid, this.allowDiagonalCriples));
                            }
                        }
                        catch
                        {
                        }

                        #endregion Cripple

                        #region Trimmers

                        try
                        {
                            // Top trimmers are gated by HasTopTrimmers, while bottom trimmers rely
                            // only on the null-conditional operator.
                            if (fOpening.HasTopTrimmers())
                            {
                                // HasTopTrimmers guards this call, so a missing top trimmer
                                // manager is not read.
                                fOpening.TopTrimmerStudsManager.GetAllSegments().ForEach(x =>
                                        x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_TOP_TRIMMER_TAG, openingUid));
                            }

                            if (fOpening.IsJoinedOpening())
                            {
                                fOpening.JoinedOpening.GetAllTopTrimmerSegments().ForEach(x =>
                                        x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_TOP_TRIMMER_TAG, openingUid, fOpening.JoinedOpening?.OpeningUid));
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Bottom trimmers are added with their own tag, so later steps can
                            // tell them from top trimmers.
                            fOpening.BottomTrimmerStudsManager?.GetAllSegments().ForEach(x =>
                                    x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_BOTTOM_TRIMMER_TAG, openingUid));

                            if (fOpening.IsJoinedOpening())
                            {
                                // Joined bottom trimmers carry the join's UID, as the joined
                                // cripples do.
                                fOpening.JoinedOpening.GetAllBottomTrimmerSegments().ForEach(x =>
                                        x.AddSeparateSegments(Outer.VerticalsAndOpenings, this._doc, this._frameStartToEndDir, GLOBAL_PARAMETERS.TMP_BOTTOM_TRIMMER_TAG, openingUid, fOpening.JoinedOpening?.OpeningUid));
                            }
                        }
                        catch
                        {
                        }

                        #endregion Trimmers
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds a pair of virtual left and right boundary segments for one opening, clipped to
        /// the plates and tagged as king and trimmer. The pair is returned in verticalBounds. It
        /// also adds cripple protection boxes, and returns the bridging mode the caller uses for
        /// the next opening.
        /// </summary>
        private NoggingBridgingMode AddOpeningVerticalsKingOrTrimmer(NoggingBridgingMode applyBridging, FrameOpening fOpening, out List<VerticalOpeningNoggingBounds> verticalBounds)
        {
            // The list is created first, so the caller gets an empty list rather than null, even
            // after an exception.
            verticalBounds = new List<VerticalOpeningNoggingBounds>();

            try
            {
                // The mode is saved before any change, so the internal-connection choice reflects
                // the caller's mode.
                var tmpApplyBridging = applyBridging;

                // Connecting to the internal trimmer or king applies only in Long mode with the
                // tool setting on. In Short mode this is always false, so the outer-offset
                // branches are taken.
                bool connectToInternalTrimmerOrKingStud = this._frame.CommonWallFrameInfo.ToolsSettings.ConnectLongNoggingToInternalOpeningElement && tmpApplyBridging == NoggingBridgingMode.Long;

                // Joined openings are handled member by member in their own method.
                if (fOpening.IsJoinedOpening())
                {
                    // Joined openings return the incoming mode unchanged. Unlike single openings,
                    // they never switch the caller to Long.
                    this.AddOpeningVerticalsKingOrTrimmerJoinedOpening(applyBridging, fOpening, connectToInternalTrimmerOrKingStud, out verticalBounds);
                    return applyBridging;
                }

                // The studs are read before the mode and limit rules below may clear these flags.
                var hasKingStud = fOpening.HasKingBeams();
                var hasTrimmers = fOpening.HasTrimmers();

                if (_dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers == false)
                {
                    // A triangular profile sets the field for this opening; the opening loop in
                    // AddOpeningVerticals sets it back before the next opening.
                    _dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = fOpening?.OpeningInfo?.ProfileOfOpening?.IsTriangle() == true;
                }

                // The local copy can be forced on below without touching the field.
                var dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = _dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers;

                // With Long bridging, existing king studs and trimmers are ignored. The opening
                // then always gets the virtual left/right segment path below, unless OpeningInfo
                // is null.
                if (applyBridging == NoggingBridgingMode.Long)
                {
                    hasKingStud = false;
                    hasTrimmers = false;
                }

                // Any placement limit other than RemoveAtOpenings also takes the virtual-segment
                // path and reports Long back to the caller. Only RemoveAtOpenings keeps the
                // original king/trimmer presence.
                if (this._noggingInfo.Limits.PlacementLimits != NoggingPlacementLimits.RemoveAtOpenings)
                {
                    hasKingStud = false;
                    hasTrimmers = false;
                    // For example, with the OnlyOpenings limit and Short mode, the opening takes
                    // the virtual path and the caller's next opening starts in Long.
                    applyBridging = NoggingBridgingMode.Long;
                }
                else
                {
                    // Under RemoveAtOpenings with Short bridging, the opening is treated as Long
                    // and the local flag is forced on. The returned mode is then Long, so the
                    // caller's next opening sees Long until AddOpeningVerticals restores the value
                    // at line 994.
                    if (applyBridging == NoggingBridgingMode.Short)
                    {
                        dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = true;
                        applyBridging = NoggingBridgingMode.Long;
                    }
                }

                // True only when nogging may go at or around openings and virtual segments are not
                // suppressed. It selects the outer king or trimmer offsets below instead of the
                // inner ones.
                bool addOnlyOnTopOfOpenings = this._noggingInfo.Limits.PlacementLimits != NoggingPlacementLimits.RemoveAtOpenings && !dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers;

                #region Long Placement Limits + Virtual Segment To Be Added

                // OpeningInfo is required because every boundary line below is derived from it.
                // When the opening has studs and suppression is off, no bounds are added and
                // verticalBounds stays empty.
                if ((fOpening.OpeningInfo != null) && (!hasKingStud && !hasTrimmers || dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers))
                {
                    // The opening's plain side lines are the starting point. Every offset below
                    // moves them outward.
                    var leftCurve = fOpening.OpeningInfo.GetLeftLine(_frame.CommonWallFrameInfo.FrameV);
                    var rightCurve = fOpening.OpeningInfo.GetRightLine(_frame.CommonWallFrameInfo.FrameV);

                    // Holds the trimmer width that the top-trimmer branch uses to move the top
                    // points.
                    double widthOfTrimmer = 0;
                    // The frame's up direction, used for every 50 lift at the top.
                    XYZ topDir = _frameManager.DatumPlane.BottomToTop;

                    bool isOnDiagonalTop = false;

                    #region Trimmer or King Width - 50mm

                    // TRIMMER OR KING WIDTH AND CUTTING LINES LENGHTHEN +50mm
                    if (applyBridging == NoggingBridgingMode.Long)
                    {
                        // Without trimmers the king step always runs. With trimmers it runs only
                        // in outer mode.
                        bool neededOffset = true;

                        if (fOpening.HasTrimmers())
                        {
                            // With trimmers present, the king offset below is applied only when
                            // the outer side is wanted. When connecting to the inner trimmer, the
                            // line stays at the trimmer centre.
                            neededOffset = (addOnlyOnTopOfOpenings || !connectToInternalTrimmerOrKingStud);

                            // The widths of the trimmers nearest the opening, giving the default
                            // half-width offsets.
                            double widthLeft = fOpening.GetMostInsideTrimmerElementsWidth(FrameSide.Left);
                            double widthRight = fOpening.GetMostInsideTrimmerElementsWidth(FrameSide.Right);

                            // By default the line moves half a trimmer width outward, onto the
                            // centre of the innermost trimmer. For example, a width of 45 gives an
                            // offset of 22.5 on each side.
                            double offsetLeft = widthLeft / 2;
                            double offsetRight = widthRight / 2;

                            // When the outer side is wanted, the full trimmer pack offset is used
                            // instead. Where no king follows, half of the outermost trimmer is
                            // taken back, so the line lands on that trimmer's centre. For example,
                            // a pack offset of 90 and an outer width of 45 give 67.5.
                            if ((addOnlyOnTopOfOpenings && fOpening.HasKingBeams()) || !connectToInternalTrimmerOrKingStud)
                            {
                                // The trimmer manager's full offset width replaces the half-width
                                // default in outer mode.
                                offsetLeft = fOpening.TrimmerStudsManager.GetOffsetWidth(FrameSide.Left);
                                offsetRight = fOpening.TrimmerStudsManager.GetOffsetWidth(FrameSide.Right);

                                // With no king on that side, half the outermost trimmer is taken
                                // back so the line lands on its centre.
                                if (!fOpening.HasKingBeams(FrameSide.Left))
                                {
                                    widthLeft = fOpening.GetMostOutsideTrimmerElementsWidth(FrameSide.Left);
                                    offsetLeft -= widthLeft / 2;
                                }
                                if (!fOpening.HasKingBeams(FrameSide.Right))
                                {
                                    widthRight = fOpening.GetMostOutsideTrimmerElementsWidth(FrameSide.Right);
                                    offsetRight -= widthRight / 2;
                                }
                            }

                            // Only the left width is kept here. The right width is used just for
                            // the right offset.
                            widthOfTrimmer = widthLeft;

                            // The left line moves against the start-to-end direction and the right
                            // line moves along it, so both move away from the opening.
                            leftCurve = leftCurve.MoveLine(-_frameStartToEndDir * offsetLeft);
                            // After this move both lines lie on the chosen trimmer position.
                            rightCurve = rightCurve.MoveLine(_frameStartToEndDir * offsetRight);

                            // This guard repeats throughout the file. The top is extended by 50
                            // only when the current cripple kind (diagonal or vertical) may not be
                            // crossed by nogging, so the boundary reaches past the header into the
                            // cripple zone.
                            if (fOpening.TopCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                || !(fOpening.TopCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds)
                            {
                                leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0), leftCurve.GetEndPoint(1) + topDir * 50);
                                rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0), rightCurve.GetEndPoint(1) + topDir * 50);

                                isOnDiagonalTop = true;
                            }

                        }

                        if (neededOffset)
                        {
                            // Kings are preferred to top trimmers for the second offset.
                            if (fOpening.HasKingBeams())
                            {
                                // Both calls write the same out variable, so widthOfTrimmer ends
                                // up holding the right-side value.
                                double leftWidth = fOpening.GetKingPassTrough(_doc, FrameSide.Left, out widthOfTrimmer, connectToInternalTrimmerOrKingStud, _frame);
                                double rightWidth = fOpening.GetKingPassTrough(_doc, FrameSide.Right, out widthOfTrimmer, connectToInternalTrimmerOrKingStud, _frame);

                                leftCurve = leftCurve.MoveLine(-_frameStartToEndDir * leftWidth);
                                rightCurve = rightCurve.MoveLine(_frameStartToEndDir * rightWidth);

                                if (fOpening.TopCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                    || !(fOpening.TopCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds)
                                {
                                    leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0), leftCurve.GetEndPoint(1) + topDir * 50);
                                    rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0), rightCurve.GetEndPoint(1) + topDir * 50);
                                    isOnDiagonalTop = true;
                                }
                            }
                            else if (fOpening.HasTopTrimmers())
                            {
                                // Top trimmers are used only when the cripples may not be crossed.
                                // Otherwise the lines keep their position.
                                if (fOpening.TopCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                        || !(fOpening.TopCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds)
                                {
                                    // Without kings, the top trimmers define the edge. The bottom
                                    // point moves inward by half the first trimmer plus its
                                    // spacing, and the top point moves by half the trimmer width
                                    // and is lifted by 50.
                                    CustomTopBottomTrimmerStudManager studManager = new CustomTopBottomTrimmerStudManager(fOpening.TopTrimmerStudsManager, fOpening.OpeningSettings.CustomTopTrimmerType, _doc, this._frame);

                                    // For example, a first trimmer 45 wide with a spacing of 10
                                    // moves the bottom point 32.5 toward the opening and the top
                                    // point 22.5, before the 50 lift.
                                    widthOfTrimmer = studManager.GetFirstItemDimension(FrameSide.Left);
                                    leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0) + _frameStartToEndDir * ((studManager.GetFirstItemDimension(FrameSide.Left) / 2) + studManager.GetFirstItemSpacing(FrameSide.Left)), leftCurve.GetEndPoint(1) + _frameStartToEndDir * widthOfTrimmer / 2 + topDir * 50);
                                    rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0) - _frameStartToEndDir * ((studManager.GetFirstItemDimension(FrameSide.Right) / 2) + studManager.GetFirstItemSpacing(FrameSide.Right)), rightCurve.GetEndPoint(1) - _frameStartToEndDir * widthOfTrimmer / 2 + topDir * 50);

                                    isOnDiagonalTop = true;
                                }
                            }
                        }
                    }

                    #endregion Trimmer or King Width - 50mm

                    #region Header and Sill

                    // These wrap the opening's header and sill so their heights and directions can
                    // be read the same way for single and joined openings.
                    var header = new SharedSegmentAndHeader(fOpening, _doc, _frame);
                    var sill = new SharedSegmentAndSill(fOpening, _doc, _frame);

                    // The vertical reach is the opening offset plus the header or sill height,
                    // measured along each member's own vector.
                    var topOffset = fOpening.GetTopOffset(true) + header.GetHeaderHeight(false);
                    var bottomOffset = fOpening.GetBottomOffset(true) + sill.GetSillHeight(null, false);

                    var headerVec = header.Header.GetVectorOfSingleHeaderSegment(_frame.CommonWallFrameInfo.FrameV.Normal);
                    var sillVec = sill.Sill.GetVectorOfSingleSillSegment(_frame.CommonWallFrameInfo.FrameV.Normal);

                    // For a sloped header the height is measured along its vector, so it is
                    // converted into a distance along the frame's up direction. A null vector
                    // keeps the raw value.
                    if (headerVec != null)
                    {
                        // Without this step a sloped header would lift the top point by its full
                        // length along the slope instead of the frame's vertical.
                        topOffset = topOffset.ConvertDistanceInSrcVectorToDistanceInDestVector(headerVec, topDir);
                    }

                    if (sillVec != null)
                    {
                        bottomOffset = bottomOffset.ConvertDistanceInSrcVectorToDistanceInDestVector(sillVec, topDir.Negate());
                    }

                    // The end points are moved separately: the bottom by the sill reach and the
                    // top by the header reach.
                    var left0 = leftCurve.GetEndPoint(0);
                    var left1 = leftCurve.GetEndPoint(1);

                    // The bottom points move down and the top points move up. This makes each
                    // boundary span the sill and header as well as the opening itself.
                    left0 = left0 - _frameManager.DatumPlane.BottomToTop * bottomOffset;
                    // For example, a top offset of 20 and a header height of 200 lift the top
                    // point 220 when the header is level.
                    left1 = left1 + _frameManager.DatumPlane.BottomToTop * topOffset;

                    var right0 = rightCurve.GetEndPoint(0);
                    var right1 = rightCurve.GetEndPoint(1);

                    // The right line gets the same bottom and top reach as the left, taken from
                    // the same single header and sill.
                    right0 = right0 - _frameManager.DatumPlane.BottomToTop * bottomOffset;
                    right1 = right1 + _frameManager.DatumPlane.BottomToTop * topOffset;

                    leftCurve = LineUtils.NewLineBound(left0, left1);
                    rightCurve = LineUtils.NewLineBound(right0, right1);

                    // The cripple box is built only when the cripple kind above the opening may
                    // not be crossed.
                    if (fOpening.TopCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                        || !(fOpening.TopCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds)
                    {
                        // The box uses fixed global axes (-Y normal, +X along) rather than the
                        // frame's own axes, unlike the opening boxes at line 418.
                        var box = new OrientedXYZBox(leftCurve.GetEndPoint(0), leftCurve.GetEndPoint(1),
                                rightCurve.GetEndPoint(0), rightCurve.GetEndPoint(1), new XYZ(0, -1, 0), new XYZ(1, 0, 0), false);

                        // The box spans the stretched boundaries, from below the sill to above the
                        // header.
                        ProtectionBoxesCripples.Add(box);

                        // When the virtual segment is suppressed, the same cripple box also blocks
                        // nogging through the opening.
                        if (dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers == true)
                        {
                            // This adds the same box object to both lists.
                            ProtectionBoxesOpenings.Add(box);
                        }
                    }

                    #endregion Header and Sill

                    #region Add to model for placement

                    // Lengthening by 50 at both ends makes sure the lines cross the plates, so the
                    // trimming step below finds intersections. Under RemoveAtOpenings the lines
                    // keep their exact span.
                    if (this._noggingInfo.Limits.PlacementLimits != NoggingPlacementLimits.RemoveAtOpenings)
                    {
                        leftCurve = leftCurve.LengthenLine(50, 50);
                        rightCurve = rightCurve.LengthenLine(50, 50);
                    }

                    // Each line is clipped to the first bottom and top plate it crosses. The flags
                    // record which ends were clipped so the cut lines can be lengthened to match.
                    var extendedInfo = TryToLethneTheeseToTopBottom(ref leftCurve, ref rightCurve);

                    // The left segment is created on the Left side and the right one on the Right
                    // side, unlike the stops elsewhere, which all use Left.
                    VerticalFrameSegment leftFrameSegment = new VerticalFrameSegment(leftCurve, 0, FrameSide.Left);
                    VerticalFrameSegment rightFrameSegment = new VerticalFrameSegment(rightCurve, 0, FrameSide.Right);
                    // An empty FramingBeam is added so the segment counts as having a beam, even
                    // before real managers are assigned below.
                    leftFrameSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Add(new FramingBeam());
                    rightFrameSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Add(new FramingBeam());

                    // The final segment curve is the boundary pushed outward by the opening's side
                    // offset, along the datum plane.
                    Line cutLineLeft = this._frameManager.DatumPlane.GetCurvePushedAlongsideCurve(leftFrameSegment.ProfileCurve.GetCurve(), this._frameStartToEndDir.Negate(), fOpening.OpeningInfo.OffsetInfo.LeftOffset) as Line;
                    Line cutLineRight = this._frameManager.DatumPlane.GetCurvePushedAlongsideCurve(rightFrameSegment.ProfileCurve.GetCurve(), this._frameStartToEndDir, fOpening.OpeningInfo.OffsetInfo.RightOffset) as Line;

                    // The cut lines are lengthened only at ends the boundary was clipped at, so
                    // they also reach the plates and can be trimmed the same way.
                    if (extendedInfo.LeftTopExtended || extendedInfo.LeftBottomExtended)
                    {
                        // For example, if only the bottom end was clipped, the cut line gets 50 at
                        // its start and 0 at its end.
                        cutLineLeft = cutLineLeft.LengthenLine(extendedInfo.LeftBottomExtended ? 50 : 0, extendedInfo.LeftTopExtended ? 50 : 0);
                    }

                    if (extendedInfo.RightTopExtended || extendedInfo.RightBottomExtended)
                    {
                        cutLineRight = cutLineRight.LengthenLine(extendedInfo.RightBottomExtended ? 50 : 0, extendedInfo.RightTopExtended ? 50 : 0);
                    }

                    // The flags from this second clip are not needed, since the segment curves are
                    // final after it.
                    TryToLethneTheeseToTopBottom(ref cutLineLeft, ref cutLineRight);

                    // The geometry comes from the cut line. The tags and beam managers below stay
                    // on the same segment objects.
                    leftFrameSegment.ProfileCurve.SetCurve(cutLineLeft);
                    rightFrameSegment.ProfileCurve.SetCurve(cutLineRight);

                    // Virtual boundaries carry both the king and trimmer tags so either kind of
                    // lookup matches them.
                    leftFrameSegment.TMP_TAG = GLOBAL_PARAMETERS.TMP_KING_TAG;
                    rightFrameSegment.TMP_TAG = GLOBAL_PARAMETERS.TMP_KING_TAG;

                    leftFrameSegment.TMP_TAG2 = GLOBAL_PARAMETERS.TMP_TRIMMER_TAG;
                    rightFrameSegment.TMP_TAG2 = GLOBAL_PARAMETERS.TMP_TRIMMER_TAG;

                    // This checks the field, not the local copy. When the local flag was forced to
                    // true at line 1129 but the field is still false, the bounds are still built
                    // and returned, even though the opening box was also added as protection.
                    if (_dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers == false)
                    {
                        try
                        {
                            // This mirrors the offset choice above. The outer mode binds the first
                            // king segment's beams; otherwise the trimmer beams are used, taking
                            // the last (outermost) or first (innermost) segment that has beams.
                            if ((addOnlyOnTopOfOpenings || !connectToInternalTrimmerOrKingStud) && fOpening.HasKingBeams())
                            {
                                // The first king segment on each side supplies the beams. An empty
                                // segment list throws and skips the tag below.
                                leftFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.KingStudsManager.LeftStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                                rightFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.KingStudsManager.RightStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                            }
                            else if (fOpening.HasTrimmers())
                            {
                                try
                                {
                                    if (!connectToInternalTrimmerOrKingStud)
                                    {
                                        // If no left or right segment has beams, LastOrDefault
                                        // returns null and the inner try stops the assignment,
                                        // leaving the placeholder manager.
                                        leftFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.TrimmerStudsManager.GetLeftSegments().Where(x => x.HasFramingBeams()).LastOrDefault().ProfileCurve.FramingBeamsMngr;
                                        rightFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.TrimmerStudsManager.GetRightSegments().Where(x => x.HasFramingBeams()).LastOrDefault().ProfileCurve.FramingBeamsMngr;
                                    }
                                    else
                                    {
                                        // In inner mode the first trimmer segment with beams is
                                        // taken, the one nearest the opening.
                                        leftFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.TrimmerStudsManager.GetLeftSegments().Where(x => x.HasFramingBeams()).FirstOrDefault().ProfileCurve.FramingBeamsMngr;
                                        rightFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.TrimmerStudsManager.GetRightSegments().Where(x => x.HasFramingBeams()).FirstOrDefault().ProfileCurve.FramingBeamsMngr;
                                    }
                                }
                                catch { }
                            }
                            else if (fOpening.HasKingBeams())
                            {
                                // Kings are used here only when there are no trimmers.
                                leftFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.KingStudsManager.LeftStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                                rightFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.KingStudsManager.RightStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                            }
                            else if (fOpening.HasTopTrimmers())
                            {
                                // Top trimmers are the last choice, used when there are neither
                                // trimmers nor kings.
                                leftFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.TopTrimmerStudsManager.LeftStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                                rightFrameSegment.ProfileCurve.FramingBeamsMngr = fOpening.TopTrimmerStudsManager.RightStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                            }


                            // The tag is set only if every assignment above succeeded. An
                            // exception skips it, but the bounds are still added.
                            leftFrameSegment.TMP_TAG3 = "DONT_USE_LC";
                            rightFrameSegment.TMP_TAG3 = "DONT_USE_LC";
                        }
                        catch
                        {
                        }

                        // The third tuple item stays null for single openings. Joined openings put
                        // the join's UID there.
                        var openingUid = fOpening.OpeningInfo.OpeningUID;

                        var fVMissBounds0 = new VerticalOpeningNoggingBounds
                        {
                            Left = new Tuple<VerticalFrameSegment, string, string>(leftFrameSegment, openingUid, null),
                            Right = new Tuple<VerticalFrameSegment, string, string>(rightFrameSegment, openingUid, null)
                        };

                        // One pair per opening. The caller adds it to Outer at once or keeps it
                        // for the joined pass.
                        verticalBounds.Add(fVMissBounds0);
                    }

                    #endregion Add to model for placement

                }

                #endregion Long Placement Limits + Virtual Segment To Be Added

            }
            catch { }

            // The returned mode may differ from the input, as described above. Any exception
            // returns the possibly already-changed value.
            return applyBridging;
        }

        /// <summary>
        /// Builds a virtual left and right boundary for each member of a joined opening. Each pair
        /// carries the join's UID as its third item. The join's cripple bands are added first, and
        /// middle gap boxes come through the trimmer lookup's callback. The caller's bridging mode
        /// is left as it was.
        /// </summary>
        private void AddOpeningVerticalsKingOrTrimmerJoinedOpening(NoggingBridgingMode applyBridging, FrameOpening frameOpening, bool connectToInternalTrimmerOrKingStud, out List<VerticalOpeningNoggingBounds> verticalBounds)
        {
            // The list is created before the try, so the caller gets an empty list after a
            // failure.
            verticalBounds = new List<VerticalOpeningNoggingBounds>();

            try
            {
                // A local copy is used, so forcing it for Long with All limits affects only this
                // joined opening. The checks at line 1549 still read the field.
                bool dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = this._dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers;

                // Long mode with the All limit suppresses the virtual pairs locally, so the
                // cripple bands also become opening protection.
                if (applyBridging == NoggingBridgingMode.Long && this._noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.All)
                {
                    dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers = true;
                }

                // Same rule as for single openings, using the local suppression value.
                bool addOnlyOnTopOfOpenings = this._noggingInfo.Limits.PlacementLimits != NoggingPlacementLimits.RemoveAtOpenings && !dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers;

                // The join holds the member openings, the shared sill and header pools, and the
                // cripple managers.
                var joined = frameOpening.JoinedOpening;

                // Bands are added once for the whole join, before any member is processed.
                AddDiagonalProtectionBoxes(joined, dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers);

                // The loop runs by index, because the trimmer lookup takes the member's position.
                for (int i = 0; i < joined.OpeningsInJoin.Count; i++)
                {
                    FrameOpening fOpening = joined.OpeningsInJoin[i];

                    if (fOpening.OpeningInfo != null)
                    {
                        var openingUid = fOpening.OpeningInfo.OpeningUID;

                        // The lookup gives this member's left and right trimmer and king managers,
                        // and calls the callback for its middle gap.
                        var trimmers = joined.GetLeftRightTrimmersOrKingsOfSingleOpening(i, (a, b) => this.AddMiddleProtectionBox(a, b), this._doc, _frame);

                        // These stud-based lines are overwritten at once by the opening's own
                        // lines. They still throw when a manager has no segments, which ends the
                        // whole joined loop through the outer catch.
                        var leftLine = trimmers.LeftTrimmerManager.LeftStuds.Segments.First().ProfileCurve.GetLine();
                        var rightLine = trimmers.RightTrimmerManager.LeftStuds.Segments.First().ProfileCurve.GetLine();

                        // Each member starts from its own plain side lines.
                        leftLine = fOpening.OpeningInfo.GetLeftLine(_frame.CommonWallFrameInfo.FrameV);
                        rightLine = fOpening.OpeningInfo.GetRightLine(_frame.CommonWallFrameInfo.FrameV);

                        // The frame's up direction, used for every lift and for the header and
                        // sill reach.
                        XYZ topDir = _frameManager.DatumPlane.BottomToTop;

                        // The main trimmer manager, when present, takes priority over the plain
                        // one for the offset.
                        if (trimmers.LeftMainTrimmerStudsManager != null)
                        {
                            // The left line is moved in place through ref, and the returned width
                            // is not used here.
                            this.AddOpeningVerticalsLeft(trimmers.LeftMainTrimmerStudsManager, trimmers.LeftKingManager,
                                  addOnlyOnTopOfOpenings, connectToInternalTrimmerOrKingStud, topDir, ref leftLine, fOpening.TopCrippleStudsManager);
                        }
                        else
                        {
                            this.AddOpeningVerticalsLeft(trimmers.LeftTrimmerManager, trimmers.LeftKingManager,
                                  addOnlyOnTopOfOpenings, connectToInternalTrimmerOrKingStud, topDir, ref leftLine, fOpening.TopCrippleStudsManager);
                        }

                        if (trimmers.RightMainTrimmerStudsManager != null)
                        {
                            this.AddOpeningVerticalsRight(trimmers.RightMainTrimmerStudsManager, trimmers.RightKingManager,
                            addOnlyOnTopOfOpenings, connectToInternalTrimmerOrKingStud, topDir, ref rightLine, fOpening.TopCrippleStudsManager);
                        }
                        else
                        {
                            // The right side follows the same rule as the left, moving along the
                            // start-to-end direction.
                            this.AddOpeningVerticalsRight(trimmers.RightTrimmerManager, trimmers.RightKingManager,
                            addOnlyOnTopOfOpenings, connectToInternalTrimmerOrKingStud, topDir, ref rightLine, fOpening.TopCrippleStudsManager);
                        }

                        // These points are then stretched down by the sill reach and up by the
                        // header reach.
                        var leftPoint0 = leftLine.GetEndPoint(0);
                        var leftPoint1 = leftLine.GetEndPoint(1);

                        // The first shared sill and header that contain this opening bound its
                        // left side, and the last ones bound its right side. First() throws when
                        // none match.
                        var leftSill = joined.SillPool.SharedSegments.FindAll(x => x.SharedSegment.SharedSegment.SharedBetween.Contains(openingUid)).First();
                        var leftHeader = joined.HeaderPool.SharedSegments.FindAll(x => x.SharedSegment.SharedSegment.SharedBetween.Contains(openingUid)).First();

                        // Each side uses the shared sill and header found for it, so the two sides
                        // of a member can differ in reach.
                        var bottomOffsetLeft = fOpening.GetBottomOffset(true) + leftSill.GetSillHeight(null, false);
                        var topOffsetLeft = fOpening.GetTopOffset(true) + leftHeader.GetHeaderHeight(false);

                        var leftHeaderVec = leftHeader.Header.GetVectorOfSingleHeaderSegment(_frame.CommonWallFrameInfo.FrameV.Normal);
                        var leftSillVec = leftSill.Sill.GetVectorOfSingleSillSegment(_frame.CommonWallFrameInfo.FrameV.Normal);

                        if (leftHeaderVec != null)
                        {
                            topOffsetLeft = topOffsetLeft.ConvertDistanceInSrcVectorToDistanceInDestVector(leftHeaderVec, topDir);
                        }

                        if (leftSillVec != null)
                        {
                            bottomOffsetLeft = bottomOffsetLeft.ConvertDistanceInSrcVectorToDistanceInDestVector(leftSillVec, topDir.Negate());
                        }

                        // For example, a bottom offset of 30 plus a sill height of 45, on a level
                        // sill, moves the left bottom point 75 down.
                        leftPoint0 = leftPoint0 - topDir * bottomOffsetLeft;
                        leftPoint1 = leftPoint1 + topDir * topOffsetLeft;

                        var rightPoint0 = rightLine.GetEndPoint(0);
                        var rightPoint1 = rightLine.GetEndPoint(1);

                        // The last shared sill and header containing this member bound its right
                        // side.
                        var rightSill = joined.SillPool.SharedSegments.FindAll(x => x.SharedSegment.SharedSegment.SharedBetween.Contains(openingUid)).Last();
                        var rightHeader = joined.HeaderPool.SharedSegments.FindAll(x => x.SharedSegment.SharedSegment.SharedBetween.Contains(openingUid)).Last();

                        var bottomOffsetRight = fOpening.GetBottomOffset(true) + rightSill.GetSillHeight(null, false);
                        var topOffsetRight = fOpening.GetTopOffset(true) + rightHeader.GetHeaderHeight(false);

                        var rightHeaderVec = rightHeader.Header.GetVectorOfSingleHeaderSegment(_frame.CommonWallFrameInfo.FrameV.Normal);
                        var rightSillVec = rightSill.Sill.GetVectorOfSingleSillSegment(_frame.CommonWallFrameInfo.FrameV.Normal);

                        if (rightHeaderVec != null)
                        {
                            topOffsetRight = topOffsetRight.ConvertDistanceInSrcVectorToDistanceInDestVector(rightHeaderVec, topDir);
                        }

                        if (rightSillVec != null)
                        {
                            bottomOffsetRight = bottomOffsetRight.ConvertDistanceInSrcVectorToDistanceInDestVector(rightSillVec, topDir.Negate());
                        }

                        rightPoint0 = rightPoint0 - topDir * bottomOffsetRight;
                        rightPoint1 = rightPoint1 + topDir * topOffsetRight;

                        // Both stretched lines are rebuilt before lengthening and clipping.
                        leftLine = LineUtils.NewLineBound(leftPoint0, leftPoint1);
                        rightLine = LineUtils.NewLineBound(rightPoint0, rightPoint1);

                        // Only sides with a king manager are lengthened. A side without one keeps
                        // its span, so clipping at line 1518 may not find a plate.
                        if (_noggingInfo.Limits.PlacementLimits != NoggingPlacementLimits.RemoveAtOpenings)
                        {
                            // The 50 lengthening at both ends lets the lines cross the plates so
                            // clipping can find them.
                            if (trimmers.LeftKingManager != null)
                            {
                                leftLine = leftLine.LengthenLine(50, 50);
                            }
                            if (trimmers.RightKingManager != null)
                            {
                                rightLine = rightLine.LengthenLine(50, 50);
                            }
                        }

                        // The flags say which ends were clipped, so the cut lines below are
                        // lengthened at the same ends.
                        var extendedInfo = TryToLethneTheeseToTopBottom(ref leftLine, ref rightLine);

                        VerticalFrameSegment leftFrameSegment = new VerticalFrameSegment(leftLine, 0, FrameSide.Left);
                        VerticalFrameSegment rightFrameSegment = new VerticalFrameSegment(rightLine, 0, FrameSide.Right);
                        leftFrameSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Add(new FramingBeam());
                        rightFrameSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Add(new FramingBeam());

                        // As for single openings, the boundary is pushed outward by the member's
                        // own side offsets.
                        Line cutLineLeft = this._frameManager.DatumPlane.GetCurvePushedAlongsideCurve(leftFrameSegment.ProfileCurve.GetCurve(), this._frameStartToEndDir.Negate(), fOpening.OpeningInfo.OffsetInfo.LeftOffset) as Line;
                        Line cutLineRight = this._frameManager.DatumPlane.GetCurvePushedAlongsideCurve(rightFrameSegment.ProfileCurve.GetCurve(), this._frameStartToEndDir, fOpening.OpeningInfo.OffsetInfo.RightOffset) as Line;

                        if (extendedInfo.LeftTopExtended || extendedInfo.LeftBottomExtended)
                        {
                            cutLineLeft = cutLineLeft.LengthenLine(extendedInfo.LeftBottomExtended ? 50 : 0, extendedInfo.LeftTopExtended ? 50 : 0);
                        }

                        if (extendedInfo.RightTopExtended || extendedInfo.RightBottomExtended)
                        {
                            cutLineRight = cutLineRight.LengthenLine(extendedInfo.RightBottomExtended ? 50 : 0, extendedInfo.RightTopExtended ? 50 : 0);
                        }

                        // A second clip trims the pushed cut lines to the plates.
                        TryToLethneTheeseToTopBottom(ref cutLineLeft, ref cutLineRight);

                        leftFrameSegment.ProfileCurve.SetCurve(cutLineLeft);
                        rightFrameSegment.ProfileCurve.SetCurve(cutLineRight);

                        leftFrameSegment.TMP_TAG = GLOBAL_PARAMETERS.TMP_KING_TAG;
                        rightFrameSegment.TMP_TAG = GLOBAL_PARAMETERS.TMP_KING_TAG;

                        leftFrameSegment.TMP_TAG2 = GLOBAL_PARAMETERS.TMP_TRIMMER_TAG;
                        rightFrameSegment.TMP_TAG2 = GLOBAL_PARAMETERS.TMP_TRIMMER_TAG;

                        // The field, not the local copy, decides whether the pair is kept, so
                        // forcing by Long mode with All still adds the pair.
                        if (_dontAddVirtualSegmentWhenOpeningHasNoKingOrTrimmers == false)
                        {
                            try
                            {
                                // In outer mode a left king with items supplies the beams, as for
                                // single openings.
                                if ((addOnlyOnTopOfOpenings || !connectToInternalTrimmerOrKingStud) && trimmers.LeftKingManager != null && trimmers.LeftKingManager.HasCount())
                                {
                                    leftFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.LeftKingManager.KingStudManager.LeftStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                                }
                                else if (trimmers.LeftTrimmerManager.HasTrimmers())
                                {
                                    if (!connectToInternalTrimmerOrKingStud)
                                    {
                                        // In outer mode the last left trimmer segment with beams
                                        // is used.
                                        leftFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.LeftTrimmerManager.GetLeftSegments().Where(x => x.HasFramingBeams()).LastOrDefault().ProfileCurve.FramingBeamsMngr;
                                    }
                                    else
                                    {
                                        leftFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.LeftTrimmerManager.GetLeftSegments().Where(x => x.HasFramingBeams()).FirstOrDefault().ProfileCurve.FramingBeamsMngr;
                                    }
                                }
                                else if (trimmers.LeftKingManager != null && trimmers.LeftKingManager.HasCount())
                                {
                                    // Kings are used here only when the trimmer manager has no
                                    // trimmers.
                                    leftFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.LeftKingManager.KingStudManager.LeftStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                                }

                                if ((addOnlyOnTopOfOpenings || !connectToInternalTrimmerOrKingStud) && trimmers.RightKingManager != null && trimmers.RightKingManager.HasCount())
                                {
                                    // The right king also reads LeftStuds. The right side takes
                                    // its beams from the same stud list property as the left.
                                    rightFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.RightKingManager.KingStudManager.LeftStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                                }
                                else if (trimmers.RightTrimmerManager.HasTrimmers())
                                {
                                    try
                                    {
                                        if (!connectToInternalTrimmerOrKingStud)
                                        {
                                            // Right trimmers are read from GetLeftSegments as
                                            // well, matching the pattern used for the right king.
                                            rightFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.RightTrimmerManager.GetLeftSegments().Where(x => x.HasFramingBeams()).LastOrDefault().ProfileCurve.FramingBeamsMngr;
                                        }
                                        else
                                        {
                                            rightFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.RightTrimmerManager.GetLeftSegments().Where(x => x.HasFramingBeams()).FirstOrDefault().ProfileCurve.FramingBeamsMngr;
                                        }
                                    }
                                    catch { }
                                }
                                else if (trimmers.RightKingManager != null && trimmers.RightKingManager.HasCount())
                                {
                                    rightFrameSegment.ProfileCurve.FramingBeamsMngr = trimmers.RightKingManager.KingStudManager.LeftStuds.Segments[0].ProfileCurve.FramingBeamsMngr;
                                }

                                // The tag is set only when every beam assignment above went
                                // through.
                                leftFrameSegment.TMP_TAG3 = "DONT_USE_LC";
                                rightFrameSegment.TMP_TAG3 = "DONT_USE_LC";
                            }
                            catch
                            {
                            }

                            // The third item records the joined opening's UID so later steps can
                            // group bounds by the join.
                            Tuple<VerticalFrameSegment, string, string> segmentLeft = new Tuple<VerticalFrameSegment, string, string>(leftFrameSegment, openingUid, joined.OpeningUid);
                            Tuple<VerticalFrameSegment, string, string> segmentRight = new Tuple<VerticalFrameSegment, string, string>(rightFrameSegment, openingUid, joined.OpeningUid);

                            var fVMissBounds0 = new VerticalOpeningNoggingBounds { Left = segmentLeft, Right = segmentRight };

                            // One pair per member opening. All pairs from the join go back to the
                            // caller together.
                            verticalBounds.Add(fVMissBounds0);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For every top cripple manager of the join whose cripple kind may not be crossed, adds a
        /// 50-high band box as cripple protection. When the flag is true, the band is also added as
        /// opening protection.
        /// </summary>
        private void AddDiagonalProtectionBoxes(JoinedFrameOpening joinedOpening, bool addOnlyDiagonalProtectionBox)
        {
            try
            {
                foreach (var item in joinedOpening.TopCrippleManagers)
                {
                    if (item.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                   || !(item.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds)
                    {
                        // FirstOrDefault on an empty manager gives null. The throw then ends the
                        // loop for all later managers.
                        Line line = item.GetAllSegments().FirstOrDefault().ProfileCurve.GetLine();

                        // The band starts at the start of the first cripple segment.
                        XYZ p0 = line.GetEndPoint(0);
                        // The box spans the cripple manager's length from the first segment's
                        // start, and is 50 high along the frame's up direction. It is a band just
                        // above that point.
                        XYZ p1 = p0 + this._frameStartToEndDir * item.Length;

                        // For example, a start point at the origin and a manager length of 1200
                        // give a band from 0 to 1200 along the frame and 0 to 50 upward.
                        OrientedXYZBox box = new OrientedXYZBox(p0, p1, p0 + _frameBottomToTopDirection * 50, p1 + _frameBottomToTopDirection * 50, new XYZ(0, -1, 0), new XYZ(1, 0, 0), false);
                        ProtectionBoxesCripples.Add(box);

                        if (addOnlyDiagonalProtectionBox)
                        {
                            ProtectionBoxesOpenings.Add(box);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called by the trimmer lookup of a joined opening. Adds nothing when the middle trimmer
        /// manager has no trimmers.
        /// </summary>
        private void AddMiddleProtectionBox(InBetweenTrimmers inBetweenTrimmers, JoinedFrameOpening jOpening)
        {
            try
            {
                if (inBetweenTrimmers.Middle.HasTrimmers())
                {
                    // The first left middle trimmer segment gives the line the box is built
                    // around.
                    var middleLine = inBetweenTrimmers.Middle.LeftStuds.Segments.First().ProfileCurve.GetLine();

                    // The default half-width is the middle trimmer's left width. A matching
                    // in-between entry replaces it with the gap width.
                    double offset = inBetweenTrimmers.Middle.GetWidthLeft();

                    try
                    {
                        // The in-between entry is matched by UID. No match keeps the trimmer
                        // width.
                        var sh = jOpening.InBetweens.InBetweens.Find(x => x.Uid == inBetweenTrimmers.Uid);
                        if (sh != null)
                        {
                            offset = sh.InBetween.GapWidth;
                        }
                    }
                    catch { }

                    // For example, an offset of 30 moves the bottom point 30 against the
                    // start-to-end direction and the top point 30 along it.
                    XYZ p1 = middleLine.GetEndPoint(0) + this._frameStartToEndDir.Negate() * offset;
                    XYZ p2 = middleLine.GetEndPoint(1) + this._frameStartToEndDir * offset;

                    // Passing the same two points twice gives a box with no height. It stands for
                    // the middle gap, stretched by the offset on each side.
                    var box = new OrientedXYZBox(p1, p2, p1, p2, new XYZ(0, -1, 0), new XYZ(1, 0, 0), false);

                    // This fixed UID marks the box as a joined-opening middle gap rather than a
                    // real opening.
                    box.OpeningUID = "--JoinedOpeningMiddleProtecttionBox--";

                    // Middle gap boxes go only to opening protection, never to cripple protection.
                    ProtectionBoxesOpenings.Add(box);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves a joined member's left boundary outward by trimmer and then king widths, changing
        /// the line in place through ref. Returns the last width read.
        /// </summary>
        private double AddOpeningVerticalsLeft(SingleTrimmerStudManager leftTrimmerManager, CustomJoinKingStudManager leftKingManager,
                                             bool addOnlyOnTopOfOpenings, bool connectToInternalTrimmerOrKingStud, XYZ topDir, ref Line leftCurve, CrippleStudManager topCrippleStudsManager)
        {
            double _widthOfTrimmer = 0;

            // Without trimmers the king step always runs. With trimmers it runs only in outer
            // mode.
            bool writtingIt = true;

            // When trimmers exist, the king step below runs only in outer mode. Inner mode stops
            // at the trimmer line.
            if (leftTrimmerManager.HasTrimmers())
            {
                writtingIt = addOnlyOnTopOfOpenings || !connectToInternalTrimmerOrKingStud;

                // Starts from the first trimmer's width, whose half reaches that trimmer's centre.
                _widthOfTrimmer = leftTrimmerManager.GetFirstItemDimension(FrameSide.Left);

                // The default offset is half the first trimmer width, which reaches its centre.
                // The outer mode uses the pack offset and, without a king, takes back half of the
                // last trimmer.
                double leftOffset = _widthOfTrimmer / 2;

                // For example, a pack offset of 90 with no king and a last trimmer 45 wide gives
                // 67.5. With a king the full 90 is kept.
                if ((addOnlyOnTopOfOpenings && leftKingManager != null && leftKingManager.HasCount()) || !connectToInternalTrimmerOrKingStud)
                {
                    leftOffset = leftTrimmerManager.GetOffsetWidth(FrameSide.Left);

                    if (leftKingManager == null || !leftKingManager.HasCount())
                    {
                        _widthOfTrimmer = leftTrimmerManager.GetLastItemDimension(FrameSide.Left);
                        leftOffset -= _widthOfTrimmer / 2;
                    }
                }

                // Both end points move by the same amount, so the line stays parallel to the
                // opening side.
                leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0) + this._frameStartToEndDir.Negate() * leftOffset, leftCurve.GetEndPoint(1) + this._frameStartToEndDir.Negate() * leftOffset);

                if ((topCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                    || !(topCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds))
                {
                    // The top lift keeps the boundary reaching into the cripple zone when those
                    // cripples may not be crossed.
                    leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0), leftCurve.GetEndPoint(1) + topDir * 50);
                }
            }

            if (writtingIt)
            {
                if (leftKingManager != null && leftKingManager.HasCount())
                {
                    // The king pass-through is added on top of the trimmer offset, and the out
                    // value replaces the returned width.
                    double leftWidth = FrameOpening.GetKingPassTrough(leftKingManager, FrameSide.Left, _doc, out _widthOfTrimmer, connectToInternalTrimmerOrKingStud);

                    // The king pass-through is added to the trimmer move, moving the line further
                    // out.
                    leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0) + this._frameStartToEndDir.Negate() * leftWidth, leftCurve.GetEndPoint(1) + this._frameStartToEndDir.Negate() * leftWidth);

                    if ((topCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                        || !(topCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds))
                    {
                        leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0), leftCurve.GetEndPoint(1) + topDir * 50);
                    }
                }
            }

            // Returns the king's width when kings ran, and otherwise the trimmer width, or 0 when
            // neither was present.
            return _widthOfTrimmer;
        }

        /// <summary>
        /// Moves a joined member's right boundary outward, in place through ref, and returns the
        /// last width read.
        /// </summary>
        private double AddOpeningVerticalsRight(SingleTrimmerStudManager rightTrimmerManager, CustomJoinKingStudManager rightKingManager,
                                             bool addOnlyOnTopOfOpenings, bool connectToInternalTrimmerOrKingStud, XYZ topDir, ref Line rightCurve, CrippleStudManager topCrippleStudsManager)
        {
            double _widthOfTrimmer = 0;

            bool writtingIt = true;

            // This mirrors AddOpeningVerticalsLeft, using right-side dimensions and moving along
            // the start-to-end direction.
            if (rightTrimmerManager.HasTrimmers())
            {
                // Same gate as on the left: with trimmers, the king step runs only in outer mode.
                writtingIt = addOnlyOnTopOfOpenings || !connectToInternalTrimmerOrKingStud;

                _widthOfTrimmer = rightTrimmerManager.GetFirstItemDimension(FrameSide.Right);

                double rightOffset = _widthOfTrimmer / 2;

                if ((addOnlyOnTopOfOpenings && rightKingManager != null && rightKingManager.HasCount()) || !connectToInternalTrimmerOrKingStud)
                {
                    // The right pack offset replaces the half-width default in outer mode.
                    rightOffset = rightTrimmerManager.GetOffsetWidth(FrameSide.Right);

                    if (rightKingManager == null || !rightKingManager.HasCount())
                    {
                        _widthOfTrimmer = rightTrimmerManager.GetLastItemDimension(FrameSide.Right);
                        rightOffset -= _widthOfTrimmer / 2;
                    }
                }

                // Both end points move along the start-to-end direction, away from the opening.
                rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0) + this._frameStartToEndDir * rightOffset, rightCurve.GetEndPoint(1) + this._frameStartToEndDir * rightOffset);

                if ((topCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                    || !(topCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds))
                {
                    rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0), rightCurve.GetEndPoint(1) + topDir * 50);
                }
            }

            if (writtingIt)
            {
                if (rightKingManager != null && rightKingManager.HasCount())
                {
                    // The right king pass-through is added on top of the trimmer move.
                    double rightWidth = FrameOpening.GetKingPassTrough(rightKingManager, FrameSide.Right, _doc, out _widthOfTrimmer, connectToInternalTrimmerOrKingStud);

                    rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0) + this._frameStartToEndDir * rightWidth, rightCurve.GetEndPoint(1) + this._frameStartToEndDir * rightWidth);

                    if ((topCrippleStudsManager.DiagonalPlacingCripple && !_noggingInfo.CrossDiagonalCrippleStuds
                                        || !(topCrippleStudsManager.DiagonalPlacingCripple) && !_noggingInfo.CrossVerticalCrippleStuds))
                    {
                        rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0), rightCurve.GetEndPoint(1) + topDir * 50);
                    }
                }
            }

            // The width returned follows the same rule as the left side.
            return _widthOfTrimmer;
        }

        /// <summary>
        /// Adds T-join centre members as vertical stops tagged as T-joins. A join with a layer gap
        /// but no beams gets two short virtual uprights instead.
        /// </summary>
        private void AddTJoin(NoggingBridgingMode applyBridging, XYZ startToEndDir)
        {
            // Frames without a T-join manager or list add nothing.
            if (_frame.TJoinsManger?.TJoins != null)
            {
                foreach (var item in _frame.TJoinsManger.TJoins)
                {
                    if (item?.CenterSegment != null)
                    {
                        // T-join beams go in when there is a layer gap or in Short mode. In Long
                        // mode, plain T-joins add nothing.
                        bool showBeamAlways = item.LayerGap != null || applyBridging == NoggingBridgingMode.Short;
                        // A layer gap always gives each beam its own manager, even when separate
                        // T-beams are off.
                        bool addSomeElement = this.ADD_SEPARATE_T_BEAMS || item.LayerGap != null;

                        if (showBeamAlways)
                        {
                            // All beams of the centre segment are read once per join.
                            var beams = item.CenterSegment.GetAllBeams(_doc);

                            // With a gap but no beams, two short virtual uprights are placed half
                            // the split offset to each side of the split plane. Each spans 50
                            // below and 50 above the plane origin. For example, an offset of 100
                            // puts them 50 either side.
                            if (beams.Count == 0 && item.LayerGap != null)
                            {
                                var center = item.LayerGap.SplitPlane.FramePlane.Origin;

                                var p0 = center + item.LayerGap.SplitPlane.FramePlane.Normal * item.LayerGap.SplitOffset / 2;
                                var p1 = center + item.LayerGap.SplitPlane.FramePlane.Normal.Negate() * item.LayerGap.SplitOffset / 2;

                                // Each upright is 100 long, 50 below and 50 above its point along
                                // the frame's up direction.
                                var line0 = LineUtils.NewLineBound(p0 + _frameBottomToTopDirection.Negate() * 50, p0 + _frameBottomToTopDirection * 50);
                                var line1 = LineUtils.NewLineBound(p1 + _frameBottomToTopDirection.Negate() * 50, p1 + _frameBottomToTopDirection * 50);

                                var seg0 = new VerticalFrameSegment(line0, 0, FrameSide.Left);
                                seg0.TMP_TAG = GLOBAL_PARAMETERS.TMP_TJOIN_TAG;

                                var seg1 = new VerticalFrameSegment(line1, 0, FrameSide.Right);
                                seg1.TMP_TAG = GLOBAL_PARAMETERS.TMP_TJOIN_TAG;

                                // Both uprights carry no opening UIDs.
                                this.Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(seg0, null, null));
                                this.Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(seg1, null, null));
                            }
                            else
                            {
                                // Null entries in the beam list are passed over.
                                foreach (var fi in beams)
                                {
                                    if (fi != null)
                                    {
                                        // Only beams facing along the frame's length are taken, so
                                        // members turned across the frame are skipped.
                                        if (fi.FacingOrientation.IsAlmostEqualTo(startToEndDir) || fi.FacingOrientation.IsAlmostEqualTo(startToEndDir.Negate()))
                                        {
                                            var v = new VerticalFrameSegment(fi.GetLocationCurveCurve(), 0, FrameSide.Left);
                                            v.TMP_TAG = GLOBAL_PARAMETERS.TMP_TJOIN_TAG;

                                            // Separate mode gives each beam its own manager;
                                            // otherwise all beams share the centre segment's
                                            // manager.
                                            if (addSomeElement)
                                            {
                                                // A fresh manager holds just this beam.
                                                v.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(new FramingBeam(fi, ""));
                                            }
                                            else
                                            {
                                                // Otherwise every beam of the join shares the centre
                                                // segment's manager.
                                                v.ProfileCurve.FramingBeamsMngr = item.CenterSegment.ProfileCurve.FramingBeamsMngr;
                                            }

                                            this.Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(v, null, null));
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
        /// Turns every T-join with a layer gap into an opening protection box. The gap box comes
        /// from SplitPlateUtilities.
        /// </summary>
        private void AddTJoinProtectionBoxes()
        {
            try
            {
                if (_frame.TJoinsManger != null &&
                    _frame.TJoinsManger.TJoins != null)
                {
                    // The frame host's normal and the start-to-end direction give the gap box its
                    // axes.
                    var normal = _frameManager.FrameHost.Fv.Normal;

                    var gaps = _frame.TJoinsManger.TJoins.FindAll(x => x.LayerGap != null);
                    foreach (var item in gaps)
                    {
                        // In the vertical-nogging path, each T-join gap becomes a protection box,
                        // so nogging is not placed across the gap.
                        this.ProtectionBoxesOpenings.Add(SplitPlateUtilities.GetGapBox(normal, _frameStartToEndDir, item.LayerGap));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// In Short mode collects every vertical stop: studs with beams, additional verticals,
        /// copied external elements, vertical blocks, optional support studs, top and bottom ridges
        /// and vertical noggings. Long mode adds none of them. The ridge loops have no try of their
        /// own, so a failure there is caught only by Init's try.
        /// </summary>
        private void FillVerticalStudsRidgesAndAdditionalVertical(NoggingBridgingMode applyBridging)
        {
            if (applyBridging == NoggingBridgingMode.Short)
            {
                try
                {
                    // Only stud segments that have beams are added.
                    foreach (var item in _frame.GetStudSegments(true))
                    {
                        var fbList = item.GetAllBeams(_doc);
                        if (fbList != null && fbList.Count > 0)
                        {
                            // The tag is written on the frame's own segment, since the segment
                            // itself is added rather than a new wrapper.
                            item.TMP_TAG2 = StudType.VerticalStud.ToString();
                            Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(item, null, null));
                        }
                    }
                }
                catch { }

                try
                {
                    if (this._frame.AdditionalElementsManager?.Vertical != null)
                    {
                        foreach (var item in _frame.AdditionalElementsManager.Vertical)
                        {
                            // All beams of the element are read once, then bound to its block
                            // items.
                            var additionals = item.CreatedSegment.GetAllBeams(_doc);
                            // The beams are bound to block items by index. Items marked Rotate90
                            // are left out because they do not run vertically.
                            var dictBinder = additionals.BindBeamsToCustomJoinItems(item.Settings.Block);

                            foreach (var ba in dictBinder)
                            {
                                if (ba.Value.Rotate90 != true)
                                {
                                    try
                                    {
                                        // The bound index picks the beam, and a bad index skips
                                        // only that beam.
                                        var el = additionals[ba.Key];
                                        var v = new VerticalFrameSegment(el.GetLocationCurveCurve(), 0, FrameSide.Left);
                                        // Each beam shares the whole element's manager, unlike the
                                        // vertical blocks below, which get one beam each.
                                        v.ProfileCurve.FramingBeamsMngr = item.CreatedSegment.ProfileCurve.FramingBeamsMngr;
                                        Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(v, null, null));
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    // Copied external elements are added only for the listed vertical stud types.
                    if (_frame.ExternalAdditionalFrameElements?.CopiedFrameElements?.CopiedFrameElements?.Any() == true)
                    {
                        // Horizontal kinds are left out by this stud-type list.
                        foreach (var fi in _frame.ExternalAdditionalFrameElements.CopiedFrameElements.GetAllBeams(this._doc, new List<StudType>() { StudType.VerticalStud, StudType.VerAdditionalElementStud, StudType.AdditionalVerticalBlock }))
                        {
                            try
                            {
                                var v = new VerticalFrameSegment(fi.GetLocationCurveCurve(), 0, FrameSide.Left);
                                // Each copied beam gets its own beam entry added to the segment's
                                // manager.
                                v.ProfileCurve.FramingBeamsMngr.AddFramingBeam(new FramingBeam(fi, ""));
                                Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(v, null, null));
                            }
                            catch { }
                        }
                    }
                }
                catch {
                }

                try
                {
                    if (this._frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks != null)
                    {
                        // Blocks are bound to their beams the same way as the additional verticals
                        // above.
                        foreach (var item in this._frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks)
                        {
                            var additionals = item.CreatedSegment.GetAllBeams(_doc);
                            var dictBinder = additionals.BindBeamsToCustomJoinItems(item.Settings.Block);

                            foreach (var ba in dictBinder)
                            {
                                if (ba.Value.Rotate90 != true)
                                {
                                    try
                                    {
                                        var el = additionals[ba.Key];
                                        var v = new VerticalFrameSegment(el.GetLocationCurveCurve(), 0, FrameSide.Left);
                                        // Each block beam gets a manager holding only the beam
                                        // with the same index. An index mismatch throws, and only
                                        // that beam is skipped.
                                        v.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(item.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[ba.Key]);
                                        Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(v, null, null));
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    // Support studs are added only when enabled, and each must pass the support
                    // filter.
                    if (AddSupportStuds)
                    {
                        if (_frame.AdditionalElementsManager?.VerticalSupportStuds != null)
                        {
                            foreach (var item in _frame.AdditionalElementsManager.VerticalSupportStuds)
                            {
                                if (AdditionalSupportFilter(item))
                                {
                                    // All beams of the accepted stud are read, then bound to its
                                    // block items.
                                    var additionals = item.CreatedSegment.GetAllBeams(_doc);

                                    var dictBinder = additionals.BindBeamsToCustomJoinItems(item.Settings.Block);

                                    foreach (var ba in dictBinder)
                                    {
                                        if (ba.Value.Rotate90 != true)
                                        {
                                            try
                                            {
                                                var el = additionals[ba.Key];
                                                var v = new VerticalFrameSegment(el.GetLocationCurveCurve(), 0, FrameSide.Left);
                                                v.ProfileCurve.FramingBeamsMngr = item.CreatedSegment.ProfileCurve.FramingBeamsMngr;
                                                Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(v, null, null));
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                // Ridges are read from the frame's top profile nodes, which FillTopBottomAndSide
                // may have replaced from the needed top model.
                if (_frame.TopProfileNodes != null && _frame.TopProfileNodes.Count > 0)
                {
                    foreach (var item in _frame.TopProfileNodes)
                    {
                        if (item.Ridge != null)
                        {
                            var fbList = item.Ridge.GetAllBeams(_doc);
                            if (fbList != null && fbList.Count > 0)
                            {
                                // Like studs, the ridge segment itself is tagged and added.
                                item.Ridge.TMP_TAG2 = StudType.RidgeStud.ToString();
                                Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(item.Ridge, null, null));
                            }
                        }
                    }
                }

                // Bottom ridges follow the same rule as top ridges.
                if (_frame.BottomProfileNodes != null && _frame.BottomProfileNodes.Count > 0)
                {
                    foreach (var item in _frame.BottomProfileNodes)
                    {
                        if (item.Ridge != null)
                        {
                            var fbList = item.Ridge.GetAllBeams(_doc);
                            if (fbList != null && fbList.Count > 0)
                            {
                                item.Ridge.TMP_TAG2 = StudType.RidgeStud.ToString();
                                Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(item.Ridge, null, null));
                            }
                        }
                    }
                }

                try
                {
                    // Each nogging manager has its own try, so one failing manager does not stop
                    // the others.
                    foreach (var nManager in _frame.VerticalNoggingManagers.Managers)
                    {
                        try
                        {
                            // Vertical noggings that other elements split are left out of the
                            // verticals, so they do not act as stops.
                            if (!nManager.Settings.Settings.OtherElementsSplitsThisNogging)
                            {
                                // Every beam of every segment becomes its own stop, linked to its
                                // segment's manager.
                                var hfsList = nManager.GetAllSegments();
                                foreach (var hfs in hfsList)
                                {
                                    foreach (var fb in hfs.GetAllBeams(_doc))
                                    {
                                        var vfs = new VerticalFrameSegment(fb.GetLocationCurveCurve(), 0, FrameSide.Left);
                                        vfs.ProfileCurve.FramingBeamsMngr = hfs.ProfileCurve.FramingBeamsMngr;
                                        Outer.VerticalsAndOpenings.Add(new Tuple<VerticalFrameSegment, string, string>(vfs, null, null));
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Fills Outer's bottom, top and side lists. It falls back to the needed profile models
        /// when a plate list is empty, and then tags every plate segment. It can also replace the
        /// frame's profile nodes.
        /// </summary>
        private void FillTopBottomAndSide(WallFramingManager wallFramingMngr, BottomProfileUpdater bottomProfileUpdater, TopProfileUpdater topProfileUpdater)
        {
            // The bottom segments are taken without beams, as the false argument shows. The
            // combined list is built before any fallback, so it stays empty when the fallback
            // fills the profiles later.
            Outer.BottomProfile = _frame.GetBottomPlateSegments(false);
            // Top plates are taken without an argument, unlike the bottom plates.
            Outer.TopProfile = _frame.GetTopPlateSegments();

            Outer.TopBottomProfile = new List<ProfileSegment>();
            // The combined list takes both kinds as ProfileSegment, bottom plates first.
            Outer.TopBottomProfile.AddRange(Outer.BottomProfile.Cast<ProfileSegment>().ToList());
            Outer.TopBottomProfile.AddRange(Outer.TopProfile.Cast<ProfileSegment>().ToList());

            // Only vertical-nogging studs get an empty side profile, so frame ends do not bound
            // them.
            if (_noggingInfo.StudsType != StudType.VerticalNoggingStud)
            {
                // Outer.SideProfile is the frame's own SideSegments list, so the SIDE tag below is
                // set on the frame's segments too.
                Outer.SideProfile = _frame.SideSegments;

                try
                {
                    Outer.SideProfile.ForEach(x => x.TMP_TAG = "SIDE");
                }
                catch
                {
                }
            }
            else
            {
                // An empty list, not null, so later steps can still loop over it.
                Outer.SideProfile = new List<EndFrameSegment>();
            }

            // With no plate segments, the needed profile model supplies the profile and its nodes,
            // and the frame-end offset is applied. A null list would throw on AddRange, and the
            // catch leaves the profile null.
            if (Outer.BottomProfile == null || Outer.BottomProfile.Count == 0)
            {
                try
                {
                    // Left and right segment groups are added in that order, each only when
                    // present.
                    if (wallFramingMngr.NeededBottomProfileModel.LeftSegmentGroup != null && wallFramingMngr.NeededBottomProfileModel.LeftSegmentGroup.Segments != null)
                    {
                        Outer.BottomProfile.AddRange(wallFramingMngr.NeededBottomProfileModel.LeftSegmentGroup.Segments);
                    }

                    if (wallFramingMngr.NeededBottomProfileModel.RightSegmentGroup != null && wallFramingMngr.NeededBottomProfileModel.RightSegmentGroup.Segments != null)
                    {
                        Outer.BottomProfile.AddRange(wallFramingMngr.NeededBottomProfileModel.RightSegmentGroup.Segments);
                    }

                    // This runs before FillVerticalStudsRidgesAndAdditionalVertical, so the bottom
                    // ridges read there come from the model's nodes.
                    _frame.BottomProfileNodes = wallFramingMngr.NeededBottomProfileModel.ProfileNodes;

                    XYZ startToEndDir = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                    // The inner offset is updated along the frame's own start-to-end direction.
                    BottomProfileModelUtils.UpdateTopBottomInnerOffset(wallFramingMngr.NeededBottomProfileModel, wallFramingMngr, startToEndDir);

                    // The frame end offsets are applied to the model's left and right groups.
                    bottomProfileUpdater.ApplyFrameEndsOffset(_frame, wallFramingMngr.NeededBottomProfileModel.LeftSegmentGroup, wallFramingMngr.NeededBottomProfileModel.RightSegmentGroup);
                }
                catch
                {
                }
            }

            if (Outer.TopProfile == null || Outer.TopProfile.Count == 0)
            {
                try
                {
                    if (wallFramingMngr.NeededTopProfileModel.LeftSegmentGroup != null && wallFramingMngr.NeededTopProfileModel.LeftSegmentGroup.Segments != null)
                    {
                        // Same fallback as the bottom: left group first, then right.
                        Outer.TopProfile.AddRange(wallFramingMngr.NeededTopProfileModel.LeftSegmentGroup.Segments);
                    }

                    if (wallFramingMngr.NeededTopProfileModel.RightSegmentGroup != null && wallFramingMngr.NeededTopProfileModel.RightSegmentGroup.Segments != null)
                    {
                        Outer.TopProfile.AddRange(wallFramingMngr.NeededTopProfileModel.RightSegmentGroup.Segments);
                    }

                    // The frame's top nodes are replaced, so the top ridges read later come from
                    // this model.
                    _frame.TopProfileNodes = wallFramingMngr.NeededTopProfileModel.ProfileNodes;

                    // The top model uses the datum plane's left-to-right direction, while the
                    // bottom model uses the frame's start-to-end direction.
                    TopProfileModelUtils.UpdateTopBottomInnerOffset(wallFramingMngr.NeededTopProfileModel, wallFramingMngr, wallFramingMngr.DatumPlane.LeftToRight);

                    // The top updater applies the frame end offsets to the top model's groups.
                    topProfileUpdater.ApplyFrameEndsOffset(_frame, wallFramingMngr.NeededTopProfileModel.LeftSegmentGroup, wallFramingMngr.NeededTopProfileModel.RightSegmentGroup);
                }
                catch
                {
                }
            }

            try
            {
                // The TOP and BOTTOM tags are set after any fallback, so segments from the model
                // get them too.
                Outer.TopProfile.ForEach(x => x.TMP_TAG = "TOP");
            }
            catch
            {
            }

            try
            {
                // Bottom segments get their tag after any fallback, as the top ones do.
                Outer.BottomProfile.ForEach(x => x.TMP_TAG = "BOTTOM");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records which ends of the left and right lines TryToLethneTheeseToTopBottom clipped, so
        /// the cut lines can be lengthened at the same ends.
        /// </summary>
        private class ExtendedInfoLR
        {
            public bool LeftBottomExtended, LeftTopExtended;
            public bool RightBottomExtended, RightTopExtended;

            public ExtendedInfoLR()
            {
            }
        }

        /// <summary>
        /// One left and right pair of boundary tuples for an opening. Either side may be null, and
        /// a null side is skipped when added to Outer.
        /// </summary>
        public class VerticalOpeningNoggingBounds
        {
            public Tuple<VerticalFrameSegment, string, string> Left;
            public Tuple<VerticalFrameSegment, string, string> Right;

            public VerticalOpeningNoggingBounds()
            {
            }
        }
        /// <summary>
        /// Passes the mode stored at construction, not the mode Init forced for split noggings or
        /// openings.
        /// </summary>
        public CalculatedOuterProfile GetCalculated(bool takeAllWallEndStuds = false, bool includeSplitedStuds = false, bool isSecondaryStudSystem = false,
            Predicate<EndFrameSegment> shouldBeToExternalWallEndStud = null)
        {
            // The calculated profile is built from the model as it stands now. Members added later
            // are not included.
            var outerProfile = new CalculatedOuterProfile(Outer, _frameManager, _doc,
                this._frameStartToEndDir,
                _frame, _profilePlane, _applyBridging, takeAllWallEndStuds, includeSplitedStuds, isSecondaryStudSystem, shouldBeToExternalWallEndStud);
            return outerProfile;
        }
    }
}
