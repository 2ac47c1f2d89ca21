/*
 * Places hole or detail family instances on horizontal framing members where vertical studs cross
 * them. CreateUpdateHolesInner builds a calculated frame model and runs the virtual Cut methods in
 * a fixed order, twice (left, then right) when the offset is FromLeftAndRight. Each cut loop walks
 * one host's stud intersections: it picks a host face, resolves the stud and neighbour index,
 * filters by distance and openings, computes and projects an insert point, checks the connection,
 * then creates and rotates the instance. VertHoleSettings and Holes must be set first, and
 * verticalBeamTEMP, written by CalculateInsertPoint, is read by the next AddToCreatedDictionary
 * call. Most failures are swallowed and skip just one detail.
 */
using Ac.ProgressBar;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VerticalHoles;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using BelveTra.Wpf.UI.CustomDialogs;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Extensions;

using Document = Autodesk.Revit.DB.Document;
using PlanarFace = Autodesk.Revit.DB.PlanarFace;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Holds the shared insert pipeline and its state; the per-host Cut methods are virtual, so a
    /// subclass decides which plates get details while reusing the point, face and validation logic
    /// here.
    /// </summary>
    public class DetailsUpdaterBase
    {
        /// <summary>
        /// The whole frame being detailed; its CommonWallFrameInfo supplies the start-to-end
        /// direction, the frame vectors and the tool settings read by the crossing tests.
        /// </summary>
        protected TotalFrame frame;
        /// <summary>
        /// Document of the framing host, taken from frameHost in the constructor; the instance
        /// methods that regenerate or edit elements use it.
        /// </summary>
        protected Document doc;
        /// <summary>
        /// Layer datum used to move points along the layer surface, to push midpoints onto the
        /// plane and to get the rotate vector for arc hosts.
        /// </summary>
        protected FrameDatumPlane datumPlane;
        
        /// <summary>
        /// Kept for the UniqueId that InsertHole persists on every created detail, linking it back
        /// to this host.
        /// </summary>
        private FramingHost _frameHost;
        /// <summary>
        /// Stays null until the VertHoleSettings setter runs; nearly every method dereferences it
        /// without a null check, so it must be assigned before CreateUpdateHolesInner.
        /// </summary>
        private VerticalHolesInfo _vertHoleSettings = null;
        /// <summary>
        /// Null until Holes is assigned; InsertHole appends to it and CreateUpdateHolesInner
        /// iterates it, so a null list makes both throw into their catch blocks.
        /// </summary>
        private List<VerticalHoleInstance> holes = null;
        /// <summary>
        /// Fixed global up vector, separate from FrameBottomToTopDirection; PickFaceForInsert
        /// starts its face search from it and the Rotate90 option crosses the detail hand with it.
        /// </summary>
        protected Autodesk.Revit.DB.XYZ frameBottomToTopDirection = Autodesk.Revit.DB.XYZ.BasisZ;
        /// <summary>
        /// Datum normal, negated for wall frames in the constructor; edge insert locations push the
        /// point along its opposite and the rotation step receives it.
        /// </summary>
        protected Autodesk.Revit.DB.XYZ FacingOfDetailsMustPointTo = Autodesk.Revit.DB.XYZ.Zero;
        /// <summary>
        /// Bottom-to-top vector of the datum plane; IsValidForTopBottomCut uses it with the
        /// start-to-end vector to build the plane on which arc slope is measured.
        /// </summary>
        protected Autodesk.Revit.DB.XYZ FrameBottomToTopDirection = Autodesk.Revit.DB.XYZ.Zero;
        /// <summary>
        /// Start-to-end direction of the frame, read once in the constructor; several checks treat
        /// it as the left-to-right direction.
        /// </summary>
        protected Autodesk.Revit.DB.XYZ FrameStartToEndDirection = null;
        /// <summary>
        /// Maps each host beam to the details placed on it; AddToCreatedDictionary matches keys by
        /// element Id, and CopyParameters copies host parameters down to those details.
        /// </summary>
        protected Dictionary<Element, List<Element>> createdBeamsAndHosts = new Dictionary<Element, List<Element>>();
        /// <summary>
        /// Maps each supporting stud to the details placed beside it, filled from verticalBeamTEMP,
        /// so CopyParameters can also copy stud parameters onto them.
        /// </summary>
        protected Dictionary<Element, List<Element>> createdBeamsAndVertical = new Dictionary<Element, List<Element>>();
        /// <summary>
        /// Support stud accepted by the last CalculateInsertPoint call, or null when that call
        /// rejected the point early; AddToCreatedDictionary reads it straight after, so the two
        /// calls must stay paired.
        /// </summary>
        protected VirtualBeam verticalBeamTEMP = null;
        private bool useOnlyThenSupportIsCrossedTotalyByHost = true;
        /// <summary>
        /// When true the wood-tool connection check inside CalculateInsertPoint is skipped, and in
        /// IsBeamLcIntersectingFaceFlane nested support studs can still pass.
        /// </summary>
        private bool IsHoles = false;
        /// <summary>
        /// Passed to VertHoleSettings.IsAnythingToCut so a run from the separate add-details
        /// command can decide differently whether there is work to do.
        /// </summary>
        private bool _isRunningFromSeparateAddDetailsCommand = false;

        /// <summary>
        /// frame must have CommonWallFrameInfo set, because its start-to-end direction is read here
        /// before any null check.
        /// </summary>
        public DetailsUpdaterBase(FrameDatumPlane datumPlane, TotalFrame frame, FramingHost frameHost, bool isHoles, bool isRunningFromSeparateAddDetailsCommand)
        {
            _frameHost = frameHost;
            this.datumPlane = datumPlane;
            IsHoles = isHoles;
            // The document comes from the framing host, not from a parameter, so every element
            // created later lands in that host's document.
            doc = frameHost.Document;
            // The datum normal is the starting facing; for a wall frame it is reversed just below,
            // so wall details face the opposite way to the plane normal.
            FacingOfDetailsMustPointTo = datumPlane.Normal;            
            FrameBottomToTopDirection = datumPlane.BottomToTop;
            // Read once; later changes to the frame's direction do not reach this field.
            FrameStartToEndDirection = frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

            // GLOBAL_STATE is global, so the frame host type active at construction time decides
            // the facing for this whole updater.
            if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
            {
                FacingOfDetailsMustPointTo = FacingOfDetailsMustPointTo.Negate();
            }

            this.frame = frame;
            _isRunningFromSeparateAddDetailsCommand = isRunningFromSeparateAddDetailsCommand;
        }

        /// <summary>
        /// Setting the object passes it to OffsetFromTypeUtils.FixOpenClosed; later direct changes
        /// to OffsetFrom, such as the left/right swap in CreateUpdateHolesInner, do not run that
        /// again.
        /// </summary>
        public VerticalHolesInfo VertHoleSettings
        {
            get
            {
                return _vertHoleSettings;
            }
            set
            {
                _vertHoleSettings = value;
                // Runs on every assignment, including assignments of null.
                OffsetFromTypeUtils.FixOpenClosed(_vertHoleSettings);
            }
        }

        /// <summary>
        /// The caller supplies the list; created details are appended to it in order, and the final
        /// cut loop reads every entry, including ones that were already in it.
        /// </summary>
        public List<VerticalHoleInstance> Holes
        {
            get
            {
                return holes;
            }

            set
            {
                holes = value;
            }
        }



        /// <summary>
        /// Copies parameters from each recorded host beam to its details, then from each recorded
        /// stud to its details using the Construction group; each dictionary entry is in its own
        /// try so one failing entry does not stop the rest.
        /// </summary>
        protected void CopyParameters(ForgeTypeId pg = null)
        {
            if (pg == null)
            {
                pg = GroupTypeId.AdskModelProperties;
            }
            try
            {
                // Host entries use the model-properties group; the two final boolean arguments are
                // passed the same way for hosts and studs.
                foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> entry in createdBeamsAndHosts)
                {
                    try
                    {
                        foreach (var item in entry.Value)
                        {
                            // An exception on one detail ends the copy for the rest of that host's
                            // list but not for other hosts.
                            ParameterCopier.CopyParametersFromConnectsToInsertedElement(entry.Key, item, GroupTypeId.AdskModelProperties, true, true);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }

            // Runs even if the host loop failed, because the two loops sit in separate try blocks.
            try
            {
                foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> entry in createdBeamsAndVertical)
                {
                    try
                    {
                        foreach (var item in entry.Value)
                        {
                            // Stud-to-detail copies use the Construction group rather than the
                            // model-properties group used for hosts.
                            ParameterCopier.CopyParametersFromConnectsToInsertedElement(entry.Key, item, GroupTypeId.Construction, true, true);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Whole run for one profile: checks there is anything to cut, picks the family symbol,
        /// builds the calculated outer profile, runs every Cut method, then calls CutHole for each
        /// recorded detail; any exception ends the run silently.
        /// </summary>
        protected void CreateUpdateHolesInner(Autodesk.Revit.DB.Document doc, HostObjectProfileInLayer wallsProfile, FramingUpdater framingUpdater)
        {
            try
            {

                // Remembers that FromLeftAndRight was split into two passes, so the second pass
                // runs and the finally block restores the setting.
                bool IsAllowedMultipleToSwitchFromTooToLeftAndRight = false;
                // Nothing is computed or created unless the settings report something to cut.
                if (VertHoleSettings.IsAnythingToCut(_isRunningFromSeparateAddDetailsCommand))
                {
                    // Symbol lookup can take a while, so the progress-cancel check comes right
                    // after it.
                    FamilySymbol framingSymbol = VertHoleSettings.GetFramingSymbol(doc, wallsProfile, false, false, null);

                    // Stops before any model change when the user cancelled a visible progress
                    // bar.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return;
                    }

                    // All three cross options are switched on so the calculated model includes
                    // intersections with diagonal cripples, vertical cripples and
                    // top/bottom-to-stud crossings.
                    var nogInfo = new NoggingInfo();
                    nogInfo.CrossDiagonalCrippleStuds = true;
                    nogInfo.CrossTopBottomToStud = true;
                    nogInfo.CrossVerticalCrippleStuds = true;
                    bool includeDiagonalBraces = true;
                    bool useShadowStudIfMissing = true;
                    bool IsDormerStud = false;
                    bool supportAllStudsCenterToCenter = true;

                    // Model of the frame as curves, built with the short nogging bridging mode and
                    // diagonal braces included; its calculated profile is what the Cut methods
                    // query for intersections.
                    var wallFrameModel = new FrameAsCurveModel(nogInfo, doc, frame, wallsProfile.ProfilePlane, framingUpdater._frameManager, framingUpdater, NoggingBridgingMode.Short, true, includeDiagonalBraces, IsDormerStud, supportAllStudsCenterToCenter, true, null, null, null, null);
                    // Shadow studs are allowed where a stud is missing, so intersections can exist
                    // even where no real stud was found.
                    var calculated = wallFrameModel.GetCalculated(useShadowStudIfMissing, true, false, null);
                    // The frame start-to-end direction is handed to every Cut method as the "left"
                    // vector used for neighbour and offset direction.
                    var vecOfLeft = frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                    try
                    {
                        try
                        {
                            // Split FromLeftAndRight into a FromLeft pass now and a FromRight pass
                            // below, because the point logic only handles one side per call.
                            if (VertHoleSettings.OffsetFrom == OffsetFromType.FromLeftAndRight)
                            {
                                VertHoleSettings.OffsetFrom = OffsetFromType.FromLeft;
                                IsAllowedMultipleToSwitchFromTooToLeftAndRight = true;
                            }
                            // An exception in any cut of this first pass skips the remaining cuts
                            // of the pass, but the FromRight pass below still runs.
                            try
                            {
                                // Order: top, top cover, bottom, bottom pad, nogging, additional
                                // horizontals, sill, then both header stud types; the order
                                // decides the order of entries in Holes.
                                CutTop(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutTopCover(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutBottom(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutBottomPad(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutNogging(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutHorAdditional(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutSill(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutHeader(doc, frame, framingSymbol, calculated, vecOfLeft, StudType.HeaderStud);
                                CutHeader(doc, frame, framingSymbol, calculated, vecOfLeft, StudType.TopSupportHeaderStud);
                            }
                            catch
                            {

                            }

                            // The second pass has no inner try, so an exception there skips its
                            // remaining cuts and goes to the surrounding catch, with the finally
                            // still running.
                            if (IsAllowedMultipleToSwitchFromTooToLeftAndRight)
                            {
                                // Same sequence as the first pass, now placing details on the
                                // right side of each stud.
                                VertHoleSettings.OffsetFrom = OffsetFromType.FromRight;
                                CutTop(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutTopCover(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutBottom(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutBottomPad(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutNogging(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutHorAdditional(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutSill(doc, frame, framingSymbol, calculated, vecOfLeft);
                                CutHeader(doc, frame, framingSymbol, calculated, vecOfLeft, StudType.HeaderStud);
                                CutHeader(doc, frame, framingSymbol, calculated, vecOfLeft, StudType.TopSupportHeaderStud);
                            }

                        }
                        catch
                       {

                        }
                    }
                    finally
                    {
                        // Restores FromLeftAndRight even after an exception, so the caller's
                        // settings object looks as it did before the run.
                        if (IsAllowedMultipleToSwitchFromTooToLeftAndRight)
                        {
                            VertHoleSettings.OffsetFrom = OffsetFromType.FromLeftAndRight;
                        }

                    }
                    // Runs after both passes, so it also visits details created by the FromRight
                    // pass.
                    foreach (var h in Holes)
                    {
                        try
                        {
                            // Each detail's created segment holds the instance made in InsertHole;
                            // details without a beam are skipped.
                            var sup = h.CreatedSegment.GetAllBeams(doc).FirstOrDefault();
                            if (sup != null)
                            {
                                try
                                {
                                    // Each call is wrapped on its own, so one failure does not
                                    // stop the loop.
                                    CutHole(doc, h.HostSegment.SegmentBeam, sup);                                    
                                }
                                catch
                                {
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
        /// Returns where to insert a detail on hostBeam next to one stud intersection, or null to
        /// reject it. Outputs: boundary holds the stud's two opposite faces when both are found,
        /// verticalBeamTEMP holds the accepted stud, and faceForInsert may be replaced when the
        /// location is an edge. Any exception in the outer block returns null.
        /// </summary>
        protected XYZ CalculateInsertPoint(TotalFrame totalWallFrame, XYZ frameStartToEndDir, List<Tuple<XYZ, CurveAndVerticalSegment>> topSeg, Tuple<XYZ, CurveAndVerticalSegment> intersect, int nextToIndex, FamilyInstance hostBeam, Document doc, InsertLocation insertLocation, ref FaceAndTransfom faceForInsert, VirtualBeam supportBeam, out TwoBoundingPlanesOfElement boundary, OffsetFromType offsetTypeLeftRightOrCenter, Autodesk.Revit.DB.XYZ faceSearchDirection, StudType hostStudType = StudType.INVALID)
        {
            // Cleared first so that an early null return never leaves a boundary or stud from an
            // earlier call for the caller or AddToCreatedDictionary.
            boundary = null;
            // AddToCreatedDictionary records a stud only when this is set again further down, that
            // is, only after the stud passed every check.
            verticalBeamTEMP = null;
            try
            {
                // True for every offset type except FromCenter, including FromLeft and FromRight;
                // only then is the stud's geometry used to shift the point.
                var FM_LEFT_TO_RIGHT_is_left_to_right = offsetTypeLeftRightOrCenter != OffsetFromType.FromCenter;
                // Default point is where the stud meets the host; it stays that way when no face
                // is found, when only the reverse face is found, or when supportBeam is null.
                var insert_point = intersect.Item1;
                if (FM_LEFT_TO_RIGHT_is_left_to_right)
                {
                    // With no support beam the face logic is skipped and only the offset, edge
                    // push and top-justification steps apply.
                    if (supportBeam != null)
                    {
                        // The stud's two opposite faces are searched by its facing vector and the
                        // reverse of it; face1 is the facing side, face2 the back side.
                        var vectorOfFacing_needed_face1 = supportBeam.Beam.GetFacingOrientation();
                        var vectorOfFacing_needed_face2 = vectorOfFacing_needed_face1.Negate();
                        FaceAndTransfom face1 = null;
                        
                        FaceAndTransfom face2 = null;
                        
                        XYZ face1Normal = null;
                        
                        XYZ face1ORG = null;
                        
                        XYZ face2Normal = null;
                        
                        XYZ face2ORG = null;
                        
                        // Candidate faces, later sorted or filtered so that Last() gives the
                        // chosen face on each side.
                        List<FaceAndTransfom> bigAreaReversePlanar = new List<FaceAndTransfom>();
                        List<FaceAndTransfom> bigAreaPlanar = new List<FaceAndTransfom>();
                        var isValidIntersection = false;

                        try
                        {
                            #region Find faces which intersects line of host beam and perpendicular to support vertical stud
                            // With nested elements on, faces come from the stud's subcomponents
                            // rather than its own geometry.
                            if (VertHoleSettings.UseNestedElements)
                            {
                                List<Element> allNestedElements = new List<Element>();
                                // Fills allNestedElements through ref; when the stud has no
                                // subcomponents the list stays empty and the axis-line fallback
                                // below decides.
                                SubComponentsUtils.GetAllSubcomonents(supportBeam.Beam, ref allNestedElements);
                                var opt = new Options()
                                {
                                    ComputeReferences = true
                                };
                                // Skipped with no subcomponents, leaving both lists empty.
                                if (allNestedElements.Any())
                                {
                                    var lcLine = hostBeam.GetLocationCurveCurveAsCopy();
                                    // Faces are collected with their transforms because the
                                    // intersection test below moves the host line into each face's
                                    // local coordinates.
                                    var allNestedPlannarFaces = allNestedElements.SelectMany((nestedElement) =>
                                    {
                                        return nestedElement.GetFacesAll(opt);
                                    }).Where((faceAndTransfom) => faceAndTransfom.Face is PlanarFace).ToList();
                                    // Keeps only faces whose normal matches the facing or its
                                    // reverse and that the host location line actually crosses.
                                    GetIntersectedFaces(allNestedPlannarFaces, vectorOfFacing_needed_face1, vectorOfFacing_needed_face2, lcLine, out bigAreaPlanar, out bigAreaReversePlanar, doc);

                                    // When the host line misses every nested face and the rule
                                    // allows it, the line is tried 1 unit along
                                    // faceSearchDirection and then 1 unit against it; for a search
                                    // direction of (0,0,1) the line is raised by 1, then lowered
                                    // by 1.
                                    if (!bigAreaPlanar.Any() && !bigAreaReversePlanar.Any() && SupportStudIsNestedAllowDetailsOnAllPlatesNotOnlyWhicIntersectsNested(hostStudType))
                                    {
                                        // The out parameters are replaced on each call, so the
                                        // earlier empty result is discarded, not merged.
                                        var lineTransfomed = lcLine.CreateTransformed(Autodesk.Revit.DB.Transform.CreateTranslation(faceSearchDirection * 1));
                                        GetIntersectedFaces(allNestedPlannarFaces, vectorOfFacing_needed_face1, vectorOfFacing_needed_face2, lineTransfomed, out bigAreaPlanar, out bigAreaReversePlanar, doc);
                                        if (!bigAreaPlanar.Any() && !bigAreaReversePlanar.Any())
                                        {
                                            // Runs only when the first shift also found nothing on
                                            // either side.
                                            lineTransfomed = lcLine.CreateTransformed(Autodesk.Revit.DB.Transform.CreateTranslation(faceSearchDirection.Negate() * 1));
                                            GetIntersectedFaces(allNestedPlannarFaces, vectorOfFacing_needed_face1, vectorOfFacing_needed_face2, lineTransfomed, out bigAreaPlanar, out bigAreaReversePlanar, doc);
                                        }
                                    }


                                }

                                // No face on either side: the stud is accepted only if its
                                // geometry has a line whose graphics style name contains "Axis";
                                // in that case isValidIntersection makes the point come from the
                                // location line below.
                                if (!bigAreaPlanar.Any() && !bigAreaReversePlanar.Any())
                                {
                                    // Lines with an invalid style id are skipped; a null style
                                    // element counts as no match.
                                    isValidIntersection = supportBeam.Beam.GetLinesAll(true).Where((l) => l.GraphicsStyleId != ElementId.InvalidElementId).Any((x) => doc.GetElement(x.GraphicsStyleId)?.Name.Contains("Axis") ?? false);
                                    if (!isValidIntersection)
                                    {
                                        // Neither faces nor an axis line: the stud cannot place a
                                        // detail.
                                        return null;
                                    }

                                }


                            }
                            #endregion
                            else
                            {
                                // Stud's own geometry path, with the transform returned through t.
                                Transform t = null;
                                var allFaces = supportBeam.Beam.GetFacesAll(out t);
                                // The two facing vectors are passed by ref and come back turned
                                // into the geometry's own coordinates when t is non-null; they are
                                // not used again afterwards.
                                var planarFacesOnSupportBeam_facenormal1 = FindPlannarFacesByDirection(doc, ref vectorOfFacing_needed_face1, t, allFaces, useNegatedVector: false);
                                var planarFacesOnSupportBeam_facenormal2 = FindPlannarFacesByDirection(doc, ref vectorOfFacing_needed_face2, t, allFaces, useNegatedVector: false);


                                // Sorted by area ascending, so Last() further down takes the
                                // largest matching face on each side.
                                bigAreaPlanar = planarFacesOnSupportBeam_facenormal1.OrderBy((x) => x.Area).Select((x) => new FaceAndTransfom(x, t)).ToList();
                                bigAreaReversePlanar = planarFacesOnSupportBeam_facenormal2.OrderBy((x) => x.Area).Select((x) => new FaceAndTransfom(x, t)).ToList();
                            }
                            // Both sides found: the two largest faces form the boundary that
                            // IsBeamLcIntersectingFaceFlane uses to tell the outer side of the
                            // stud.
                            if (bigAreaPlanar.Any() && bigAreaReversePlanar.Any())
                            {
                                face1 = bigAreaPlanar.Last();
                                face2 = bigAreaReversePlanar.Last();
                                GetFaceNormalAndOriginInModelCoordinates(face1.T, face1.Face as PlanarFace, out face1Normal, out face1ORG);
                                GetFaceNormalAndOriginInModelCoordinates(face2.T, face2.Face as PlanarFace, out face2Normal, out face2ORG);
                                // Boundary is built only in this branch; with one side found it
                                // stays null and the end-section check in
                                // IsBeamLcIntersectingFaceFlane is skipped.
                                boundary = new TwoBoundingPlanesOfElement(new PlannarFaceData(face1Normal, face1ORG), new PlannarFaceData(face2Normal, face2ORG));
                            }
                            else if (bigAreaPlanar.Any())
                            {
                                // Only the facing side found: face1 is set but no boundary is
                                // built.
                                face1 = bigAreaPlanar.Last();
                                GetFaceNormalAndOriginInModelCoordinates(face1.T, face1.Face as PlanarFace, out face1Normal, out face1ORG);
                            }
                            else if (bigAreaReversePlanar.Any())
                            {
                                // Only the back side found: face1 stays null, so the face-based
                                // point logic below is skipped and the intersection point is kept.
                                face2 = bigAreaReversePlanar.Last();
                                GetFaceNormalAndOriginInModelCoordinates(face2.T, face2.Face as PlanarFace, out face2Normal, out face2ORG);
                            }
                            else if (!isValidIntersection)
                            {
                                // Reached only on the own-geometry path with no faces, since the
                                // nested path already returned.
                                return null;
                            }
                        }
                        catch
                        {

                        }
                        // Location-line mode, or the axis fallback: the point is where the host
                        // line meets the plane through the stud start point whose normal is the
                        // frame start-to-end direction.
                        if (VertHoleSettings.OffsetFromLocationLine || isValidIntersection)
                        {
                            insert_point = GetIntersectionPointOnFaceByLine(hostBeam, frameStartToEndDir, supportBeam.GetStartPoint());
                        }
                        else
                        {

                            #region if (face1 != null)
                            // Face-based placement runs only when the facing side was found.
                            if (face1 != null)
                            {
                                // Web-face mode: the point goes on whichever stud face lies on the
                                // offset side, using the back face when face1 points away from
                                // that side.
                                if (VertHoleSettings.ConnectToWebFaces)
                                {
                                    // face1 points toward the frame's start-to-end side, which is
                                    // the right side here.
                                    if (face1Normal.IsVectorPointingToSide(frameStartToEndDir))
                                    {
                                        if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft)
                                        {
                                            // FromLeft needs the left face, so the largest back
                                            // face replaces face1; with no back face Last() throws
                                            // and the outer catch makes the call return null.
                                            face1 = bigAreaReversePlanar.Last();
                                            GetFaceNormalAndOriginInModelCoordinates(face1.T, face1.Face as PlanarFace, out face1Normal, out face1ORG);
                                            insert_point = GetIntersectionPointOnFace(hostBeam, face1Normal, face1ORG);
                                        }
                                        else
                                        {
                                            // FromRight or another type with face1 already on the
                                            // right: intersect the host line with face1's plane.
                                            insert_point = GetIntersectionPointOnFace(hostBeam, face1Normal, face1ORG);
                                        }
                                    }
                                    else
                                    {
                                        // face1 points to the left side, so FromRight needs the
                                        // back face instead.
                                        if (offsetTypeLeftRightOrCenter == OffsetFromType.FromRight)
                                        {
                                            face1 = bigAreaReversePlanar.Last();
                                            GetFaceNormalAndOriginInModelCoordinates(face1.T, face1.Face as PlanarFace, out face1Normal, out face1ORG);
                                            insert_point = GetIntersectionPointOnFace(hostBeam, face1Normal, face1ORG);
                                        }
                                        else
                                        {
                                            insert_point = GetIntersectionPointOnFace(hostBeam, face1Normal, face1ORG);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without web faces the point starts on face1's plane and is
                                    // then moved across the stud's width B when the offset side is
                                    // the other side of the stud.
                                    var vectorLC = GetIntersectionPointOnFace(hostBeam, face1Normal, face1ORG);
                                    // Angle between the stud's line and the frame direction; when
                                    // it is not a right angle the width is stretched by dividing
                                    // by its cosine.
                                    var minAngle = AngleUtils.GetMinAngle((supportBeam.GetVectorOfLocationCurve()), this.FrameStartToEndDirection);
                                    // face1 faces right; FromLeft must cross the stud to its left
                                    // side, any other type stays on face1.
                                    if (face1Normal.IsVectorPointingToSide(frameStartToEndDir))
                                    {
                                        if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft)
                                        {
                                            if (AngleUtils.IsAnglePerpendicular(minAngle))
                                            {
                                                // Stud square to the frame: move left by exactly B,
                                                // for example B = 0.15 gives a 0.15 shift.
                                                insert_point = datumPlane.OffsetPointOnLayerSurface(vectorLC, frameStartToEndDir.Negate(), supportBeam.GetB(), false);
                                            }
                                            else
                                            {
                                                // Slanted stud: with B = 0.15 and minAngle of 60
                                                // degrees, cos is 0.5 and the shift is 0.3.
                                                insert_point = datumPlane.OffsetPointOnLayerSurface(vectorLC, frameStartToEndDir.Negate(), supportBeam.GetB() / Math.Cos(minAngle), false);
                                            }
                                        }
                                        else
                                        {
                                            insert_point = vectorLC;
                                        }
                                    }
                                    else
                                    {
                                        // face1 faces left; FromRight must cross to the right
                                        // side, other types stay on face1.
                                        if (offsetTypeLeftRightOrCenter == OffsetFromType.FromRight)
                                        {
                                            if (AngleUtils.IsAnglePerpendicular(minAngle))
                                            {
                                                insert_point = datumPlane.OffsetPointOnLayerSurface(vectorLC, frameStartToEndDir, supportBeam.GetB(), false);
                                            }
                                            else
                                            {
                                                insert_point = datumPlane.OffsetPointOnLayerSurface(vectorLC, frameStartToEndDir, supportBeam.GetB() / Math.Cos(minAngle), false);
                                            }
                                        }
                                        else
                                        {
                                            insert_point = vectorLC;
                                        }
                                    }
                                }
                            }
                            
                            #endregion

                        }


                        try
                        {
                            // Wood-tool check runs only outside holes mode; an exception inside it
                            // is ignored and the point is kept.
                            if (!this.IsHoles && GLOBAL_STATE.IsWoodTool())
                            {
                                // Rejects the point when the stud/host connection does not match
                                // the allowed connection types.
                                if (!this.IsBeamLcIntersectingFaceFlane(supportBeam, faceForInsert, hostBeam, boundary, insert_point, insertLocation, hostStudType))
                                {
                                    return null;
                                }
                            }
                        }
                        catch
                        {

                        }
                        // Stud is recorded only after all rejections above, so
                        // AddToCreatedDictionary links details only to studs that passed.
                        verticalBeamTEMP = supportBeam;
                    }



                }
                
                // Offset is applied along the frame start-to-end direction: from x = 10 with
                // Offset 0.5 the point moves to 10.5.
                var insertToPT = datumPlane.OffsetPointOnLayerSurface(insert_point, frameStartToEndDir, this.VertHoleSettings.Offset, false);
                // FromLeft reverses the offset, so the same example gives 9.5.
                if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft)
                {
                    insertToPT = datumPlane.OffsetPointOnLayerSurface(insert_point, frameStartToEndDir.Negate(), this.VertHoleSettings.Offset, false);
                }
                // Tests the settings value, not the offset type passed in; for the center mode the
                // point becomes the midpoint between this stud and the next one.
                if (this.VertHoleSettings.OffsetFrom == OffsetFromType.FromCenter)
                {
                    try
                    {
                        // Studs on both sides of the midpoint are resolved so the wood-tool check
                        // can see whether each meets the insert face.
                        var vertBeamForStart = GetVerticalBeam(frameStartToEndDir, intersect, doc);
                        // With no next intersection the wood check is skipped; the bounds check
                        // below then returns null.
                        if (nextToIndex < topSeg.Count)
                        {
                            var vertBeamForEnd = GetVerticalBeam(frameStartToEndDir, topSeg[nextToIndex], doc);

                            // Same wood-tool and not-holes condition as the stud check above.
                            if (!IsHoles && GLOBAL_STATE.IsWoodTool())
                            {
                                // Normal and origin of the insert face in model coordinates,
                                // defining the plane each neighbouring stud line is tested
                                // against.
                                var normalFaceForInsert = DetailsUpdaterUtils.GetNormal(faceForInsert.Face as PlanarFace, faceForInsert.T);
                                var originFaceForInsert = (faceForInsert.Face as PlanarFace).Origin;
                                if (faceForInsert.T != null)
                                {
                                    originFaceForInsert = faceForInsert.T.OfPoint(originFaceForInsert);
                                }
                                var lcStart = vertBeamForStart.GetLocationCurveCurveAsCopy();

                                var vectorLC_St = GetIntersectionPointOnFaceByLine(normalFaceForInsert, originFaceForInsert, lcStart);
                                if (vectorLC_St != null)
                                {
                                    // Compares the vectors from both ends of the start stud's line
                                    // to where that line meets the insert face plane; equal
                                    // vectors reject the point.
                                    if (VectorUtils.GetVector(lcStart.GetEndPoint(0), vectorLC_St).IsAlmostEqualTo(VectorUtils.GetVector(lcStart.GetEndPoint(1), vectorLC_St)))
                                    {
                                        return null;
                                    }
                                }
                                // Same test for the stud at nextToIndex; if GetVerticalBeam gave
                                // null here, the throw lands in the catch below and the midpoint
                                // is still computed.
                                var lcEnd = vertBeamForEnd.GetLocationCurveCurveAsCopy();

                                var vectorLC_ED = GetIntersectionPointOnFaceByLine(normalFaceForInsert, originFaceForInsert, lcEnd);

                                if (vectorLC_ED != null)
                                {
                                    if (VectorUtils.GetVector(lcEnd.GetEndPoint(0), vectorLC_ED).IsAlmostEqualTo(VectorUtils.GetVector(lcEnd.GetEndPoint(1), vectorLC_ED)))
                                    {
                                        return null;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }

                    // Midpoint needs a next intersection; without one the center mode cannot place
                    // a detail.
                    if (nextToIndex < topSeg.Count)
                    {
                        // Midpoint of the two intersection points, pushed onto the datum plane;
                        // for (0,0,0) and (1.2,0,0) it is (0.6,0,0) before the push.
                        insertToPT = datumPlane.PushPointsOnPlane(intersect.Item1.GetMiddlePoint(topSeg[nextToIndex].Item1));


                    }
                    else
                    {
                        // Center mode at the last intersection has no partner, so no detail.
                        return null;
                    }
                }

                // Stays null for non-edge locations and is handed to IfOnEdgeRecalculateFace,
                // which only uses it on edges.
                Autodesk.Revit.DB.XYZ normalForPushToAnyEdge = null;
                // Edge locations move the point from the face centre line to the back or front
                // edge of the host.
                if (InsertLocationUtils.IsLocationOnEdge(insertLocation))
                {
                    normalForPushToAnyEdge = FacingOfDetailsMustPointTo.Negate();
                    // Front edges push the other way from back edges.
                    if (InsertLocationUtils.IsLocationOnFrontEdge(insertLocation))
                    {
                        normalForPushToAnyEdge = normalForPushToAnyEdge.Negate();
                    }
                    // When the host faces along the push direction (either sense), its B size lies
                    // across it, otherwise its H size.
                    if (FaceUtils.GetFacingOrientation(hostBeam).IsVectorsEqualAnySide(normalForPushToAnyEdge))
                    {
                        // Half the width moves the point from the centre to the edge: B = 0.2
                        // gives 0.1.
                        insertToPT = datumPlane.OffsetPointOnLayerSurface(insertToPT, normalForPushToAnyEdge, hostBeam.GetB() / 2, false);
                    }
                    else
                    {
                        // Same with the height: H = 0.25 gives a 0.125 shift.
                        insertToPT = datumPlane.OffsetPointOnLayerSurface(insertToPT, normalForPushToAnyEdge, hostBeam.GetH() / 2, false);
                    }
                }
                // Applied to every accepted point, so the top-justification shift comes after the
                // offset and edge push.
                insertToPT = MoveInsertPointIfTopJustigication(hostBeam, supportBeam, insertToPT);
                // Edge points may now sit past the original face, so a face under the moved point
                // is picked again.
                IfOnEdgeRecalculateFace(doc, insertLocation, ref faceForInsert, hostBeam, insertToPT, faceSearchDirection, normalForPushToAnyEdge);
                return insertToPT;
            }
            catch
            {

            }
            // Reached only through the catch; any exception means no detail.
            return null;
        }

        /// <summary>
        /// TopCover and BottomPad always allow details on every plate; other hosts follow
        /// AddDetailsOnAllPlatesIfStudsAreNested.
        /// </summary>
        private bool SupportStudIsNestedAllowDetailsOnAllPlatesNotOnlyWhicIntersectsNested(StudType hostStudType)
        {
            switch (hostStudType)
            {
                case StudType.TopCover:
                case StudType.BottomPad:
                    return true;
            }
            return VertHoleSettings.AddDetailsOnAllPlatesIfStudsAreNested;
        }

        /// <summary>
        /// Splits faces into those whose normal equals searchDirection and those equal to
        /// facingNeagted, keeping only faces the line crosses; both outputs are fresh lists.
        /// </summary>
        private static void GetIntersectedFaces(List<FaceAndTransfom> allNestedPlannarFaces, XYZ searchDirection, XYZ facingNeagted, Curve lcLine, out List<FaceAndTransfom> facesByFacing, out List<FaceAndTransfom> facesByFacingNegated, Document doc)
        {
            // Normal match uses IsVectorsEqual, so a face whose normal is almost, but not,
            // parallel is dropped.
            List<FaceAndTransfom> bigAreaPlanar = allNestedPlannarFaces.FindAll(faceAndTransform => faceAndTransform.GetNormal().IsVectorsEqual(searchDirection)).ToList();
            List<FaceAndTransfom> bigAreaReversePlanar = allNestedPlannarFaces.FindAll(faceAndTransform => faceAndTransform.GetNormal().IsVectorsEqual(facingNeagted)).ToList();
            // The line is moved into each face's own coordinates with the inverse transform before
            // intersecting; a null intersection result counts as no crossing.
            bigAreaPlanar = bigAreaPlanar.FindAll((faceAndTransfom) => IntersectionUtils.FindIntersectionMethod(lcLine.CreateTransformed(faceAndTransfom.T.Inverse), faceAndTransfom.Face)?.Any() ?? false);
            bigAreaReversePlanar = bigAreaReversePlanar.FindAll((faceAndTransfom) => IntersectionUtils.FindIntersectionMethod(lcLine.CreateTransformed(faceAndTransfom.T.Inverse), faceAndTransfom.Face)?.Any() ?? false);
            // Outputs are assigned last, so an exception leaves them unassigned for the caller.
            facesByFacing = bigAreaPlanar;
            facesByFacingNegated = bigAreaReversePlanar;
        }

        /// <summary>
        /// For edge locations, replaces faceForInsert with the largest host face in
        /// faceSearchDirection that a line through the pushed point crosses; non-edge locations,
        /// null points, no hit or any exception leave it unchanged.
        /// </summary>
        protected static void IfOnEdgeRecalculateFace(Document doc, InsertLocation insertLocation, ref FaceAndTransfom faceForInsert, FamilyInstance hostBeam, XYZ insertPoint, XYZ faceSearchDirection, XYZ pushToEdgeVec)
        {
            try
            {
                // pushToEdgeVec is only non-null for edge locations, so this guard also keeps it
                // from being dereferenced.
                if (InsertLocationUtils.IsLocationOnEdge(insertLocation))
                {
                    if (insertPoint != null)
                    {
                        Transform t = null;
                        // Host geometry with its transform; the new face is stored with that same
                        // transform.
                        List<Face> allFaces = hostBeam.GetFacesAll(out t);
                        var findNewFaceSearchDirection = faceSearchDirection;
                        // Passed through a copy because the search direction comes back turned
                        // into local coordinates through ref.
                        var planarFacesOnSearchDirection = FindPlannarFacesByDirection(doc, ref findNewFaceSearchDirection, t, allFaces, false);


                        // Pulls the point back 0.001 against the push so the probe line passes
                        // just inside the edge the point was pushed onto.
                        var insertPointPushedALittleBit = insertPoint + (pushToEdgeVec.Negate() * 0.001);
                        // Unbound probe line along the search direction; among crossed faces the
                        // largest area wins.
                        var newFace = IntersectionUtils.GetIntersectingFaces(LineUtils.NewLineUnbound(insertPointPushedALittleBit, findNewFaceSearchDirection), planarFacesOnSearchDirection.Cast<Face>().ToList()).OrderBy(x => x.Item1.Area).LastOrDefault();
                        // No crossed face keeps the previous face, so a later projection still has
                        // a plane to work with.
                        if (newFace != null)
                        {
                            faceForInsert = new FaceAndTransfom(newFace.Item1 as PlanarFace, t);
                        }
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// In top-justified profiles moves the point half a member height along the reversed datum
        /// normal; otherwise it is returned unchanged.
        /// </summary>
        public XYZ MoveInsertPointIfTopJustigication(FamilyInstance hostBeam, VirtualBeam supportBeam, XYZ insertPoint, bool detailsOnStud = false)
        {
            // Global static flag, so it applies to every updater while set.
            if (HostObjectProfileInLayer.IS_TOP_JUSTIFICATION)
            {
                var normalTORotateABit = datumPlane.Normal.Negate();
                // Details on studs use the stud's height when a stud is given, otherwise the
                // host's; H = 0.3 gives a 0.15 shift.
                if (detailsOnStud)
                {
                    if (supportBeam == null)
                    {
                        insertPoint += normalTORotateABit * hostBeam.GetH() / 2; // move insert point a little bit to allow rotate top beam
                    }
                    else
                    {
                        insertPoint += normalTORotateABit * supportBeam.GetH() / 2; // move insert point a little bit to allow rotate top beam
                    }
                }
                else
                {
                    insertPoint += normalTORotateABit * hostBeam.GetH() / 2; // move insert point a little bit to allow rotate top beam
                }
            }

            return insertPoint;
        }

        /// <summary>
        /// Decides whether the stud/host connection allows a detail: checks where the stud crosses
        /// the insert face, which side a butt joint lies on, whether the point sits beyond the
        /// stud's outer face, then requires the connection-type setting for the matched case; an
        /// exception returns true.
        /// </summary>
        public bool IsBeamLcIntersectingFaceFlane(VirtualBeam supportBeam, FaceAndTransfom faceForInsert, FamilyInstance hostBeam, TwoBoundingPlanesOfElement boundary, XYZ insertPoint, InsertLocation insertLocation, StudType hostStudType = StudType.INVALID)
        {
            try
            {
                // Top covers and bottom pads skip every connection check.
                if (hostStudType == StudType.TopCover || hostStudType == StudType.BottomPad)
                {
                    return true;
                }

                // Starts valid; each section below may overwrite it, so the last section that
                // applies decides.
                bool isValid = true;
                // Insert face plane in model coordinates.
                var normalOfFace = DetailsUpdaterUtils.GetNormal(faceForInsert.Face as PlanarFace, faceForInsert.T);
                var originFaceWall = (faceForInsert.Face as PlanarFace).Origin;
                if (faceForInsert.T != null)
                {
                    originFaceWall = faceForInsert.T.OfPoint(originFaceWall);
                }
                // Host endpoints and stud endpoints feed both the butt-joint tests and the
                // crossing-distance tests at the end.
                var lcHost = hostBeam.GetLocationCurveCurveAsCopy();

                var startHost = lcHost.GetEndPoint(0);
                var endHost = lcHost.GetEndPoint(1);
                var lcSupport = supportBeam.LocationCurve;

                var stSupport = lcSupport.GetEndPoint(0);
                var endSupport = lcSupport.GetEndPoint(1);


                // Where the stud's line meets the insert face plane.
                var vectorLC_ED = GetIntersectionPointOnFaceByLine(normalOfFace, originFaceWall, lcSupport);


                if (vectorLC_ED != null)
                {
                    // Equal vectors from both stud ends to that point mark the stud as not
                    // matching the face; in holes mode a nested-allowed host type still passes.
                    if (VectorUtils.GetVector(stSupport, vectorLC_ED).IsAlmostEqualTo(VectorUtils.GetVector(endSupport, vectorLC_ED)))
                    {
                        isValid = false;
                        // In detail mode this stays false, though the butt-joint section below can
                        // set it back to true.
                        if (this.IsHoles)
                        {
                            if (SupportStudIsNestedAllowDetailsOnAllPlatesNotOnlyWhicIntersectsNested(hostStudType))
                            {
                                isValid = true;
                            }
                        }
                        
                    }
                }
                // A stud endpoint lying on the host line means the stud butts onto the host.
                var stPointIsOnHost = CurveUtils.IsPointOnCurve(lcHost, stSupport);
                var endPointIsOnHost = CurveUtils.IsPointOnCurve(lcHost, endSupport);
                #region Check start Section

                // Non-short-circuit OR; both tests have already run above.
                var isSupportOnHostPoints = stPointIsOnHost | endPointIsOnHost;

                // Butt joint of the stud onto the host.
                if (isSupportOnHostPoints)
                {
                    Autodesk.Revit.DB.XYZ tmpVector = null;
                    // tmpVector points from the stud end on the host toward the stud's far end,
                    // that is, away from the host along the stud.
                    if (stPointIsOnHost)
                    {
                        tmpVector = VectorUtils.GetVector(stSupport, endSupport);
                    }
                    else
                    {
                        tmpVector = VectorUtils.GetVector(endSupport, stSupport);
                    }
                    // Valid only when the insert face normal points toward the side the stud goes
                    // to, so the detail sits on the stud's side of the host.
                    if (normalOfFace.IsVectorPointingToSide(tmpVector))
                    {
                        isValid = true;
                    }
                    else
                    {
                        isValid = false;
                    }

                    // Details on studs with both sides allowed accept either side of the butt
                    // joint.
                    if (VertHoleSettings.StudsType == StudType.DetailsOnStud && VertHoleSettings.AllowBothSidesOfConnection)
                    {
                        isValid = true;
                    }


                    // Overrides that can still accept a detail on the wrong side.
                    if (!isValid)
                    {
                        // Side-face locations accept studs that run square to the face normal.
                        if (InsertLocationUtils.IsLocationOnSideFaces(insertLocation))
                        {
                            if (normalOfFace.IsVectorsPerpendicular(tmpVector))
                            {
                                isValid = true;
                            }
                        }
                        // Noggings and headers accept the bottom location regardless of side.
                        if ((hostStudType == StudType.NoggingStud || hostStudType == StudType.HeaderStud) && InsertLocationUtils.IsLocationBottom(insertLocation))
                        {
                            isValid = true;
                        }
                        // Top, sill and top-support header studs accept top locations regardless
                        // of side.
                        if ((new[] { StudType.TopStud, StudType.SillStud, StudType.TopSupportHeaderStud, StudType.TopSupportHeaderStud }.Contains(hostStudType)) && InsertLocationUtils.IsLocationTop(insertLocation))
                        {
                            isValid = true;
                        }
                    }
                }

                #endregion



                #region Check end Section
                // The reverse case: a host endpoint lying on the stud line means the host ends
                // against the stud.
                var stPointIsOnStud = CurveUtils.IsPointOnCurve(lcSupport, startHost);
                var endPointIsOnStud = CurveUtils.IsPointOnCurve(lcSupport, endHost);
                // Also used at the end to recognise an L connection, together with the butt-joint
                // result.
                var isEndDetailOnBeamEndPoint = stPointIsOnStud | endPointIsOnStud;

                // Host butts onto the stud.
                if (isEndDetailOnBeamEndPoint)
                {
                    Autodesk.Revit.DB.XYZ tmpVector = null;
                    // tmpVector points from the host end on the stud toward the host's other end,
                    // into the host.
                    if (stPointIsOnStud)
                    {
                        tmpVector = VectorUtils.GetVector(startHost, endHost);
                    }
                    else
                    {
                        tmpVector = VectorUtils.GetVector(endHost, startHost);
                    }
                    // Without both stud faces there is no way to tell the outer side, so this
                    // check is skipped.
                    if (boundary != null)
                    {
                        try
                        {
                            PlannarFaceData sure_external_side = null;
                            // The stud face whose normal points against the host direction is the
                            // face turned away from the host.
                            if (tmpVector.DotProduct(boundary.Side1.Normal) < 0)
                            {
                                sure_external_side = boundary.Side1;
                            }
                            else
                            {
                                sure_external_side = boundary.Side2;
                            }
                            // Where a line along the host through the insert point, 10 units each
                            // way, meets that outer face.
                            var point_at_host_face = GetIntersectionPointOnFaceByLine(sure_external_side.Normal, sure_external_side.Origin, LineUtils.NewLineBound(insertPoint + tmpVector.Negate() * 10, insertPoint + tmpVector * 10));
                            if (point_at_host_face != null)
                            {
                                var vector_from_point_at_host_face_to_insert_point = VectorUtils.GetVector(point_at_host_face, insertPoint);
                                // Direction from the outer face to the insert point differs from
                                // the direction into the host, so the point lies outside the
                                // stud's outer face.
                                if (!vector_from_point_at_host_face_to_insert_point.IsAlmostEqualTo(tmpVector))
                                {
                                    // Host end index is 0 when the host start lies on the stud,
                                    // otherwise 1; an end lengthened to extend still allows the
                                    // detail.
                                    var isBeamEndLengthenedToExtend = BeamCreator.IsBeamEndLengthenedToExtend(hostBeam, stPointIsOnStud ? 0 : 1);
                                    if (!isBeamEndLengthenedToExtend)
                                    {
                                        isValid = false;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }

                    }

                }

                #endregion
                // Any failed side or end check rejects before the connection-type settings are
                // read.
                if (!isValid)
                {
                    return false;
                }

                // Becomes true only when a recognised connection type is also enabled in the
                // settings.
                var useIntersectsIn0 = false;

                // Host crosses the stud well away from the host's ends.
                var allowUseOnlyThenSupportIsCrossedTotalyByHost = AllowUseOnlyThenSupportIsCrossedTotalyByHost(frame, supportBeam, lcHost, startHost, endHost, stSupport);
                // For a full crossing the setting UseOnlyThenSupportIsCrossedTotalyByHost decides.
                if (allowUseOnlyThenSupportIsCrossedTotalyByHost)
                {
                    useIntersectsIn0 = VertHoleSettings.UseOnlyThenSupportIsCrossedTotalyByHost;
                }

                // Checked only when the previous case did not already allow it.
                if (!useIntersectsIn0)
                {
                    // Stud crosses the host well away from the stud's own ends.
                    var allowUseOnlyThenJoistIsCrossingHost = AllowUseOnlyThenJoistIsCrossingHost(frame, hostBeam, lcSupport, stSupport, endSupport, startHost);
                    if (allowUseOnlyThenJoistIsCrossingHost)
                    {
                        useIntersectsIn0 = VertHoleSettings.UseOnlyThenJoistIsCrossingHost;
                    }
                }

                // Last case: both endpoint tests matched, so stud and host meet at their ends.
                if (!useIntersectsIn0)
                {
                    // Non-short-circuit AND of the two endpoint results computed above.
                    var allowUseOnlyThenLConnection = isEndDetailOnBeamEndPoint & isSupportOnHostPoints;
                    if (allowUseOnlyThenLConnection)
                    {
                        useIntersectsIn0 = VertHoleSettings.UseOnlyThenLConnection;
                    }
                }

                // A connection that matches no enabled case, or no case at all, is rejected.
                if (!useIntersectsIn0)
                {
                    return false;
                }
            }
            catch
            {

            }

            return true;
        }

        /// <summary>
        /// True when the host crosses the stud farther than half the stud width from the nearer
        /// host end. With B = 0.2 the limit is 0.097 when joins on bounds count as crossing and
        /// 0.103 otherwise, so a distance of 0.1 passes only in the first mode.
        /// </summary>
        private static bool AllowUseOnlyThenSupportIsCrossedTotalyByHost(TotalFrame totalWallFrame, VirtualBeam supportBeam, Curve hostBeamLc, XYZ hostStart, XYZ hostEnd, XYZ supportStart)
        {
            // A host line parallel to the stud's plane gives distance 0, which always fails.
            var distanceFromIntersection = GetDistanceFromIntersection(supportBeam, hostBeamLc, hostStart, hostEnd, supportStart);
            // Half the stud width is the base limit before the 0.003 adjustment.
            var widthOfSupport = supportBeam.GetB() * 0.5;
            // The tool setting decides whether a join right on the stud edge counts as crossing,
            // by shrinking or growing the limit.
            if (totalWallFrame.CommonWallFrameInfo.ToolsSettings.ConsiderJoinsInOnElementBoundsAsCrossing)
            {
                widthOfSupport -= 0.003;
            }
            else
            {
                widthOfSupport += 0.003;
            }

            // Equal to the limit counts as not crossing.
            if (distanceFromIntersection <= widthOfSupport)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Distance from where the host line meets the stud's facing plane through its start point
        /// to the nearer host endpoint; host ends at x = 0 and x = 4 with the meeting point at x =
        /// 1 give 1.
        /// </summary>
        private static double GetDistanceFromIntersection(VirtualBeam supportBeam, Curve hostBeamLc, XYZ hostStart, XYZ hostEnd, XYZ supportStart)
        {
            // Plane normal is the stud's facing orientation, so the plane runs along the stud.
            var vectorLC = GetIntersectionPointOnFaceByLine(supportBeam.GetFacingOrientation(), supportStart, hostBeamLc);
            // No meeting point returns 0, which the caller reads as not crossed.
            if (vectorLC == null)
            {
                return 0;
            }

            var distanceFromStart = vectorLC.DistanceTo(hostStart);
            var distanceFromEnd = vectorLC.DistanceTo(hostEnd);
            // The nearer of the two host ends sets the distance.
            var minDistanceFromSides = DoubleUtilities.GetMin(distanceFromStart, distanceFromEnd);

            return minDistanceFromSides;
        }
        /// <summary>
        /// True when the stud line meets the host's facing plane farther than a quarter of the host
        /// width from the nearer stud end; B = 0.2 gives a limit of 0.047 or 0.053 depending on the
        /// join setting.
        /// </summary>
        public static bool AllowUseOnlyThenJoistIsCrossingHost(TotalFrame totalWallFrame, FamilyInstance hostBeam, Curve supportBeamLc, XYZ supportStart, XYZ supportEnd, XYZ hostStart)
        {
            // There is no null check on the meeting point; a parallel stud throws here, and inside
            // IsBeamLcIntersectingFaceFlane that lands in its catch, which returns true.
            var vectorLC = GetIntersectionPointOnFaceByLine(hostBeam.GetFacingOrientation(), hostStart, supportBeamLc);
            var distanceFromStart = vectorLC.DistanceTo(supportStart);
            var distanceFromEnd = vectorLC.DistanceTo(supportEnd);
            var minDistanceFromSides = DoubleUtilities.GetMin(distanceFromStart, distanceFromEnd);
            // A quarter of the host width, not half as in the stud-crossing test.
            var widthOfSupport = hostBeam.GetB() * 0.25;
            if (totalWallFrame.CommonWallFrameInfo.ToolsSettings.ConsiderJoinsInOnElementBoundsAsCrossing)
            {
                widthOfSupport -= 0.003;
            }
            else
            {
                widthOfSupport += 0.003;
            }

            // Equal to the limit counts as not crossing.
            if (minDistanceFromSides <= widthOfSupport)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overload that simply returns the flag it is given.
        /// </summary>
        public static bool AllowUseOnlyThenJoistIsCrossingHost(bool isHostIntersectingSupportWithEnd)
        {
            if (!isHostIntersectingSupportWithEnd)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts a face's normal and origin to model coordinates; on an exception the outputs
        /// keep what was set so far, possibly null.
        /// </summary>
        public static void GetFaceNormalAndOriginInModelCoordinates(Transform t, PlanarFace biggestFace, out XYZ normalOfFace, out XYZ originOfFace)
        {
            normalOfFace = null;
            originOfFace = null;
            try
            {
                // Normal goes through DetailsUpdaterUtils.GetNormal with the transform.
                normalOfFace = DetailsUpdaterUtils.GetNormal(biggestFace, t);
                originOfFace = biggestFace.Origin;
                // A null transform means the face is already in model coordinates.
                if (t != null)
                {
                    originOfFace = t.OfPoint(originOfFace);
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Picks the stud of an intersection: the single beam, or the last beam facing along the
        /// frame direction either way, else the first beam; no beams gives null.
        /// </summary>
        public static FamilyInstance GetVerticalBeam(XYZ frameStartToEndDir, Tuple<XYZ, CurveAndVerticalSegment> intersect, Document doc)
        {
            var frameStartToEndDirNegated = frameStartToEndDir.Negate();
            // Segments can hold more than one beam, for example stacked or split studs.
            var localVec = (intersect.Item2.Seg.GetAllBeams(doc));
            FamilyInstance topBeamForNeededVec = null;
            // A single beam is used whatever its facing.
            if (localVec.Count == 1)
            {
                topBeamForNeededVec = localVec[0];
            }
            
            // With several beams a match on facing is preferred.
            if (localVec.Count > 1)
            {
                try
                {
                    // Last with a predicate throws when nothing matches; the catch leaves the
                    // result null so the fallback below applies.
                    topBeamForNeededVec = localVec.Last((x) => (x.GetFacingOrientation().IsAlmostEqualTo(frameStartToEndDir) || x.GetFacingOrientation().IsAlmostEqualTo(frameStartToEndDirNegated)));
                }
                catch
                {

                }
            }
            // No facing match falls back to the first beam.
            if(topBeamForNeededVec==null && localVec.Count > 0)
            {
                topBeamForNeededVec = localVec[0];
            }


            return topBeamForNeededVec;
        }

        /// <summary>
        /// Returns the planar faces whose normal matches the search direction, or either sense of
        /// it when useNegatedVector is true. The direction is turned into the geometry's own
        /// coordinates with the inverse transform and written back to the caller through ref; an
        /// exception returns an empty list.
        /// </summary>
        public static List<PlanarFace> FindPlannarFacesByDirection(Document doc, ref XYZ searchDirection, Transform t, List<Face> allFaces, bool useNegatedVector = true)
        {
            List<PlanarFace> planarFaces = new List<PlanarFace>();
            try
            {
                // A null transform keeps the direction as given.
                if (t != null)
                {
                    searchDirection = t.Inverse.OfVector(searchDirection);
                }
                var searchDirectionTMP = searchDirection;
                var searchDirectionNegate = searchDirection.Negate();

                // The default true accepts faces on both sides; every call in this class passes
                // false.
                if (useNegatedVector)
                {
                    planarFaces = allFaces
                    .Where(face => face is PlanarFace)
                    .Select(face => new
                    {
                        face = face,
                        plannarFace = face as PlanarFace
                    })
                    .Where(a =>
                    {
                        // Either sense of the direction counts as a match here.
                        return (DetailsUpdaterUtils.GetNormal(a.plannarFace, t, false).IsAlmostEqualTo(searchDirectionTMP) || DetailsUpdaterUtils.GetNormal(a.plannarFace, t).IsAlmostEqualTo(searchDirectionNegate));
                    })
                    .Select(a =>
                    {
                        return a.plannarFace;
                    }).ToList();
                }
                else
                {
                    // Only faces pointing the same way as the search direction.
                    planarFaces = allFaces
                    .Where(face => face is PlanarFace)
                    .Select(face => new
                    {
                        face = face,
                        plannarFace = face as PlanarFace
                    })
                    .Where(a =>
                    {
                        // IsAlmostEqualTo means nearly parallel normals can be lost if the
                        // direction was not exact.
                        return (DetailsUpdaterUtils.GetNormal(a.plannarFace, t, false).IsAlmostEqualTo(searchDirectionTMP));
                    })
                    .Select(a =>
                    {
                        return a.plannarFace;
                    }).ToList();
                }




            }
            catch
            {

            }

            // Faces are returned without their transform; callers pair them with the t they passed
            // in.
            return planarFaces;
        }

        /// <summary>
        /// Records a created detail under its host beam and, when CalculateInsertPoint accepted
        /// one, under its stud; add = false records nothing.
        /// </summary>
        protected void AddToCreatedDictionary(Element detail, FamilyInstance topBeam, bool add = true)
        {
            try
            {
                // Callers can skip recording without a separate branch.
                if (!add)
                {
                    return;
                }
                // Keys are matched by element Id rather than by reference, so two instance objects
                // for the same element share one list.
                Element lastKeyTop = null;
                try
                {
                    // Searches the keys in a linear pass; the try keeps a lookup failure from
                    // stopping the add.
                    lastKeyTop = createdBeamsAndHosts.Keys.FirstOrDefault(x => x.Id == topBeam.Id);
                }
                catch
                {

                }
                // Existing host: append; a new host gets a one-item list.
                if (lastKeyTop != null)
                {
                    createdBeamsAndHosts[lastKeyTop].Add(detail);
                }
                else
                {
                    createdBeamsAndHosts.Add(topBeam, new List<Element>() { detail });
                }
            }
            catch
            {

            }
            try
            {
                // verticalBeamTEMP is whatever the last CalculateInsertPoint call left, so this
                // must run right after the InsertHole for that point.
                if (verticalBeamTEMP != null)
                {
                    Element lastKeyVertical = null;
                    try
                    {
                        // Same Id-based key match as for hosts.
                        lastKeyVertical = createdBeamsAndVertical.Keys.FirstOrDefault(x => x.Id == verticalBeamTEMP.Beam.Id);
                    }
                    catch
                    {

                    }
                    if (lastKeyVertical != null)
                    {
                        createdBeamsAndVertical[lastKeyVertical].Add(detail);
                    }
                    else
                    {
                        createdBeamsAndVertical.Add(verticalBeamTEMP.Beam, new List<Element>() { detail });
                    }
                }
            }
            catch
            {

            }

        }

        public static void CutHole(Document doc, FamilyInstance topBeam,
                                       FamilyInstance newBeam)
        {
        }

        /// <summary>
        /// Places details on noggings: every nogging segment is crossed with the calculated studs,
        /// and each crossing goes through the full validation chain before InsertHole.
        /// </summary>
        public virtual void CutNogging(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ vecOfLeft)
        {
            if (VertHoleSettings.CutNogging)
            {
                // All nogging segments of the frame, matched against studs by the calculated
                // profile.
                var noggings = totalWallFrame.GetAllNoggingSegments();
                // Each result pairs a nogging segment with its ordered stud intersections.
                var allnoggings = calculated.GetNoggingsIntersections(noggings);
                foreach (var item in allnoggings)
                {
                    if (item.Item2.Count > 0)
                    {
                        // The first beam of the segment is the host; a segment without beams is
                        // skipped.
                        var noggingFirst = item.Item1.GetAllBeams(doc).FirstOrDefault();
                        if (noggingFirst != null)
                        {
                            for (int i = 0; i < item.Item2.Count; i++)
                            {
                                XYZ faceSearchDirectionFirst;
                                // Face search starts from each intersection point, so a nogging
                                // can get a different face at each stud.
                                var faceForInsert = PickFaceForInsert(noggingFirst, VertHoleSettings.NoggingInsertLocation, totalWallFrame.CommonWallFrameInfo.FrameV, null, item.Item2[i].Item1, out faceSearchDirectionFirst);
                                if (faceForInsert != null)
                                {
                                    try
                                    {
                                        var inter = item.Item2[i];
                                        // Stud beam wrapped as a virtual beam; a missing stud
                                        // gives a wrapper with a null beam.
                                        var vBeam = new Details.VirtualBeam(GetVerticalBeam(vecOfLeft, inter, doc));
                                        
                                        // With the left/right-only setting, studs lacking both
                                        // side flags get no detail.
                                        if (!IsSupportStudValid(vBeam))
                                        {
                                            continue;
                                        }

                                        // Resolves the neighbour index and the effective left or
                                        // right side for this stud.
                                        var nextIndex = GetNextIndex(i, item.Item2.Count, vBeam, vecOfLeft, out var off, out var nextIndexOnOppositeSide);
                                        // IsValidMinDistance returns false for a neighbour index
                                        // of -1, and the && skips the opening check, so item.Item2
                                        // is never indexed with -1 here.
                                        if (IsValidMinDistance(inter.Item1, item.Item2, nextIndex, VertHoleSettings) && IsValidCrossOpenings(inter.Item2, item.Item2[nextIndex].Item2, item.Item2[nextIndexOnOppositeSide].Item2, VertHoleSettings))
                                        {
                                            TwoBoundingPlanesOfElement boundingPlanesForDirectionDetermination;
                                            // Also sets verticalBeamTEMP, which the
                                            // AddToCreatedDictionary call below relies on.
                                            var insertPoint = CalculateInsertPoint(totalWallFrame, vecOfLeft, item.Item2, inter, nextIndex, noggingFirst, doc, VertHoleSettings.NoggingInsertLocation, ref faceForInsert, vBeam, out boundingPlanesForDirectionDetermination, off, faceSearchDirectionFirst);
                                            // Distance check uses the resolved side; a null point
                                            // from the line above is passed on and rejected by the
                                            // checks below.
                                            if (IsValidDistanceLength(VertHoleSettings, item.Item2, i, off))
                                            {

                                                // Snaps the point onto the insert face along the
                                                // stud direction.
                                                insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, vBeam, VertHoleSettings.NoggingInsertLocation);
                                                // Point must fall within the face's extent along the
                                                // frame direction.
                                                if (IsValidInsertPoint(insertPoint, faceForInsert, off, vBeam, noggingFirst, VertHoleSettings.NoggingInsertLocation, null))
                                                {
                                                    // Called without a stud type, so the
                                                    // TopCover/BottomPad bypass never applies to
                                                    // noggings.
                                                    if (IsBeamLcIntersectingFaceFlane(vBeam, faceForInsert, noggingFirst, boundingPlanesForDirectionDetermination, insertPoint, VertHoleSettings.NoggingInsertLocation))
                                                    {
                                                        // isDetailFromStud is false; the nogging segment UID
                                                        // is stored as the host segment id.
                                                        AddToCreatedDictionary(InsertHole(doc, totalWallFrame, framingSymbol, item.Item1.UID, noggingFirst, faceForInsert, inter, insertPoint, vecOfLeft, off, vBeam, false), noggingFirst);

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

            }
        }

        /// <summary>
        /// Places details on headers of one stud type (header or top-support header) when openings
        /// are included and the type is enabled; sloped or level headers can be filtered out.
        /// </summary>
        public virtual void CutHeader(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ vecOfLeft, StudType headerStudType)
        {
            if (VertHoleSettings.IsSetToCut(headerStudType))
            {
                // Headers exist only around openings, so nothing happens unless openings are
                // included.
                if (VertHoleSettings.IncludeOpenings)
                {
                    // Each header type has its own insert location in the settings.
                    InsertLocation headerInsertLocations = VertHoleSettings.GetHeaderInsertLocation(headerStudType);
                    // Open-face and top locations let the header be cut from the top as well.
                    bool allowTopCutLikeBottom = headerInsertLocations == InsertLocation.OpenFace || InsertLocationUtils.IsLocationTop(headerInsertLocations);
                    // Header intersections for this stud type only, so the two CutHeader calls in
                    // each pass do not overlap.
                    var headers = calculated.GetHeaderIntersections(totalWallFrame, doc, headerStudType, allowTopCutLikeBottom);
                    foreach (var item in headers)
                    {
                        if (item.Item2.Count > 0)
                        {
                            var topBeam = item.Item1;
                            if (topBeam != null)
                            {
                                // Slope filter from CutOnlySlopedTopBottom and CutSlopedTopBottom.
                                if (this.IsValidForTopBottomCut(topBeam, VertHoleSettings))
                                {
                                    #region for1
                                    for (int i = 0; i < item.Item2.Count; i++)
                                    {
                                        try
                                        {
                                            XYZ faceSearchDirection;
                                            // Unlike CutNogging and the InsertDetails helpers,
                                            // studs here are not filtered by IsSupportStudValid.
                                            var faceForInsert = PickFaceForInsert(topBeam, headerInsertLocations, totalWallFrame.CommonWallFrameInfo.FrameV, null, item.Item2[i].Item1, out faceSearchDirection);
                                            if (faceForInsert != null)
                                            {
                                                var inter = item.Item2[i];
                                                var vBeam = new Details.VirtualBeam(GetVerticalBeam(vecOfLeft, inter, doc));
                                                // A -1 neighbour makes IsValidMinDistance return
                                                // false, so the && skips indexing with it.
                                                var next = GetNextIndex(i, item.Item2.Count, vBeam, vecOfLeft, out var off, out var nextIndexOnOppositeSide);

                                                // Minimum spacing to the neighbour, then the
                                                // shared-opening rule.
                                                if (this.IsValidMinDistance(inter.Item1, item.Item2, next, this.VertHoleSettings) && IsValidCrossOpenings(inter.Item2, item.Item2[next].Item2, item.Item2[nextIndexOnOppositeSide].Item2, this.VertHoleSettings))
                                                {
                                                    TwoBoundingPlanesOfElement boundingPlanesForDirectionDetermination;

                                                    var insertPoint = CalculateInsertPoint(totalWallFrame, vecOfLeft, item.Item2, inter, next, topBeam, doc, headerInsertLocations, ref faceForInsert, vBeam, out boundingPlanesForDirectionDetermination, off, faceSearchDirection);
                                                    if (IsValidDistanceLength(this.VertHoleSettings, item.Item2, i, off))
                                                    {
                                                        insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, vBeam, headerInsertLocations);
                                                        if (IsValidInsertPoint(insertPoint, faceForInsert, off, vBeam, topBeam, headerInsertLocations, null))
                                                        {
                                                            if (IsBeamLcIntersectingFaceFlane(vBeam, faceForInsert, topBeam, boundingPlanesForDirectionDetermination, insertPoint, headerInsertLocations))
                                                            {
                                                                // The header element's UniqueId is stored as the
                                                                // host segment id.
                                                                AddToCreatedDictionary(this.InsertHole(doc, totalWallFrame, framingSymbol, item.Item1.UniqueId, topBeam, faceForInsert, inter, insertPoint, vecOfLeft, off, vBeam, false), topBeam);
                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        {

                                        }

                                    }
                                    #endregion
                                }


                            }

                        }

                    }
                }

            }
        }

        /// <summary>
        /// Places details on additional horizontal members when enabled, using the same chain as
        /// headers; the whole method is wrapped so one failure ends it silently.
        /// </summary>
        public virtual void CutHorAdditional(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ vecOfLeft)
        {
            try
            {
                if (VertHoleSettings.CutAdditionalHor)
                {
                    // Each result carries the host beam inside a nested tuple and its stud
                    // intersections.
                    var additionalHors = calculated.GetAddhorIntersections(totalWallFrame, doc);
                    foreach (var item in additionalHors)
                    {
                        if (item.Item2.Count > 0)
                        {
                            // A missing host beam skips that member.
                            var topBeam = item.Item1.Item1;
                            if (topBeam != null)
                            {
                                #region for1
                                for (int i = 0; i < item.Item2.Count; i++)
                                {
                                    try
                                    {
                                        XYZ faceSearchDirection;
                                        var faceForInsert = PickFaceForInsert(topBeam, VertHoleSettings.AdditionalHorInsertLocation, totalWallFrame.CommonWallFrameInfo.FrameV, null, item.Item2[i].Item1, out faceSearchDirection);
                                        if (faceForInsert != null)
                                        {
                                            var inter = item.Item2[i];
                                            var vBeam = new Details.VirtualBeam(GetVerticalBeam(vecOfLeft, inter, doc));
                                            var next = GetNextIndex(i, item.Item2.Count, vBeam, vecOfLeft, out var off, out var nextIndexOnOppositeSide);

                                            if (this.IsValidMinDistance(inter.Item1, item.Item2, next, this.VertHoleSettings) && IsValidCrossOpenings(inter.Item2, item.Item2[next].Item2, item.Item2[nextIndexOnOppositeSide].Item2, this.VertHoleSettings))
                                            {
                                                TwoBoundingPlanesOfElement boundingPlanesForDirectionDetermination;

                                                var insertPoint = CalculateInsertPoint(totalWallFrame, vecOfLeft, item.Item2, inter, next, topBeam, doc, VertHoleSettings.AdditionalHorInsertLocation, ref faceForInsert, vBeam, out boundingPlanesForDirectionDetermination, off, faceSearchDirection);
                                                if (IsValidDistanceLength(this.VertHoleSettings, item.Item2, i, off))
                                                {
                                                    insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, vBeam, VertHoleSettings.AdditionalHorInsertLocation);
                                                    if (IsValidInsertPoint(insertPoint, faceForInsert, off, vBeam, topBeam, VertHoleSettings.AdditionalHorInsertLocation, null))
                                                    {
                                                        if (IsBeamLcIntersectingFaceFlane(vBeam, faceForInsert, topBeam, boundingPlanesForDirectionDetermination, insertPoint, VertHoleSettings.AdditionalHorInsertLocation))
                                                        {
                                                            AddToCreatedDictionary(this.InsertHole(doc, totalWallFrame, framingSymbol, item.Item1.Item1.UniqueId, topBeam, faceForInsert, inter, insertPoint, vecOfLeft, off, vBeam, false), topBeam);
                                                        }

                                                    }

                                                }

                                            }
                                        }

                                    }
                                    catch
                                    {

                                    }

                                }
                                #endregion
                            }
                        }

                    }
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Accepts the point only if it lies within the insert face's extent along the frame
        /// direction. A probe 0.030 toward the offset side must also project onto the face,
        /// otherwise the result is false. Example: face edges spanning x = 0 to 2 along +X accept x
        /// = 1.9 and reject x = 2.1.
        /// </summary>
        protected bool IsValidInsertPoint(XYZ insertPoint, FaceAndTransfom faceForInsert, OffsetFromType offsetTypeLeftRightOrCenter, VirtualBeam supportBeam, FamilyInstance hostBeam, InsertLocation insertLocation, XYZ vecOfLeft = null)
        {
            try
            {
                // A null point always fails.
                if (insertPoint != null)
                {
                    // Callers passing no vector get the frame's start-to-end direction.
                    if (vecOfLeft == null)
                    {
                        vecOfLeft = this.FrameStartToEndDirection;
                    }
                    XYZ leftOfpoint = null;
                    // FromLeft probes to the left of the point, every other type to the right.
                    if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft)
                    {
                        leftOfpoint = insertPoint + (vecOfLeft.Negate() * 0.030);
                    }
                    else
                    {
                        leftOfpoint = insertPoint + (vecOfLeft * 0.030);
                    }
                    // Only a null result matters here; the projected probe is not used in the
                    // range test.
                    var changed = ProjectInsertPointOnHostFace(faceForInsert, leftOfpoint, supportBeam, insertLocation);

                    // A probe that does not project onto the face rejects the point.
                    if (changed != null)
                    {
                        // Edge endpoints give the face's extent; endpoints that fail to read are
                        // skipped.
                        var edges = faceForInsert.Face.GetEdges();
                        var edgesAsLines = EdgeUtils.GetEdgesAsLines(doc, edges, faceForInsert.T);
                        List<XYZ> edgesAsPoints = new List<XYZ>();
                        foreach (var item in edgesAsLines)
                        {
                            try
                            {
                                edgesAsPoints.Add(item.GetEndPoint(0));
                                edgesAsPoints.Add(item.GetEndPoint(1));
                            }
                            catch
                            {

                            }

                        }
                        // Sorting along vecOfLeft puts the furthest-left endpoint first and the
                        // furthest-right last.
                        var comparerLeftRight = new XYZ_ByDirectionComparer(vecOfLeft);
                        edgesAsPoints.Sort(comparerLeftRight);
                        // An empty edge list makes First() throw, which the catch turns into
                        // false.
                        var stPoint = edgesAsPoints.First();
                        var endPoint = edgesAsPoints.Last();
                        var vecOfLeftTMP = vecOfLeft;

                        Line autoGenerated = null;
                        if (autoGenerated == null)
                        {
                            autoGenerated = LineUtils.NewLineUnbound(stPoint, vecOfLeftTMP);
                        }


                        // The far endpoint is projected onto the line through the first along
                        // vecOfLeft, so the range is measured in that one direction.
                        endPoint = ProjectionUtils.GetPointProjected(autoGenerated, endPoint);

                        // The original insert point, not the probe, is what must fall inside the
                        // range.
                        var changedProjected = ProjectionUtils.GetPointProjected(autoGenerated, insertPoint);
                        var autoGeneratedAsBoundRealLine = LineUtils.NewLineBound(stPoint, endPoint);

                        // Point inside the bounded span from the first to the projected last
                        // endpoint.
                        if (CurveUtils.IsPointOnCurve(autoGeneratedAsBoundRealLine, changedProjected))
                        {
                            return true;
                        }
                    }

                }
            }
            catch
            {

            }

            // Reached on rejection and on any exception.
            return false;
        }

        /// <summary>
        /// Returns the neighbour intersection index on the offset side and resolves
        /// open/closed-face offsets to left or right for this stud. Examples with 4 intersections:
        /// FromLeft at i = 0 gives 1 and at i = 2 gives 1; FromRight at i = 3 gives 2 with opposite
        /// index 3; FromCenter at i = 3 gives -1.
        /// </summary>
        protected int GetNextIndex(int i, int totalCountOfIntersections, VirtualBeam supportBeam, XYZ leftDirection, out OffsetFromType virtualLeftRightDirection, out int nextIndexOnOppositeSide, StudType studType = StudType.INVALID)
        {
            var next = i + 1;
            nextIndexOnOppositeSide = next;
            // Starts from the setting; open/closed-face values are replaced by left or right
            // below.
            virtualLeftRightDirection = VertHoleSettings.OffsetFrom;
            // Open/closed offsets depend on which way the stud's closed face points.
            if (OffsetFromTypeUtils.IsOpenClosedFace(virtualLeftRightDirection))
            {
                var closedNormalFace = BeamOpenClosedFaceUtils.GetBeamClosedFaceNormal(supportBeam.Beam);
                // Closed face pointing along leftDirection: FromClosedFace becomes FromRight and
                // the other open/closed value becomes FromLeft.
                if (closedNormalFace.DotProduct(leftDirection) > 0)
                {
                    if (virtualLeftRightDirection == OffsetFromType.FromClosedFace)
                    {
                        virtualLeftRightDirection = OffsetFromType.FromRight;
                    }
                    else
                    {
                        virtualLeftRightDirection = OffsetFromType.FromLeft;
                    }
                }
                else
                {
                    if (virtualLeftRightDirection == OffsetFromType.FromClosedFace)
                    {
                        virtualLeftRightDirection = OffsetFromType.FromLeft;
                    }
                    else
                    {
                        virtualLeftRightDirection = OffsetFromType.FromRight;
                    }
                }
            }
            // The resolved side decides which neighbour is used.
            OffsetFromType offsetTypeLeftRightOrCenter = virtualLeftRightDirection;
            // FromLeft uses the previous intersection, or index 1 when there is none; the opposite
            // index keeps i + 1.
            if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft)
            {
                // First intersection has no left neighbour, so the next one is used.
                if (i == 0)
                {
                    next = 1;
                }
                else
                {
                    next = i - 1;
                }
            }
            else
            {
                // Other types use the next intersection, and the previous one as the opposite
                // side.
                next = i + 1;
                nextIndexOnOppositeSide = i - 1;
                // Last intersection has no right neighbour, so the previous one is used and the
                // sides swap.
                if (next == totalCountOfIntersections)
                {
                    next = i - 1;
                    nextIndexOnOppositeSide = i + 1;
                    if(next == -1)
                    {
                        next = 0;
                    }
                    // Center mode has no midpoint partner at the last intersection, so -1 marks
                    // it; callers reject it through IsValidMinDistance.
                    if (offsetTypeLeftRightOrCenter == OffsetFromType.FromCenter)
                    {
                        next = -1;
                    }
                }
            }

            // A single intersection has no neighbour, so it is its own; with count 1 FromLeft
            // gives 0.
            if (next == 1 && totalCountOfIntersections == 1)
            {
                next = 0;
            }
            // Opposite index is clamped into 0 to count - 1: i = 3 of 4 with opposite 4 becomes 3.
            if (!(nextIndexOnOppositeSide < totalCountOfIntersections))
            {
                nextIndexOnOppositeSide = totalCountOfIntersections - 1;
            }

            // Negative opposite indices, such as i - 1 at i = 0, become 0.
            if(nextIndexOnOppositeSide < 0)
            {
                nextIndexOnOppositeSide = 0;
            }
            
            return next;
        }
        /// <summary>
        /// Chooses the face of hostBeam to place a detail on. The search direction starts up or
        /// down, becomes the host's facing axis or the frame normal for flange locations, and
        /// faceSearchDirection returns it in model coordinates. Nested faces crossed near the
        /// intersection win; otherwise the host's largest face in that direction is used, except
        /// for details on studs.
        /// </summary>
        protected FaceAndTransfom PickFaceForInsert(FamilyInstance hostBeam, InsertLocation insertLocation, FrameVectorBase fv, XYZ searchDirection, XYZ intersectionPoint, out XYZ faceSearchDirection)
        {
            // Set early so the out value exists even if a later step is skipped.
            faceSearchDirection = searchDirection;
            // Callers in this class pass null, so the search begins from the fixed up vector.
            if (searchDirection == null)
            {
                searchDirection = frameBottomToTopDirection;
            }
            // Bottom locations search downward.
            if (InsertLocationUtils.IsLocationBottom(insertLocation))
            {
                searchDirection = searchDirection.Negate();
            }
            // Open or closed face locations take the direction of that face of the host.
            if (InsertLocationUtils.IsLocationClosedOpenFace(insertLocation))
            {
                searchDirection = BeamOpenClosedFaceUtils.GetBeamNeededFaceNormal(hostBeam, insertLocation);
            }
            // Snaps to the host's facing axis, keeping the sign nearest the current direction.
            searchDirection = this.GetSearchDirection(hostBeam, searchDirection);
            // Flange locations ignore all of the above and use the frame normal, or its reverse
            // for the inner flange.
            if (insertLocation == InsertLocation.ExternalFlangeFace)
            {
                searchDirection = fv.Normal;
            }
            else if (insertLocation == InsertLocation.InternalFlangeFace)
            {
                searchDirection = fv.Normal.Negate();
            }

            // Captured before FindPlannarFacesByDirection rewrites searchDirection into local
            // coordinates.
            faceSearchDirection = searchDirection;

            // Nested faces are tried first, except for details on studs when UseNestedElements is
            // off.
            var findFirstSearchOnStud = true;
            // For details on studs the nested search runs only when UseNestedElements is on.
            if (this.VertHoleSettings.StudsType == StudType.DetailsOnStud)
            {
                findFirstSearchOnStud = this.VertHoleSettings.UseNestedElements;
            }
            if (findFirstSearchOnStud)
            {
                var nestedElements = new List<Element>();
                // Collects subcomponents of the host; with none the own-geometry search below
                // runs.
                SubComponentsUtils.GetAllSubcomonents(hostBeam, ref nestedElements);
                Options opt = new Options()
                {
                    ComputeReferences = true
                };
                if (nestedElements.Any())
                {

                    // Unbound line through the stud intersection along the search direction.
                    var searchLine = LineUtils.NewLineUnbound(intersectionPoint, searchDirection);
                    var allNestedPlannarFaces = nestedElements.SelectMany((nestedElement) =>
                    {
                        return nestedElement.GetFacesAll(opt);
                    }).Where((faceAndTransfom) => faceAndTransfom.Face is PlanarFace).ToList();
                    // Nested faces pointing the same way as the search direction.
                    var bigAreaPlanar = allNestedPlannarFaces.FindAll(faceAndTransfom => faceAndTransfom.GetNormal().IsVectorsEqual(searchDirection)).ToList();
                    // Only faces the line crosses, tested in each face's own coordinates.
                    var bigAreaPlanarIntersecting = bigAreaPlanar.Where((faceAndTransfom) => IntersectionUtils.FindIntersectionMethod(searchLine.CreateTransformed(faceAndTransfom.T.Inverse), faceAndTransfom.Face)?.Any() ?? false).ToList();
                    // No hit: retry with the line moved by 0.08 times the host's location-curve
                    // vector, first forward, then backward.
                    if (!bigAreaPlanarIntersecting.Any())
                    {
                        // Vector of the host's location curve, used as the shift direction along
                        // the host.
                        var beamCenter = LocationUtils.GetVectorOfElementLocationCurve(hostBeam);
                        var lineTransfomed = searchLine.CreateTransformed(Autodesk.Revit.DB.Transform.CreateTranslation(beamCenter * 0.08)) as Line;
                        bigAreaPlanarIntersecting = bigAreaPlanar.Where((faceAndTransfom) => IntersectionUtils.FindIntersectionMethod(lineTransfomed.CreateTransformed(faceAndTransfom.T.Inverse), faceAndTransfom.Face)?.Any() ?? false).ToList();
                        if (!bigAreaPlanarIntersecting.Any())
                        {
                            lineTransfomed = searchLine.CreateTransformed(Autodesk.Revit.DB.Transform.CreateTranslation(beamCenter.Negate() * 0.08)) as Line;
                            bigAreaPlanarIntersecting = bigAreaPlanar.Where((faceAndTransfom) => IntersectionUtils.FindIntersectionMethod(lineTransfomed.CreateTransformed(faceAndTransfom.T.Inverse), faceAndTransfom.Face)?.Any() ?? false).ToList();
                        }
                    }

                    // Largest crossed face wins; its transform goes with it.
                    var biggestArea = bigAreaPlanarIntersecting.OrderBy((x) => x.Face.Area).LastOrDefault();
                    if (biggestArea != null)
                    {
                        return biggestArea;
                    }
                }
                // Details on studs do not fall back to the host's own faces.
                if(this.VertHoleSettings.StudsType == StudType.DetailsOnStud)
                {
                    return null;
                }
            }
            // Fallback: the host's own planar faces in the search direction.
            PlanarFace biggestFace = null;
            Transform t = null;
            try
            {
                var allFaces = hostBeam.GetFacesAll(out t);
                // searchDirection is rewritten into local coordinates here; faceSearchDirection
                // was already captured.
                var planarFaces = FindPlannarFacesByDirection(doc, ref searchDirection, t, allFaces, false);
                if (planarFaces.Count > 0)
                {
                    // Largest matching face, since the smaller ones are usually trims or returns.
                    biggestFace = planarFaces.OrderBy(x => x.Area).Last();
                }

            }
            catch
            {

            }
            if (biggestFace != null)
            {


                return new FaceAndTransfom(biggestFace, t);
            }

            return null;
            
        }
        /// <summary>
        /// Point where the host's location curve meets the plane through originOfFace with the
        /// given normal, or null if it does not.
        /// </summary>
        protected XYZ GetIntersectionPointOnFace(FamilyInstance hostBeam, XYZ normalOfFace, XYZ originOfFace)
        {
            var plane = PlaneUtils.NewPlane(normalOfFace, originOfFace);
            var hostBeamLC = hostBeam.GetLocationCurveCurveAsCopy();
            var vectorLC = IntersectionUtils.CurvePlaneIntersection(hostBeamLC, plane, originOfFace, true);
            return vectorLC;
        }

        /// <summary>
        /// Same as GetIntersectionPointOnFace but public and static, through the line-based
        /// overload below.
        /// </summary>
        public static XYZ GetIntersectionPointOnFaceByLine(FamilyInstance hostBeam, XYZ normalOfFace, XYZ originOfFace)
        {
            var hostBeamLC = hostBeam.GetLocationCurveCurveAsCopy();
            return GetIntersectionPointOnFaceByLine(normalOfFace, originOfFace, hostBeamLC);
        }
        /// <summary>
        /// Plane from normal and origin, intersected with any curve; the origin is also passed to
        /// the intersection helper.
        /// </summary>
        private static XYZ GetIntersectionPointOnFaceByLine(XYZ normalOfFace, XYZ originOfFace, Curve lcLine)
        {
            var plane = PlaneUtils.NewPlane(normalOfFace, originOfFace);
            var vectorLC = IntersectionUtils.CurvePlaneIntersection(lcLine, plane, originOfFace, true);
            return vectorLC;
        }
        /// <summary>
        /// Creates the detail on the face at insertPoint, rotates it to the host, records it in
        /// Holes, sets its left/right flags, optionally flips its work plane, and stores the frame
        /// host id on it. Returns the instance, or null when the point is null or creation fails;
        /// if a later step throws, the created instance is still returned.
        /// </summary>
        protected Element InsertHole(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, string hostSegmentUID, FamilyInstance topBeam, FaceAndTransfom faceForInsert, Tuple<XYZ, CurveAndVerticalSegment> intersect, XYZ insertPoint, XYZ _frameStartToEndDir, OffsetFromType offsetTypeLeftRightOrCenter, VirtualBeam supportBeam, bool isDetailFromStud = true, InsertLocation insertLocation = InsertLocation.None)
        {
            FamilyInstance hole = null;

            try
            {

                // A null point is a rejection from earlier steps and creates nothing.
                if (insertPoint != null)
                {
                    // Face normal in model coordinates, used as the axis for the 180-degree turn
                    // below.
                    var normalOfFace = DetailsUpdaterUtils.GetNormal(faceForInsert.Face as PlanarFace, faceForInsert.T);
                    // Zero reference direction, so the initial orientation comes from the family
                    // and is fixed by the rotation step.
                    var locationNormal = XYZ.Zero;

                    // Face-based placement on the chosen face with the shared framing symbol.
                    hole = BelveTra.ElementUtils.CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, faceForInsert.Face, insertPoint, locationNormal, framingSymbol);

                    if (hole != null)
                    {
                        // Regenerated so the new instance's orientation and location are current
                        // before the rotation step reads them.
                        DocumentRefreshUtils.RegenerateDocument(doc);

                        // Zero means no external direction; the rotation then follows the host's
                        // own hand direction.
                        var VectorOfLeft = XYZ.Zero;
                        // Top and bottom plates that are not rotated by slope align to the frame's
                        // left-to-right vector instead.
                        if (IsTopBottomPlateAndNotRotateBySlope(totalWallFrame, hostSegmentUID))
                        {
                            VectorOfLeft = totalWallFrame.CommonWallFrameInfo.FrameV.LeftToRight;
                        }
                        // Must run before the left/right flags, because the FromLeft fallback
                        // turns the instance further about the face normal.
                        RotateDetailToZeroPositionOnBeam(hole, this.FacingOfDetailsMustPointTo, topBeam, VectorOfLeft);

                        // Record with a one-beam created segment holding the new instance, the
                        // host line with its segment id, and the stud line with its segment id and
                        // first beam.
                        var createdDetail = new VerticalHoleInstance();
                        createdDetail.CreatedSegment = new FrameSegment(null);
                        createdDetail.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams = new List<FramingBeam>();
                        createdDetail.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams = new List<FramingBeam>();
                        createdDetail.CreatedSegment.ProfileCurve.FramingBeamsMngr.AddFramingBeam(new FramingBeam(hole, ""));
                        createdDetail.HostedOn = VerticalHoleHostType.Top;
                        createdDetail.HostSegment = new LineBeamAndSegmentUID(topBeam.GetLocationCurveCurveAsCopy() as Line, hostSegmentUID, topBeam);
                        createdDetail.StartStudSegment = new LineBeamAndSegmentUID(intersect.Item2.C as Line, intersect.Item2.Seg.UID, intersect.Item2.Seg.GetAllBeams(doc).FirstOrDefault());
                        createdDetail.EndStudSegment = null;
                        // Holes must already be a list; a null list throws here and the catch
                        // returns the instance without flags.
                        Holes.Add(createdDetail);

                        // Details on studs override the side by location: top details take
                        // FromRight, bottom details FromLeft.
                        if (this.VertHoleSettings.StudsType == StudType.DetailsOnStud)
                        {
                            if (insertLocation == InsertLocation.Top)
                            {
                                offsetTypeLeftRightOrCenter = OffsetFromType.FromRight;
                            }
                            else if (insertLocation == InsertLocation.Bottom)
                            {
                                offsetTypeLeftRightOrCenter = OffsetFromType.FromLeft;
                            }
                        }


                        // Left/right parameters tell the family which side of the stud it sits on.
                        if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft)
                        {
                            hole.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, false);
                            hole.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, true);

                            // Families without the left parameter are turned 180 degrees about the
                            // face normal through the insert point instead.
                            if (!hole.HasParameter(GLOBAL_PARAMETERS.BRACE_INSERT_LEFT))
                            {
                                var angle = Math.PI;
                                var line = LineUtils.NewLineUnbound(insertPoint, normalOfFace);
                                ElementTransformUtils.RotateElement(hole.Document, hole.Id, line, angle);
                                if (BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.CommonTypeInfoBase.RegenerateDocumentBeforeAfterRotate)
                                {
                                    DocumentRefreshUtils.RegenerateDocument(doc);
                                }
                            }

                        }
                        else if (offsetTypeLeftRightOrCenter == OffsetFromType.FromRight)
                        {
                            // Right side: left flag off, right flag on.
                            hole.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, false);
                            hole.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, true);
                        }
                        else
                        {
                            // Center and other types set both flags off.
                            hole.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, false);
                            hole.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, false);
                        }
                        try
                        {
                            // Flip is attempted only when the family allows it; a failure is
                            // ignored.
                            if (this._vertHoleSettings != null && this._vertHoleSettings.FlipWorkPlane)
                            {
                                if (hole.CanFlipWorkPlane)
                                {
                                    hole.IsWorkPlaneFlipped = true;
                                }
                            }
                        }
                        catch
                        {

                        }

                        // Stores the frame host's UniqueId on the detail.
                        StudInfo.PersistOn(hole, _frameHost.UniqueId);
                    }
                }
            }
            catch
            {

            }

            return hole;
        }

        /// <summary>
        /// True only for a host segment found as a bottom or top profile segment whose side is not
        /// rotated by slope; the bottom search comes first.
        /// </summary>
        private bool IsTopBottomPlateAndNotRotateBySlope(TotalFrame frame, string hostSegmentUID)
        {
            if (frame != null)
            {
                // A segment found as bottom is never also checked as top.
                if (frame.SearchBottomProfileSegment(hostSegmentUID) != null)
                {
                    return !frame.IsBottomRotateBySlope();
                }
                if (frame.SearchTopProfileSegment(hostSegmentUID) != null)
                {
                    return !frame.IsTopRotateBySlope();
                }
            }

            return false;
        }

        /// <summary>
        /// Turns a placed detail about the axis hand × facing so its hand matches the host: first
        /// to the host hand (or external vector), then again for the Rotate180 and Rotate90
        /// options. Section rotation and frame type decide whether the detail's hand starts
        /// reversed; any exception stops further turns.
        /// </summary>
        private void RotateDetailToZeroPositionOnBeam(FamilyInstance detail, XYZ FacingOfDetailsMustPointTo, FamilyInstance hostBeam, XYZ externalRotateVector)
        {
            try
            {
                // Host facing is compared with the detail's hand × facing to see whether the
                // detail is upside down relative to the host.
                XYZ hostFacingNormal = hostBeam.GetFacingOrientation();
                var handOfBeamReal = hostBeam.HandOrientation;
                // For an arc host the hand is taken from the datum plane at the detail's location,
                // since it changes along the arc.
                var arc = hostBeam.GetLocationCurveCurve() as Arc;
                if (arc != null)
                {
                    handOfBeamReal = datumPlane.GetRotateVector(detail.GetLocationPointPoint());
                }

                // An external vector replaces the host hand, keeping the host hand's sign: with
                // host hand (-1,0,0) and external (1,0,0) the result is (-1,0,0).
                if (!externalRotateVector.IsTwoPointsEqual(XYZ.Zero))
                {
                    if (handOfBeamReal.IsVectorPointingToSide(externalRotateVector))
                    {
                        handOfBeamReal = externalRotateVector;
                    }
                    else
                    {
                        handOfBeamReal = externalRotateVector.Negate();
                    }
                }

                // Current detail axes; the cross product of hand and facing is the rotation axis
                // for both turns.
                XYZ orientationOfDetailFacing = detail.FacingOrientation;
                XYZ orientationOfDetailHand = detail.HandOrientation;
                // Hand × facing; for hand (1,0,0) and facing (0,1,0) it is (0,0,1).
                XYZ orientationOfDetailFacingCrossHand = orientationOfDetailHand.CrossProduct(orientationOfDetailFacing);
                var isDetailNeedFlipFacingExactInitialy = false;
                // Host's cross-section rotation angle, compared against exact multiples of π/2
                // below.
                var sectionRotation = BeamCreator.GetSectionRotation(hostBeam);
                var isStudsNeedRotate = false;
                // Wall and other non-flat frames test section rotation 0 and π; flat frames test
                // -π/2 and π/2.
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.FlatFrame)
                {
                    // At rotation 0 the detail is reversed when its hand × facing equals the host
                    // facing; at π when it equals the reverse.
                    if (DoubleUtilities.IsDoublesEqual(sectionRotation, 0))
                    {
                        if (orientationOfDetailFacingCrossHand.IsVectorsEqual(hostFacingNormal))
                        {
                            isDetailNeedFlipFacingExactInitialy = true;
                            isStudsNeedRotate = true;
                        }
                    }
                    else if (DoubleUtilities.IsDoublesEqual(sectionRotation, Math.PI))
                    {
                        if (orientationOfDetailFacingCrossHand.Negate().IsVectorsEqual(hostFacingNormal))
                        {
                            isDetailNeedFlipFacingExactInitialy = true;
                            isStudsNeedRotate = true;
                        }
                    }
                }
                else
                {
                    // Flat frames use the quarter-turn section rotations with the same tests.
                    if (DoubleUtilities.IsDoublesEqual(sectionRotation, -Math.PI / 2))
                    {
                        if (orientationOfDetailFacingCrossHand.IsVectorsEqual(hostFacingNormal))
                        {
                            isDetailNeedFlipFacingExactInitialy = true;
                            isStudsNeedRotate = true;
                        }
                    }
                    else if (DoubleUtilities.IsDoublesEqual(sectionRotation, Math.PI / 2))
                    {
                        if (orientationOfDetailFacingCrossHand.Negate().IsVectorsEqual(hostFacingNormal))
                        {
                            isDetailNeedFlipFacingExactInitialy = true;
                            isStudsNeedRotate = true;
                        }
                    }
                    else
                    {
                        // Other flat-frame rotations decide only for details on studs, by whether
                        // the host faces along the frame direction.
                        if (this.VertHoleSettings.StudsType == StudType.DetailsOnStud)
                        {
                            if (hostFacingNormal.IsVectorPointingToSide(this.FrameStartToEndDirection))
                            {
                                if (orientationOfDetailFacingCrossHand.Negate().IsVectorsEqual(hostFacingNormal))
                                {
                                    isDetailNeedFlipFacingExactInitialy = true;
                                    isStudsNeedRotate = true;
                                }
                            }
                            else
                            {
                                if (orientationOfDetailFacingCrossHand.IsVectorsEqual(hostFacingNormal))
                                {
                                    isDetailNeedFlipFacingExactInitialy = true;
                                    isStudsNeedRotate = true;
                                }
                            }
                        }
                    }
                }

                // Target hand for the first turn is the current hand, reversed when the detail
                // starts flipped.
                XYZ HandOrientationIsMustBe = detail.HandOrientation;
                if (isDetailNeedFlipFacingExactInitialy)
                {
                    HandOrientationIsMustBe = detail.HandOrientation.Negate();
                }
                // With the global setting, a flip of the hand replaces the reversal, and the
                // target becomes the hand after the flip.
                if (GLOBAL_SETTINGS.DETAILS_FLIP_HAND && isStudsNeedRotate)
                {
                    if (detail.CanFlipHand)
                    {
                        if (detail.flipHand())
                        {
                            DocumentRefreshUtils.RegenerateDocument(doc);
                        }
                        // Read after the flip, so the first turn aligns the actual hand.
                        HandOrientationIsMustBe = detail.HandOrientation;
                    }
                }

                // Angle in the plane around the axis, from the target hand to the host hand.
                double angle = HandOrientationIsMustBe.AngleOnPlaneTo(handOfBeamReal, orientationOfDetailFacingCrossHand);
                // Turns under 0.001 and a full turn are skipped: 3.14 turns, 6.2831 counts as 2π
                // and does not.
                if (angle > 0.001 && !DoubleUtilities.IsDoublesEqual(angle, 2 * Math.PI))
                {
                    var line = LineUtils.NewLineUnbound(detail.GetLocationPointPoint(), orientationOfDetailFacingCrossHand);
                    ElementTransformUtils.RotateElement(detail.Document, detail.Id, line, angle);
                    if (BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.CommonTypeInfoBase.RegenerateDocumentBeforeAfterRotate)
                    {
                        DocumentRefreshUtils.RegenerateDocument(doc);
                    }
                }
                // Read again after the first turn so the option turns start from the real
                // orientation.
                HandOrientationIsMustBe = detail.HandOrientation;
                // Rotate180 reverses the target hand.
                if (VertHoleSettings.Rotate180)
                {
                    HandOrientationIsMustBe = HandOrientationIsMustBe.Negate();
                }

                // Rotate90 crosses the hand with the fixed up vector, or with the frame direction
                // for details on studs: hand (1,0,0) × (0,0,1) gives (0,-1,0).
                if (VertHoleSettings.Rotate90)
                {
                    var rotateVector = this.frameBottomToTopDirection;
                    if (this.VertHoleSettings.StudsType == StudType.DetailsOnStud)
                    {
                        rotateVector = this.FrameStartToEndDirection;
                    }
                    // Applied after Rotate180, so both options together give a quarter turn from
                    // the reversed hand.
                    HandOrientationIsMustBe = HandOrientationIsMustBe.CrossProduct(rotateVector);
                }
                // Second turn from the current hand to the option target, with the same skip rule.
                angle = detail.HandOrientation.AngleOnPlaneTo(HandOrientationIsMustBe, orientationOfDetailFacingCrossHand);
                if (angle > 0.001 && !DoubleUtilities.IsDoublesEqual(angle, 2 * Math.PI))
                {
                    var line = LineUtils.NewLineUnbound(detail.GetLocationPointPoint(), orientationOfDetailFacingCrossHand);
                    ElementTransformUtils.RotateElement(detail.Document, detail.Id, line, angle);
                    if (BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.CommonTypeInfoBase.RegenerateDocumentBeforeAfterRotate)
                    {
                        DocumentRefreshUtils.RegenerateDocument(doc);
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Flips the instance's facing only when it points exactly opposite the target;
        /// perpendicular or already aligned facings are left alone.
        /// </summary>
        public static void FlipFacingToDirection(FamilyInstance newBeam, XYZ flipFacingToDirection)
        {
            try
            {
                if (newBeam != null && newBeam.CanFlipFacing)
                {
                    // Requires a non-null instance that allows facing flips.
                    if (newBeam.GetFacingOrientation().Negate().IsVectorsEqual(flipFacingToDirection))
                    {
                        newBeam.flipFacing();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// With openings excluded, rejects a stud that shares an opening with its neighbour; the
        /// opposite neighbour is also checked when offsetting from the location line with zero
        /// offset. With openings included, or on any exception, the result is true.
        /// </summary>
        protected bool IsValidCrossOpenings(CurveAndVerticalSegment curveAndVerticalSegment, CurveAndVerticalSegment nextCurveAndVerticalSegment, CurveAndVerticalSegment nextOppositeCurveAndVerticalSegment, VerticalHolesInfo verticalHolesInfo)
        {
            try
            {
                // Only the setting that excludes openings applies this filter.
                if (!verticalHolesInfo.IncludeOpenings)
                {
                    // Detail would sit between two studs of the same opening.
                    if (curveAndVerticalSegment.IsEqualOpenings(nextCurveAndVerticalSegment))
                    {
                        return false;
                    }
                    // Callers pass the clamped opposite neighbour; null skips this part.
                    if (nextOppositeCurveAndVerticalSegment != null)
                    {
                        // A zero offset from the location line puts the detail on the stud line
                        // itself, so both neighbours matter.
                        if (verticalHolesInfo.OffsetFromLocationLine && DoubleUtilities.IsDoublesEqual(verticalHolesInfo.Offset, 0))
                        {
                            if (curveAndVerticalSegment.IsEqualOpenings(nextOppositeCurveAndVerticalSegment))
                            {
                                return false;
                            }
                        }
                    }



                }
            }
            catch
            {

            }

            // Default is to allow.
            return true;
        }

        /// <summary>
        /// Requires the neighbour on the offset side to be farther than Offset in 2D; studs 0.4
        /// apart with Offset 0.5 fail, and exactly 0.5 also fails because the test is strict.
        /// Details on studs and intersections with no neighbour on that side always pass.
        /// </summary>
        protected bool IsValidDistanceLength(VerticalHolesInfo verticalHolesInfo, List<Tuple<XYZ, CurveAndVerticalSegment>> list, int i, OffsetFromType offsetTypeLeftRightOrCenter, bool detailsOnStud = false)
        {
            try
            {
                // Details on studs have no spacing limit.
                if (detailsOnStud)
                {
                    return true;
                }
                // FromRight compares with the next intersection; the last one has none and passes.
                if (offsetTypeLeftRightOrCenter == OffsetFromType.FromRight)
                {
                    if (i < list.Count - 1)
                    {
                        return PointUtils.Get2DDistance(list[i].Item1, list[i + 1].Item1) > verticalHolesInfo.Offset;
                    }
                }
                else if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft)
                {
                    // FromLeft compares with the previous intersection; the first one has none and
                    // passes.
                    if (i > 0)
                    {
                        return PointUtils.Get2DDistance(list[i].Item1, list[i - 1].Item1) > verticalHolesInfo.Offset;
                    }
                }
            }
            catch
            {

            }

            // Center and other types pass, as does any exception.
            return true;
        }

        /// <summary>
        /// Filters top and bottom hosts by slope. CutOnlySlopedTopBottom keeps only sloped hosts
        /// and wins when both options apply; CutSlopedTopBottom false keeps only level ones;
        /// neither keeps all.
        /// </summary>
        protected bool IsValidForTopBottomCut(FamilyInstance topBeam, VerticalHolesInfo verticalHolesInfo)
        {
            try
            {
                // First rule: only sloped hosts.
                bool allowOnlySlopedBottomTop = verticalHolesInfo.CutOnlySlopedTopBottom;
                // Second rule: sloped hosts not wanted, so only level hosts.
                bool allowOnlyNotSlopedBottomTop = verticalHolesInfo.CutSlopedTopBottom is false;
                // Neither rule active means no direction test.
                var ignoreVectorForConsideration = (!allowOnlySlopedBottomTop && !allowOnlyNotSlopedBottomTop);
                if (!ignoreVectorForConsideration)
                {
                    var curveFilter = topBeam.GetLocationCurveCurve();
                    var beamDirectionTMP = curveFilter.GetVectorOfCurve();
                    var isBottomTopSlopedTMP = false;
                    // An arc is sloped when the angle from the frame direction to the arc's
                    // vector, measured on the plane with normal start-to-end × bottom-to-top, is
                    // not zero.
                    if (curveFilter is Arc)
                    {
                        // Plane normal is perpendicular to both frame directions, so the angle is
                        // measured within the frame plane.
                        var mustBe = this.FrameStartToEndDirection.AngleOnPlaneTo(beamDirectionTMP, this.FrameStartToEndDirection.CrossProduct(this.FrameBottomToTopDirection));
                        isBottomTopSlopedTMP = (!AngleUtils.IsAngle0(mustBe));
                    }
                    else
                    {
                        // A line is sloped when it is not parallel to the frame direction either
                        // way.
                        isBottomTopSlopedTMP = (!this.FrameStartToEndDirection.IsVectorsEqualAnySide(beamDirectionTMP));
                    }

                    // Only-sloped rule returns the slope result directly.
                    if (allowOnlySlopedBottomTop)
                    {
                        return isBottomTopSlopedTMP;
                    }

                    // Only-level rule returns the opposite.
                    return !isBottomTopSlopedTMP;
                }
            }
            catch
            {

            }
            // No active rule, or an exception, allows the cut.
            return true;
        }

        /// <summary>
        /// Requires the 2D distance to the neighbour to be at least MinDistanceBetweenStuds; 0.6
        /// against a minimum of 0.4 passes. A lone intersection is always allowed, and a -1 index
        /// throws into the catch and gives false.
        /// </summary>
        protected bool IsValidMinDistance(XYZ p0, List<Tuple<XYZ, CurveAndVerticalSegment>> list, int nextIndex, VerticalHolesInfo verticalHolesInfo)
        {
            try
            {
                // A single intersection with itself as neighbour has no spacing to check.
                if (list.Count == 1 && nextIndex == 0)
                {
                    return true;
                }

                // Index -1 from the center mode throws here, which rejects the intersection.
                var p1 = list[nextIndex].Item1;
                var distanceOfPointsMUST_BEbeetween2vsZero = PointUtils.Get2DDistance(p0, p1);
                // Equal to the minimum passes, unlike the strict spacing test in
                // IsValidDistanceLength.
                if (distanceOfPointsMUST_BEbeetween2vsZero >= verticalHolesInfo.MinDistanceBetweenStuds)
                {
                    return true;
                }
            }
            catch
            {

            }

            // Too close, or an exception.
            return false;
        }

        /// <summary>
        /// Moves the point onto the insert face by sliding it along the stud's direction: a
        /// vertical stud, a face plane at z = 3 and the point (5,0,2.9) give (5,0,3). Side-face
        /// locations fall back to a perpendicular projection; otherwise no hit returns null.
        /// </summary>
        public XYZ ProjectInsertPointOnHostFace(FaceAndTransfom faceForInsert, XYZ insertPoint, VirtualBeam supportBeam, InsertLocation insertLocation)
        {
            XYZ changed = null;

            try
            {
                if (insertPoint != null)
                {
                    var normalOfFace = DetailsUpdaterUtils.GetNormal(faceForInsert.Face as PlanarFace, faceForInsert.T);
                    var originFaceWall = (faceForInsert.Face as PlanarFace).Origin;
                    if (faceForInsert.T != null)
                    {
                        originFaceWall = faceForInsert.T.OfPoint(originFaceWall);
                    }

                    Curve autoGenerated = null;
                    // The stud's location curve sets the slide direction.
                    var supportLC = supportBeam.LocationCurve;
                    // Arc studs: the arc is moved through the point and made unbound, so the slide
                    // follows the curve.
                    if (supportLC is Arc)
                    {
                        autoGenerated = CurveUtils.MoveArcOnPlaneWithOrigin(supportLC as Arc, insertPoint);
                        autoGenerated = CurveUtils.MakeUnbound(autoGenerated);
                    }
                    else
                    {
                        // Straight studs: a bound line through the point, 10 units along the
                        // stud's vector each way.
                        var a = supportLC.GetVectorOfCurve();
                        autoGenerated = LineUtils.NewLineBound(insertPoint + a.Negate() * 10, insertPoint + a * 10);
                    }
                    // Intersection with the face plane in model coordinates; the point is passed
                    // as reference, with false as the last flag unlike the location-line
                    // intersections.
                    changed = IntersectionUtils.CurvePlaneIntersection(autoGenerated, PlaneUtils.NewPlane(normalOfFace, originFaceWall), insertPoint, false);
                    // No intersection: only side faces accept a plain projection.
                    if (changed == null)
                    {
                        if (InsertLocationUtils.IsLocationOnSideFaces(insertLocation))
                        {
                            // Perpendicular projection onto the face plane.
                            changed = ProjectionUtils.PointProjectionOnPlane(PlaneUtils.NewPlane(normalOfFace, originFaceWall), insertPoint);
                        }
                    }
                }
            }
            catch
            {

            }

            // Null when the point was null, nothing was hit, or an exception occurred.
            return changed;
        }

        /// <summary>
        /// Returns the host's facing orientation, reversed when it points away from
        /// searchDirection; facing (0,0,-1) with search (0,0,1) gives (0,0,1), and a perpendicular
        /// search keeps the facing as is.
        /// </summary>
        protected XYZ GetSearchDirection(FamilyInstance topBeam, XYZ searchDirection)
        {
            var topBeamFacingOrientation = topBeam.GetFacingOrientation();
            // Negative dot product means opposite half-spaces.
            if (searchDirection.DotProduct(topBeamFacingOrientation) < 0)
            {
                return topBeamFacingOrientation.Negate();
            }
            else
            {
                return topBeamFacingOrientation;
            }
        }

        /// <summary>
        /// No body in this class; being virtual, a subclass can supply the top-plate cut, which
        /// CreateUpdateHolesInner calls first in each pass.
        /// </summary>
        public virtual void CutTop(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
        }

        /// <summary>
        /// No body in this class; a subclass can supply the bottom-plate cut, which runs after the
        /// top and top-cover cuts.
        /// </summary>
        public virtual void CutBottom(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
        }

        /// <summary>
        /// No body in this class; a subclass can supply the sill cut, called before both header
        /// cuts.
        /// </summary>
        public virtual void CutSill(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
        }

        /// <summary>
        /// Shared loop for top-profile hosts: same chain as CutNogging, but the stud comes from a
        /// callback and studType reaches CalculateInsertPoint and IsBeamLcIntersectingFaceFlane, so
        /// top covers skip the connection checks. The host segment UID comes from the top profile
        /// segment.
        /// </summary>
        protected void InsertDetailsOnTop(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, Autodesk.Revit.DB.XYZ vecOfLeft, Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>> topSeg, FamilyInstance hostBeam, InsertLocation insertLocation, Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> getVirtualBeamCallback, StudType studType)
        {
            #region ON TOP FLANGE
            for (int i = 0; i < topSeg.Item2.Count; i++)
            {
                try
                {
                    XYZ faceSearchDirection;
                    var faceForInsert = PickFaceForInsert(hostBeam, insertLocation, totalWallFrame.CommonWallFrameInfo.FrameV, null, topSeg.Item2[i].Item1, out faceSearchDirection);
                    if (faceForInsert != null)
                    {
                        var inter = topSeg.Item2[i];
                        // Callback lets the caller decide how the stud is built from an
                        // intersection.
                        var vBeam = getVirtualBeamCallback(vecOfLeft, inter, doc);
                        // Studs without side flags are skipped when the left/right-only setting is
                        // on.
                        if (!IsSupportStudValid(vBeam))
                        {
                            continue;
                        }

                        // studType is not passed here, unlike in the sill loop.
                        var next = GetNextIndex(i, topSeg.Item2.Count, vBeam, vecOfLeft, out var off, out var nextIndexOnOppositeSide);
                        if (this.IsValidMinDistance(inter.Item1, topSeg.Item2, next, this.VertHoleSettings) && IsValidCrossOpenings(inter.Item2, topSeg.Item2[next].Item2, topSeg.Item2[nextIndexOnOppositeSide].Item2, this.VertHoleSettings))
                        {
                            TwoBoundingPlanesOfElement boundingPlanesForDirectionDetermination;
                            var insertPoint = CalculateInsertPoint(totalWallFrame, vecOfLeft, topSeg.Item2, inter, next, hostBeam, doc, insertLocation, ref faceForInsert, vBeam, out boundingPlanesForDirectionDetermination, off, faceSearchDirection, studType);
                            if (IsValidDistanceLength(this.VertHoleSettings, topSeg.Item2, i, off))
                            {
                                insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, vBeam, insertLocation);
                                if (IsValidInsertPoint(insertPoint, faceForInsert, off, vBeam, hostBeam, insertLocation))
                                {
                                    if (IsBeamLcIntersectingFaceFlane(vBeam, faceForInsert, hostBeam, boundingPlanesForDirectionDetermination, insertPoint, insertLocation, studType))
                                    {
                                        // isDetailFromStud keeps its default of true and the
                                        // insert location is not passed, so the details-on-stud
                                        // side override in InsertHole does not apply.
                                        AddToCreatedDictionary(this.InsertHole(doc, totalWallFrame, framingSymbol, topSeg.Item1.Seg.UID, hostBeam, faceForInsert, inter, insertPoint, vecOfLeft, off, vBeam), hostBeam);
                                    }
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

        #endregion

        #region ON BOT FLANGE
        /// <summary>
        /// Bottom-profile version of InsertDetailsOnTop, storing the bottom segment's UID; the
        /// studType lets bottom pads skip the connection checks.
        /// </summary>
        protected void InsertDetailsBottom(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, Autodesk.Revit.DB.XYZ vecOfLeft, Tuple<CurveAndBottomProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>> topSeg, FamilyInstance hostBeam, InsertLocation insertLocation, Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> getVirtualBeamCallback, StudType studType)
        {
            for (int i = 0; i < topSeg.Item2.Count; i++)
            {
                try
                {
                    XYZ faceSearchDirection;
                    var faceForInsert = PickFaceForInsert(hostBeam, insertLocation, totalWallFrame.CommonWallFrameInfo.FrameV, null, topSeg.Item2[i].Item1, out faceSearchDirection);
                    if (faceForInsert != null)
                    {
                        var inter = topSeg.Item2[i];
                        var vBeam = getVirtualBeamCallback(vecOfLeft, inter, doc);
                        if (!IsSupportStudValid(vBeam))
                        {
                            continue;
                        }
                        var next = GetNextIndex(i, topSeg.Item2.Count, vBeam, vecOfLeft, out var off, out var nextIndexOnOppositeSide);
                        if (this.IsValidMinDistance(inter.Item1, topSeg.Item2, next, this.VertHoleSettings) && IsValidCrossOpenings(inter.Item2, topSeg.Item2[next].Item2, topSeg.Item2[nextIndexOnOppositeSide].Item2, this.VertHoleSettings))
                        {
                            TwoBoundingPlanesOfElement boundingPlanesForDirectionDetermination;
                            var insertPoint = CalculateInsertPoint(totalWallFrame, vecOfLeft, topSeg.Item2, inter, next, hostBeam, doc, insertLocation, ref faceForInsert, vBeam, out boundingPlanesForDirectionDetermination, off, faceSearchDirection, studType);
                            if (IsValidDistanceLength(this.VertHoleSettings, topSeg.Item2, i, off))
                            {
                                insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, vBeam, insertLocation);
                                if (IsValidInsertPoint(insertPoint, faceForInsert, off, vBeam, hostBeam, insertLocation))
                                {
                                    if (IsBeamLcIntersectingFaceFlane(vBeam, faceForInsert, hostBeam, boundingPlanesForDirectionDetermination, insertPoint, insertLocation, studType))
                                    {
                                        AddToCreatedDictionary(this.InsertHole(doc, totalWallFrame, framingSymbol, topSeg.Item1.Seg.UID, hostBeam, faceForInsert, inter, insertPoint, vecOfLeft, off, vBeam), hostBeam);
                                    }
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

        #endregion
        #region ON SILL
        /// <summary>
        /// Sill version of the same loop; studType also goes to GetNextIndex, and the host beam's
        /// UniqueId is stored as the host segment id, since a sill has no profile segment UID here.
        /// </summary>
        protected void InsertDetailsOnSill(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, Autodesk.Revit.DB.XYZ vecOfLeft, Tuple<CurveAndFrameOpeningSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>> topSeg, FamilyInstance hostBeam, InsertLocation insertLocation, Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> getVirtualBeamCallback, StudType studType)
        {
            for (int i = 0; i < topSeg.Item2.Count; i++)
            {
                try
                {
                    XYZ faceSearchDirection;
                    var faceForInsert = PickFaceForInsert(hostBeam, insertLocation, totalWallFrame.CommonWallFrameInfo.FrameV, null, topSeg.Item2[i].Item1, out faceSearchDirection);
                    if (faceForInsert != null)
                    {
                        var inter = topSeg.Item2[i];
                        var vBeam = getVirtualBeamCallback(vecOfLeft, inter, doc);
                        
                        if(!IsSupportStudValid(vBeam))
                        {
                            continue;
                        }

                        // Only loop that passes the stud type to GetNextIndex.
                        var next = GetNextIndex(i, topSeg.Item2.Count, vBeam, vecOfLeft, out var off, out var nextIndexOnOppositeSide, studType);
                        if (this.IsValidMinDistance(inter.Item1, topSeg.Item2, next, this.VertHoleSettings) && IsValidCrossOpenings(inter.Item2, topSeg.Item2[next].Item2, topSeg.Item2[nextIndexOnOppositeSide].Item2, this.VertHoleSettings))
                        {
                            TwoBoundingPlanesOfElement boundingPlanesForDirectionDetermination;
                            var insertPoint = CalculateInsertPoint(totalWallFrame, vecOfLeft, topSeg.Item2, inter, next, hostBeam, doc, insertLocation, ref faceForInsert, vBeam, out boundingPlanesForDirectionDetermination, off, faceSearchDirection, studType);
                            if (IsValidDistanceLength(this.VertHoleSettings, topSeg.Item2, i, off))
                            {
                                insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, vBeam, insertLocation);
                                if (IsValidInsertPoint(insertPoint, faceForInsert, off, vBeam, hostBeam, insertLocation))
                                {
                                    if (IsBeamLcIntersectingFaceFlane(vBeam, faceForInsert, hostBeam, boundingPlanesForDirectionDetermination, insertPoint, insertLocation, studType))
                                    {
                                        // Host id is the beam's UniqueId rather than a segment
                                        // UID.
                                        AddToCreatedDictionary(this.InsertHole(doc, totalWallFrame, framingSymbol, hostBeam.UniqueId, hostBeam, faceForInsert, inter, insertPoint, vecOfLeft, off, vBeam), hostBeam);
                                    }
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

        #endregion

        /// <summary>
        /// Filters studs by their side flags when AddDetailsOnlyIfVerticalElementHasLeftRight is
        /// on; a null wrapper or null beam is not filtered and passes.
        /// </summary>
        private bool IsSupportStudValid(VirtualBeam supportStud)
        {
            // Without a real beam there are no parameters to read.
            if (supportStud?.Beam != null)
            {
                // Stud needs its left or its right flag set.
                if (VertHoleSettings.AddDetailsOnlyIfVerticalElementHasLeftRight)
                {
                    return FramingParameterUtils.GetParameterValueAsBooleanNotNullable(supportStud.Beam, GLOBAL_PARAMETERS.LEFT_SIDE) || FramingParameterUtils.GetParameterValueAsBooleanNotNullable(supportStud.Beam, GLOBAL_PARAMETERS.RIGHT_SIDE);
                }
            }
            // Setting off, or no beam: every stud passes.
            return true;
        }

        /// <summary>
        /// No body in this class; a subclass can supply the top-cover cut, run right after the top
        /// cut.
        /// </summary>
        public virtual void CutTopCover(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
        }

        /// <summary>
        /// No body in this class; a subclass can supply the bottom-pad cut, run right after the
        /// bottom cut.
        /// </summary>
        public virtual void CutBottomPad(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
        }
    }
}
