/*
 * Collects the preassembled parts of a wall frame into FrameModule groups, each with a mark and a
 * module type. Export pulls modules from the frame's end segments, T-joins, additional vertical
 * blocks and openings, in that order, and drops null entries. Many groups come from
 * CustomJoinFmModuleManager, which picks the preassembled family instances out of a segment's
 * beams for a given custom connection. Opening parts flagged as preassembled are taken whole
 * instead. For each opening the per-part modules are built first, then the modules tagged Left or
 * Right are merged into one per side by JoinLeftsAndRights. Failures are caught at several levels,
 * so a part or opening that throws yields fewer modules rather than stopping the export.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Autodesk.Revit.DB;
using Configurations = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FrameModules
{
    /// <summary>
    /// One exporter serves one frame and document. The mark configuration is looked up once in the
    /// constructor, and each Export call builds a new list from the frame's current state.
    /// </summary>
    public class FrameModulesExporter
    {
        /// <summary>
        /// Frame whose segments, T-joins, blocks and openings are read. The opening code reads the
        /// tool settings through this field even when GetOpeningModules is given another frame
        /// argument.
        /// </summary>
        public readonly TotalFrame _frame;
        private readonly Document _doc;
        /// <summary>
        /// Chosen by the frame's configuration type. In this class only the opening marks built
        /// through OpeningsFmModuleWriter use it.
        /// </summary>
        private readonly MarkConfig _markConfig;
        /// <summary>
        /// Wall mark handed to every mark builder here. In the marks of fully preassembled openings
        /// it sits between the module type and the opening mark.
        /// </summary>
        private string _wallMark;

        public FrameModulesExporter(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
            // The lookup runs only here, so a change to the frame's configuration type after
            // construction is not seen by this exporter.
            _markConfig = MarkConfig.GetConfig(_frame.GetConfigurationType());
        }

        /// <summary>
        /// Each source is an iterator or a list, and AddRange runs it to the end, so all beam
        /// lookups in the document happen during this call. The frame-end, T-join and block sources
        /// never yield null; the opening list has already dropped nulls and empty modules, so the
        /// Where is a last guard.
        /// </summary>
        public List<FrameModule> Export()
        {
            var modules = new List<FrameModule>();
            // This order fixes the order of the result: frame ends, then T-joins, then vertical
            // blocks, then openings.
            modules.AddRange(GetFrameEndsModules());
            modules.AddRange(GetTJoinModules());
            modules.AddRange(GetVerticalBlockModules());
            modules.AddRange(GetOpeningModules());
            return modules
                .Where(module => module != null)
                .ToList();
        }

        /// <summary>
        /// Passes the exporter's own frame openings, document, frame left-to-right direction, mark
        /// configuration and wall mark into the public overload.
        /// </summary>
        private IEnumerable<FrameModule> GetOpeningModules()
            => GetOpeningModules(
                _frame.FrameOpenings,
                _doc,
                _frame.CommonWallFrameInfo.FrameV.LeftToRight,
                _frame,
                _markConfig,
                _wallMark);

        /// <summary>
        /// Lazy iterator: none of this runs until Export enumerates it.
        /// </summary>
        private IEnumerable<FrameModule> GetTJoinModules()
        {
            // A missing T-join manager or a null T-join list gives no modules. A T-join without a
            // center segment is skipped.
            if (_frame.TJoinsManger?.TJoins != null)
            {
                foreach (var tJoin in _frame.TJoinsManger?.TJoins)
                {
                    if (tJoin.CenterSegment != null)
                    {
                        // Only the preassembled family instances among the center segment's beams,
                        // judged by this join's custom connection, are kept. An empty result means
                        // no module for this join.
                        var tJoinModuleElements = new CustomJoinFmModuleManager(tJoin.ConnectionConfig.CustomConnection)
                            .GetPreassembledElements<FamilyInstance>(tJoin.CenterSegment.GetAllBeams(_doc));

                        if (tJoinModuleElements.Any())
                        {
                            // Every T-join module of the wall gets the same mark, built from the
                            // wall mark alone. The type comes from the join's custom connection.
                            yield return new FrameModule(
                                tJoinModuleElements,
                                FmModuleWriter.GetTJoinFmModuleMark(_wallMark),
                                CustomJoinFmModuleManager.GetCustomJoinFmModuleType(tJoin.ConnectionConfig.CustomConnection));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields one module per frame end segment whose custom connection finds at least one
        /// preassembled beam among the segment's beams.
        /// </summary>
        private IEnumerable<FrameModule> GetFrameEndsModules()
        {
            foreach (var frameEndSegment in _frame.SideSegments)
            {
                var frameEndSegmentElements = new CustomJoinFmModuleManager(frameEndSegment.ConnectionConfig.CustomConnection)
                    .GetPreassembledElements<FamilyInstance>(frameEndSegment.GetAllBeams(_doc));

                if (frameEndSegmentElements.Any())
                {
                    // Attached nogging bays are added only when the preassembled count equals the
                    // total beam count of the connection definition. Example: with a 3-beam
                    // definition and 3 preassembled beams found, the noggings join; with 2 of 3,
                    // the module holds only those 2 beams.
                    if (frameEndSegmentElements.Count == frameEndSegment.ConnectionConfig.CustomConnection.Definition.GetTotalBeamCount())
                    {
                        var attachedNoggings = FrameEndsFMModuleWriter.GetAttachedNoggingBaysToFrameSide(frameEndSegment.Side, _frame, _doc);
                        // The noggings go into the same list, so they share the end segment's mark
                        // and module type.
                        frameEndSegmentElements.AddRange(attachedNoggings);
                    } 
                    yield return new FrameModule(
                        frameEndSegmentElements,
                        FmModuleWriter.GetFrameEndSegmentFmModuleMark(frameEndSegment, _wallMark),
                        CustomJoinFmModuleManager.GetCustomJoinFmModuleType(frameEndSegment.ConnectionConfig.CustomConnection));
                }
            }
        }

        private IEnumerable<FrameModule> GetVerticalBlockModules()
        {
            // A missing additional-elements manager or vertical-block manager falls back to an
            // empty list, so no modules are produced.
            foreach (var verticalBlock in _frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks ?? new List<AdditionalVerticalBlock>())
            {
                // The block's own block setting serves as the custom connection that picks
                // preassembled beams from its created segment.
                var blockElements = new CustomJoinFmModuleManager(verticalBlock.Settings.Block)
                    .GetPreassembledElements<FamilyInstance>(verticalBlock.CreatedSegment.GetAllBeams(_doc));

                if (blockElements.Any())
                {
                    // All vertical block modules share one mark, built from the wall mark alone.
                    yield return new FrameModule(
                        blockElements,
                        FmModuleWriter.GetVerticalBlockFmModuleMark(_wallMark),
                        CustomJoinFmModuleManager.GetCustomJoinFmModuleType(verticalBlock.Settings.Block));
                }
            }
        }

        private IEnumerable<FrameModule> GetHorizontalNoggingBlockModules()
        {
            foreach (var horizontalBlock in _frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks ?? new List<AdditionalVerticalBlock>())
            {
                var blockElements = new CustomJoinFmModuleManager(horizontalBlock.Settings.Block)
                    .GetPreassembledElements<FamilyInstance>(horizontalBlock.CreatedSegment.GetAllBeams(_doc));

                if (blockElements.Any())
                {
                    yield return new FrameModule(
                        blockElements,
                        FmModuleWriter.GetVerticalBlockFmModuleMark(_wallMark),
                        CustomJoinFmModuleManager.GetCustomJoinFmModuleType(horizontalBlock.Settings.Block));
                }
            }
        }

        /// <summary>
        /// Returns null when the connection is null or none of the beams is preassembled for it.
        /// Callers add the result without checking, and the nulls are removed once all openings are
        /// processed. The side defaults to Undefined, and JoinLeftsAndRights only merges Left and
        /// Right.
        /// </summary>
        private FrameModule GetFmModule(CustomConnectionBase customConnection, List<FamilyInstance> allBeams, string fmModuleMark, FrameModuleSide side = FrameModuleSide.Undefined)
        {
            if (customConnection != null)
            {
                var moduleElements = new CustomJoinFmModuleManager(customConnection)
                    .GetPreassembledElements<FamilyInstance>(allBeams);

                if (moduleElements.Any())
                {
                    return new FrameModule(
                        moduleElements,
                        fmModuleMark,
                        CustomJoinFmModuleManager.GetCustomJoinFmModuleType(customConnection),
                        side);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the left module, then the right one, tagged Left and Right so that
        /// JoinLeftsAndRights can merge them with other modules of the same side. If the left part
        /// throws, the right part is never tried and an empty list comes back. If the right part
        /// throws, the left module is kept.
        /// </summary>
        private List<FrameModule> GetFmModules(
            SingleTrimmerStudManager trimmersManager,
            Configurations.CustomTrimmerType customTrimmerType,
            Document doc,
            string fmModuleMarkLeft,
            string fmModuleMarkRight)
        {
            var modules = new List<FrameModule>();
            try
            {
                modules.Add(GetFmModule(customTrimmerType.CustomTypeLeft, trimmersManager.GetLeftBeams(doc), fmModuleMarkLeft, FrameModuleSide.Left));
                modules.Add(GetFmModule(customTrimmerType.CustomTypeRight, trimmersManager.GetRightBeams(doc), fmModuleMarkRight, FrameModuleSide.Right));
            }
            catch { }
            return modules;
        }

        /// <summary>
        /// Unlike GetFmModules, this does not filter by preassembled elements. When the manager is
        /// marked preassembled, all its left beams and all its right beams become two modules, each
        /// typed from its own side's custom trimmer type. They are built without the side argument
        /// that GetFmModules passes.
        /// </summary>
        private List<FrameModule> GetFmModulesInBetween(
            SingleTrimmerStudManager trimmersManager,
            Configurations.CustomTrimmerType customTrimmerType,
            Document doc,
            string fmModuleMarkLeft,
            string fmModuleMarkRight)
        {
            var modules = new List<FrameModule>();
            try
            {
                // A manager that is not marked preassembled gives an empty list.
                if (trimmersManager.IsPreassembled)
                {
                    modules.Add(new FrameModule(trimmersManager.GetLeftBeams(doc), fmModuleMarkLeft, 
                        CustomJoinFmModuleManager.GetCustomJoinFmModuleType(customTrimmerType.CustomTypeLeft)));
                    modules.Add(new FrameModule(trimmersManager.GetRightBeams(doc), fmModuleMarkRight, 
                        CustomJoinFmModuleManager.GetCustomJoinFmModuleType(customTrimmerType.CustomTypeRight)));
                }
            }
            catch { }
            return modules;
        }

        /// <summary>
        /// Same left-then-right flow and failure handling as the SingleTrimmerStudManager overload,
        /// applied to a MainTrimmerStudManager.
        /// </summary>
        private List<FrameModule> GetFmModules(
            MainTrimmerStudManager trimmersManager,
            Configurations.CustomTrimmerType customTrimmerType,
            Document doc,
            string fmModuleMarkLeft,
            string fmModuleMarkRight)
        {
            var modules = new List<FrameModule>();
            try
            {
                modules.Add(GetFmModule(customTrimmerType.CustomTypeLeft, trimmersManager.GetLeftBeams(doc), fmModuleMarkLeft, FrameModuleSide.Left));
                modules.Add(GetFmModule(customTrimmerType.CustomTypeRight, trimmersManager.GetRightBeams(doc), fmModuleMarkRight, FrameModuleSide.Right));
            }
            catch { }
            return modules;
        }

        /// <summary>
        /// Same left-then-right flow and failure handling, reading the left and right connections
        /// from the custom king type.
        /// </summary>
        private List<FrameModule> GetFmModules(
            KingStudManager kingsManager,
            Configurations.CustomKingType customKingType,
            Document doc,
            string fmModuleMarkLeft,
            string fmModuleMarkRight)
        {
            var modules = new List<FrameModule>();
            try
            {
                modules.Add(GetFmModule(customKingType.CustomKingTypeLeft, kingsManager.GetLeftBeams(doc), fmModuleMarkLeft, FrameModuleSide.Left));
                modules.Add(GetFmModule(customKingType.CustomKingTypeRight, kingsManager.GetRightBeams(doc), fmModuleMarkRight, FrameModuleSide.Right));
            }
            catch { }
            return modules;
        }
        /// <summary>
        /// Builds the modules of every opening in the frame. Each opening's modules are merged by
        /// side before they are added to the overall list. If an opening throws, its modules are
        /// skipped and the loop goes on with the next opening.
        /// </summary>
        public List<FrameModule> GetOpeningModules(
            List<FrameOpening> frameOpenings, 
            Document doc,
            XYZ frameLeftToRightDirection,
            TotalFrame frame,
            MarkConfig markConfig,
            string wallMark)
        {
            var modules = new List<FrameModule>();
            // The outer catch also covers the numberer lookup and the final cleanup. A throw there
            // returns whatever modules were already added.
            try
            {
                // Separator for the marks of fully preassembled openings. Example: type
                // "JoinedOpening", wall mark "W1", opening mark "D1, D2" and number 3 give
                // "JoinedOpening W1 D1, D2 3".
                var sep = " ";
                // Built once per call from the frame argument. It gives each opening the number
                // placed at the end of preassembled opening marks, and it is also handed to the
                // separate joined-opening writer.
                var openingNumberer = FrameOpeningsNumberer.Get(frame);
                foreach (var frameOpening in frameOpenings)
                {
                    // Per-opening guard. currentModules joins the result only at the end of the
                    // block, so all modules gathered for an opening that throws are dropped
                    // together.
                    try
                    {
                    var currentModules = new List<FrameModule>();
                    // Only the preassembled branches assign the type and mark. The other branches
                    // pass them on as initialised, including to the additional-stud modules built
                    // after the branch.
                    var fmModuleType = "";
                    var fmModuleMark = "";
                    var openingNumber = openingNumberer.GetOpeningNumber(frameOpening).ToString();
                    string openingMark = "";

                    if (frameOpening.IsJoinedOpening())
                    {
                        // Joined openings whose info no longer resolves to an element in the
                        // document are left out of the mark.
                        var openings = frameOpening.JoinedOpening.OpeningsInJoin
                            .Select(x => x.OpeningInfo.GetOpening(doc))
                            .Where(x => x != null).ToList();

                        // Aggregate without a seed throws when the list is empty. If none of the
                        // joined openings resolves, this opening is skipped.
                        // An example result for two openings marked "D1" and "D2" is "D1, D2".
                        openingMark = openings
                            .Select(x => x.GetMark())
                            .Aggregate((a, b) => a + ", " + b);

                        // Computed before the branch choice but used only when the
                        // separate-modules setting is off.
                        var isPreassembled = OpeningsFmModuleWriter.IsJoineOpeningPreassembled(frameOpening);
                        // The setting is read from the exporter's own frame, while the writer
                        // below receives the frame argument.
                        if (_frame.CommonWallFrameInfo.ToolsSettings.SeparateJoinedOpeningsFmModules)
                        {
                            // Hands the whole joined opening to the separate writer, together with
                            // a new JoinedOpeningUpdater built from the frame host, the frame's
                            // direction info and the current layer width. The additional-stud
                            // modules are still appended after this branch.
                            var newModules = JoinedOpeningSeparateOpeningsFmModuleWriter.GetSeparateFmModules(
                                frameOpening.JoinedOpening,
                                doc,
                                frame,
                                wallMark,
                                new JoinedOpeningUpdater(frame.CommonWallFrameInfo.GetFrameHost(doc), frame, frame.CommonWallFrameInfo.FrameV, frame.GetCurrentLayerWidth()),
                                fmModuleType,
                                fmModuleMark,
                                openingMark,
                                openingNumber,
                                openingNumberer);

                            currentModules.AddRange(newModules);
                        }
                        else if (isPreassembled)
                        {
                            // All beams of the joined opening go into one module, with no check
                            // for which ones are preassembled.
                            var fmModuleElements = frameOpening.JoinedOpening.GetAllBeams(doc, false, false);
                            fmModuleType = "JoinedOpening";
                            fmModuleMark = fmModuleType + sep + wallMark + sep + openingMark + sep + openingNumber;

                            currentModules.Add(new FrameModule(fmModuleElements.ToList(), fmModuleMark, fmModuleType));
                        }
                        else
                        {
                            // Otherwise each part is checked on its own. Every shared header, top
                            // support and sill segment is matched against its own custom
                            // connection, so only the parts that have preassembled beams give
                            // non-null modules.
                            foreach (var head in frameOpening.JoinedOpening.HeaderPool.SharedSegments)
                            {
                                currentModules.Add(GetFmModule(
                                    head.HeaderSettings.CustomConnection,
                                    head.Header.GetAllBeams(doc),
                                    OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.HeaderStud, wallMark, openingMark, true)));
                            }
                            foreach (var headSimple in frameOpening.JoinedOpening.TopSupportPool.SharedSegments)
                            {
                                currentModules.Add(GetFmModule(
                                    headSimple.HeaderSettings.CustomConnection,
                                    headSimple.Header.GetAllBeams(doc),
                                    OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TopSupportHeaderStud, wallMark, openingMark, true)));
                            }

                            foreach (var sill in frameOpening.JoinedOpening.SillPool.SharedSegments)
                            {
                                currentModules.Add(GetFmModule(
                                    sill.SillSettings.CustomConnection,
                                    sill.Sill.GetAllBeams(doc),
                                    OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.SillStud, wallMark, openingMark, true)));
                            }

                            // Each in-between trimmer group holds four managers under one try. A
                            // throw in one manager stops the later managers of that group but not
                            // the next group.
                            foreach (var inBetweenTrimer in frameOpening.JoinedOpening.OtherTrimmerManagers)
                            {
                                try
                                {
                                    currentModules.AddRange(GetFmModulesInBetween(
                                        inBetweenTrimer.Left,
                                        inBetweenTrimer.Left.CustomTrimmerType,
                                        doc,
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true),
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true)));

                                    // In each group only the Right manager gets marks built with
                                    // the left flag set to false.
                                    currentModules.AddRange(GetFmModulesInBetween(
                                        inBetweenTrimer.Right,
                                        inBetweenTrimer.Right.CustomTrimmerType,
                                        doc,
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false),
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false)));

                                    currentModules.AddRange(GetFmModulesInBetween(
                                        inBetweenTrimer.Middle,
                                        inBetweenTrimer.Middle.CustomTrimmerType,
                                        doc,
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true),
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true)));

                                    currentModules.AddRange(GetFmModulesInBetween(
                                        inBetweenTrimer.RotatedCenter,
                                        inBetweenTrimer.RotatedCenter.CustomTrimmerType,
                                        doc,
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true),
                                        OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true)));
                                }
                                catch { }
                            }

                            // Both marks for the left king manager use the left flag true, and
                            // both marks for the right king manager use false, so a manager's left
                            // and right modules share a mark. GetFmModules still tags them Left
                            // and Right.
                            currentModules.AddRange(GetFmModules(
                                frameOpening.JoinedOpening.LeftKingManager, frameOpening.JoinedOpening.LeftKingManager.CustomKingType,
                                doc,
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, true),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, true)));

                            currentModules.AddRange(GetFmModules(
                                frameOpening.JoinedOpening.RightKingManager, frameOpening.JoinedOpening.RightKingManager.CustomKingType,
                                doc,
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, false),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, false)));



                            // The left and right trimmer managers follow the same mark pattern as
                            // the king managers.
                            currentModules.AddRange(GetFmModules(
                                frameOpening.JoinedOpening.LeftTrimmerManager, frameOpening.JoinedOpening.LeftTrimmerManager.CustomTrimmerType,
                                doc,
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true)));

                            currentModules.AddRange(GetFmModules(
                                frameOpening.JoinedOpening.RightTrimmerManager, frameOpening.JoinedOpening.RightTrimmerManager.CustomTrimmerType,
                                doc,
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false)));

                            // Two levels of try: the inner one skips a single failing bottom
                            // trimmer manager, and the outer one catches a throw from the ForEach
                            // call itself, such as on a null manager list.
                            try
                            {
                                frameOpening.JoinedOpening.BottomTrimmerManagers.ForEach(bottomTrimmerManager =>
                                {
                                    try
                                    {
                                        if (bottomTrimmerManager.IsPreassembled)
                                        {
                                            // A preassembled bottom trimmer manager gives one
                                            // module of all its beams, marked as a left trimmer
                                            // stud. The opening mark is passed as the third
                                            // constructor argument.
                                            currentModules.Add(new FrameModule(bottomTrimmerManager.GetAllBeams(doc),
                                                OpeningsFmModuleWriter.GetFmModuleMark(
                                                    markConfig, StudType.TrimmerStud,
                                                    wallMark, openingMark, true),
                                                openingMark));
                                        }
                                    }
                                    catch { }
                                });
                            }
                            catch { }

                            try
                            {
                                // Top trimmer managers follow the same rules as the bottom ones
                                // above.
                                frameOpening.JoinedOpening.TopTrimmerManagers.ForEach(topTrimmerManager =>
                                {
                                    try
                                    {
                                        if (topTrimmerManager.IsPreassembled)
                                        {
                                            currentModules.Add(new FrameModule(topTrimmerManager.GetAllBeams(doc),
                                                OpeningsFmModuleWriter.GetFmModuleMark(
                                                    markConfig, StudType.TrimmerStud,
                                                    wallMark, openingMark, true),
                                                openingMark));
                                        }
                                    }
                                    catch { }
                                });
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        var opening = frameOpening.OpeningInfo.GetOpening(doc);
                        // An opening that does not resolve makes this throw, and the opening is
                        // skipped.
                        openingMark = opening.GetMark();

                        // A preassembled single opening gives one module of all its beams. It is
                        // typed by OpeningsFmModuleWriter from the opening and the document, and
                        // its mark is type, wall mark, opening mark and number.
                        if (frameOpening.OpeningSettings.IsPreassembled)
                        {
                            var fmModuleElements = frameOpening.GetAllBeams(doc, false, false);
                            fmModuleType = OpeningsFmModuleWriter.GetSingleOpeningFmModuleType(frameOpening, doc);
                            fmModuleMark = fmModuleType + sep + wallMark + sep + openingMark + sep + openingNumber;

                            currentModules.Add(new FrameModule(fmModuleElements.ToList(), fmModuleMark, fmModuleType));
                        }
                        else
                        {
                            // Otherwise the header, top support header and sill are each matched
                            // against their own custom type. A part with no preassembled beams
                            // gives null.
                            currentModules.Add(GetFmModule(
                                frameOpening.OpeningSettings.CustommHeaderType,
                                frameOpening.OpeningHeader.GetAllBeams(doc),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.HeaderStud, wallMark, openingMark, true)));

                            currentModules.Add(GetFmModule(
                                frameOpening.OpeningSettings.CustommTopSupportHeaderType,
                                frameOpening.TopSupportHeader.GetAllBeams(doc),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TopSupportHeaderStud, wallMark, openingMark, true)));

                            currentModules.Add(GetFmModule(
                                frameOpening.OpeningSettings.CustomSillType,
                                frameOpening.OpeningSill.GetAllBeams(doc),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.SillStud, wallMark, openingMark, true)));

                            // Here kings and trimmers get distinct left and right marks, unlike
                            // the joined-opening case.
                            currentModules.AddRange(GetFmModules(
                                frameOpening.KingStudsManager,
                                frameOpening.OpeningSettings.CustomKingType,
                                doc,
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, true),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, false)));

                            currentModules.AddRange(GetFmModules(
                                frameOpening.TrimmerStudsManager,
                                frameOpening.OpeningSettings.CustomTrimmerType,
                                doc,
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, true),
                                OpeningsFmModuleWriter.GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false)));

                            // When this setting is on, all bottom and all top trimmer beams become
                            // one module each, without being matched against a custom connection.
                            if (frameOpening.OpeningSettings.TopBottomTrimmerIsPreassembled)
                            {
                                currentModules.Add(new FrameModule(frameOpening.GetBottomTrimerBeams(doc), OpeningsFmModuleWriter.
                                    GetFmModuleMark(markConfig, StudType.BottomTrimmerStud, wallMark, openingMark, true), fmModuleType));
                                currentModules.Add(new FrameModule(frameOpening.GetTopTrimerBeams(doc), OpeningsFmModuleWriter.
                                    GetFmModuleMark(markConfig, StudType.TopTrimmerStud, wallMark, openingMark, true), fmModuleType));
                            }
                        }
                    }

                    // Additional and support studs are collected for every branch, left side
                    // first, then right side, each under that side's trimmer mark.
                    currentModules.AddRange(GetFmModulesForAddtitionalAndAttachedElementsOfOpening(frame, frameOpening, doc, fmModuleType, markConfig, wallMark, openingMark, true));
                    currentModules.AddRange(GetFmModulesForAddtitionalAndAttachedElementsOfOpening(frame, frameOpening, doc, fmModuleType, markConfig, wallMark, openingMark, false));
                    // Merging runs per opening, so side-tagged modules of different openings are
                    // never combined.
                    currentModules = JoinLeftsAndRights(currentModules);

                    modules.AddRange(currentModules);
                    }
                    catch { }
                }
                
                // Removes the nulls from GetFmModule, and also modules with a null or empty
                // element list, which the branches that take beams whole do not check.
                modules.RemoveAll(module => module == null || module.Elements == null || module.Elements.Count == 0);
            }
            catch { }
            return modules;
        }

        /// <summary>
        /// Merges all Left-tagged modules into the first one found and all Right-tagged ones into
        /// the first Right one, then moves each merged module to the end. Example: [H, L1, R1, L2,
        /// R2] becomes [H, R1, R2, L1] after the left pass, with L2 passed to L1.Add, then [H, L1,
        /// R1] after the right pass. A side with zero or one module is left as it is.
        /// </summary>
        private List<FrameModule> JoinLeftsAndRights(List<FrameModule> modules)
        {
            try
            {
                // The null-conditional lets null entries from GetFmModule stay in the list without
                // matching either side.
                var lefts = modules.FindAll(module => module?.ModuleSide == FrameModuleSide.Left);
                var rights = modules.FindAll(module => module?.ModuleSide == FrameModuleSide.Right);
                if (lefts.Count > 1)
                {
                    modules.RemoveAll(module => module?.ModuleSide == FrameModuleSide.Left);
                    var firstLeft = lefts.First();
                    // The first module is changed in place. The later ones are only passed to its
                    // Add and no longer appear in the list.
                    lefts.Skip(1).ForEachExt(left => firstLeft.Add(left));
                    modules.Add(firstLeft);
                }
                if (rights.Count > 1)
                {
                    modules.RemoveAll(module => module?.ModuleSide == FrameModuleSide.Right);
                    var firstRight = rights.First();
                    rights.Skip(1).ForEachExt(right => firstRight.Add(right));
                    modules.Add(firstRight);
                }
            }
            catch 
            {
            }
            return modules;
        }

        /// <summary>
        /// Called once per side for each opening. Each call asks ExtendOpeningUtils afresh for both
        /// the additional studs and the support studs and keeps only those of the requested side.
        /// Each created segment becomes a module of all its beams, under that side's trimmer mark
        /// and the given type. A throw returns whatever was added before it.
        /// </summary>
        private static List<FrameModule> GetFmModulesForAddtitionalAndAttachedElementsOfOpening(
            TotalFrame frame, FrameOpening fOpening, Document doc, string fmModuleType,
            MarkConfig markConfig, string wallMark, string openingMark, bool left)
        {
            var modules = new List<FrameModule>();
            try
            {
                ExtendOpeningUtils.GetOpeningAdditionalStuds(frame, fOpening,
                    out AdditionalVerticalCreateData sLdata, out AdditionalVerticalCreateData sRData);

                var trimerLMark = OpeningsFmModuleWriter.GetFmModuleMark(
                    markConfig, StudType.TrimmerStud, wallMark, openingMark, true);
                var trimerRMark = OpeningsFmModuleWriter.GetFmModuleMark(
                    markConfig, StudType.TrimmerStud, wallMark, openingMark, false);

                ExtendOpeningUtils.GetOpeningSupportStuds(frame, fOpening,
                    out AdditionalVerticalAdditionalStudCreateData hLSdata,
                    out AdditionalVerticalAdditionalStudCreateData hRSdata);

                if (left)
                {
                    // Data without a created segment adds nothing. The left additional stud and
                    // the left support stud get separate modules under the same mark.
                    if (sLdata?.CreatedSegment != null)
                        modules.Add(new FrameModule(sLdata.CreatedSegment.GetAllBeams(doc),
                            trimerLMark, fmModuleType));
                    if (hLSdata?.CreatedSegment != null)
                        modules.Add(new FrameModule(hLSdata.CreatedSegment.GetAllBeams(doc),
                            trimerLMark, fmModuleType));
                }
                else
                {
                    // The right side mirrors the left, using the right trimmer mark built with the
                    // left flag set to false.
                    if (sRData?.CreatedSegment != null)
                        modules.Add(new FrameModule(sRData.CreatedSegment.GetAllBeams(doc),
                            trimerRMark, fmModuleType));
                    if (hRSdata?.CreatedSegment != null)
                        modules.Add(new FrameModule(hRSdata.CreatedSegment.GetAllBeams(doc),
                            trimerRMark, fmModuleType));
                }
            }
            catch { }
            return modules;
        }
    }
}
