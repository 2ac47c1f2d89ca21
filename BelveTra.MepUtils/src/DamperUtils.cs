/*
 * Finds duct accessory family types whose family part type is Damper, groups them by connector
 * profile shape, and follows connector links from a placed element to the MEP curves next to it,
 * stepping through at most one two-connector fitting. The list returned by GetDamperElementTypes
 * is the input GroupDampersByShape expects. The other methods start from a placed element or one
 * of its connectors. Each method builds its result before doing any work and swallows every
 * exception, so callers get an empty or partly filled collection on failure, never null.
 */
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace BelveTra.MepUtils
{
    public class DamperUtils
    {
        /// <summary>
        /// Collects element types in the duct accessory category and keeps, in collector order,
        /// only the FamilySymbols whose family reports PartType.Damper. The result is an empty list
        /// when nothing matches, when the collector returns null or nothing, or when any step
        /// throws.
        /// </summary>
        public static List<Element> GetDamperElementTypes(Document doc)
        {
            List<Element> damperTypes = new List<Element>();
            try
            {
                // The category filter for the single duct accessory id is wrapped in a
                // LogicalOrFilter so the collector receives one ElementFilter, which is disposed
                // once the types are read.
                ElementFilter ductDamperFilter = new LogicalOrFilter(ElementFilterUtils.GetCategoryFilter(new List<int>() { (int)BuiltInCategory.OST_DuctAccessory }));
                List<Element> filteredDamperTypes = CollectorUtils.GetElementTypes(doc, ductDamperFilter);
                if (filteredDamperTypes != null && filteredDamperTypes.Count > 0)
                {
                    foreach (Element e in filteredDamperTypes)
                    {
                        if (e is FamilySymbol)
                        {
                            FamilySymbol fs = e as FamilySymbol;
                            if (fs != null && fs.Family != null)
                            {
                                // The part type is read from the family, not from the symbol, so
                                // every type of a damper family is kept.
                                PartType pt = PartTypeUtils.GetPartType(fs.Family);
                                if (pt == PartType.Damper)
                                {
                                    damperTypes.Add(e);
                                }
                            }
                        }
                    }
                }
                ductDamperFilter.Dispose();
            }
            catch { }
            return damperTypes;
        }
        /// <summary>
        /// Puts each FamilySymbol into a bucket for the profile shape that ConnectorUtils.GetShape
        /// reports, keeping input order within each bucket. Null entries and entries that are not
        /// symbols are skipped. For example, two round dampers and one rectangular damper give
        /// Round with 2 items and Rectangular with 1 item. An exception partway through returns the
        /// dictionary as filled so far.
        /// </summary>
        public static Dictionary<ConnectorProfileType, List<Element>> GroupDampersByShape(List<Element> damperTypes)
        {
            Dictionary<ConnectorProfileType, List<Element>> dictShapeDampers = new Dictionary<ConnectorProfileType, List<Element>>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(damperTypes))
                {
                    foreach (Element e in damperTypes)
                    {
                        if (e != null && e is FamilySymbol)
                        {
                            ConnectorProfileType shape = ConnectorUtils.GetShape(e as FamilySymbol);
                            // The key is created the first time a shape is seen, so the indexer on
                            // the next line always finds it.
                            if (!dictShapeDampers.ContainsKey(shape))
                            {
                                dictShapeDampers.Add(shape, new List<Element>());
                            }
                            dictShapeDampers[shape].Add(e);
                        }
                    }
                }
            }
            catch { }
            return dictShapeDampers;
        }

        /// <summary>
        /// Reads the elements linked to the element's connectors and hands them to the two-argument
        /// overload. With no linked elements, or an invalid element, the result is empty.
        /// </summary>
        public static List<MEPCurve> GetStartAndEndMepCurvesForElementWith2Connectors(Element element)
        {
            List<MEPCurve> result = new List<MEPCurve>();
            try
            {
                if (element != null && element.Id != ElementId.InvalidElementId)
                {
                    List<Element> connectedElements = ConnectorUtils.GetConnectedElements(element);
                    if (!CollectionUtils.IsNullOrEmptyIList(connectedElements))
                    {
                        return GetStartAndEndMepCurvesForElementWith2Connectors(element, connectedElements);
                    }
                }
            }
            catch { }
            return result;
        }
        /// <summary>
        /// For each linked element, an MEPCurve is added as it is. A FamilyInstance with exactly
        /// two connectors is treated as an inline fitting, and the first MEPCurve among its own
        /// links is added in its place. Any other element adds nothing, so the number of curves
        /// returned depends on the links and is not fixed at two.
        /// </summary>
        public static List<MEPCurve> GetStartAndEndMepCurvesForElementWith2Connectors(Element element, List<Element> connectedElements)
        {
            List<MEPCurve> result = new List<MEPCurve>();
            try
            {
                if (element != null && element.Id != ElementId.InvalidElementId && !CollectionUtils.IsNullOrEmptyIList(connectedElements))
                {
                    foreach (Element e in connectedElements)
                    {
                        if (e is MEPCurve)
                        {
                            result.Add(e as MEPCurve);
                        }
                        else if (e is FamilyInstance)
                        {
                            List<Connector> connectors = ConnectorUtils.GetConnectors(e);
                            if (connectors != null && connectors.Count == 2)
                            {
                                List<Element> fiConnectedElements = ConnectorUtils.GetConnectedElements(e);
                                if (!CollectionUtils.IsNullOrEmptyIList(fiConnectedElements))
                                {
                                    // Only the first MEPCurve in the fitting's link list is taken,
                                    // so a fitting joined to two curves contributes one of them.
                                    Element curveElement = fiConnectedElements.Find(x => x != null && x is MEPCurve);
                                    if (curveElement != null && curveElement is MEPCurve)
                                    {
                                        result.Add(curveElement as MEPCurve);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }
        /// <summary>
        /// Starting from one connector, returns the single element linked to it. When that element
        /// is a FamilyInstance with two connectors, the MEPCurve on its far side is added after it.
        /// Index 0 is therefore always the direct neighbour, and index 1 is present only for a
        /// curve beyond a fitting.
        /// </summary>
        public static List<Element> GetMepCurveAndIntermediateFittingForConnector(Connector connector)
        {
            List<Element> result = new List<Element>();
            try
            {
                List<Element> connectedElements = ConnectorUtils.GetConnectedElements(connector, new HashSet<string>() { connector.Owner.UniqueId });
                // Exactly one linked element is required; a connector with none or with several
                // returns an empty list.
                if (!CollectionUtils.IsNullOrEmptyIList(connectedElements) && connectedElements.Count == 1)
                {
                    result.Add(connectedElements[0]);
                    if (connectedElements[0] is FamilyInstance)
                    {
                        List<Connector> fittingConnectors = ConnectorUtils.GetConnectors(connectedElements[0]);
                        if (fittingConnectors != null && fittingConnectors.Count == 2)
                        {
                            List<Element> fittingConnectedElements = ConnectorUtils.GetElementsByPointConnectorElement(connectedElements[0]);
                            if (!CollectionUtils.IsNullOrEmptyIList(fittingConnectedElements))
                            {
                                // The far element is the first neighbour of the fitting other than
                                // the connector's owner. It is added only when it is an MEPCurve,
                                // so a fitting that leads into another fitting yields a list
                                // holding just the first fitting.
                                Element farElement = fittingConnectedElements.Find(x => x != null && x.UniqueId != connector.Owner.UniqueId);
                                if (farElement != null && farElement is MEPCurve)
                                {
                                    result.Add(farElement);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }
    }
}
