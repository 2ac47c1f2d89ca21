using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Simplify working with CompoundStructureLayer in Revit family
    /// </summary>
    public static class CompoundStructureLayerUtils
    {
        /// <summary>
        /// Gets CompoundStructure from underlyign family HostObjAttributes
        /// </summary>
        /// <param name="elementType"></param>
        /// <returns>Null if CompoundStructure not present</returns>
        public static CompoundStructure GetCompoundStructure(HostObjAttributes elementType)
        {
            // Any exception from the API is swallowed here, so callers only ever see a structure
            // or null.
            try
            {
                if (elementType != null)
                {
                    return elementType.GetCompoundStructure();
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets CompoundStructureLayers from underlyign family HostObjAttributes
        /// </summary>
        /// <param name="elementType"></param>
        /// <returns>Null if CompoundStructure not present</returns>
        public static List<CompoundStructureLayer> GetCompoundStructureLayers(this HostObjAttributes elementType)
        {
            try
            {
                if (elementType != null)
                {
                    CompoundStructure s = elementType.GetCompoundStructure();
                    if (s != null)
                    {
                        // The layers are copied into a new List, so changing this list does not
                        // change the type's structure.
                        return s.GetLayers().ToList();
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets thickness from CompoundStructureLayers of floor
        /// </summary>
        /// <param name="floor"></param>
        /// <returns>0 if CompoundStructureLayers not present</returns>
        public static double GetThicknessFromLayers(Floor floor)
        {
            try
            {
                // A floor whose type cannot be read lands in the catch and yields 0.
                HostObjAttributes type = floor.FloorType;
                return GetThicknessFromLayers(type);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Gets thickness from CompoundStructureLayers of ceiling
        /// </summary>
        /// <param name="ceiling"></param>
        /// <returns>0 if CompoundStructureLayers not present</returns>
        public static double GetThicknessFromLayers(Ceiling ceiling)
        {
            try
            {
                // Ceilings expose no typed accessor like FloorType, so the type is resolved
                // through HostObjectUtilities.
                HostObjAttributes type = HostObjectUtilities.GetHostObjectType(ceiling);
                return GetThicknessFromLayers(type);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Gets thickness from CompoundStructureLayers of wall
        /// </summary>
        /// <param name="wall"></param>
        /// <returns>0 if CompoundStructureLayers not present (for curtain walls)</returns>
        public static double GetThicknessFromLayers(Wall wall)
        {
            // It is important to have GetThicknessFromLayers overload for Wall because
            // we have wall family types without CompoundStructure (Curtain Wall)

            double returnValue;

            try
            {
                // Width is used for every wall, including layered ones, so the result follows the
                // wall itself rather than a layer sum.
                returnValue = wall.Width;
            }
            catch
            {
                returnValue = 0;
            }

            return returnValue;
        }

        /// <summary>
        /// Gets thickness from wall or roof or floor by converting the hostType to according type
        /// </summary>
        /// <param name="HostObjAttributes hostType"></param>
        /// <returns>0 if not available</returns>
        public static double GetThickness(this HostObjAttributes hostType)
        {
            try
            {
                // Floor and roof types are summed from their layers. Any other type is read as a
                // WallType, so a ceiling type or other HostObjAttributes ends in the catch and
                // returns 0.
                if (hostType is FloorType || hostType is RoofType)
                {
                    return GetThicknessFromLayers(hostType);
                }
                else
                {
                    return (hostType as WallType).Width;
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Gets thickness from wall or roof or floor by converting the host to according type
        /// </summary>
        /// <param name="HostObjAttributes hostType"></param>
        /// <returns>0 if not available</returns>
        public static double GetThicknessFromLayerss(HostObject host)
        {
            try
            {
                // Order matters only for readability; each branch tests a distinct class. Anything
                // that is not a floor, ceiling or roof goes to the Wall overload, which returns 0
                // when the cast gives null.
                if (host is Floor)
                {
                    return GetThicknessFromLayers(host as Floor);
                }
                else if (host is Ceiling)
                {
                    return GetThicknessFromLayers(host as Ceiling);
                }
                else if (host is RoofBase)
                {
                    return GetThicknessFromLayers((host as RoofBase).RoofType);
                }
                else
                {
                    return GetThicknessFromLayers(host as Wall);
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Gets thickness from CompoundStructureLayers of wall
        /// </summary>
        /// <param name="element"></param>
        /// <returns>0 if cannot be found</returns>
        public static double GetThicknessFromLayers(this HostObjAttributes element)
        {
            double thickness = 0;
            try
            {
                if (element != null)
                {
                    // A type without a compound structure makes GetCompoundStructureLayers return
                    // null. The foreach then throws into the catch and the sum stays 0.
                    foreach (CompoundStructureLayer layer in CompoundStructureLayerUtils.GetCompoundStructureLayers(element))
                    {
                        // Layer widths add up, so layers of 0.1, 0.5 and 0.05 give 0.65 in the
                        // same internal units.
                        thickness += layer.Width;
                    }
                }
            }
            catch 
            {
            }

            return thickness;
        }

        /// <summary>
        /// Gets HostObjAttributes from HostObject which can be of any type (floor/wall/roof/ceiling)
        /// </summary>
        /// <param name="host"></param>
        /// <returns>Null if cannot be found</returns>
        public static HostObjAttributes GetHostObjectType(HostObject host)
        {
            return ElementInfoUtils.GetObjectTypeAsElement(host) as HostObjAttributes;
        }

        /// <summary>
        /// Gets all sweeps from host in view. This function may also be able to find sweeps which are in project but not displayed in view
        /// </summary>
        /// <param name="host"></param>
        /// <param name="v"></param>
        /// <returns>Empty list if none found</returns>
        public static List<Element> GetSweeps(HostObject host, View v)
        {
            List<Element> results = new List<Element>();

            try
            {
                Options o = new Options();
                // Setting the view makes the geometry match that view's detail level and
                // visibility.
                o.View = v;

                GeometryElement geomElement = host.get_Geometry(o);

                var geometries = geomElement.Where(x => x is GeometryInstance);

                // Only nested instances are inspected. Their symbol, not the instance, is what
                // gets returned.
                foreach (GeometryInstance gi in geometries)
                {
                    // Any exception, such as a symbol with no category, ends the scan and keeps
                    // the sweeps found so far.
                    if (gi.Symbol != null && gi.Symbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sweeps)
                    {
                        results.Add(gi.Symbol);
                    }
                }
            }
            catch
            {
            }

            return results;
        }

        /// <summary>
        /// Checks if all layers of element type has material assigned
        /// </summary>
        /// <param name="elementType"></param>
        /// <returns></returns>
        public static bool AllLayersHasMaterialAssigned(HostObjAttributes elementType)
        {
            CompoundStructure compoundStructure = GetCompoundStructure(elementType);
            // A structure with zero layers passes this test, because All is true on an empty
            // sequence.
            return compoundStructure != null && compoundStructure.GetLayers().All(x => x.MaterialId != ElementId.InvalidElementId);
        }
    }
}
