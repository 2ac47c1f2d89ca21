/*
 * Answers spatial questions about Revit rooms and MEP spaces: which room or space holds an element
 * or a point, whether a point lies inside one, what boundary curves, closed-shell faces and height
 * it has, and how to copy parameters from one room or space to another. Most helpers wrap Revit
 * API calls in try/catch and report failure as null, false, -1, 0 or an empty list instead of
 * throwing, so callers must check results. Overloads taking a SpatialElement dispatch by runtime
 * type to Room and Space variants. The tolerance point tests feed IsPointInSpatialElement, and
 * GetSpatialElementAtPoint feeds GetVector2SpaceElement. Methods that create spaces or set
 * parameters change the document, so they need an open transaction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Geometry;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using System.Collections;
using BelveTra.CollectionExtensions;
using BelveTra.Utilities;
using BelveTra.Revit.UnitUtilities;
using static BelveTra.Revit.UnitUtilities.MyUnit;
namespace BelveTra.ElementUtils
{
    public static class SpatialElementUtils
    {
        private static double _defaulHeight = 13.123359580052494;

        #region Space utils
        /// <summary>
        /// Tests fourteen points around the given one and returns true at the first that
        /// IsPointInSpace accepts. Each point is offset by tolerance times a fixed direction. The
        /// given point itself is not tested here, which is why IsPointInSpatialElement checks it
        /// first. The order is up, down, +Y, -Y, +X, -X, then four horizontal diagonals and four 3D
        /// diagonals. Diagonal directions are not normalized, so they reach farther: with tolerance
        /// 0.001, (1,1,0) shifts by about 0.00141 and (-1,-1,-1) by about 0.00173.
        /// </summary>
        public static Boolean IsPointInSpaceWithTolerance(Space space, XYZ point, Double tolerance = 0.001)
        {
            Boolean isPointInSpace = false;
            // Example: point (10, 5, 0) with tolerance 0.001 is first probed at (10, 5, 0.001).
            // The downward probe at (10, 5, -0.001) runs only if that one fails, and so on down
            // the chain.
            isPointInSpace = space.IsPointInSpace(point + XYZ.BasisZ * tolerance);
            if (isPointInSpace)
            {
                return isPointInSpace;
            }
            else
            {
                isPointInSpace = space.IsPointInSpace(point + XYZ.BasisZ.Negate() * tolerance);
                if (isPointInSpace)
                {
                    return isPointInSpace;
                }
                else
                {
                    isPointInSpace = space.IsPointInSpace(point + XYZ.BasisY * tolerance);
                    if (isPointInSpace)
                    {
                        return isPointInSpace;
                    }
                    else
                    {
                        isPointInSpace = space.IsPointInSpace(point + XYZ.BasisY.Negate() * tolerance);
                        if (isPointInSpace)
                        {
                            return isPointInSpace;
                        }
                        else
                        {
                            isPointInSpace = space.IsPointInSpace(point + XYZ.BasisX * tolerance);
                            if (isPointInSpace)
                            {
                                return isPointInSpace;
                            }
                            else
                            {
                                isPointInSpace = space.IsPointInSpace(point + XYZ.BasisX.Negate() * tolerance);
                                if (isPointInSpace)
                                {
                                    return isPointInSpace;
                                }
                                else
                                {
                                    // The horizontal diagonals start here; with tolerance 0.001
                                    // this probe moves the point to (x+0.001, y+0.001, z), and the
                                    // next one to (x-0.001, y-0.001, z).
                                    isPointInSpace = space.IsPointInSpace(point + new XYZ(1, 1, 0) * tolerance);
                                    if (isPointInSpace)
                                    {
                                        return isPointInSpace;
                                    }
                                    else
                                    {
                                        isPointInSpace = space.IsPointInSpace(point + new XYZ(1, 1, 0).Negate() * tolerance);
                                        if (isPointInSpace)
                                        {
                                            return isPointInSpace;
                                        }
                                        else
                                        {
                                            isPointInSpace = space.IsPointInSpace(point + new XYZ(-1, 1, 0) * tolerance);
                                            if (isPointInSpace)
                                            {
                                                return isPointInSpace;
                                            }
                                            else
                                            {
                                                isPointInSpace = space.IsPointInSpace(point + new XYZ(-1, 1, 0).Negate() * tolerance);
                                                if (isPointInSpace)
                                                {
                                                    return isPointInSpace;
                                                }
                                                else
                                                {
                                                    // The 3D diagonals start here. Negate on the next
                                                    // probe flips all three signs, so (-1,-1,-1) and
                                                    // (1,1,1) cover opposite corners, as do (-1,-1,1)
                                                    // and (1,1,-1) after it.
                                                    isPointInSpace = space.IsPointInSpace(point + new XYZ(-1, -1, -1) * tolerance);
                                                    if (isPointInSpace)
                                                    {
                                                        return isPointInSpace;
                                                    }
                                                    else
                                                    {
                                                        isPointInSpace = space.IsPointInSpace(point + new XYZ(-1, -1, -1).Negate() * tolerance);
                                                        if (isPointInSpace)
                                                        {
                                                            return isPointInSpace;
                                                        }
                                                        else
                                                        {
                                                            isPointInSpace = space.IsPointInSpace(point + new XYZ(-1, -1, 1) * tolerance);
                                                            if (isPointInSpace)
                                                            {
                                                                return isPointInSpace;
                                                            }
                                                            else
                                                            {
                                                                // After the last probe both branches return the same
                                                                // value, so a miss in all fourteen directions yields
                                                                // false.
                                                                isPointInSpace = space.IsPointInSpace(point + new XYZ(-1, -1, 1).Negate() * tolerance);
                                                                if (isPointInSpace)
                                                                {
                                                                    return isPointInSpace;
                                                                }
                                                                else
                                                                    return isPointInSpace;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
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
        /// Returns the curves of the space's boundary only when it has exactly one loop. Two or
        /// more loops give null, as does a null loop list, whose Count access throws and is caught
        /// here.
        /// </summary>
        public static List<Curve> GetBoundaryCurveList(Space room, SpatialElementBoundaryOptions options)
        {
            try
            {
                List<List<Curve>> boundaryCurveListList = GetBoundaryCurveListList(room, options);
                if (boundaryCurveListList.Count == 1)
                {
                    return boundaryCurveListList[0];
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Flattens each boundary loop from GetBoundarySegments into a list of its segment curves,
        /// keeping loop order and segment order. When there are no loops, or any call throws, the
        /// result is null rather than an empty list, so callers must check for null.
        /// </summary>
        public static List<List<Curve>> GetBoundaryCurveListList(Space room, SpatialElementBoundaryOptions options)
        {
            try
            {
                List<List<Curve>> curveLoops = new List<List<Curve>>();
                // The options decide which boundary location the segments follow, so the same
                // space can give different curves for different options.
                IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(options);
                foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
                {
                    List<Curve> curveLoop = new List<Curve>();
                    foreach (BoundarySegment boundarySegmentItem in boundarySegment)
                    {
                        curveLoop.Add(boundarySegmentItem.GetCurve());
                    }
                    curveLoops.Add(curveLoop);
                }
                if (curveLoops.Count > 0)
                {
                    return curveLoops;
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Reads Space.ClosedShell and turns any exception from the API into null, so a failed read
        /// looks the same to callers as a missing shell.
        /// </summary>
        public static GeometryElement GetClosedShell(Space space)
        {
            try
            {
                return space.ClosedShell;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Looks for MEP spaces among the elements that the collector helper finds from e's
        /// bounding box, and returns the first one in collector order, with no ranking when several
        /// match. The space argument is only the fallback, returned unchanged when none is found or
        /// the collection throws. Example: passing null as space gives null when e overlaps no
        /// space.
        /// </summary>
        public static Space GetSpaceFormElementBBox(Element e, Space space)
        {
            try
            {
                // The false argument is passed straight to the collector helper; the category
                // filter then keeps only MEP spaces from what it returns.
                IList<Element> spacesList = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(e, false).OfCategory(BuiltInCategory.OST_MEPSpaces).ToList();
                if (spacesList.Count != 0)
                {
                    space = spacesList[0] as Space;
                }
            }
            catch { }
            return space;
        }
        /// <summary>
        /// Copies each parameter of baseElement onto the same-named writable parameter of
        /// targetElement through ParameterUtilsAc.SetParameterValue. Parameters that are missing or
        /// read-only on the target are skipped quietly. matchLevels false skips the base and upper
        /// level parameters, and copyLimitOffset false skips both offsets. seperation decides how
        /// the name separator parameter is handled; without it that parameter is never copied. All
        /// writes change the document, so the caller needs an open transaction.
        /// </summary>
        public static void MatchSpaceRoomParameters(Space baseElement, Space targetElement, Boolean matchLevels = true, Boolean seperation = false, Boolean copyLimitOffset = true)
        {
            ParameterSet parameterSetBasedRoom = ParameterUtilsAc.ParametersSet(baseElement);
            // LabelUtils gives the user-visible label of each built-in parameter, and comparing it
            // with Definition.Name finds these parameters by the name they show in the current
            // session.
            string baseName = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_BASE_LEVEL_PARAM);
            string limitName = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_UPPER_LEVEL);
            string baseOffset = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_LOWER_OFFSET);
            string topOffset = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_UPPER_OFFSET);
            string seperationName = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_NAME_SEPARATOR);
            if (parameterSetBasedRoom != null && parameterSetBasedRoom.Size > 0)
            {
                foreach (Parameter baseParameter in parameterSetBasedRoom)
                {
                    // The level and offset names are compared case-insensitively through ToLower,
                    // while the separator name below is compared case-sensitively.
                    if (!matchLevels && (baseParameter.Definition.Name.ToLower().Equals(baseName.ToLower()) || baseParameter.Definition.Name.ToLower().Equals(limitName.ToLower())))
                    {
                        continue;
                    }
                    if (!copyLimitOffset && (baseParameter.Definition.Name.ToLower().Equals(baseOffset.ToLower()) || baseParameter.Definition.Name.ToLower().Equals(topOffset.ToLower())))
                    {
                        continue;
                    }
                    // The base offset is not copied when the target space has no upper limit, even
                    // with copyLimitOffset on. The top offset is still copied in that case.
                    if (targetElement.UpperLimit == null && baseParameter.Definition.Name.ToLower().Equals(baseOffset.ToLower()))
                    {
                        continue;
                    }
                    // Without seperation the separator parameter is left alone on both spaces.
                    // Every other parameter is copied the same way in both branches.
                    if (!seperation)
                    {
                        if (!baseParameter.Definition.Name.Equals(seperationName))
                        {
                            Parameter targetParameter = targetElement.LookupParameter(baseParameter.Definition.Name);
                            if (targetParameter != null && !targetParameter.IsReadOnly)
                            {
                                ParameterUtilsAc.SetParameterValue(baseParameter, targetParameter);

                            }
                        }
                    }
                    else
                    {
                        if (!baseParameter.Definition.Name.Equals(seperationName))
                        {
                            Parameter targetParameter = targetElement.LookupParameter(baseParameter.Definition.Name);
                            if (targetParameter != null && !targetParameter.IsReadOnly)
                            {
                                ParameterUtilsAc.SetParameterValue(baseParameter, targetParameter);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Separation mode gives the two spaces distinct separator values
                                // built from the base value: "-" becomes "-a" on the base and "-b"
                                // on the target. A null AsString result concatenates as empty,
                                // giving "a" and "b". Unlike every other step, this writes to
                                // baseElement too, and any exception is swallowed.
                                string separatorValue = baseParameter.AsString();
                                string separatorValueBase = separatorValue + "a";
                                // The base is written before the target is looked up, so the base
                                // gets its "a" suffix even when the target has no writable
                                // separator parameter.
                                ParameterUtilsAc.SetParameterValue(baseParameter, separatorValueBase);
                                Parameter targetParameter = targetElement.LookupParameter(baseParameter.Definition.Name);
                                if (targetParameter != null && !targetParameter.IsReadOnly)
                                {
                                    string separatorValueDublicate = separatorValue + "b";
                                    ParameterUtilsAc.SetParameterValue(targetParameter, separatorValueDublicate);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keeps only the non-null items that are Space, in their original order, cast to Space. A
        /// null list makes the foreach throw, and the outer catch turns that into an empty list, so
        /// the result is never null.
        /// </summary>
        public static List<Space> ConvertToSpaces(List<Element> elements)
        {
            List<Space> spaceElements = new List<Space>();
            try
            {
                foreach (Element e in elements)
                {
                    try
                    {
                        if (e != null && e is Space)
                        {
                            spaceElements.Add(e as Space);
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return spaceElements;
        }

        /// <summary>
        /// Finds the space at checkPoint in doc under a phase chosen from the caller's active
        /// phase. For a doc that is not linked, the phase is used directly. For a linked doc, a
        /// phase with the same name is looked up in doc, since a Phase element belongs to one
        /// document. With no active phase, or when the name lookup yields null, the phaseless
        /// GetSpaceAtPoint is used. docLinked must match where doc comes from, because the method
        /// trusts the flag.
        /// </summary>
        public static Space GetSpaceAtPointWithPhasePriority(XYZ checkPoint, Document doc, Phase activeDocPhase, Boolean docLinked)
        {
            Space space = null;
            try
            {
                Phase phase = null;
                if (activeDocPhase != null && !docLinked)
                {
                    phase = activeDocPhase;
                }
                else if (activeDocPhase != null && docLinked)
                {
                    // Example: an active phase named "Phase 2" in the host is looked up by that
                    // name in the linked doc, and the linked doc's own phase element is used for
                    // the query.
                    phase = PhaseUtils.GetPhaseByNameFromDoc(activeDocPhase.Name, doc);
                }
                if (phase != null)
                {
                    space = doc.GetSpaceAtPoint(checkPoint, phase);
                }
                else
                {
                    space = doc.GetSpaceAtPoint(checkPoint);
                }
            }
            catch
            {
                // Any exception while resolving the phase or querying with it falls back to the
                // phaseless query. This retry sits outside any try, so an exception from it
                // reaches the caller.
                space = doc.GetSpaceAtPoint(checkPoint);
            }
            return space;
        }
        
        /// <summary>
        /// Creates a space on level at insertionPoint in the phase of room. When room comes from a
        /// linked document, the phase is remapped by name into doc, because a linked phase cannot
        /// be used in doc directly. With no room, no room phase or no same-named phase, the
        /// phaseless NewSpace overload is used. Any failure, including having no open transaction,
        /// returns null instead of throwing.
        /// </summary>
        public static Space CreateSpaceByRoomPhase(Document doc, Level level, UV insertionPoint, Room room)
        {
            try
            {
                Phase roomPhase = null;
                if (room != null)
                {
                    roomPhase = PhaseUtils.GetPhase(room);
                    // IsElementLinked decides whether the room's phase must be remapped; for a
                    // room in doc itself, the phase is used as read.
                    if (DocumentUtils.IsElementLinked(room, doc) && roomPhase != null)
                    {
                        roomPhase = PhaseUtils.GetPhaseByNameFromDoc(roomPhase.Name, doc);
                    }
                }
                if (roomPhase != null)
                {
                    return doc.Create.NewSpace(level, roomPhase, insertionPoint);
                }
                else
                {
                    return doc.Create.NewSpace(level, insertionPoint);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Uses the same fourteen probe directions as IsPointInSpaceWithTolerance, in the same
        /// order and with the same unnormalized diagonals, but asks IsPointInRoom. The given point
        /// itself is again not tested. Example: with tolerance 0.005, as IsPointInSpatialElement
        /// passes, the first probe moves 0.005 up and the last moves about 0.00866 along (1,1,-1).
        /// </summary>
        public static Boolean IsPointInRoomWithTolerance(Room room, XYZ point, Double tolerance = 0.001)
        {
            Boolean isPointInSpace = false;
            isPointInSpace = room.IsPointInRoom(point + XYZ.BasisZ * tolerance);
            if (isPointInSpace)
            {
                return isPointInSpace;
            }
            else
            {
                isPointInSpace = room.IsPointInRoom(point + XYZ.BasisZ.Negate() * tolerance);
                if (isPointInSpace)
                {
                    return isPointInSpace;
                }
                else
                {
                    isPointInSpace = room.IsPointInRoom(point + XYZ.BasisY * tolerance);
                    if (isPointInSpace)
                    {
                        return isPointInSpace;
                    }
                    else
                    {
                        isPointInSpace = room.IsPointInRoom(point + XYZ.BasisY.Negate() * tolerance);
                        if (isPointInSpace)
                        {
                            return isPointInSpace;
                        }
                        else
                        {
                            isPointInSpace = room.IsPointInRoom(point + XYZ.BasisX * tolerance);
                            if (isPointInSpace)
                            {
                                return isPointInSpace;
                            }
                            else
                            {
                                isPointInSpace = room.IsPointInRoom(point + XYZ.BasisX.Negate() * tolerance);
                                if (isPointInSpace)
                                {
                                    return isPointInSpace;
                                }
                                else
                                {
                                    isPointInSpace = room.IsPointInRoom(point + new XYZ(1, 1, 0) * tolerance);
                                    if (isPointInSpace)
                                    {
                                        return isPointInSpace;
                                    }
                                    else
                                    {
                                        isPointInSpace = room.IsPointInRoom(point + new XYZ(1, 1, 0).Negate() * tolerance);
                                        if (isPointInSpace)
                                        {
                                            return isPointInSpace;
                                        }
                                        else
                                        {
                                            isPointInSpace = room.IsPointInRoom(point + new XYZ(-1, 1, 0) * tolerance);
                                            if (isPointInSpace)
                                            {
                                                return isPointInSpace;
                                            }
                                            else
                                            {
                                                isPointInSpace = room.IsPointInRoom(point + new XYZ(-1, 1, 0).Negate() * tolerance);
                                                if (isPointInSpace)
                                                {
                                                    return isPointInSpace;
                                                }
                                                else
                                                {
                                                    isPointInSpace = room.IsPointInRoom(point + new XYZ(-1, -1, -1) * tolerance);
                                                    if (isPointInSpace)
                                                    {
                                                        return isPointInSpace;
                                                    }
                                                    else
                                                    {
                                                        isPointInSpace = room.IsPointInRoom(point + new XYZ(-1, -1, -1).Negate() * tolerance);
                                                        if (isPointInSpace)
                                                        {
                                                            return isPointInSpace;
                                                        }
                                                        else
                                                        {
                                                            isPointInSpace = room.IsPointInRoom(point + new XYZ(-1, -1, 1) * tolerance);
                                                            if (isPointInSpace)
                                                            {
                                                                return isPointInSpace;
                                                            }
                                                            else
                                                            {
                                                                isPointInSpace = room.IsPointInRoom(point + new XYZ(-1, -1, 1).Negate() * tolerance);
                                                                if (isPointInSpace)
                                                                {
                                                                    return isPointInSpace;
                                                                }
                                                                else
                                                                    return isPointInSpace;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Room utils
        /// <summary>
        /// Uses 'nested' groups that stores info about subelement nested within topmost group
        /// </summary>
        public static Room GetRoom(Element element)
        {
            // Checks group members by default, and reads phaseless room properties when the
            // element has no phase.
            return GetRoom(element, true, false);
        }
        /// <summary>
        /// Uses 'nested' groups that stores info about subelement nested within topmost group
        /// </summary>
        public static Room GetRoom(this Element element, Boolean checkGroup, Boolean skipIfPhasesNull = false)
        {
            // Tries a series of sources in order and returns the first room found. The order is:
            // the HOST_ROOM_ID_PARAM parameter; the family instance's room properties; the room at
            // its bounding-box midpoint; the largest room the point collector finds there; the
            // door or window To and From rooms; the element itself when it is a Room; the room at
            // an Area's location point; and last, the one room shared by the members of its group.
            // Failures inside the family-instance steps are swallowed and later steps still run,
            // while other steps can throw to the caller.
            Room room = null;
            Parameter pHostRoomID = element.get_Parameter(BuiltInParameter.HOST_ROOM_ID_PARAM);
            // A valid host room id wins outright: the element is fetched and cast to Room. If the
            // lookup yields null, null is returned at once without trying the other sources.
            if (pHostRoomID != null && !(pHostRoomID.AsElementId().IntegerValue == ElementId.InvalidElementId.IntegerValue))
            {
                Element e = CollectorUtils.GetElement(element.Document, pHostRoomID.AsElementId());
                room = (Room)e;
                return room;
            }
            else
            {
                // The element's phase, possibly null, picks between the phased and phaseless Revit
                // room properties for the rest of the method.
                Phase phase = PhaseUtils.GetPhase(element);
                if (element is FamilyInstance)
                {
                    FamilyInstance famIns = (FamilyInstance)element;
                    try
                    {
                        if (phase != null)
                        {
                            // Windows try the phased FromRoom first and fall back to the phased
                            // Room property; other family instances go straight to Room.
                            if (famIns.Category != null && famIns.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            {
                                room = famIns.get_FromRoom(phase);
                                if (room != null)
                                {
                                    return room;
                                }
                            }
                            room = famIns.get_Room(phase);
                        }
                        else if (!skipIfPhasesNull)
                        {
                            // With no phase and skipIfPhasesNull off, the phaseless Room property
                            // is read. If reading it throws, room stays null and the bounding-box
                            // search below runs.
                            try
                            {
                                if (famIns.Room != null)
                                {
                                    room = famIns.Room;
                                }
                            }
                            catch { }
                        }
                        if (room == null)
                        {
                            // try access from room bounding box
                            XYZ famInsPoint = BoundingBoxUtils.GetBoundingBoxMidPoint(famIns);
                            // The midpoint comes from BoundingBoxUtils, and when it is null both
                            // point searches are skipped. The phase is passed to GetRoomAtPoint as
                            // is, even when null.
                            if (famInsPoint != null)
                            {
                                room = element.Document.GetRoomAtPoint(famInsPoint, phase);
                                if (room == null)
                                {
                                    // When no room is found at the point, rooms from the
                                    // point-containment collector are tried, with the element
                                    // itself excluded. Several hits are sorted by Area, largest
                                    // first, so rooms with areas 20 and 35 return the 35 one. This
                                    // branch returns at once and skips the To/From checks.
                                    FilteredElementCollector collectorElem = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(famIns.Document, famInsPoint);
                                    if (collectorElem != null)
                                    {
                                        // OfCategory and Excluding narrow this collector in place,
                                        // so their return values need not be kept.
                                        collectorElem.OfCategory(BuiltInCategory.OST_Rooms);
                                        collectorElem.Excluding(new List<ElementId>() { element.Id });
                                        List<Element> roomsList = collectorElem.ToList();
                                        if (!CollectionUtils.IsNullOrEmptyIList(roomsList))
                                        {
                                            if (roomsList.Count > 1)
                                            {
                                                roomsList = roomsList.OrderByDescending(x => (x as Room).Area).ToList();
                                            }
                                            return roomsList[0] as Room;
                                        }
                                    }
                                }
                            }
                        }
                        if (room != null)
                        {
                            return room;
                        }
                        // For doors with a phase, the phased ToRoom wins over FromRoom. The
                        // phaseless properties are read only when the element has no phase and
                        // skipIfPhasesNull is off; then FromRoom is assigned after ToRoom, so
                        // when both are set, FromRoom wins.
                        if (famIns.Category.Id.IntegerValue == ((int)BuiltInCategory.OST_Doors))
                        {
                            if (phase != null)
                            {
                                if (famIns.get_ToRoom(phase) != null)
                                {
                                    room = famIns.get_ToRoom(phase);
                                }
                                else
                                {
                                    if (famIns.get_FromRoom(phase) != null)
                                        room = famIns.get_FromRoom(phase);
                                }
                            }
                            if (phase == null && !skipIfPhasesNull && famIns.ToRoom != null)
                            {
                                room = famIns.ToRoom;
                            }
                            if (phase == null && !skipIfPhasesNull && famIns.FromRoom != null)
                            {
                                room = famIns.FromRoom;
                            }
                        }
                        else
                        {
                            // Non-door instances prefer FromRoom over ToRoom in both the phased
                            // and the phaseless case. With no phase and skipIfPhasesNull on, both
                            // are left unread.
                            if (phase != null)
                            {
                                if (famIns.get_FromRoom(phase) != null)
                                {
                                    room = famIns.get_FromRoom(phase);
                                }
                                else
                                {
                                    if (famIns.get_ToRoom(phase) != null)
                                        room = famIns.get_ToRoom(phase);
                                }
                            }
                            else if (!skipIfPhasesNull)
                            {
                                if (famIns.FromRoom != null)
                                {
                                    room = famIns.FromRoom;
                                }
                                else
                                {
                                    if (famIns.ToRoom != null)
                                        room = famIns.ToRoom;
                                }
                            }
                        }
                        if (room != null)
                        {
                            return room;
                        }
                    }
                    catch (Exception) { }
                }
                // A Room is returned as itself, but only after the host-room parameter above found
                // nothing. An Area with a point location maps to the room containing that point,
                // in the element's phase when it has one.
                if (element is Room)
                {
                    return (Room)element;
                }
                else if (element is Area && element.Location is LocationPoint)
                {
                    if (phase != null)
                    {
                        room = element.Document.GetRoomAtPoint((element.Location as LocationPoint).Point, phase);
                    }
                    else
                    {
                        room = element.Document.GetRoomAtPoint((element.Location as LocationPoint).Point);
                    }
                }
                if (room != null)
                {
                    return room;
                }
                // GetGroup runs even when checkGroup is false, but the group path is entered only
                // with checkGroup on.
                Group group = GroupUtils.GetGroup(element);
                if (checkGroup && room == null && group != null)
                {
                    ICollection<Element> elements = GroupUtils.GetGroupElements(group);
                    if (elements != null && elements.Count > 0)
                    {
                        // This filter keeps the FamilyInstance members of the group.
                        IEnumerable<Element> FamilyInstances = elements.Cast<Element>().Where(el => el is FamilyInstance);
                        if (FamilyInstances.Count() > 0)
                        {
                            // The recursion turns off group checking, so it cannot recurse again
                            // through the same group. If the members map to more than one distinct
                            // room, no room is returned.
                            List<Room> tRooms = FamilyInstances.Select(el => GetRoom(el, false, false)).Where(r => r != null).Distinct(ElementComparer<Room>.Instance).Take(2).ToList();
                            // Example: members that resolve to A, A and null leave one distinct
                            // room, A, which is returned. Distinctness is judged by
                            // ElementComparer<Room>, and Take(2) stops the search as soon as a
                            // second distinct room appears.
                            room = tRooms.Count == 1 ? tRooms[0] : null;
                        }
                    }
                }
                if (room != null)
                {

                    return room;

                }
            }
            // Reached when no source produced a room, including when the element is in no group or
            // checkGroup is false.
            return null;
        }
        /// <summary>
        /// Same contract as the Space overload: it returns Room.ClosedShell, or null when the read
        /// throws.
        /// </summary>
        public static GeometryElement GetClosedShell(Room room)
        {
            try
            {
                return room.ClosedShell;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the boundary as one CurveLoop only when the room has exactly one loop under
        /// default boundary options; several loops, no loops or a failure give null.
        /// </summary>
        public static CurveLoop GetBoundaryCurveLoop(Room room)
        {
            try
            {
                List<CurveLoop> boundaryCurveLoops = GetBoundaryCurveLoops(room);
                if (boundaryCurveLoops.Count == 1)
                {
                    return boundaryCurveLoops[0];
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Builds fresh default SpatialElementBoundaryOptions on each call and delegates, so
        /// results match the two-argument overload called with new options.
        /// </summary>
        public static List<CurveLoop> GetBoundaryCurveLoops(Room room)
        {
            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions();
            return GetBoundaryCurveLoops(room, options);
        }
        /// <summary>
        /// Builds one CurveLoop per boundary loop. CurveLoop.Create throws when the curves do not
        /// form a contiguous chain, and the catch then discards every loop, not only the bad one,
        /// and returns null. No loops also gives null rather than an empty list.
        /// </summary>
        public static List<CurveLoop> GetBoundaryCurveLoops(Room room, SpatialElementBoundaryOptions options)
        {
            try
            {
                List<CurveLoop> curveLoops = new List<CurveLoop>();
                IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(options);
                foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
                {
                    List<Curve> curveLoop = new List<Curve>();
                    foreach (BoundarySegment boundarySegmentItem in boundarySegment)
                    {
                        curveLoop.Add(boundarySegmentItem.GetCurve());
                    }
                    curveLoops.Add(CurveLoop.Create(curveLoop));
                }
                if (curveLoops.Count > 0)
                {
                    return curveLoops;
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Same rule as the Space overload: it returns a single loop's curves, and null otherwise.
        /// </summary>
        public static List<Curve> GetBoundaryCurveList(Room room, SpatialElementBoundaryOptions options)
        {
            try
            {
                List<List<Curve>> boundaryCurveListList = GetBoundaryCurveListList(room, options);
                if (boundaryCurveListList.Count == 1)
                {
                    return boundaryCurveListList[0];
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Same flattening as for spaces: one curve list per boundary loop, and null when there are
        /// no loops or a call throws.
        /// </summary>
        public static List<List<Curve>> GetBoundaryCurveListList(Room room, SpatialElementBoundaryOptions options)
        {
            try
            {
                List<List<Curve>> curveLoops = new List<List<Curve>>();
                IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(options);
                foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
                {
                    List<Curve> curveLoop = new List<Curve>();
                    foreach (BoundarySegment boundarySegmentItem in boundarySegment)
                    {
                        curveLoop.Add(boundarySegmentItem.GetCurve());
                    }
                    curveLoops.Add(curveLoop);
                }
                if (curveLoops.Count > 0)
                {
                    return curveLoops;
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Returns the room's closed shell as a Solid only when the shell holds exactly one
        /// geometry object and that object is a Solid. A shell with several objects, a non-solid
        /// object, or a read that throws gives null. Count() is the LINQ count over the
        /// GeometryElement, so the shell is enumerated before the loop as well.
        /// </summary>
        public static Solid GetClosedShellSolid(Room room)
        {
            try
            {
                if (room.ClosedShell.Count() == 1)
                {
                    foreach (GeometryObject go in room.ClosedShell)
                    {
                        // The count check already ensured a single object, so this loop either
                        // returns that object as a Solid or falls through to null.
                        Solid geomSolid = go as Solid;
                        if (geomSolid != null)
                        {
                            return geomSolid;
                        }
                    }
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Unbounded rooms dont' have any plans information and no information about height, nevertheless it could be done with level data and limit offset
        /// It's height could be calculated using room elevation, limit offset and base level elevation
        /// </summary>
        public static double CalculateRoomHeigth(Room oRoom)
        {
            // Returns -1 for a null room. The height is the upper limit elevation plus the limit
            // offset, minus the room's level elevation and the base offset. For example: upper
            // 10, limit offset 1, level 0, base offset 0.5 gives 10.5. A missing upper limit or
            // level throws, because nothing here catches it.
            double height = -1;
            if (oRoom != null)
            {
                Level roomLevel = LevelUtils.Level(oRoom);
                height = (oRoom.UpperLimit.Elevation + oRoom.LimitOffset) - (roomLevel.Elevation + oRoom.BaseOffset);
            }
            return height;
        }

        /// <summary>
        /// Room version of the Space overload above, with the same flags and skip rules. Here the
        /// base offset is skipped when the target room has no UpperLimit, and separation mode again
        /// writes the "a" suffix to baseElement and the "b" suffix to targetElement.
        /// </summary>
        public static void MatchSpaceRoomParameters(Room baseElement, Room targetElement, Boolean matchLevels = true, Boolean seperation = false, Boolean copyLimitOffset = true)
        {
            ParameterSet parameterSetBasedRoom = ParameterUtilsAc.ParametersSet(baseElement);
            string baseName = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_BASE_LEVEL_PARAM);
            string limitName = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_UPPER_LEVEL);
            string baseOffset = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_LOWER_OFFSET);
            string topOffset = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_UPPER_OFFSET);
            string seperationName = LabelUtils.GetLabelFor(BuiltInParameter.ROOM_NAME_SEPARATOR);
            if (parameterSetBasedRoom != null && parameterSetBasedRoom.Size > 0)
            {
                foreach (Parameter baseParameter in parameterSetBasedRoom)
                {
                    if (!matchLevels && (baseParameter.Definition.Name.ToLower().Equals(baseName.ToLower()) || baseParameter.Definition.Name.ToLower().Equals(limitName.ToLower())))
                    {
                        continue;
                    }
                    if (!copyLimitOffset && (baseParameter.Definition.Name.ToLower().Equals(baseOffset.ToLower()) || baseParameter.Definition.Name.ToLower().Equals(topOffset.ToLower())))
                    {
                        continue;
                    }
                    if (targetElement.UpperLimit == null && baseParameter.Definition.Name.ToLower().Equals(baseOffset.ToLower()))
                    {
                        continue;
                    }
                    if (!seperation)
                    {
                        if (!baseParameter.Definition.Name.Equals(seperationName))
                        {
                            Parameter targetParameter = targetElement.LookupParameter(baseParameter.Definition.Name);
                            if (targetParameter != null && !targetParameter.IsReadOnly)
                            {
                                ParameterUtilsAc.SetParameterValue(baseParameter, targetParameter);

                            }
                        }
                    }
                    else
                    {
                        if (!baseParameter.Definition.Name.Equals(seperationName))
                        {
                            Parameter targetParameter = targetElement.LookupParameter(baseParameter.Definition.Name);
                            if (targetParameter != null && !targetParameter.IsReadOnly)
                            {
                                ParameterUtilsAc.SetParameterValue(baseParameter, targetParameter);
                            }
                        }
                        else
                        {
                            try
                            {
                                string separatorValue = baseParameter.AsString();
                                string separatorValueBase = separatorValue + "a";
                                ParameterUtilsAc.SetParameterValue(baseParameter, separatorValueBase);
                                Parameter targetParameter = targetElement.LookupParameter(baseParameter.Definition.Name);
                                if (targetParameter != null && !targetParameter.IsReadOnly)
                                {
                                    string separatorValueDublicate = separatorValue + "b";
                                    ParameterUtilsAc.SetParameterValue(targetParameter, separatorValueDublicate);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Room version of GetSpaceAtPointWithPhasePriority. It uses the active phase directly, a
        /// same-named phase for a linked doc, and otherwise no phase. The phaseless retry in the
        /// catch can still throw to the caller.
        /// </summary>
        public static Room GetRoomAtPointWithPhasePriority(XYZ checkPoint, Document doc, Phase activeDocPhase, Boolean docLinked)
        {
            Room room = null;
            try
            {
                Phase phase = null;
                if (activeDocPhase != null && !docLinked)
                {
                    phase = activeDocPhase;
                }
                else if (activeDocPhase != null && docLinked)
                {
                    phase = PhaseUtils.GetPhaseByNameFromDoc(activeDocPhase.Name, doc);
                }
                if (phase != null)
                {
                    room = doc.GetRoomAtPoint(checkPoint, phase);
                }
                else
                {
                    room = doc.GetRoomAtPoint(checkPoint);
                }
            }
            catch
            {
                room = doc.GetRoomAtPoint(checkPoint);
            }
            return room;
        }
        /// <summary>
        /// Returns a two-item list with the To room at index 0 and the From room at index 1,
        /// starting from the instance's phaseless ToRoom and FromRoom. Each missing entry is filled
        /// from CalculatedParams, first by the plain lookup and then by the one named for raising
        /// the spatial point, and an entry can still end up null. If reading the calculation points
        /// throws or gives fewer than two points, the catch returns the list before any fill-in
        /// runs.
        /// </summary>
        public static List<Room> GetRoomToFrom(this FamilyInstance fI)
        {
            // default From/To setting
            List<Room> rooms = new List<Room>() { fI.ToRoom, fI.FromRoom };
            try
            {
                IList<XYZ> pList = fI.GetSpatialElementFromToCalculationPoints();
                XYZ pTo = pList[1];
                XYZ pFrom = pList[0];

                if (rooms[0] == null)
                {
                    Room testRoom = CalculatedParams.GetWindowDoorRoomTo(fI);
                    if (testRoom == null)
                    {
                        // if there is no matching for point in To using existing method, try with modified one
                        testRoom = CalculatedParams.GetWindowDoorRoomToByElevatingSpatialPointToMiddle(fI);
                    }
                    // renew rooms with testRoom
                    rooms[0] = testRoom;
                }
                if (rooms[1] == null)
                {
                    Room testRoom = CalculatedParams.GetWindowDoorRoomFrom(fI);
                    if (testRoom == null)
                    {
                        // if there is no matching for point in From using existing method, try with modified one
                        testRoom = CalculatedParams.GetWindowDoorRoomFromByElevatingSpatialPointToMiddle(fI);
                    }
                    // renew rooms with testRoom
                    rooms[1] = testRoom;
                }
            }
            catch { }
            return rooms;
        }
        /// <summary>
        /// Checks whether the instance's To calculation point, index 1 of
        /// GetSpatialElementFromToCalculationPoints, lies in room. If it does not, the check is
        /// retried at the same X and Y but at the Z of the instance's bounding-box midpoint.
        /// Example: a To point of (3, 4, 0) and a box midpoint Z of 3.5 give a second test at (3,
        /// 4, 3.5). Instances without calculation points, fewer than two points, or any exception
        /// give false.
        /// </summary>
        public static bool IsRoomToBySpatialPoint(this FamilyInstance fI, Room room)
        {
            bool result = false;
            try
            {
                if (fI.HasSpatialElementFromToCalculationPoints)
                {
                    IList<XYZ> points = fI.GetSpatialElementFromToCalculationPoints();
                    if (points != null && points.Count > 1)
                    {
                        XYZ toPoint = points[1];
                        if (toPoint != null)
                        {
                            // The first test uses the calculation point exactly as Revit returns
                            // it, before any height change.
                            result = room.IsPointInRoom(toPoint);
                            if (!result)
                            {
                                // Let's check have height impact on point detection
                                XYZ famInsElevatedPoint = BoundingBoxUtils.GetBoundingBoxMidPoint(fI);
                                toPoint = new XYZ(toPoint.X, toPoint.Y, famInsElevatedPoint.Z);
                                result = room.IsPointInRoom(toPoint);
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }
        /// <summary>
        /// Same check as IsRoomToBySpatialPoint, but for the From point, index 0 of the calculation
        /// points, with the same retry at the bounding-box mid height. The local is named toPoint
        /// but holds the From point. At least two points are still required even though only the
        /// first is read.
        /// </summary>
        public static bool IsRoomFromBySpatialPoint(this FamilyInstance fI, Room room)
        {
            bool result = false;
            try
            {
                if (fI.HasSpatialElementFromToCalculationPoints)
                {
                    IList<XYZ> points = fI.GetSpatialElementFromToCalculationPoints();
                    if (points != null && points.Count > 1)
                    {
                        XYZ toPoint = points[0];
                        if (toPoint != null)
                        {
                            result = room.IsPointInRoom(toPoint);
                            if (!result)
                            {
                                // Let's check have height impact on point detection
                                XYZ famInsElevatedPoint = BoundingBoxUtils.GetBoundingBoxMidPoint(fI);
                                toPoint = new XYZ(toPoint.X, toPoint.Y, famInsElevatedPoint.Z);
                                result = room.IsPointInRoom(toPoint);
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }
        #endregion

        #region Spaces and rooms utils
        /// <summary>
        /// Dispatches on the runtime type, testing Room before Space, with no tolerance. A null
        /// element, a type that is neither, or any exception from the test gives false.
        /// </summary>
        public static Boolean IsPointInSpatialElement(SpatialElement spatialElement, XYZ point)
        {
            try
            {
                Room _room = spatialElement as Room;
                if (_room != null)
                {
                    return _room.IsPointInRoom(point);
                }
                Space _space = spatialElement as Space;
                if (_space != null)
                {
                    return _space.IsPointInSpace(point);
                }

            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Tolerance-aware variant that tests Space before Room. It tests the exact point first,
        /// then, with useTolerance on, the fourteen offset probes at a fixed 0.005 rather than the
        /// default 0.001. Unlike the two-argument overload, exceptions from the Revit calls are not
        /// caught here.
        /// </summary>
        public static Boolean IsPointInSpatialElement(SpatialElement spatialElement, XYZ point, Boolean useTolerance)
        {
            if (spatialElement != null)
            {
                Space _space = spatialElement as Space;
                if (_space != null)
                {
                    if (!useTolerance)
                    {
                        return _space.IsPointInSpace(point);
                    }
                    else
                    {
                        if (_space.IsPointInSpace(point))
                        {
                            return true;
                        }
                        else
                        {
                            // Example: a point 0.003 outside a wall that faces along X can be
                            // caught by the 0.005 probe along X, which lands 0.002 inside. A point
                            // 0.01 outside is never caught, since no probe reaches farther than
                            // about 0.0087.
                            return IsPointInSpaceWithTolerance(_space, point, 0.005);
                        }
                    }
                }
                Room _room = spatialElement as Room;
                if (_room != null)
                {
                    if (!useTolerance)
                    {
                        return _room.IsPointInRoom(point);
                    }
                    else
                    {
                        if (_room.IsPointInRoom(point))
                        {
                            return true;
                        }
                        else
                        {
                            return IsPointInRoomWithTolerance(_room, point, 0.005);
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Check if spatial element has bounds
        /// </summary>
        public static Boolean SpatialElementHasBounds(SpatialElement spatialElement)
        {
            // Returns true when GetBoundarySegments with default options yields at least one loop.
            // Exceptions from that call reach the caller.
            if (spatialElement != null)
            {
                List<XYZ> xYZPoints = new List<XYZ>();
                SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions();
                IList<IList<BoundarySegment>> boundarySegments = spatialElement.GetBoundarySegments(options);
                if (boundarySegments != null && boundarySegments.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Intersects oCurve with every face of the element's closed shell and collects the hit
        /// points. oFaces is replaced by a new list that stays in step with the result, so
        /// oFaces[i] is the face hit at points[i], and a face hit twice appears twice. Only Overlap
        /// results are read, and a face or result that throws is skipped. An element with no shell
        /// faces gives two empty lists.
        /// </summary>
        public static List<XYZ> FindIntersectionsMethod4SpatialElement(Curve oCurve, SpatialElement oElement, ref List<Face> oFaces)
        {
            try
            {
                oFaces = new List<Face>();
                List<XYZ> points = new List<XYZ>();
                List<Face> oClosedShellFaces = GetClosedShellFaces(oElement);
                foreach (Face f in oClosedShellFaces)
                {
                    try
                    {
                        IntersectionResultArray intArray = null;
                        // Face.Intersect reports Overlap when the curve meets the face and puts
                        // the meeting points in intArray. Other results, such as Disjoint, add
                        // nothing.
                        SetComparisonResult result = f.Intersect(oCurve, out intArray);
                        if (result == SetComparisonResult.Overlap)
                        {
                            foreach (object obj in intArray)
                            {
                                try
                                {
                                    if (obj is IntersectionResult)
                                    {
                                        IntersectionResult intRes = (IntersectionResult)obj;

                                        if (intRes.XYZPoint != null)
                                        {
                                            XYZ xyzRes = intRes.XYZPoint;
                                            points.Add(xyzRes);
                                            oFaces.Add(f);
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }
                return points;
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// The idea is to convert list of solids to list faces
        /// </summary>
        public static List<Face> GetClosedShellFaces(SpatialElement spatialElement)
        {
            // Collects the faces that sit directly in the closed shell, plus every face of its
            // solids via SolidUtilities; other geometry kinds are ignored. The list is created
            // before the try, so the result is never null: a null element, one that is neither
            // room nor space, or a failure gives an empty or partly filled list.
            List<Face> closedShellFaces = new List<Face>();
            try
            {
                GeometryElement geomElement = null;
                if (spatialElement is Space)
                {
                    geomElement = GetClosedShell(spatialElement as Space);
                }
                else if (spatialElement is Room)
                {
                    geomElement = GetClosedShell(spatialElement as Room);
                }
                if (geomElement != null)
                {
                    foreach (GeometryObject geomObject in geomElement)
                    {
                        if (geomObject != null && geomObject is Face)
                        {
                            closedShellFaces.Add(geomObject as Face);
                        }
                        else if (geomObject != null && geomObject is Solid)
                        {
                            // A shell made of one solid therefore yields all of that solid's
                            // faces, in the order SolidUtilities returns them.
                            closedShellFaces.AddRange(SolidUtilities.GetSolidFaces(geomObject as Solid));
                        }
                    }
                }
            }
            catch (Exception) { }
            return closedShellFaces;
        }

        /// <summary>
        /// Decides which way vector points into spatialElement from point. It probes point + vector
        /// and then point - vector, and returns the first direction whose end lies in the same
        /// element, matched by UniqueId. Example: vector (1, 0, 0) returns (1, 0, 0) when point +
        /// (1, 0, 0) is inside, else (-1, 0, 0) when point - (1, 0, 0) is inside, else null. A Room
        /// input asks the lookup to prefer rooms, and a Space input prefers spaces.
        /// </summary>
        public static XYZ GetVector2SpaceElement(SpatialElement spatialElement, XYZ point, XYZ vector)
        {
            try
            {
                XYZ vectorPoint;
                // The step is the vector itself, so its length sets how far from point each probe
                // lands: a vector of length 0.5 probes half a unit away on each side, and a zero
                // vector probes point twice.
                vectorPoint = point + vector * 1;
                SpatialElement spatialElementAtPointA = GetSpatialElementAtPoint(spatialElement.Document, vectorPoint, spatialElement is Room);
                if (spatialElementAtPointA != null)
                {
                    if (spatialElementAtPointA.UniqueId == spatialElement.UniqueId)
                    {
                        return vector;

                    }
                }
                vectorPoint = point + vector * -1;
                SpatialElement spatialElementAtPointB = GetSpatialElementAtPoint(spatialElement.Document, vectorPoint, spatialElement is Room);
                if (spatialElementAtPointB != null)
                {
                    if (spatialElementAtPointB.UniqueId == spatialElement.UniqueId)
                    {
                        return vector * -1;
                    }
                }
            }
            catch (Exception) { }
            // Null means neither probe landed in the element, or a lookup threw.
            return null;
        }

        /// <summary>
        /// Get room IN FIRST, then Space
        /// </summary>
        public static SpatialElement GetSpatialElementAtPoint(Document document, XYZ point, Boolean roomFirst, double distanceUp = 2)
        {
            try
            {
                // CollectorUtils gathers the rooms and spaces around point, with distanceUp passed
                // through. Finding none, or more than two, gives null.
                List<SpatialElement> encSpaces = CollectorUtils.GetSpatialElementsAtPoint(document, point, distanceUp);
                Room roomRet = null;
                Space spaceRet = null;
                if (encSpaces.Count == 0)
                {
                    return null;
                }
                if (encSpaces.Count > 2)
                {
                    return null;
                }
                // A space is chosen only when exactly one Space is among the candidates, and the
                // same holds for rooms below. Example: two rooms and no space give null, since
                // neither kind has exactly one.
                List<Space> spaces = encSpaces.Select(item => new { room = item, space = item as Space }).Where(b => b.space != null).Select(b => b.space).ToList();
                if (spaces.Count == 1)
                {
                    spaceRet = spaces.FirstOrDefault();
                }
                List<Room> rooms = encSpaces.Select(item => new { room = item, space = item as Room }).Where(b => b.space != null).Select(b => b.space).ToList();
                if (rooms.Count == 1)
                {
                    roomRet = rooms.FirstOrDefault();
                }
                // With roomFirst, a room wins when present. Otherwise the space wins, and the room
                // is used only when there is no space.
                if (roomFirst && roomRet != null)
                {
                    return roomRet;
                }
                if (spaceRet != null)
                {
                    return spaceRet;
                }
                if (roomRet != null)
                {
                    return roomRet;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Phase based
        /// </summary>
        public static SpatialElement GetSpatialElementAtPoint(Document doc, Phase phase, XYZ checkPoint, bool roomFirst)
        {
            try
            {
                // Queries both the room and the space at checkPoint in the given phase, then
                // applies the same priority as the collector-based overload: the room first when
                // roomFirst is set and a room was found, otherwise the space, otherwise the room.
                // Both queries run even when the first result would be returned, and an exception
                // from either gives null.
                Room roomC;
                Space spaceC;
                roomC = doc.GetRoomAtPoint(checkPoint, phase);
                spaceC = doc.GetSpaceAtPoint(checkPoint, phase);
                if (roomC != null && roomFirst)
                {
                    return roomC;
                }
                if (spaceC != null)
                {
                    return spaceC;
                }
                if (roomC != null)
                {
                    return roomC;
                }
            }
            catch (Exception) { }
            return null;
        }
        #endregion

        /// <summary>
        /// Gathers every MEP space from each document that DocumentUtils.GetAllDocuments returns
        /// for document, in document order, and returns them as elements. The spaces argument is
        /// replaced by a new list, so the caller's list is neither read nor changed, and only the
        /// return value carries the result. Any exception discards the partial list and returns
        /// null.
        /// </summary>
        public static List<Element> ExtractExistingSpaces(Document document, List<Element> spaces)
        {
            try
            {
                spaces = new List<Element>();
                // Each non-null document gets its own collector, so spaces from all of them are
                // merged into one list without removing duplicates.
                List<Document> allDocuments = DocumentUtils.GetAllDocuments(document);
                foreach (Document doc in allDocuments)
                {
                    if (doc != null)
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                        List<Element> spacesInCloud = collector.OfCategory(BuiltInCategory.OST_MEPSpaces).ToList();
                        if (spacesInCloud != null && spacesInCloud.Count > 0)
                        {
                            foreach (Element e in spacesInCloud)
                            {
                                if (e != null)
                                {
                                    if (e.Category != null)
                                    {
                                        if (e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MEPSpaces)
                                        {
                                            Space space = e as Space;
                                            if (space != null)
                                            {
                                                spaces.Add(e);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return spaces;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the ROOM_HEIGHT parameter through the helper and returns 0 when the read throws,
        /// so 0 can mean either a failure or a real zero value.
        /// </summary>
        public static double GetUnboundedHeight(SpatialElement spatialElement)
        {
            try
            {
                return ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(spatialElement, BuiltInParameter.ROOM_HEIGHT);
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// Measures the vertical extent of the closed shell: all edges of its solids become curves,
        /// and the height is the largest endpoint Z minus the smallest. Example: floor edges at Z 0
        /// and roof edges at Z 9 give 9, and a sloped roof rising to 11 gives 11. Only endpoints
        /// count, so an arc edge that bulges above its ends does not raise the result. With no
        /// shell, no solids or no edges, Min over the empty list throws and -1 is returned.
        /// </summary>
        public static Double GetBoundedSpatialElementHeight(SpatialElement spatialElement)
        {
            try
            {
                List<Edge> edges = new List<Edge>();
                GeometryElement geomElement = GetClosedShell(spatialElement);
                if (geomElement != null)
                {
                    foreach (GeometryObject geomObject in geomElement)
                    {
                        if (geomObject is Solid)
                        {
                            edges.AddRange(SolidUtilities.GetSolidEdges(geomObject as Solid));
                        }
                    }
                }
                List<Curve> curves = EdgesToCurves(edges);
                // Both ends are scanned because edges can run either way. Example: a single edge
                // from (0,0,2) to (0,0,0) gives minZ1 2 and minZ2 0, so the overall minimum is 0
                // whichever end lies lower.
                double minZ1 = curves.Min(x => CurveUtils.GetEndPoint(x, 0).Z);
                double minZ2 = curves.Min(x => CurveUtils.GetEndPoint(x, 1).Z);

                double maxZ1 = curves.Max(x => CurveUtils.GetEndPoint(x, 0).Z);
                double maxZ2 = curves.Max(x => CurveUtils.GetEndPoint(x, 1).Z);

                double minZ = new List<double>() { minZ1, minZ2 }.Min();
                double maxZ = new List<double>() { maxZ1, maxZ2 }.Max();

                return maxZ - minZ;
            }
            catch (Exception) { }
            return -1;
        }

        /// <summary>
        /// Converts each non-null edge with AsCurve and drops edges that are null or fail to
        /// convert, so the result can be shorter than the input. A null list gives an empty list.
        /// </summary>
        public static List<Curve> EdgesToCurves(List<Edge> edges)
        {
            List<Curve> curves = new List<Curve>();
            try
            {
                foreach (Edge e in edges)
                {
                    if (e != null)
                    {
                        try
                        {
                            curves.Add(e.AsCurve());
                        }
                        catch { }
                    }
                }
            }
            catch (Exception) { }
            return curves;
        }

        /// <summary>
        /// Dispatches to the Space or Room overload, each of which turns a failed read into null.
        /// Any other element type, including null, gives null.
        /// </summary>
        public static GeometryElement GetClosedShell(SpatialElement spatialElement)
        {
            GeometryElement geometry = null;
            if (spatialElement is Space)
            {
                geometry = GetClosedShell(spatialElement as Space);
            }
            else if (spatialElement is Room)
            {
                geometry = GetClosedShell(spatialElement as Room);
            }
            return geometry;
        }

        #region Unplaced
        /// <summary>
        /// True only for a Room whose Area exceeds 0.0001. Anything else gives false: a non-room
        /// element, null, a zero-area room or a read that throws. Example: areas 0 and 0.00005 both
        /// give false, and 0.5 gives true.
        /// </summary>
        public static Boolean AreNotZero(Element room)
        {
            Boolean areNotZero = false;
            try
            {
                Room roomElement = room as Room;
                if (roomElement != null && roomElement.Area > 0.0001)
                {
                    areNotZero = true;
                }
            }
            catch { }
            return areNotZero;
        }
        #endregion
        #region TypeUtils
        /// <summary>
        /// Type dispatch to the Room or Space overload, each of which returns curves only for a
        /// single-loop boundary. Other types and null give null.
        /// </summary>
        public static List<Curve> GetBoundaryCurveList(SpatialElement spatialElement, SpatialElementBoundaryOptions options)
        {
            try
            {
                if (spatialElement is Room)
                {
                    return GetBoundaryCurveList(spatialElement as Room, options);
                }
                else if (spatialElement is Space)
                {
                    return GetBoundaryCurveList(spatialElement as Space, options);
                }
            }
            catch (Exception) { }
            return null;
        }
        #endregion
        #region Room and Space setting based on element
        /// <summary>
        /// Dispatches on the base element's category and copies with matchLevels off, seperation
        /// off and copyLimitOffset on, so levels and the separator stay unchanged on the target
        /// while offsets are copied. The target is cast with as, so it must be the same kind as the
        /// base; a null or mismatched target reaches the typed overload as null. The base must have
        /// a category, since Category.Id is read directly.
        /// </summary>
        public static void MatchSpaceRoomParameters(Element baseElement, Element targetElement)
        {
            if (baseElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MEPSpaces)
            {
                MatchSpaceRoomParameters((baseElement as Space), (targetElement as Space), false, false, true);
            }
            else if (baseElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms)
            {
                MatchSpaceRoomParameters((baseElement as Room), (targetElement as Room), false, false, true);
            }
        }
        #endregion
        #region Helper methods
        /// <summary>
        /// Returns the ROOM_NUMBER parameter as a string through the helper, or null when the read
        /// throws.
        /// </summary>
        public static String GetRoomNumberStringBuiltin(Element element)
        {
            try
            {
                return ParameterUtilsAc.GetParameterValueString(element, BuiltInParameter.ROOM_NUMBER);
            }
            catch { } return null;
        }
        #endregion
    }
}
