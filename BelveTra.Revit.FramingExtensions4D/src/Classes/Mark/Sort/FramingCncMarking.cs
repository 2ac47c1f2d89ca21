/*
 * Writes a "CNC Part Position" parameter onto wooden framing members from the marking points found
 * where beams meet. Frames come from the current selection or, when that yields none, from the
 * whole project. For each host, every wood-configuration wooden frame first has that parameter
 * cleared on its non-empty wooden beams. The frame is then parsed into a FrameModelNew using the
 * injected parser factory and collectors, and its connected, intersecting and top-plate markings
 * are gathered. WriteCncPartPositionParameter turns each beam's cached markings into a text of
 * reference sides and sorted distances, while the run sets the global frame host type for its
 * duration and checks the progress window for cancellation between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.FrameModel;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.Utils;
using BelveTra.Geometry;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    /// <summary>
    /// Holds the collaborators one marking run needs; the collectors are shared by every frame,
    /// while a new parser and FrameModelNew are built for each frame.
    /// </summary>
    public class FramingCncMarking
    {
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// Chooses the progress message text and is pushed into GLOBAL_STATE for the length of a
        /// run.
        /// </summary>
        private readonly HostType _hostType;
        private readonly List<Type> _validFrameHostTypes;

        private readonly IFactory<IBeamParserWithMarkingCollector, IBeamParserWithMarkingCollectorProviderArgs> _beamParserProvider;
        private readonly IConnectedParsedBeamsCollector _connectedParsedBeamsCollector;
        /// <summary>
        /// Shares its interface with the connected-beams collector; the two are told apart only by
        /// their order in the FrameModelNew constructor call.
        /// </summary>
        private readonly IConnectedParsedBeamsCollector _intersectingBeamsCollector;
        private readonly IMarkingInfoCollector _topPlatesExternalIntersectionsMarkingsProvider;

        /// <summary>
        /// Builds a fully wired instance through the marking provider, giving it a
        /// DocumentContainer over the UIDocument's application rather than the UIDocument itself.
        /// </summary>
        public static FramingCncMarking GetCncMarker(UIDocument uiDoc)
        {
            return new Providers.FramingCncMarkingProviders.FramingCNCMarkingProviderV2(new DocumentContainer(uiDoc.Application)).Provide();
        }

        public FramingCncMarking(
            UIDocument uiDoc,
            HostType hostType,
            IFactory<IBeamParserWithMarkingCollector, IBeamParserWithMarkingCollectorProviderArgs> beamParserProvider,
            IConnectedParsedBeamsCollector connectedParsedBeamsCollector,
            IConnectedParsedBeamsCollector intersectingBeamsCollector,
            IMarkingInfoCollector topPlatesExternalIntersectionsMarkingsProvider
        )
        {
            _uiDoc = uiDoc;
            _hostType = hostType;
            _validFrameHostTypes = ValidFrameHostTypes.GetValidFrameHostTypes();
            
            _beamParserProvider = beamParserProvider;
            _connectedParsedBeamsCollector = connectedParsedBeamsCollector;
            _intersectingBeamsCollector = intersectingBeamsCollector;
            _topPlatesExternalIntersectionsMarkingsProvider = topPlatesExternalIntersectionsMarkingsProvider;
        }

        /// <summary>
        /// Runs on the frames from GetFrames and closes the progress window at the end.
        /// </summary>
        public Result WriteCncPositionsForMarking()
        {
            return WriteCncPositionsForMarking(GetFrames());
        }

        /// <summary>
        /// Returns Cancelled as soon as the progress window is gone or the user cancels, Failed if
        /// an error escapes the per-frame handling, otherwise Succeeded. Every return, cancellation
        /// included, passes through the finally block. Pass closeProgressOnExit as false to leave
        /// the window open for a caller that goes on with more work.
        /// </summary>
        public Result WriteCncPositionsForMarking(List<WallAndFrames> allFrames, bool closeProgressOnExit = true)
        {
            var r = Result.Succeeded;
            // Saved so the finally block can restore the caller's value on every path out of the
            // method.
            var frameHostType = GLOBAL_STATE.FRAME_HOST_TYPE;
            try
            {
                GLOBAL_STATE.InitFrameHostType(_hostType);

                // A caller may already have a window open; only when none is shown is a new one
                // opened, with a cancel button.
                if (!ProgressUtilities.IsShown())
                {
                    ProgressUtilities.Show(FramingLocalizationUtils.GetString("messageMarkingFrames"), true);
                    Progress.ShowCancelButton();
                }

                // If the window still is not shown, the run stops as Cancelled, since every later
                // check reads the window's state.
                if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                int wallIndex = 0;
                foreach (WallAndFrames wallAndFrames in allFrames)
                {
                    #region Progress notification

                    if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                    if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                    #endregion Progress notification

                    // Null entries are skipped before wallIndex is incremented, so for entries [a,
                    // null, b] the status reads 1 of 3 and then 2 of 3.
                    if (wallAndFrames == null) continue;

                    string message = "messageMarkingWallFrames";
                    // Walls keep the default message; floors and ceilings share one text and roofs
                    // have their own.
                    switch (_hostType)
                    {
                        case HostType.Floor:
                        case HostType.Ceiling:
                            message = "messageMarkingWallFramesFloor";
                            break;

                        case HostType.Roof:
                            message = "messageMarkingWallFramesRoof";
                            break;
                    }

                    #region Progress notification

                    // The format arguments are the running index, the list size, the parent host's
                    // element id and the direct frame host's mark.
                    Progress.SetStatus(FramingLocalizationUtils.GetString("labelWritePossitionForCncMark") + Environment.NewLine +
                                       string.Format(FramingLocalizationUtils.GetString(message),
                                           ++wallIndex,
                                           allFrames.Count,
                                           wallAndFrames.FrameHost.ParentHost.Id.IntegerValue,
                                           wallAndFrames.FrameHost.DirectFrameHost.GetMark()));

                    #endregion Progress notification

                    // Only wooden frames of the main frame (Wood) configuration are marked. Other
                    // materials and configurations are skipped without touching their members.
                    var validFrames = wallAndFrames.Frames.FindAll(x => x.DefaultFrameInfo.DefaultCommonFramingSettings.GetStrMaterialType() == StructuralMaterialType.Wood);
                    validFrames.RemoveAll(x => TotalFrameExtensionMethods.GetConfigurationType(x) != Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Wood);

                    if (!validFrames.IsNullOrEmptyIList())
                    {
                        foreach (TotalFrame validFrame in validFrames)
                        {
                            #region Progress notification

                            if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                            if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                            #endregion Progress notification

                            // An exception for one frame is swallowed and the loop moves on to the
                            // next frame; it leaves r unchanged.
                            try
                            {
                                // This call also clears CNC Part Position on the returned beams,
                                // so a frame that later yields no markings or throws ends with
                                // empty values rather than earlier ones.
                                List<FamilyInstance> frameNonEmptyWoodenBeams = GetFrameWoodenNonEmptyMembers(_uiDoc.Document, validFrame);

                                if (!frameNonEmptyWoodenBeams.IsNullOrEmptyIList())
                                {
                                    // Frame directions come from the direct frame host; bounding
                                    // planes are fitted around the beams along those directions,
                                    // and both feed the parser built for this frame.
                                    FrameVectors frameVectors = new FrameVectors(new FramingHost(wallAndFrames.FrameHost.DirectFrameHost));
                                    var boundingPlanes = ElementsBoundaryByFrameVectorsUtils.DefineBoundingPlanesByMainFrame(frameNonEmptyWoodenBeams, frameVectors);

                                    var beamParser = _beamParserProvider.Construct(
                                        new IBeamParserWithMarkingCollectorProviderArgs(frameVectors, 
                                            boundingPlanes, new 
                                                BeamPositionVectorsByFrameRightAdjuster()));

                                    var frameModel = new FrameModelNew(beamParser, _connectedParsedBeamsCollector, _intersectingBeamsCollector, _topPlatesExternalIntersectionsMarkingsProvider,
                                        wallAndFrames.FrameHost.DirectFrameHost);
                                    // If no frame model can be generated from these beams, the
                                    // frame keeps only its cleared parameters.
                                    if (frameModel.GenerateFrame(frameNonEmptyWoodenBeams))
                                    {
                                        #region Progress notification

                                        if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                                        if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                                        #endregion Progress notification

                                        // Both collections must run before the check below, which
                                        // reads each beam's ConnectedBeams and IntersectingBeams.
                                        frameModel.CollectConnectedFrameBeams();
                                        frameModel.CollectIntersectingFrameBeams();

                                        // A frame whose beams neither connect to nor intersect
                                        // anything gets no marking pass and no write.
                                        if (frameModel.FrameBeams.Any(x => !x.ConnectedBeams.IsNullOrEmptyIList() || !x.IntersectingBeams.IsNullOrEmptyIList()))
                                        {
                                            frameModel.CollectMarkingInfo();

                                            #region Progress notification

                                            if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                                            if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                                            #endregion Progress notification

                                            // Top-most plates are looked up from the frame itself
                                            // and handed to a separate marking pass after the
                                            // general one.
                                            var topMostPlates = TotalFrameUtils.GetAllTopMostPlates(_uiDoc.Document, validFrame);
                                            frameModel.CollectMarkingInfoForTopPlates(topMostPlates);

                                            #region Progress notification

                                            if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                                            if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                                            #endregion Progress notification

                                            if (WriteCncPartPositionParameter(frameModel))
                                            {
                                                #region Progress notification

                                                if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                                                if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                                                #endregion Progress notification

                                                // r starts as Succeeded and only an error outside the
                                                // per-frame try sets it to Failed. A run in which
                                                // nothing was written still reports Succeeded.
                                                r = Result.Succeeded;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }

                            #region Progress notification

                            // Checked again after each frame, including one that threw, so a
                            // cancel takes effect before the next frame starts.
                            if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                            if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                            #endregion Progress notification
                        }
                    }

                    #region Progress notification

                    if (!ProgressUtilities.IsShown()) return Result.Cancelled;
                    if (ProgressUtilities.WasTerminatedByUser()) return Result.Cancelled;

                    #endregion Progress notification
                }
            }
            catch
            {
                // Reached only by errors outside the per-frame try, such as while building status
                // text or filtering frames.
                r = Result.Failed;
            }
            finally
            {
                // Runs on cancellation too, so a window opened by a caller is also hidden unless
                // closeProgressOnExit is false.
                if (closeProgressOnExit) ProgressUtilities.Hide(true);
                GLOBAL_STATE.FRAME_HOST_TYPE = frameHostType;
            }

            return r;
        }

        /// <summary>
        /// Uses the current selection when it yields frames and then clears that selection;
        /// otherwise falls back to every project frame grouped by host, leaving the selection
        /// untouched.
        /// </summary>
        private List<WallAndFrames> GetFrames()
        {
            List<WallAndFrames> framingInfos = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(_uiDoc.Document, _uiDoc, "", false, false, false, false, true);
            if (framingInfos.IsNullOrEmptyIList())
            {
                ProgressUtilities.SetStatus(FramingLocalizationUtils.GetString("globalCaptionCollectingFrameStuds"));
                framingInfos = AllProjectFrames.GetAllProjectFramesGroupedByHost(_uiDoc.Document);
            }
            else
            {
                SelectionUtils.ClearSelection(_uiDoc);
            }

            return framingInfos;
        }

        /// <summary>
        /// Builds one text per beam from the MarkingInfo list cached under the Markings key and
        /// writes it to CNC Part Position. The return value is that of the last beam written, so it
        /// is false when no beam had markings; an exception ends the loop and leaves r as it was.
        /// </summary>
        public static bool WriteCncPartPositionParameter(FrameModelNew frame)
        {
            bool r = false;

            try
            {
                if (frame != null && !frame.FrameBeams.IsNullOrEmptyIList())
                {
                    foreach (IParsedBeam beam in frame.FrameBeams)
                    {
                        if (beam.AdditionalCachedProperties?.ContainsKey("Markings") == true)
                        {
                            var markings = beam.AdditionalCachedProperties["Markings"] as List<MarkingInfo>;
                            if (markings?.Count != 0)
                            {
                                var b = new List<Tuple<int, double>>();
                                foreach (var markingInfo in markings)
                                {
                                    // Each marking becomes a pair of reference side and distance
                                    // from the beam's BP.Left plane, measured with regard to that
                                    // plane's normal.
                                    var refSide = CutParsingHelperUtils.GetRederenceSide(markingInfo.Position);
                                    var dist = PlaneUtils.GetDistanceToPlaneWithRegardOfPlaneNormal(markingInfo.Point, beam.BP.Left);

                                    // A pair on the same side at an equal distance, as judged by
                                    // IsDoublesEqual, is kept once, so two markings at one spot on
                                    // one side give a single entry.
                                    if (!b.Any(x => refSide == x.Item1 && x.Item2.IsDoublesEqual(dist)))
                                        b.Add(new Tuple<int, double>(refSide, dist));
                                }

                                // Sides are listed in ascending order, each followed by its
                                // distances sorted ascending and converted to display text. For
                                // pairs (3, 2.0), (1, 1.2) and (1, 0.5) the result is
                                // "1;t(0.5);t(1.2); 3;t(2.0)", where t is the display string of
                                // that length.
                                var groupedData = b.GroupBy(x => x.Item1).OrderBy(x => x.Key);
                                var distances = new List<string>();
                                foreach (var item in groupedData)
                                {
                                    var datas = item.ToList().Select(x => x.Item2).ToList();
                                    datas = datas.OrderBy(x => x).ToList();

                                    var values = new List<object> { item.Key };
                                    // The distance is converted with the beam's own document, so
                                    // the text follows that document's length display settings.
                                    datas.ForEach(x => values.Add(MyUnit.ConvertLengthFromApiToVisibleStringValue(x, beam.E.Document)));
                                    distances.Add(string.Join(";", values));
                                }

                                // Groups are joined with a semicolon and a space, values inside a
                                // group with a bare semicolon, so the space marks where the next
                                // side begins.
                                var finalValue = string.Join("; ", distances);
                                r = beam.E.SetParameterValue("CNC Part Position", finalValue);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return r;
        }

        /// <summary>
        /// Returns the frame's wooden beams that pass the non-empty filter, after clearing CNC Part
        /// Position on each of them.
        /// </summary>
        internal static List<FamilyInstance> GetFrameWoodenNonEmptyMembers(Document doc, TotalFrame totalWallFrame)
        {
            ISelectionFilter beamSelectionFilter = BeamSelection.NonEmptyBeamSelectionFilter(StructuralMaterialType.Wood);
            List<FamilyInstance> wallFrameBeams = totalWallFrame.GetAllFrameBeams(doc, true);
            wallFrameBeams.RemoveAll(x => !beamSelectionFilter.AllowElement(x));

            foreach (FamilyInstance beam in wallFrameBeams)
            {
                // Clearing happens before build-in-place beams are dropped, so those beams are
                // cleared too but are never marked.
                beam.SetParameterValue("CNC Part Position", "");
            }

            // When this global setting is on, build-in-place beams are removed from the result and
            // so take no part in parsing or marking.
            if (GLOBAL_SETTINGS.ExcludeBuildInPlaceElementsForCncMarking)
            {
                wallFrameBeams.RemoveAll(BeamCreator.IsBuildInPlace);
            }

            return wallFrameBeams;
        }
    }
}
