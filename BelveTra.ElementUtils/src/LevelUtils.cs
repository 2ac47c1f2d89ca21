/*
 * Resolves the Revit Level that an element belongs to, looks up levels by name, elevation or point
 * height, and finds the level above an element's top. Element lookups start from the element's own
 * LevelId. They then walk a fixed sequence of built-in level parameters, optionally the element's
 * room and, for assemblies, matching member elements, stopping at the first Level found. Some
 * steps yield only a level name parsed from parameter text, which GetLevel turns into a Level by
 * filtering the document's levels on that name. Most elevation lookups sort a level list by
 * Elevation, match within a small tolerance and fall back to the nearest or the next lower level.
 * No state is shared between calls, and most methods catch exceptions and fall back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Holds only static methods, some written as extension methods on Element and Document; it
    /// keeps no fields, so results depend only on the arguments and the document contents.
    /// </summary>
    public static class LevelUtils
    {
        /// <summary>
        /// Reads the element's LevelId and fetches that element from its document through
        /// CollectorUtils.GetElement; the result is null for a null element, an InvalidElementId,
        /// an element that is not a Level, or any exception thrown on the way.
        /// </summary>
        public static Level Level(this Element element)
        {
            Level level_ = null;
            try
            {
                if (element != null)
                {
                    ElementId id = element.LevelId;
                    // An invalid id means there is no level to fetch, so the document lookup is
                    // skipped and null is returned.
                    if (id != ElementId.InvalidElementId)
                    {
                        // The as-cast turns a non-Level element with that id into null rather than
                        // an exception.
                        level_ = CollectorUtils.GetElement(element.Document, id) as Level;
                    }
                }
            }
            catch
            {
                level_ = null;
            }

            return level_;
        }

        /// <summary>
        /// Compares names with ordinal, case-sensitive string equality and returns a level only
        /// when exactly one matches. A passed list is searched as given; without one, the
        /// document's levels are collected and sorted first.
        /// </summary>
        public static Level GetLevelByName(Document document, string name, List<Level> levels = null)
        {
            try
            {
                if (levels is null)
                    levels = GetLevelsFromDocument(document);

                List<Level> lev = levels.Where(item => item.Name == name).ToList();
                // Two levels with the same name give a count of 2 and fall through to null, so a
                // duplicate name and a missing name produce the same result.
                if (lev.Count == 1)
                    return lev[0];
            }
            catch (Exception)
            {
            }

            // Reached on no match, on duplicate names and on any exception, such as a null
            // document when no list was supplied.
            return null;
        }


        /// <summary>
        /// Runs the full GetLevelAndLevelName search with default flags through the ref overload
        /// and keeps only the resulting name: the Level's own name, or the parsed fallback name.
        /// </summary>
        public static string GetLevelNameByRefLevel(Element element)
        {
            Level level_ = null;
            // level_ has to be a variable because the overload takes it by ref; its starting value
            // is overwritten by the search.
            return GetLevelName(element, ref level_);
        }

        /// <summary>
        /// Prefers the resolved Level's Name; if the search produced only a name parsed from
        /// parameter text, that string is returned as is. The caller's level variable receives the
        /// Level found, so one call yields both the object and the name.
        /// </summary>
        public static string GetLevelName(Element element, ref Level level, bool skipIfPhaseNull = false, bool checkForRoomLevelInEnd = false)
        {
            string levelName_ = null;
            GetLevelAndLevelName(element, ref level, ref levelName_, skipIfPhaseNull, checkForRoomLevelInEnd);
            if (level != null)
                return level.Name;
            else if (levelName_ != null)
                return levelName_;
            else
                return null;
        }

        /// <summary>
        /// Uses the shorter GetLevelOrLevelName search, which has no room, DATUM_TEXT,
        /// FAMILY_LEVEL_PARAM or Levels-category steps, so it can return a different name than the
        /// ref overload for the same element. A one-argument call binds here, since the other
        /// overload needs a ref Level.
        /// </summary>
        public static string GetLevelName(Element element, bool checkAssemblyMembers = false)
        {
            Level level_ = null;
            string levelName_ = null;
            GetLevelOrLevelName(element, ref level_, ref levelName_, checkAssemblyMembers);
            if (level_ != null)
                return level_.Name;
            else if (levelName_ != null)
                return levelName_;
            else
                return null;
        }

        /// <summary>
        /// Search order: LevelId, then the stairs, schedule, family base and truss lower-chord
        /// level parameters, each used only when it holds a valid id of a Level. Next comes a name
        /// parsed from the wall base constraint text, then, if asked, matching assembly members.
        /// Unlike GetLevelAndLevelName, the truss parameter is read for any element, and a parsed
        /// name does not end the search.
        /// </summary>
        private static void GetLevelOrLevelName(Element element, ref Level level_, ref string levelName_,
            bool checkAssemblyMembers = false)
        {
            // A hit on the element's own LevelId ends the search; the empty branch leaves level_
            // set and skips all fallbacks.
            level_ = Level(element);
            // Cleared because callers and the recursive member call reuse the same ref variable,
            // so an earlier name cannot carry over.
            levelName_ = null;
            if (level_ != null)
            {
            }
            else
            {
                Parameter par1 = element.GetParameter(BuiltInParameter.STAIRS_LEVEL_PARAM);
                // IntegerValue -1 is the value of InvalidElementId, so unset parameters are
                // skipped before any document lookup.
                if (par1 != null && par1.AsElementId().IntegerValue != -1)
                {
                    Element element1 = CollectorUtils.GetElement(element.Document, par1.AsElementId());
                    if (element1 != null)
                    {
                        // A parameter can point at an element that is not a Level; the pattern
                        // test skips it and lets the next parameter be tried.
                        if (element1 is Level level1)
                        {
                            level_ = level1;
                            return;
                        }
                    }
                }

                // Checked after the stairs parameter, so an element carrying both keeps the stairs
                // level.
                Parameter par11 = element.GetParameter(BuiltInParameter.SCHEDULE_LEVEL_PARAM);
                if (par11 != null && par11.AsElementId().IntegerValue != -1)
                {
                    Element element11 = CollectorUtils.GetElement(element.Document, par11.AsElementId());
                    if (element11 != null)
                    {
                        if (element11 is Level level11)
                        {
                            level_ = level11;
                            return;
                        }
                    }
                }

                Parameter par2 = element.GetParameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                if (par2 != null && par2.AsElementId().IntegerValue != -1)
                {
                    Element element3 = CollectorUtils.GetElement(element.Document, par2.AsElementId());
                    if (element3 != null)
                    {
                        if (element3 is Level level3)
                        {
                            level_ = level3;
                            return;
                        }
                    }
                }

                // Read for any element type here, after the family base level;
                // GetLevelAndLevelName reads it only for Truss instances and earlier in its order.
                Parameter par21 = element.GetParameter(BuiltInParameter.TRUSS_LOWER_CHORD_REFERENCE_LEVEL_PARAM);
                if (par21 != null && par21.AsElementId().IntegerValue != -1)
                {
                    Element element31 = CollectorUtils.GetElement(element.Document, par21.AsElementId());
                    if (element31 != null)
                    {
                        if (element31 is Level level31)
                        {
                            level_ = level31;
                            return;
                        }
                    }
                }

                // Produces only a name, taken from the parameter's text. It does not return, so
                // level_ stays null and the assembly step can still run.
                Parameter par3 = element.GetParameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                if (par3 != null)
                {
                    try
                    {
                        string sspar3 = par3.AsString();
                        if (sspar3 != null)
                        {
                            // Keeps the text after the last colon, trimmed: "A: L1 " yields "L1",
                            // and text without a colon is returned whole, trimmed.
                            string[] lastWord = sspar3.Split(':');
                            string levelLast = lastWord[lastWord.Length - 1].Trim();

                            levelName_ = levelLast;
                        }
                    }
                    catch
                    {
                    }
                }

                // Only assemblies are expanded, and only members whose category equals the
                // assembly's naming category are searched, in the order GetMemberIds returns them;
                // the first member that yields a Level ends the search.
                if (level_ is null && checkAssemblyMembers && element is AssemblyInstance)
                {
                    AssemblyInstance ass = element as AssemblyInstance;
                    ICollection<ElementId> ainds = new List<ElementId>();
                    ainds = ass.GetMemberIds();
                    ElementId namingId = ass.NamingCategoryId;
                    // The naming category id is cast to BuiltInCategory to index the document's
                    // categories; members are then matched by comparing category ids as integers.
                    Category cat = element.Document.Settings.Categories[(BuiltInCategory)namingId.IntegerValue];
                    foreach (ElementId aindId in ainds)
                    {
                        Element anEl = CollectorUtils.GetElement(element.Document, aindId);
                        if (anEl != null)
                        {
                            if (anEl.Category != null)
                            {
                                if (anEl.Category.Id.IntegerValue == cat.Id.IntegerValue)
                                {
                                    // Recurses with checkAssemblyMembers false, so nested
                                    // assemblies are not expanded further.
                                    GetLevelOrLevelName(anEl, ref level_, ref levelName_, false);
                                    if (level_ != null)
                                        return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs GetLevelAndLevelName with the room lookup in its early position and skipIfPhaseNull
        /// false. If that yields only a name, it turns the name into a Level by querying the
        /// document's levels. The result is null when neither step finds anything.
        /// </summary>
        public static Level GetLevel(this Element element, bool checkAssemblyMembers = false)
        {
            Level level_ = null;
            string levelName_ = null;
            GetLevelAndLevelName(element, ref level_, ref levelName_, false, false, checkAssemblyMembers);
            if (level_ is null && levelName_ != null)
            {
                // A built-in parameter's id is its enum value wrapped in an ElementId, so this
                // provider reads each level's DATUM_TEXT, which is the text the rule compares.
                ParameterValueProvider pvp =
                    new ParameterValueProvider(new ElementId((int)BuiltInParameter.DATUM_TEXT));
                FilterStringEquals fsr = new FilterStringEquals();
                // The false argument makes the string comparison case-insensitive, so a parsed
                // name in a different case still matches a level.
                FilterRule paramFr = new FilterStringRule(pvp, fsr, levelName_, false);
                ElementParameterFilter epf = new ElementParameterFilter(paramFr);

                FilteredElementCollector ffc = new FilteredElementCollector(element.Document);
                List<Element> levs = ffc
                    .OfClass(typeof(Level))
                    .WherePasses(epf)
                    .ToElements()
                    .ToList();
                // Only the first collected match is used; if several levels share the name, which
                // one wins depends on collector order.
                foreach (Level lev in levs)
                {
                    level_ = lev;
                    break;
                }
            }

            return level_;
        }

        /// <summary>
        /// Search order, stopping at the first step that returns: LevelId; stairs level; truss
        /// lower-chord level (Truss only); schedule level; the room's level unless
        /// checkForRoomLevelInEnd; family base level; name from the wall base constraint; name from
        /// DATUM_TEXT; family level; the room's level if checkForRoomLevelInEnd; the element itself
        /// when it is in the Levels category; then assembly members if checkAssemblyMembers. Moving
        /// a step changes which level wins for elements carrying several of these parameters.
        /// </summary>
        public static void GetLevelAndLevelName(Element element, ref Level level, ref string levelName,
            bool skipIfPhaseNull = false, bool checkForRoomLevelInEnd = false, bool checkAssemblyMembers = false)
        {
            // A valid LevelId wins outright; the fallbacks run only when it gives null.
            level = Level(element);
            // Cleared so that a name left in the caller's variable by an earlier call cannot leak
            // into this result.
            levelName = null;
            if (level != null)
            {
            }
            else
            {
                Parameter par1 = element.GetParameter(BuiltInParameter.STAIRS_LEVEL_PARAM);
                if (par1 != null && par1.AsElementId().IntegerValue != -1)
                {
                    Element element1 = CollectorUtils.GetElement(element.Document, par1.AsElementId());
                    if (element1 != null)
                    {
                        if (element1 is Level level1)
                        {
                            level = level1;
                            return;
                        }
                    }
                }

                // The type test limits the lower-chord level to Truss instances. It is placed
                // before the schedule level, so a truss whose parameter holds a level never
                // reaches the schedule step.
                if (element is Truss)
                {
                    Parameter par21 = element.GetParameter(BuiltInParameter.TRUSS_LOWER_CHORD_REFERENCE_LEVEL_PARAM);
                    if (par21 != null && par21.AsElementId().IntegerValue != -1)
                    {
                        Element element31 = CollectorUtils.GetElement(element.Document, par21.AsElementId());
                        if (element31 != null)
                        {
                            if (element31 is Level level31)
                            {
                                level = level31;
                                return;
                            }
                        }
                    }
                }

                Parameter par11 = element.GetParameter(BuiltInParameter.SCHEDULE_LEVEL_PARAM);
                if (par11 != null && par11.AsElementId().IntegerValue != -1)
                {
                    Element element11 = CollectorUtils.GetElement(element.Document, par11.AsElementId());
                    if (element11 != null)
                    {
                        if (element11 is Level level11)
                        {
                            level = level11;
                            return;
                        }
                    }
                }

                // checkForRoomLevelInEnd chooses where the room lookup sits: here, ahead of the
                // family base level and the name fallbacks, or near the end, after
                // FAMILY_LEVEL_PARAM.
                if (!checkForRoomLevelInEnd)
                {
                    // skipIfPhaseNull is passed straight to GetRoom; the room's level is used only
                    // when Level(room) resolves one, otherwise the search goes on.
                    Room room = element.GetRoom(true, skipIfPhaseNull);
                    if (room != null)
                    {
                        Level levelAsRoom = Level(room);
                        if (levelAsRoom != null)
                        {
                            level = levelAsRoom;
                            return;
                        }
                    }
                }

                Parameter par2 = element.GetParameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                if (par2 != null && par2.AsElementId().IntegerValue != -1)
                {
                    Element element2 = CollectorUtils.GetElement(element.Document, par2.AsElementId());
                    if (element2 != null)
                    {
                        if (element2 is Level level2)
                        {
                            level = level2;
                            return;
                        }
                    }
                }


                // Yields only a name and returns at once, so no later Level-producing step is
                // tried once this parameter gives text. A null string makes Split throw; the catch
                // swallows it and the search continues with DATUM_TEXT.
                Parameter par3 = element.GetParameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                if (par3 != null)
                {
                    try
                    {
                        string sspar3 = par3.AsString();
                        // Splitting on colons and trimming the last piece turns "A: L1 " into
                        // "L1".
                        string[] lastWord = sspar3.Split(':');
                        string levelLast = lastWord[lastWord.Length - 1].Trim();

                        levelName = levelLast;
                        return;
                    }
                    catch
                    {
                    }
                }

                // Returns as soon as the parameter exists, even if its text is null.
                // FAMILY_LEVEL_PARAM, the late room lookup and the remaining steps therefore run
                // only for elements without DATUM_TEXT.
                Parameter par4 = element.GetParameter(BuiltInParameter.DATUM_TEXT);
                if (par4 != null)
                {
                    try
                    {
                        levelName = par4.AsString();
                        return;
                    }
                    catch
                    {
                    }
                }


                if (level is null)
                {
                    // The family level is consulted only after the name-based fallbacks, so an
                    // element with both a base constraint text and this parameter reports the
                    // name, not the Level.
                    Parameter par5 = element.GetParameter(BuiltInParameter.FAMILY_LEVEL_PARAM);
                    if (par5 != null && par5.AsElementId().IntegerValue != -1)
                    {
                        Element element4 = CollectorUtils.GetElement(element.Document, par5.AsElementId());
                        if (element4 != null)
                        {
                            if (element4 is Level level4)
                            {
                                level = level4;
                                return;
                            }
                        }
                    }
                }

                // This is the late room lookup, used when checkForRoomLevelInEnd is true, so the
                // parameter-based levels take priority over the room's level.
                if (checkForRoomLevelInEnd)
                {
                    Room room = element.GetRoom(true, skipIfPhaseNull);
                    if (room != null)
                    {
                        Level levelAsRoom = Level(room);
                        if (levelAsRoom != null)
                        {
                            level = levelAsRoom;
                            return;
                        }
                    }
                }

                try
                {
                    // A null Category throws here and is caught, skipping this step. For an
                    // element in the Levels category, the element itself becomes the result and
                    // its Name the level name.
                    if (level is null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Levels)
                    {
                        level = element as Level;
                        levelName = element.Name;
                        return;
                    }
                }
                catch
                {
                }

                // Same member expansion as in GetLevelOrLevelName: only members in the assembly's
                // naming category are searched. The recursive call passes false to stop nested
                // expansion while keeping both room flags.
                if (level is null && checkAssemblyMembers && element is AssemblyInstance)
                {
                    AssemblyInstance ass = element as AssemblyInstance;
                    ICollection<ElementId> ainds = new List<ElementId>();
                    ainds = ass.GetMemberIds();
                    ElementId namingId = ass.NamingCategoryId;
                    Category cat = element.Document.Settings.Categories[(BuiltInCategory)namingId.IntegerValue];
                    foreach (ElementId aindId in ainds)
                    {
                        Element anEl = CollectorUtils.GetElement(element.Document, aindId);
                        if (anEl != null)
                        {
                            if (anEl.Category != null)
                            {
                                if (anEl.Category.Id.IntegerValue == cat.Id.IntegerValue)
                                {
                                    GetLevelAndLevelName(anEl, ref level, ref levelName, skipIfPhaseNull,
                                        checkForRoomLevelInEnd, false);
                                    if (level != null)
                                        return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the elements in the Levels category, keeps those that are Level instances and
        /// returns them sorted by ascending Elevation; any exception, such as the collector
        /// rejecting a null document, yields null instead of a list.
        /// </summary>
        public static List<Level> GetDocumentLevels(this Document document)
        {
            try
            {
                FilteredElementCollector coll = new FilteredElementCollector(document);
                IList<Element> levs = coll
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .ToElements();

                List<Level> levels = new List<Level>();
                foreach (Element el in levs)
                {
                    if (el != null)
                    {
                        if (el is Level lev)
                        {
                            try
                            {
                                levels.Add(lev);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // Ascending order puts the lowest level at index 0.
                levels = levels.OrderBy(level => level.Elevation).ToList();

                return levels;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same collection as GetDocumentLevels, but unsorted and without a catch. A null document
        /// gives an empty list, while a collector failure propagates to the caller.
        /// </summary>
        public static List<Level> GetAllLevels(this Document document)
        {
            List<Level> levels = new List<Level>();
            if (document != null)
            {
                FilteredElementCollector coll = new FilteredElementCollector(document);
                IList<Element> levs = coll
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .ToElements();

                foreach (Element el in levs)
                {
                    if (el != null)
                    {
                        if (el is Level lev)
                        {
                            try
                            {
                                levels.Add(lev);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            return levels;
        }

        /// <summary>
        /// Sorted by ascending Elevation like GetDocumentLevels, but with no null check or catch,
        /// so a failure throws to the caller; GetLevelByName relies on it when no list is passed.
        /// </summary>
        public static List<Level> GetLevelsFromDocument(Document document)
        {
            FilteredElementCollector coll = new FilteredElementCollector(document);
            IList<Element> levs = coll
                .OfCategory(BuiltInCategory.OST_Levels)
                .ToElements();

            List<Level> levels = new List<Level>();
            foreach (Element el in levs)
            {
                if (el != null)
                {
                    if (el is Level lev && lev.Elevation is { })
                    {
                        try
                        {
                            levels.Add(lev);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            levels = levels.OrderBy(level => level.Elevation).ToList();

            return levels;
        }

        /// <summary>
        /// Collects all levels, then delegates. The sorted list it produces is discarded.
        /// </summary>
        /// <summary>The level at the elevation, or the nearest one.</summary>
        public static Level GetLevelByElevation(double elevation, Document doc, bool lookForNearest = true)
        {
            // Only reorders the arguments for the overload below; takeBotom keeps its default of
            // false.
            return GetLevelByElevation(elevation, lookForNearest, doc);
        }

        /// <summary>
        /// Collects levels through GetAllLevels, so a null document gives an empty list and
        /// therefore a null result rather than an exception.
        /// </summary>
        public static Level GetLevelByElevation(double elevation, bool lookForNearest, Document document,
            bool takeBotom = false)
        {
            List<Level> levels = GetAllLevels(document);
            return GetLevelByElevation(elevation, lookForNearest, takeBotom, ref levels);
        }

        /// <summary>
        /// Makes up to three passes over a copy sorted by ascending Elevation: an exact match
        /// within 0.001, then with takeBotom the closest level below, then with lookForNearest the
        /// closest level overall. Each pass runs only when the earlier ones found nothing.
        /// levelsList is replaced by the sorted copy, so the caller's variable ends up sorted.
        /// </summary>
        public static Level GetLevelByElevation(double elevation, bool lookForNearest, bool takeBotom,
            ref List<Level> levelsList)
        {
            Level level_ = null;
            try
            {
                // A null list or a null entry makes this throw, and the catch returns null because
                // level_ is still unset.
                levelsList = levelsList.OrderBy(level => level.Elevation).ToList();
                foreach (Level lev in levelsList)
                {
                    if (lev != null)
                    {
                        // The loop does not stop at a match, so among levels at the same elevation
                        // the last one in sorted order wins.
                        if (Math.Abs(elevation - lev.Elevation) < 0.001)
                        {
                            level_ = lev;
                        }
                    }
                }

                // Tracks the nearest level and, separately, the last level strictly below the
                // elevation; because the list is ascending, that last one is the highest level
                // below. Elevation 10 with levels at 0, 8 and 11 gives nearest 11 but
                // nearestBottom 8, so 8 is returned. Elevation -5 with levels at 0 and 8 has no
                // level below and keeps the nearest, 0.
                if (level_ is null && takeBotom)
                {
                    double minDist = Double.MaxValue;
                    Level nearestBottom = null;
                    foreach (Level lev in levelsList)
                    {
                        if (lev != null)
                        {
                            double currentDist = Math.Abs(elevation - lev.Elevation);

                            if (currentDist < minDist)
                            {
                                minDist = currentDist;
                                level_ = lev;
                            }

                            if (elevation - lev.Elevation > 0)
                            {
                                nearestBottom = lev;
                            }
                        }
                    }

                    if (nearestBottom != null)
                    {
                        level_ = nearestBottom;
                    }
                }


                // Plain nearest search by absolute distance. The comparison is strict, so on a tie
                // the earlier, lower level stays. After a takeBotom pass over a non-empty list,
                // level_ is already set and this pass is skipped.
                if (level_ is null && lookForNearest)
                {
                    double minDist = Double.MaxValue;

                    foreach (Level lev in levelsList)
                    {
                        if (lev != null)
                        {
                            double currentDist = Math.Abs(elevation - lev.Elevation);
                            if (currentDist < minDist)
                            {
                                minDist = currentDist;
                                level_ = lev;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return level_;
        }

        /// <summary>
        /// Searches the list in its given order, without sorting, for levels within 0.001 of the
        /// elevation. A single match is returned directly; with several, the first is used unless
        /// one is named exactly desiredLevelName (case-sensitive). No match or a null list gives
        /// null, and there is no nearest fallback.
        /// </summary>
        public static Level GetLevelByElevation(List<Level> levels, double elevation, string desiredLevelName = "")
        {
            try
            {
                Level neededLevel = null;
                List<Level> allLevelsWithElevation = null;
                foreach (Level level in levels)
                {
                    if (level != null)
                    {
                        if (Math.Abs(elevation - level.Elevation) < 0.001)
                        {
                            // The list is created lazily, so it is still null afterwards when no
                            // level matched.
                            if (allLevelsWithElevation == null)
                                allLevelsWithElevation = new List<Level>();
                            allLevelsWithElevation.Add(level);
                        }
                    }
                }

                if (allLevelsWithElevation != null)
                {
                    if (allLevelsWithElevation.Count == 1)
                        neededLevel = allLevelsWithElevation[0];
                    else
                    {
                        neededLevel = allLevelsWithElevation[0];
                        // An empty or null name keeps the first match, and so does a name that
                        // matches none of them.
                        if (!string.IsNullOrEmpty(desiredLevelName))
                        {
                            foreach (Level level in allLevelsWithElevation)
                            {
                                if (level != null && level.Name.Equals(desiredLevelName))
                                {
                                    neededLevel = level;
                                    break;
                                }
                            }
                        }
                    }
                }

                return neededLevel;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks only at levels strictly above startLevelElevation and picks the one whose height
        /// above the start is closest to offset. With start 0, offset 3.2 and levels at 0, 3 and 6,
        /// the candidates are 3 (off by 0.2) and 6 (off by 2.8), so the level at 3 is returned.
        /// Null when no level lies above the start.
        /// </summary>
        public static Level GetNearestLevel(double startLevelElevation, double offset, Document document)
        {
            try
            {
                Level nearestLevel = null;
                FilteredElementCollector coll = new FilteredElementCollector(document);
                IList<Element> levs = coll
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .ToElements();

                List<Level> levels = new List<Level>();
                foreach (Element el in levs)
                {
                    if (el != null)
                    {
                        if (el is Level lev)
                        {
                            try
                            {
                                levels.Add(lev);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                levels = levels.OrderBy(level => level.Elevation).ToList();
                // The strict comparison excludes the start level itself, even when offset is 0.
                levels = levels.Where(l => l.Elevation > startLevelElevation).ToList();
                double minOffset = Double.MaxValue;
                if (levels != null && levels.Count > 0)
                {
                    foreach (Level level in levels)
                    {
                        double levelOffset = level.Elevation - startLevelElevation;
                        double currentDist = Math.Abs(offset - levelOffset);
                        // The strict comparison keeps the lower level when two candidates are
                        // equally close, since the list is ascending.
                        if (currentDist < minOffset)
                        {
                            nearestLevel = level;
                            minOffset = currentDist;
                        }
                    }
                }

                return nearestLevel;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the level list from the document only when none is passed, then sorts a copy. It
        /// looks for a level within 0.001 of the elevation and, failing that and with
        /// lookForNearest, the nearest one. takeProjectElevation compares against ProjectElevation
        /// instead of Elevation in both passes.
        /// </summary>
        public static Level GetLevelByElevationOrNearest(double elevation, bool lookForNearest, Document document,
            List<Level> levelsList = null,
            bool takeBotom = false, bool takeProjectElevation = false)
        {
            try
            {
                if (levelsList == null)
                {
                    FilteredElementCollector coll = new FilteredElementCollector(document);
                    IList<Element> levs = coll
                        .OfCategory(BuiltInCategory.OST_Levels)
                        .ToElements();

                    levelsList = new List<Level>();
                    foreach (Element el in levs)
                    {
                        if (el != null)
                        {
                            if (el is Level lev)
                            {
                                try
                                {
                                    levelsList.Add(lev);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }

                levelsList = levelsList.OrderBy(level => level.Elevation).ToList();
                Level level_ = null;
                foreach (Level lev in levelsList)
                {
                    if (lev != null)
                    {
                        double levelElevation = takeProjectElevation ? lev.ProjectElevation : lev.Elevation;
                        if (Math.Abs(elevation - levelElevation) < 0.001)
                        {
                            // The loop does not break, so the last match wins when several levels
                            // share an elevation.
                            level_ = lev;
                        }
                    }
                }

                if (level_ is null && lookForNearest)
                {
                    double minDistance = Double.MaxValue;
                    foreach (Level lev in levelsList)
                    {
                        if (lev != null)
                        {
                            double levelElevation = takeProjectElevation ? lev.ProjectElevation : lev.Elevation;
                            // Signed: positive when the level lies below the elevation, negative
                            // when it lies above.
                            double currentDistance = elevation - levelElevation;

                            // With takeBotom, the ascending walk stops at the first level above
                            // the elevation, so the level kept is the highest one below it. For
                            // elevation 10 and levels at 0, 8 and 11, the result is 11 without
                            // takeBotom (1 away versus 2) and 8 with it.
                            if (takeBotom && currentDistance < 0) break;

                            if (Math.Abs(currentDistance) < minDistance)
                            {
                                minDistance = currentDistance;
                                level_ = lev;
                            }
                        }
                    }
                }

                // If no level lies at or below the elevation, it retries without takeBotom so the
                // nearest level overall is returned. The retry keeps the same takeProjectElevation
                // setting.
                if (takeBotom && level_ is null)
                {
                    level_ = GetLevelByElevationOrNearest(elevation, lookForNearest, document, levelsList: levelsList,
                        takeBotom: false, takeProjectElevation: takeProjectElevation);
                }

                return level_;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the level whose band contains the point's Z, walking sorted levels in pairs. A Z
        /// in [lower, upper) gives the lower level, a Z within 0.0001 of a level gives that level,
        /// and a Z above the top level gives the top one. With levels at 0, 3 and 6: Z 4 gives 3, Z
        /// 6 gives 6, Z 9 gives 6 and Z -1 gives null.
        /// </summary>
        public static Level GetLevelFromStartPoint(XYZ point, Document document)
        {
            try
            {
                double zPoint = point.Z;
                FilteredElementCollector coll = new FilteredElementCollector(document);
                IList<Element> levs = coll
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .ToElements();

                List<Level> levels = new List<Level>();
                foreach (Element el in levs)
                {
                    if (el != null)
                    {
                        if (el is Level lev)
                        {
                            try
                            {
                                levels.Add(lev);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                levels = levels.OrderBy(level => level.Elevation).ToList();
                Level firstLevel = null;
                foreach (Level level in levels)
                {
                    if (level != null)
                    {
                        // The first non-null level only seeds firstLevel, so a document with a
                        // single level never enters the comparisons below.
                        if (firstLevel is null)
                        {
                            firstLevel = level;
                            continue;
                        }

                        // firstLevel is the lower edge of the band and level is the upper edge;
                        // when neither test matches, the band shifts up by one level.
                        if (zPoint >= firstLevel.Elevation && zPoint < level.Elevation)
                            return firstLevel;
                        else if (Math.Abs(zPoint - level.Elevation) < 0.0001)
                            return level;
                        else if (Math.Abs(zPoint - firstLevel.Elevation) < 0.0001)
                            return firstLevel;
                        else
                            firstLevel = level;
                    }
                }

                // After the loop, firstLevel is the top level: only a Z strictly above it returns
                // it, and a Z below the lowest level ends here with null. An empty list reaches
                // the else branch, which returns null.
                if (firstLevel != null)
                {
                    if (zPoint > firstLevel.Elevation)
                    {
                        return firstLevel;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                    return firstLevel;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the level's type element through GetTypeId; the result is null for a null level,
        /// for a type element that is not a LevelType, or on any exception.
        /// </summary>
        public static LevelType GetLevelType(Level level)
        {
            try
            {
                if (level != null)
                {
                    return CollectorUtils.GetElement(level.Document, level.GetTypeId()) as LevelType;
                }
            }
            catch
            {
            }

            return null;
        }


        /// <summary>
        /// Возвращает уровень окончания переданного элемента по максимальной высоте.
        /// allLevels можно заранее создать, для ускорения
        /// </summary>
        /// <param name="element">Элемент, для которого нужно уровень окончания</param>
        /// <param name="allLevels">Список всех уровней документа</param>
        /// <returns></returns>
        public static Level GetLevelAbove(Element element, List<Level> allLevels = null)
        {
            // Levels set through the top parameters take precedence; geometry is consulted only
            // when neither parameter yields a Level.
            Level level_ = null;
            try
            {
                level_ = GetLevelAboveByBuiltInParameter(element);
                if (level_ is null)
                {
                    // A null view asks for the model bounding box. If the element has none, bb is
                    // null, the next line throws and the catch returns null.
                    var bb = element.get_BoundingBox(null);
                    // The top corner of the box is passed through TransformUtils with the document
                    // before its Z is compared with level elevations.
                    XYZ point = TransformUtils.TransformPointByProjectLocation(bb.Max, element.Document);

                    if (allLevels is null)
                    {
                        allLevels = GetAllLevels(element.Document);
                    }

                    // Keeps the levels that DoubleUtilities.IsMoreOrEqual accepts for their
                    // elevation against that Z and takes the lowest of them; FirstOrDefault gives
                    // null when no level passes.
                    level_ = allLevels.Where(l => DoubleUtilities.IsMoreOrEqual(l.Elevation, point.Z)).OrderBy(l => l.Elevation)
                        .FirstOrDefault();
                }
            }
            catch
            {
            }


            return level_;
        }

        /// <summary>
        /// Tries WALL_HEIGHT_TYPE first, then WALL_TOP_CONSTRAINT, each read through
        /// GetParameterValueAsElement. The as-cast makes any non-Level result null, and exceptions
        /// also give null.
        /// </summary>
        public static Level GetLevelAboveByBuiltInParameter(Element element)
        {
            Level level_ = null;
            try
            {
                level_ = element.GetParameterValueAsElement(BuiltInParameter.WALL_HEIGHT_TYPE) as Level;
                if (level_ is null)
                    level_ = element.GetParameterValueAsElement(BuiltInParameter.WALL_TOP_CONSTRAINT) as Level;
            }
            catch
            {
            }

            return level_;
        }
    }
}
