/*
 * Reads and reassigns the MEP system membership of Revit elements. The move methods first collect
 * the system of each of the element's connectors and remove the element from each one. If the
 * element is already in the target, they remove it there too, then add all its connectors to the
 * target. The getters read systems, system types, names and materials through connectors or
 * built-in parameters. Most of them swallow exceptions and return null, "" or a default value.
 */
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BelveTra.ElementUtils;
using BelveTra.MepUtils.MepExtensionMethods;
using System.Collections.Generic;
using System.Linq;
using System;

namespace BelveTra.MepUtils
{
    public class MepSystemUtils
    {
        /// <summary>
        /// Any MEPCurve counts even without connectors; a family instance counts only when its
        /// MEPModel exposes at least one connector; any exception yields false.
        /// </summary>
        public static bool IsMepInstance(Element element)
        {
            try
            {
                var mepCurve = element as MEPCurve;
                if (mepCurve != null) return true;

                var fi = element as FamilyInstance;
                if (fi != null)
                {
                    if (fi.MEPModel != null &&
                        fi.MEPModel.ConnectorManager != null &&
                        fi.MEPModel.ConnectorManager.Connectors != null &&
                        fi.MEPModel.ConnectorManager.Connectors.Size > 0) return true;
                }
            }
            catch { }
            return false;
        }

