/*
 * Writes FM module type, FM module mark and preassembled flags onto the framing beams, opening
 * family instances and extra studs that belong to each opening of a frame. SetFmModuleParameters
 * walks the openings in order, numbers each one through the frame's numberer and branches on
 * joined versus single openings. Each case either stamps a whole preassembled module with one
 * combined mark or gives every member group (headers, sills, kings, trimmers, cripples, top and
 * bottom trimmers) its own mark built by GetFmModuleMark. The type and mark chosen for an opening
 * are then reused for its opening elements and for the additional and support studs found by the
 * extend-opening utilities. Private overloads choose between custom-join marking and plain list
 * marking for each member kind.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    /// <summary>
    /// All members are static and the class holds no fields, so every call works only from its
    /// arguments.
    /// </summary>
    public static class OpeningsFmModuleWriter
    {
        /// <summary>
        ///     Устанавливает ИМ для параметров проемов.
        /// </summary>
        public static void SetFmModuleParameters(List<FrameOpening> frameOpenings, Document doc,
            XYZ frameLeftToRightDirection, TotalFrame frame, MarkConfig markConfig, string wallMark, FramingHost frameHost)
        {
            // Any exception raised while handling an opening leaves the whole loop, so the
            // openings after it are not written; the exception is swallowed and not rethrown.
            try
            {
                // Only wood-configured frames write FM values to the door, window or opening
                // elements themselves further down; the framing beams are marked either way.
                var isWoodFrame = TotalFrameExtensionMethods.GetConfigurationType(frame) ==
                                  DataClasses.DefaultConfig.Config.ConfigurationType.Wood;
                var separator = " ";
                // The numberer is built once per frame and supplies the per-opening number that
                // ends a preassembled module mark.
                var frameOpeningsNumberer = FrameOpeningsNumberer.Get(frame);
                foreach (var fOpening in frameOpenings)
                {
                    // Both strings start empty for each opening and stay empty unless a branch
                    // below fills them; whatever they hold at the end is also applied to the
                    // opening elements and to the additional studs.
                    var fmModuleType = "";
                    var fmModuleMark = "";
                    var openingNumber = frameOpeningsNumberer.GetOpeningNumber(fOpening).ToString();

                    var openingMark = "";

                    var isPreassembled = false;
                    if (fOpening.IsJoinedOpening())
                    {
                        // Openings in the join whose element cannot be found in the document are
                        // dropped, so the mark string and the later Any check see only existing
                        // elements.
                        var openingElements = fOpening.JoinedOpening.OpeningsInJoin
                            .Select(x => x.OpeningInfo.GetOpening(doc)).Where(x => x != null).ToList();
                        // The marks of all opening elements in the join are combined into one
                        // string, for example "D1, D2". An empty list gives an empty string.
                        openingMark = string.Join(", ", openingElements.Select(ParameterUtilsAc.GetMark));
                        // A join counts as preassembled when at least one of its in-between
                        // configs says so.
                        isPreassembled = IsJoineOpeningPreassembled(fOpening);

                        // The separate-modules setting is checked before the preassembled flag, so
                        // when it is on the join goes to the dedicated writer whatever its
                        // preassembly state. The type and mark passed here are still empty and,
                        // being passed by value, stay empty afterwards, so the opening elements
                        // and extra studs receive empty values too.
                        if (frame.CommonWallFrameInfo.ToolsSettings.SeparateJoinedOpeningsFmModules)
                        {
                            JoinedOpeningSeparateOpeningsFmModuleWriter.SetFmModuleParameters(fOpening.JoinedOpening, doc,
                                frame, wallMark,
                                new JoinedOpeningUpdater(frameHost, frame, frame.CommonWallFrameInfo.FrameV,
                                    frame.GetCurrentLayerWidth()), fmModuleType, fmModuleMark, openingMark, openingNumber,
                                frameOpeningsNumberer);
                        }
                        else if (isPreassembled)
                        {
                            // All beams of the join plus any nogging passing through the opening
                            // form one module and are all flagged preassembled.
                            var beams = fOpening.JoinedOpening.GetAllBeams(doc);
                            beams.AddRange(NoggingsThroughOpeningShouldBeInOpeningFmModule.GetAttachedNoggingThroughOpening(fOpening, frame, doc));
                            beams.ForEach(beam => beam.SetPreassembledParameter(true));
                            fmModuleType = "JoinedOpening";
                            // For example wallMark W1, openingMark "D1, D2" and number 3 give
                            // "JoinedOpening W1 D1, D2 3".
                            fmModuleMark = fmModuleType + separator + wallMark + separator + openingMark + separator + openingNumber;
                            beams.SetFmModuleParameters(fmModuleType, fmModuleMark);
                        }
                        else
                        {
                            // apply separate fm marks
                            foreach (var header in fOpening.JoinedOpening.HeaderPool.SharedSegments)
                            {
                                SetFmModuleParameters(header.Header, header.HeaderSettings.CustomConnection, doc,
                                    GetFmModuleMark(markConfig, StudType.HeaderStud, wallMark, openingMark));
                            }

                            foreach (var header in fOpening.JoinedOpening.TopSupportPool.SharedSegments)
                            {
                                SetFmModuleParameters(header.Header, header.HeaderSettings.CustomConnection, doc,
                                    GetFmModuleMark(markConfig, StudType.TopSupportHeaderStud, wallMark, openingMark));
                            }

                            foreach (var sill in fOpening.JoinedOpening.SillPool.SharedSegments)
                            {
                                SetFmModuleParameters(sill.Sill, sill.SillSettings.CustomConnection, doc,
                                    GetFmModuleMark(markConfig, StudType.SillStud, wallMark, openingMark));
                            }

                            // Each extra trimmer manager has its own try block: a failure skips
                            // the remaining parts of that manager only, and the next manager is
                            // still processed. Middle and rotated-center trimmers take the
                            // left-side mark.
                            foreach (var t in fOpening.JoinedOpening.OtherTrimmerManagers)
                            {
                                try
                                {
                                    SetFmModuleParameters(t.Left, t.Left.CustomTrimmerType, doc,
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark),
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark));
                                    SetFmModuleParameters(t.Right, t.Right.CustomTrimmerType, doc,
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false),
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false));
                                    SetFmModuleParameters(t.Middle, t.Middle.CustomTrimmerType, doc,
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark),
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark));
                                    SetFmModuleParameters(t.RotatedCenter, t.RotatedCenter.CustomTrimmerType, doc,
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark),
                                        GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark));
                                }
                                catch { }
                            }

                            // The join's king and trimmer managers use the custom king and trimmer
                            // types from this opening's settings; left managers get marks with an
                            // L suffix and right managers an R suffix.
                            SetFmModuleParameters(fOpening.JoinedOpening.LeftKingManager,
                                fOpening.OpeningSettings.CustomKingType, doc,
                                GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark),
                                GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark));
                            SetFmModuleParameters(fOpening.JoinedOpening.RightKingManager,
                                fOpening.OpeningSettings.CustomKingType, doc,
                                GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, false),
                                GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, false));
                            SetFmModuleParameters(fOpening.JoinedOpening.LeftTrimmerManager,
                                fOpening.OpeningSettings.CustomTrimmerType, doc,
                                GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark),
                                GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark));
                            SetFmModuleParameters(fOpening.JoinedOpening.RightTrimmerManager,
                                fOpening.OpeningSettings.CustomTrimmerType, doc,
                                GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false),
                                GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false));

                            // cripple and double cripple
                            fOpening.JoinedOpening.GetTopCrippleBeams(doc).SetFmModuleParameters("", openingMark);
                            // Cripple beams receive a literal empty module type and the bare
                            // opening mark, such as "D1, D2", as their mark.
                            fOpening.JoinedOpening.GetBottomCrippleBeams(doc).SetFmModuleParameters("", openingMark);

                            // From here on the type is JoinedOpening while fmModuleMark remains
                            // empty, and both values later reach the opening elements and extra
                            // studs.
                            fmModuleType = "JoinedOpening";

                            // other trimmers
                            try
                            {
                                // Each bottom trimmer manager is handled in its own try, so one
                                // failing manager does not stop the others; the preassembled flag
                                // comes from the manager itself.
                                fOpening.JoinedOpening.BottomTrimmerManagers.ForEach(bottomTrimmerManager =>
                                {
                                    try
                                    {
                                        var beams = bottomTrimmerManager.GetAllBeams(doc);
                                        beams.SetFmModuleParameters(fmModuleType,
                                            GetFmModuleMark(markConfig, StudType.BottomTrimmerStud, wallMark,
                                                openingMark));
                                        beams.SetPreassembledParameter(bottomTrimmerManager.IsPreassembled);
                                    }
                                    catch { }
                                });
                            }
                            catch { }

                            try
                            {
                                // Top trimmer managers follow the same pattern with the top
                                // trimmer mark and their own preassembled flag.
                                fOpening.JoinedOpening.TopTrimmerManagers.ForEach(topTrimmerManager =>
                                {
                                    try
                                    {
                                        var beams = topTrimmerManager.GetAllBeams(doc);
                                        beams.SetFmModuleParameters(fmModuleType,
                                            GetFmModuleMark(markConfig, StudType.TopTrimmerStud, wallMark,
                                                openingMark));
                                        beams.SetPreassembledParameter(topTrimmerManager.IsPreassembled);
                                    }
                                    catch { }
                                });
                            }
                            catch { }
                        }

                        // openings
                        if (openingElements.Any() && isWoodFrame)
                        {
                            // Opening elements keep the module values only when some in-between
                            // config marks them preassembled; otherwise type and mark are cleared,
                            // and those cleared values are also what the additional studs receive
                            // below.
                            var isOpeningElementsPreassembled = IsJoineOpeningElementsPreassembled(fOpening);
                            if (!isOpeningElementsPreassembled)
                            {
                                fmModuleType = fmModuleMark = "";
                            }

                            openingElements.SetFmModuleParameters(fmModuleType, fmModuleMark);
                            openingElements.ForEach(openingElement =>
                                openingElement.SetPreassembledParameter(isOpeningElementsPreassembled));
                        }
                    }
                    else
                    {
                        // A single opening's element may be missing; the mark is read here
                        // regardless, and the element itself is written later only when it is not
                        // null.
                        var openingElement = fOpening.OpeningInfo.GetOpening(doc);
                        openingMark = ParameterUtilsAc.GetMark(openingElement);
                        isPreassembled = fOpening.OpeningSettings.IsPreassembled;
                        if (isPreassembled)
                        {
                            var beams = fOpening.GetAllBeams(doc);
                            beams.AddRange(NoggingsThroughOpeningShouldBeInOpeningFmModule.GetAttachedNoggingThroughOpening(fOpening, frame, doc));
                            beams.ForEachExt(beam => beam.SetPreassembledParameter(true));
                            fmModuleType = GetSingleOpeningFmModuleType(fOpening, doc);
                            // The type is Door, Window or Opening from the element category; for
                            // example a door with wallMark W1, mark D1 and number 3 gives "Door W1
                            // D1 3".
                            fmModuleMark = fmModuleType + separator + wallMark + separator + openingMark + separator + openingNumber;
                            beams.SetFmModuleParameters(fmModuleType, fmModuleMark);
                        }
                        else
                        {
                            // studs
                            SetFmModuleParameters(fOpening.OpeningHeader, fOpening.OpeningSettings.CustommHeaderType, doc,
                                GetFmModuleMark(markConfig, StudType.HeaderStud, wallMark, openingMark));
                            SetFmModuleParameters(fOpening.TopSupportHeader, fOpening.OpeningSettings.CustommTopSupportHeaderType, doc,
                                GetFmModuleMark(markConfig, StudType.TopSupportHeaderStud, wallMark, openingMark));
                            SetFmModuleParameters(fOpening.OpeningSill, fOpening.OpeningSettings.CustomSillType, doc,
                                GetFmModuleMark(markConfig, StudType.SillStud, wallMark, openingMark));
                            // Kings and trimmers get separate left and right marks, for example "K
                            // L W1 D1" and "K R W1 D1" when the king mark parameter is K.
                            SetFmModuleParameters(fOpening.KingStudsManager, fOpening.OpeningSettings.CustomKingType, doc,
                                GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark),
                                GetFmModuleMark(markConfig, StudType.KingStud, wallMark, openingMark, false));
                            SetFmModuleParameters(fOpening.TrimmerStudsManager, fOpening.OpeningSettings.CustomTrimmerType, doc,
                                GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark),
                                GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false));

                            // cripple and double cripple
                            fmModuleType = GetSingleOpeningFmModuleType(fOpening, doc);

                            // Unlike the joined case, a single opening's cripples get the Door,
                            // Window or Opening type computed just above, with the opening mark as
                            // their mark.
                            fOpening.GetTopCrippleBeams(doc).SetFmModuleParameters(fmModuleType, openingMark);
                            fOpening.GetBottomCrippleBeams(doc).SetFmModuleParameters(fmModuleType, openingMark);

                            // other trimmers
                            var topTrimmers = fOpening.GetTopTrimerBeams(doc);
                            var bottomTrimmers = fOpening.GetBottomTrimerBeams(doc);
                            topTrimmers.SetFmModuleParameters(fmModuleType,
                                GetFmModuleMark(markConfig, StudType.TopTrimmerStud, wallMark, openingMark));
                            bottomTrimmers.SetFmModuleParameters(fmModuleType,
                                GetFmModuleMark(markConfig, StudType.BottomTrimmerStud, wallMark, openingMark));
                            // Top and bottom trimmers share one preassembled setting taken from
                            // the opening settings.
                            topTrimmers.SetPreassembledParameter(fOpening.OpeningSettings.TopBottomTrimmerIsPreassembled);
                            bottomTrimmers.SetPreassembledParameter(fOpening.OpeningSettings.TopBottomTrimmerIsPreassembled);
                        }

                        // openings
                        if (openingElement != null && isWoodFrame)
                        {
                            // As in the joined case, a non-preassembled opening element clears
                            // type and mark, and the cleared values also flow on to the additional
                            // studs.
                            var isOpeningElementPreassembled = fOpening.OpeningSettings.IsOpeningElementPreassembled;
                            if (!isOpeningElementPreassembled)
                            {
                                fmModuleType = fmModuleMark = "";
                            }

                            // The single element is wrapped in a list so the same list writer as
                            // the joined case can be used.
                            new List<Element> { openingElement }.SetFmModuleParameters(fmModuleType, fmModuleMark);
                            openingElement.SetPreassembledParameter(isOpeningElementPreassembled);
                        }
                    }

                    // Runs for both opening kinds with whatever type, mark and flag the branches
                    // left, so empty or cleared values are written too.
                    SetFmModuleForAddtitionalAndAttachedElementsOfOpening(frame, fOpening, doc, fmModuleType, fmModuleMark, isPreassembled,
                        markConfig, wallMark, openingMark);
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a member mark from the config's framing member mark, an L or R side suffix for
        /// kings and trimmers, the wall mark and the opening mark, joined by single spaces.
        /// </summary>
        public static string GetFmModuleMark(MarkConfig markConfig, StudType studType, string wallMark, string openingMark, bool isLeft = true)
        {
            var mark = "";

            // Trimmer studs are looked up with the king stud's mark parameters, and after this
            // swap they take the KingStud path below and so also get a side suffix.
            if (studType == StudType.TrimmerStud)
            {
                studType = StudType.KingStud;
            }
            var markParameters = markConfig.GetMarkParameters(studType);
            // With no mark parameters the prefix stays empty, which leaves a leading space, for
            // example " L W1 D1".
            if (markParameters != null)
            {
                mark = markParameters.FramingMemberMark;
            }

            if (studType == StudType.KingStud || studType == StudType.TrimmerStud)
            {
                if (isLeft)
                {
                    mark += " L";
                }
                else
                {
                    mark += " R";
                }
            }

            // With member mark K, isLeft false, wallMark W1 and openingMark D1 the result is "K R
            // W1 D1"; other stud types such as sills skip the suffix, giving "S W1 D1" for a sill
            // mark S.
            mark += " " + wallMark;

            mark += " " + openingMark;

            return mark;
        }
        
        /// <summary>
        /// Null openings count as not preassembled; joined openings defer to their in-between
        /// configs, single ones to their own settings.
        /// </summary>
        public static bool IsOpeningPreassembled(FrameOpening fOpening)
        {
            if (fOpening != null)
            {
                if (fOpening.IsJoinedOpening())
                {
                    return IsJoineOpeningPreassembled(fOpening);
                }

                return fOpening.OpeningSettings.IsPreassembled;
            }

            return false;
        }

        /// <summary>
        /// True when any in-between config is non-null and preassembled; an empty list gives false.
        /// JoinedOpening is dereferenced directly, so the opening must be a joined one.
        /// </summary>
        public static bool IsJoineOpeningPreassembled(FrameOpening fOpening)
        {
            return fOpening.JoinedOpening.InBetweens.InBetweens.Any(x => x.Config != null && x.Config.IsPreassembled);
        }

        /// <summary>
        /// Same rule as IsJoineOpeningPreassembled but reads the flag that covers the opening
        /// elements rather than the framing.
        /// </summary>
        private static bool IsJoineOpeningElementsPreassembled(FrameOpening fOpening)
        {
            return fOpening.JoinedOpening.InBetweens.InBetweens.Any(x =>
                x.Config != null && x.Config.IsOpeningElementsPreassembled);
        }


        /// <summary>
        ///     Для проема без соединений
        /// </summary>
        public static string GetSingleOpeningFmModuleType(FrameOpening fOpening, Document doc)
        {
            // Maps the opening's category to the module type name: doors to Door, windows to
            // Window and any other category to Opening.
            var openingCategory = fOpening.GetOpeningCategory(doc);
            if (openingCategory == BuiltInCategory.OST_Doors)
            {
                return "Door";
            }
            else if (openingCategory == BuiltInCategory.OST_Windows)
            {
                return "Window";
            }
            else
            {
                return "Opening";
            }
        }

        /// <summary>
        /// Custom sill types are marked through a join manager built from the custom connection;
        /// other sills mark their beams directly with an empty type and the given mark.
        /// </summary>
        private static void SetFmModuleParameters(OpeningSill sill, CustomConnectionBase custom, Document doc,
            string fmModuleMark)
        {
            if (OpeningSillTypeUtils.IsCustomSill(sill.SillType))
            {
                new CustomJoinFmModuleManager(custom).SetFmModuleParameters(sill.GetAllBeams(doc, true), fmModuleMark);
            }
            else
            {
                sill.GetAllBeams(doc, true).ToList().SetFmModuleParameters("", fmModuleMark);
            }
        }

        /// <summary>
        /// Headers follow the same custom-or-plain choice as sills, keyed on the header type.
        /// </summary>
        private static void SetFmModuleParameters(OpeningHeader header, CustomConnectionBase custom, Document doc,
            string fmModuleMark)
        {
            if (OpeningHeaderTypeUtils.IsCustomHeader(header.HeaderType))
            {
                new CustomJoinFmModuleManager(custom).SetFmModuleParameters(header.GetAllBeams(doc, true), fmModuleMark);
            }
            else
            {
                header.GetAllBeams(doc, true).ToList().SetFmModuleParameters("", fmModuleMark);
            }
        }

        /// <summary>
        /// Left and right kings are marked through managers built from their own custom king types;
        /// an exception on the left side also skips the right side and is swallowed.
        /// </summary>
        private static void SetFmModuleParameters(KingStudManager kingsManager, CustomKingType customKingType,
            Document doc, string fmModuleMarkLeft, string fmModuleMarkRight)
        {
            try
            {
                new CustomJoinFmModuleManager(customKingType.CustomKingTypeLeft).SetFmModuleParameters
                    (kingsManager.GetLeftBeams(doc), fmModuleMarkLeft);
                new CustomJoinFmModuleManager(customKingType.CustomKingTypeRight).SetFmModuleParameters
                    (kingsManager.GetRightBeams(doc), fmModuleMarkRight);
            }
            catch { }
        }

        /// <summary>
        /// Main trimmers use the same left-then-right order, so a failure on the left likewise
        /// leaves the right side unmarked.
        /// </summary>
        private static void SetFmModuleParameters(MainTrimmerStudManager trimmersManager,
            CustomTrimmerType customTrimmerType, Document doc, string fmModuleMarkLeft, string fmModuleMarkRight)
        {
            try
            {
                new CustomJoinFmModuleManager(customTrimmerType.CustomTypeLeft).SetFmModuleParameters
                    (trimmersManager.GetLeftBeams(doc), fmModuleMarkLeft);
                new CustomJoinFmModuleManager(customTrimmerType.CustomTypeRight).SetFmModuleParameters
                    (trimmersManager.GetRightBeams(doc), fmModuleMarkRight);
            }
            catch { }
        }

        /// <summary>
        /// Beams are fetched first so both sides can get the manager's preassembled flag after
        /// their marks are written; any exception skips the remaining steps silently.
        /// </summary>
        private static void SetFmModuleParameters(SingleTrimmerStudManager trimmersManager,
            CustomTrimmerType customTrimmerType, Document doc, string fmModuleMarkLeft, string fmModuleMarkRight)
        {
            try
            {
                var left = trimmersManager.GetLeftBeams(doc);
                var right = trimmersManager.GetRightBeams(doc);
                new CustomJoinFmModuleManager(customTrimmerType.CustomTypeLeft).SetFmModuleParameters
                    (left, fmModuleMarkLeft);
                new CustomJoinFmModuleManager(customTrimmerType.CustomTypeRight).SetFmModuleParameters
                    (right, fmModuleMarkRight);
                right.SetPreassembledParameter(trimmersManager.IsPreassembled);
                left.SetPreassembledParameter(trimmersManager.IsPreassembled);
            }
            catch { }
        }

        /// <summary>
        /// Additional studs added from the left and the support king stud take the left trimmer
        /// mark, while studs from the right and the support trimmer stud take the right one; all
        /// get the opening's module type and preassembled flag.
        /// </summary>
        private static void SetFmModuleForAddtitionalAndAttachedElementsOfOpening(TotalFrame frame, FrameOpening fOpening,
            Document doc, string fmModuleType, string fmModuleMark, bool isPreassembled, MarkConfig markConfig, string wallMark, string openingMark)
        {
            ExtendOpeningUtils.GetOpeningAdditionalStuds(frame, fOpening, out var fromLeft, out var fromRight);
            var fmModuleMarkLeft = GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark);
            var fmModuleMarkRight = GetFmModuleMark(markConfig, StudType.TrimmerStud, wallMark, openingMark, false);
            SetFmModule(fromLeft, doc, fmModuleType, fmModuleMarkLeft, isPreassembled);
            SetFmModule(fromRight, doc, fmModuleType, fmModuleMarkRight, isPreassembled);

            ExtendOpeningUtils.GetOpeningSupportStuds(frame, fOpening, out var kingStud, out var trimmerStud);
            SetFmModule(kingStud, doc, fmModuleType, fmModuleMarkLeft, isPreassembled);
            SetFmModule(trimmerStud, doc, fmModuleType, fmModuleMarkRight, isPreassembled);
        }

        /// <summary>
        /// Does nothing when no data was returned or no segment was created; otherwise every beam
        /// of the created segment gets the type, mark and preassembled flag.
        /// </summary>
        private static void SetFmModule(AdditionalVerticalCreateData fromLeft, Document doc, string fmModuleType, string fmModuleMark, bool isPreassembled)
        {
            if (fromLeft != null && fromLeft.CreatedSegment != null)
            {
                var createdStud = fromLeft.CreatedSegment.GetAllBeams(doc);
                createdStud.SetFmModuleParameters(fmModuleType, fmModuleMark);
                createdStud.ForEach(beam => beam.SetPreassembledParameter(isPreassembled));
            }
        }

        /// <summary>
        /// Same steps as the overload above, for the additional-stud data type returned from the
        /// left and right sides.
        /// </summary>
        private static void SetFmModule(AdditionalVerticalAdditionalStudCreateData fromLeft, Document doc, string fmModuleType, string fmModuleMark, bool isPreassembled)
        {
            if (fromLeft != null && fromLeft.CreatedSegment != null)
            {
                var createdStud = fromLeft.CreatedSegment.GetAllBeams(doc);
                createdStud.SetFmModuleParameters(fmModuleType, fmModuleMark);
                createdStud.ForEach(beam => beam.SetPreassembledParameter(isPreassembled));
            }
        }
    }
}
