using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

using System;

using BelveTra.Geometry;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Provides methods to retrieve calculated parameters from Revit elements.
    /// </summary>
    public static class CalculatedParams
    {
        /// <summary>
        /// Retrieves the value of a calculated parameter for the specified element.
        /// </summary>
        /// <param name="e">The element from which to retrieve the parameter.</param>
        /// <param name="Name">The name of the parameter to retrieve.</param>
        /// <param name="defaultToNative">If true, defaults to the native parameter retrieval method.</param>
        /// <returns>The value of the specified parameter, or null if the parameter cannot be retrieved.</returns>
        public static object GetCalculatedParameter(this Element e, string Name, bool defaultToNative = false)
        {
            // Any exception from the lookups below is swallowed and reported as null, so callers
            // cannot tell a failed lookup from a missing value.
            try
            {
                // The middle point is computed before the switch for every name, including names
                // that never use it. A failure here therefore returns null for every case.
                XYZ point = LocationUtils.GelLocationMiddlePoint(e);

                switch (Name)
                {
                    case "Level":
                        return LevelUtils.GetLevel(e);

                    case "Department":
                        // GetRoom can return null. The GetParameter call on that null is then left
                        // for the catch below to turn into a null result.
                        return (e.GetRoom()).GetParameter(BuiltInParameter.ROOM_DEPARTMENT);

                    case "Room Type":
                        return (e.GetRoom()).GetParameter(BuiltInParameter.ROOM_TYPE);

                    case "Room Name":
                        // A room asked for its own name answers from itself. Looking up the room
                        // at its own point could find a different or overlapping room.
                        if (e is Room)
                        { return e.GetParameter("Name"); }
                        return (e.GetRoom()).GetParameter("Name");

                    case "Room Number":
                        if (e is Room)
                        {
                            return e.GetParameter("Number");
                        }

                        return (e.GetRoom()).GetParameter("Number");

                    case "Space Name":
                        // A space answers from itself for the same reason. Any other element goes
                        // through GetSpace, which uses the active phase because no phase is
                        // passed.
                        if (e is Autodesk.Revit.DB.Mechanical.Space)
                        { return e.GetParameter("Name"); }

                        return (e.GetSpace()).GetParameter("Name");

                    case "Space Number":
                        if (e is Autodesk.Revit.DB.Mechanical.Space)
                        { return e.GetParameter("Number"); }

                        return (e.GetSpace()).GetParameter("Number");

                    case "Zone Name":
                        // Zone Name is the one room or space case that checks for null explicitly
                        // instead of relying on the catch. A space with no zone gives null.
                        var s = e.GetSpace();
                        if (s != null && s.Zone != null)
                        {
                            return s.Zone.GetParameter("Name");
                        }
                        return null;

                    case "Coordinate_X":
                        // The null-conditional operator boxes a nullable double. A missing point
                        // gives null rather than zero.
                        return point?.X;

                    case "Coordinate_Y":
                        return point?.Y;

                    case "Coordinate_Z":
                        return point?.Z;

                    default:
                        // Unknown names return null unless defaultToNative is set. In that case
                        // the name is looked up as an instance or type parameter.
                        if (defaultToNative)
                        { return e.GetParameter_InstanceOrType(Name); }
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the host element of the specified element.
        /// </summary>
        /// <param name="element">The element for which to get the host.</param>
        /// <returns>The host element, or null if no host exists.</returns>
        public static Element GetHost(this Element element)
        {
            // An element without HOST_ID_PARAM has no host. Otherwise the stored id is resolved in
            // the element's own document.
            Autodesk.Revit.DB.Parameter prmtr = element.GetParameter(BuiltInParameter.HOST_ID_PARAM);
            if (prmtr == null)
            {
                return null;
            }
            else
            {
                return element.Document.GetElement(prmtr.AsElementId());
            }
        }

        /// <summary>
        /// Gets the assembly of the specified element.
        /// </summary>
        /// <param name="element">The element for which to get the assembly.</param>
        /// <returns>The assembly element, or null if no assembly exists.</returns>
        public static Element GetAssembly(this Element element)
        {
            // An element outside any assembly carries an invalid id, so the document lookup gives
            // null.
            return element.Document.GetElement(element.AssemblyInstanceId);
        }

        /// <summary>
        /// Gets the room at the specified point in the element.
        /// </summary>
        /// <param name="e">The element for which to get the room.</param>
        /// <returns>The room at the specified point, or null if no room exists.</returns>
        public static Autodesk.Revit.DB.Architecture.Room GetRoom(this Element e)
        {
            // Rooms are searched in a fixed order: the family's calculation point, then the door
            // or window to/from points, then the bounding box middle. The first hit wins.
            XYZ point1 = GetSpacialPoint(e);

            Autodesk.Revit.DB.Architecture.Room r = null;

            if (point1 != null)
            {
                r = e.Document.GetRoomAtPoint(point1);
            }

            if (r == null)
            {
                // This fallback is reached both when no calculation point exists and when that
                // point lies outside every room.
                r = GetWindowDoorRoom(e);
            }

            if (r == null)
            {
                // The bounding box middle is the last resort. It covers elements that are not
                // family instances, or that have no calculation points.
                point1 = BoundingBoxUtils.GetBoundingBoxMidPoint(e);

                if (point1 != null)
                {
                    r = e.Document.GetRoomAtPoint(point1);
                }
            }

            return r;
        }

        /// <summary>
        /// Gets the window or door room based on the calculation points.
        /// </summary>
        /// <param name="e">The element representing the window or door.</param>
        /// <returns>The room associated with the window or door, or null if no room exists.</returns>
        public static Room GetWindowDoorRoom(this Element e)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.HasSpatialElementFromToCalculationPoints)
                {
                    var sep = fi.GetSpatialElementFromToCalculationPoints();

                    // Index 1 is the 'to' point and index 0 is the 'from' point. The 'to' side is
                    // tried first, so a door between two rooms reports the room it opens into.
                    var sp_to = sep[1];
                    var sp_from = sep[0];

                    var ret = e.Document.GetRoomAtPoint(sp_to);
                    if (ret == null)
                    {
                        return e.Document.GetRoomAtPoint(sp_from);
                    }
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the window or door space based on the calculation points.
        /// </summary>
        /// <param name="e">The element representing the window or door.</param>
        /// <param name="phase">The phase in which to get the space.</param>
        /// <returns>The space associated with the window or door, or null if no space exists.</returns>
        public static Autodesk.Revit.DB.Mechanical.Space GetWindowDoorSpace(this Element e, Phase phase = null)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.HasSpatialElementFromToCalculationPoints)
                {
                    var sep = fi.GetSpatialElementFromToCalculationPoints();

                    var sp_to = sep[1];
                    var sp_from = sep[0];

                    Autodesk.Revit.DB.Mechanical.Space ret = null;

                    // A null phase uses the overload without a phase. A given phase is passed
                    // through to both lookups.
                    ret = phase == null ? e.Document.GetSpaceAtPoint(sp_to) : e.Document.GetSpaceAtPoint(sp_to, phase);

                    if (ret == null)
                    {
                        return phase == null ? e.Document.GetSpaceAtPoint(sp_from) : e.Document.GetSpaceAtPoint(sp_from, phase);
                    }
                    return ret;
                }                    
            }
            return null;
        }

        /// <summary>
        /// Gets the calculation point of the specified element.
        /// </summary>
        /// <param name="e">The element for which to get the calculation point.</param>
        /// <returns>The calculation point, or null if no calculation point exists.</returns>
        public static XYZ GetSpacialPoint(this Element e)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.HasSpatialElementCalculationPoint)
                {
                    return fi.GetSpatialElementCalculationPoint();
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the space at the specified point in the element.
        /// </summary>
        /// <param name="e">The element for which to get the space.</param>
        /// <param name="phase">The phase in which to get the space.</param>
        /// <returns>The space at the specified point, or null if no space exists.</returns>
        public static Autodesk.Revit.DB.Mechanical.Space GetSpace(this Element e, Phase phase = null)
        {
            XYZ point1 = GetSpacialPoint(e);

            if (point1 != null)
            {
                // This order differs from GetRoom. When a calculation point exists, its result is
                // returned even if it is null, and no fallback is tried.
                return phase == null ? e.Document.GetSpaceAtPoint(point1) : e.Document.GetSpaceAtPoint(point1, phase);
            }
            else
            {
                Autodesk.Revit.DB.Mechanical.Space s = GetWindowDoorSpace(e, phase);
                // The bounding box middle is only tried when neither a calculation point nor a
                // to/from pair produced a space.
                if (s == null)
                {
                    point1 = BoundingBoxUtils.GetBoundingBoxMidPoint(e);

                    if (point1 != null)
                    {
                        s = phase == null ? e.Document.GetSpaceAtPoint(point1) : e.Document.GetSpaceAtPoint(point1, phase);
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Gets the room at the 'to' calculation point in the element.
        /// </summary>
        /// <param name="e">The element representing the window or door.</param>
        /// <returns>The room at the 'to' calculation point, or null if no room exists.</returns>
        public static Room GetWindowDoorRoomTo(this Element e)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.HasSpatialElementFromToCalculationPoints)
                {
                    var sep = fi.GetSpatialElementFromToCalculationPoints();

                    var sp_to = sep[1];

                    return e.Document.GetRoomAtPoint(sp_to);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the room at the 'from' calculation point in the element.
        /// </summary>
        /// <param name="e">The element representing the window or door.</param>
        /// <returns>The room at the 'from' calculation point, or null if no room exists.</returns>
        public static Room GetWindowDoorRoomFrom(this Element e)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.HasSpatialElementFromToCalculationPoints)
                {
                    var sep = fi.GetSpatialElementFromToCalculationPoints();

                    var sp_from = sep[0];

                    return e.Document.GetRoomAtPoint(sp_from);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the room at the 'to' calculation point in the element, with the point elevated to the middle.
        /// </summary>
        /// <param name="e">The element representing the window or door.</param>
        /// <returns>The room at the 'to' calculation point, or null if no room exists.</returns>
        public static Room GetWindowDoorRoomToByElevatingSpatialPointToMiddle(this Element e)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.HasSpatialElementFromToCalculationPoints)
                {
                    var sep = fi.GetSpatialElementFromToCalculationPoints();

                    var sp_to = sep[1];

                    // The Z of the 'to' point is replaced by the bounding box middle height. This
                    // lets a point lying at floor or sill level fall inside the room volume.
                    var bounding = BoundingBoxUtils.GetBoundingBoxMidPoint(e);

                    // This assumes the bounding box middle is not null. A null here throws rather
                    // than returning null.
                    sp_to = new XYZ(sp_to.X, sp_to.Y, bounding.Z);

                    return e.Document.GetRoomAtPoint(sp_to);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the room at the 'from' calculation point in the element, with the point elevated to the middle.
        /// </summary>
        /// <param name="e">The element representing the window or door.</param>
        /// <returns>The room at the 'from' calculation point, or null if no room exists.</returns>
        public static Room GetWindowDoorRoomFromByElevatingSpatialPointToMiddle(this Element e)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.HasSpatialElementFromToCalculationPoints)
                {
                    var sep = fi.GetSpatialElementFromToCalculationPoints();

                    var sp_from = sep[0];

                    var bounding = BoundingBoxUtils.GetBoundingBoxMidPoint(e);

                    // The 'from' point gets the same elevation to the element's middle height.
                    sp_from = new XYZ(sp_from.X, sp_from.Y, bounding.Z);

                    return e.Document.GetRoomAtPoint(sp_from);
                }
            }
            return null;
        }
    }
}