        public static void MoveElement2MEPSystem(MEPCurve mainElement, Element element2Move)
        {
            try
            {
                if (element2Move == null) return;
                var fi2m = element2Move as FamilyInstance;
                if (fi2m == null) return;
                if (fi2m.MEPModel.ConnectorManager == null) return;
                if (fi2m.MEPModel.ConnectorManager.Connectors == null) return;

                // One entry per connector, so duplicates are normal. For example, a tee whose
                // three connectors sit in one system lists that system three times. The first pass
                // removes the element, and the later passes find no match and skip Remove.
                List<MEPSystem> oldSystems = new List<MEPSystem>();

                foreach (Connector con in fi2m.MEPModel.ConnectorManager.Connectors)
                {
                    oldSystems.Add(con.MEPSystem);
                }

                foreach (var s in oldSystems)
                {
                    if (s == null) continue;
                    var toRemove = new ElementSet();
                    foreach (Element e in s.Elements)
                    {
                        // Elements are matched by UniqueId, and the scan stops at the first match
                        // because an element appears once per system.
                        if (e != null && e.UniqueId == element2Move.UniqueId)
                        {
                            toRemove.Insert(e);
                            break;
                        }
                    }
                    if (toRemove.Size > 0)
                        s.Remove(toRemove.GetElementIds());
                }

                // When the main curve is null or has no system, the method returns here, leaving
                // the element already detached from its old systems and in none.
                if (mainElement == null) return;
                if (mainElement.MEPSystem == null) return;

                var set = new ElementSet();
                foreach (Element e in mainElement.MEPSystem.Elements)
                {
                    if (e != null && e.UniqueId == element2Move.UniqueId)
                    {
                        set.Insert(e);
                        break;
                    }
                }
                // If the element already belongs to the target, it is taken out first and then
                // re-added through its connectors on the next line.
                if (set.Size > 0)
                    mainElement.MEPSystem.Remove(set.GetElementIds());

                // Adds every connector of the instance, not only those touching the main curve.
                mainElement.MEPSystem.Add(fi2m.MEPModel.ConnectorManager.Connectors);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as the curve-target overload, but the target system is passed in and the
        /// document is regenerated before the connector systems are read and again after the add.
        /// </summary>
        public static void MoveElement2MEPSystem(MEPSystem mepSystem, Element element2Move)
        {
            try
            {
                if (element2Move == null) return;
                var fi2m = element2Move as FamilyInstance;
                if (fi2m == null) return;
                if (fi2m.MEPModel.ConnectorManager == null) return;
                if (fi2m.MEPModel.ConnectorManager.Connectors == null) return;

                // A null mepSystem throws here when its Document is read, and the catch ends the
                // method before anything is changed.
                DocumentRefreshUtils.RegenerateDocument(mepSystem.Document);

                List<MEPSystem> oldSystems = new List<MEPSystem>();

                foreach (Connector con in fi2m.MEPModel.ConnectorManager.Connectors)
                {
                    oldSystems.Add(con.MEPSystem);
                }

                foreach (var s in oldSystems)
                {
                    if (s == null) continue;
                    var toRemove = new ElementSet();
                    foreach (Element e in s.Elements)
                    {
                        if (e != null && e.UniqueId == element2Move.UniqueId)
                        {
                            toRemove.Insert(e);
                            break;
                        }
                    }
                    if (toRemove.Size > 0)
                        s.Remove(toRemove.GetElementIds());
                }

                if (mepSystem == null) return;

                var set = new ElementSet();
                foreach (Element e in mepSystem.Elements)
                {
                    if (e != null && e.UniqueId == element2Move.UniqueId)
                    {
                        set.Insert(e);
                        break;
                    }
                }
                if (set.Size > 0)
                    mepSystem.Remove(set.GetElementIds());

                mepSystem.Add(fi2m.MEPModel.ConnectorManager.Connectors);

                DocumentRefreshUtils.RegenerateDocument(mepSystem.Document);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Curve variant. The connectors are read from the curve's own connector manager.
        /// </summary>
        public static void MoveElement2MEPSystemMEPCurve(MEPSystem mepSystem, MEPCurve element2Move)
        {
            try
            {
                if (element2Move == null) return;

                List<MEPSystem> oldSystems = new List<MEPSystem>();

                foreach (Connector con in element2Move.ConnectorManager.Connectors)
                {
                    oldSystems.Add(con.MEPSystem);
                }

                foreach (var s in oldSystems)
                {
                    if (s == null) continue;
                    var toRemove = new ElementSet();
                    foreach (Element e in s.Elements)
                    {
                        if (e != null && e.UniqueId == element2Move.UniqueId)
                        {
                            toRemove.Insert(e);
                            break;
                        }
                    }
                    if (toRemove.Size > 0)
                        s.Remove(toRemove.GetElementIds());
                }

                // A null target returns after the curve has already been removed from its old
                // systems.
                if (mepSystem == null) return;

                var set = new ElementSet();
                foreach (Element e in mepSystem.Elements)
                {
                    if (e != null && e.UniqueId == element2Move.UniqueId)
                    {
                        set.Insert(e);
                        break;
                    }
                }
                if (set.Size > 0)
                    mepSystem.Remove(set.GetElementIds());

                // Adds the curve's own connectors to the target system.
                mepSystem.Add(element2Move.ConnectorManager.Connectors);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the first connector is consulted. With no connectors, or on an exception, the
        /// enum's default value is returned, which callers cannot tell apart from a real reading.
        /// </summary>
        public static PipeSystemType GetPipeSystemType(Element element)
        {
            PipeSystemType psyType = default(PipeSystemType);
            try
            {
                List<Connector> connectors = element.GetConnectors();
                if (connectors != null && connectors.Count > 0) psyType = connectors[0].PipeSystemType;
            }
            catch { }
            return psyType;
        }

        /// <summary>
        /// Same as the pipe version: the first connector's duct system type, or the enum default.
        /// </summary>
        public static DuctSystemType GetDuctSystemType(Element element)
        {
            DuctSystemType dst = default(DuctSystemType);
            try
            {
                List<Connector> connectors = element.GetConnectors();
                if (connectors != null && connectors.Count > 0) dst = connectors[0].DuctSystemType;
            }
            catch { }
            return dst;
        }

        public static MEPSystem GetSystemType(MEPCurve mepCurve)
        {
            try
            {
                // A null curve throws NullReferenceException here, which the catch turns into
                // null.
                return mepCurve.MEPSystem;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the system of the first connector, in connector order, that has one. This
        /// overload has no try, so exceptions reach the caller.
        /// </summary>
        public static MEPSystem GetSystemType(FamilyInstance fi)
        {
            MEPSystem sys = null;
            List<Connector> connectors = fi.GetConnectors();
            if (connectors != null && connectors.Count > 0)
            {
                foreach (Connector c in connectors)
                {
                    if (c != null && c.MEPSystem != null)
                    {
                        sys = c.MEPSystem;
                        break;
                    }
                }
            }
            return sys;
        }

        /// <summary>
        /// The id is that of the MEPSystem element itself, or InvalidElementId when the curve has
        /// no system.
        /// </summary>
        public static ElementId GetSystemTypeId(MEPCurve mepCurve)
        {
            ElementId id = ElementId.InvalidElementId;
            var sys = GetSystemType(mepCurve);
            if (sys != null)
                id = sys.Id;
            return id;
        }

        public static ElementId GetSystemTypeId(FamilyInstance fi)
        {
            var id = ElementId.InvalidElementId;
            var sys = GetSystemType(fi);
            if (sys != null)
                id = sys.Id;
            return id;
        }

        /// <summary>
        /// Gets the piping system type.
        /// </summary>
        /// <param name="elements">Input elements - most often user selection.</param>
        /// <returns>The most common piping system type (if element is pipe or connector supports).</returns>
        public static PipingSystemType GetPipingSystemType(List<Element> elements)
        {
            // Worked example: the types found are A, B and A, giving groups A with 2 and B with 1,
            // so A is returned. On a tie, GroupBy keeps first-seen order and OrderByDescending is
            // stable, so the type met first wins.
            PipingSystemType mostCommonSystemType = null;

            try
            {
                if (!elements.IsNullOrEmptyIList())
                {
                    var pSysTypes = new List<PipingSystemType>();
                    foreach (Element element in elements)
                    {
                        if (element is null) continue;
                        // Elements without the parameter, or whose value is not a
                        // PipingSystemType, add nothing to the vote.
                        PipingSystemType pipingSystemType = element.GetParameterValueAsElement(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM) as PipingSystemType;
                        if (pipingSystemType != null) pSysTypes.Add(pipingSystemType);
                    }

                    if (!pSysTypes.IsNullOrEmptyIList()) mostCommonSystemType = pSysTypes.GroupBy(x => x).OrderByDescending(x => x.Count()).First().Key;
                }
            }
            catch { }

            return mostCommonSystemType;
        }

        public static string GetSystemName(Element e)
        {
            try
            {
                // "" comes back only when the read throws; what a missing parameter yields depends
                // on GetParameterValueString.
                return e.GetParameterValueString(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
            }
            catch { }
            return "";
        }

        public static string GetServiceType(Element e)
        {
            try
            {
                return e.GetParameterValueString(BuiltInParameter.RBS_PIPE_FLOW_SYSTEM_TYPE);
            }
            catch { }
            return "";
        }

        /// <summary>
        /// The duct system type parameter is tried first, then the piping system type, then the
        /// pipe system type; the first non-null element is returned.
        /// </summary>
        public static Element GetSystemType(Element e)
        {
            try
            {
                Element psType = e.GetParameterValueAsElement(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                if (psType == null) psType = e.GetParameterValueAsElement(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM);
                if (psType == null) psType = e.GetParameterValueAsElement(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM);
                return psType;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Follows curve, then its MEPSystem, then that system's MEPSystemType, then MaterialId; a
        /// null at any link gives null, and a MaterialId that does not resolve to a Material also
        /// gives null.
        /// </summary>
        public static Material GetMEPCurveMaterial(MEPCurve mepElement)
        {
            Material mat = null;
            if (!(mepElement is null))
            {
                var mepSystem = GetSystemType(mepElement);
                if (!(mepSystem is null))
                {
                    MEPSystemType systemType = mepSystem.GetElementType() as MEPSystemType;
                    if (!(systemType is null))
                    {
                        mat = mepElement.Document.GetElement(systemType.MaterialId) as Material;
                    }
                }
            }
            return mat;
        }

        public static string GetSystemTypeName(Element e)
        {
            try
            {
                // The argument's static type is Element, so this calls the parameter-based
                // overload even when a curve or family instance is passed. The name is that of the
                // system type element.
                var sys = GetSystemType(e);
                if (sys != null)
                    return sys.Name;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns null on an exception, whereas GetSystemName and GetServiceType return "".
        /// </summary>
        public static string GetSystemClassification(Element e)
        {
            try
            {
                return e.GetParameterValueString(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            }
            catch { }
            return null;
        }
    }
}
