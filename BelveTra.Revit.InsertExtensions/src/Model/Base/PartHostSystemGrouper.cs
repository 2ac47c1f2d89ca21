/*
 * Groups Part elements into host systems. Only PartHost entries are kept, and excluded parts and
 * parts whose parent host can't be resolved are dropped. The rest are bucketed by that parent
 * host, and each host's parts are split by its compound-structure layer bindings. The result is
 * one ElementHostSystem per layer that holds at least one of the given parts.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.InsertExtensions.Model.Base
{
    public class PartHostSystemGrouper : IElementHostSystemGrouper
    {
        public List<ElementHostSystem> GroupElementsIntoHostSystems(IEnumerable<ElementHost> elementHosts,
			double maximalDistance)
        {
            // Entries that are not PartHost are ignored, so an input with no parts yields an empty
            // list.
            return GroupParts(elementHosts.Where(x => x is PartHost), maximalDistance);
        }

        private List<ElementHostSystem> GroupParts(IEnumerable<ElementHost> elementHosts,
			double maximalDistance)
        {
            List<ElementHostSystem> elementHostSystems = new();

            // Grouping on the parent host's ElementId puts parts that share a host into the same
            // bucket, whatever order they arrive in.
            IEnumerable<IGrouping<ElementId, ElementHost>> partsHostIdWithParts = elementHosts
                .Where(x => !PartUtilities.IsPartExcluded(x.Element as Part))
                .Select(part => new
                {
                    part,
                    partsMostParentElement = PartUtilities.GetPartsHost(part.Element as Part)
                })
                .Where(a => a.partsMostParentElement != null)
                .GroupBy(a => a.partsMostParentElement.Id, a => a.part)
                .Select(groupedByPartsHost => groupedByPartsHost);

            foreach (IGrouping<ElementId, ElementHost> partsContainer in partsHostIdWithParts)
            {
                // A GroupBy group is never empty, so the first part is always present and supplies
                // the document used to load the host element by its id.
                List<Tuple<CompoundStructureLayerInfo, List<Part>>> fraimHostsLayersWithPart = 
                    AssemblyPartsByConfigUtilities.GetLayersWithPartsBinding(
                        new FramingHost(CollectorUtils.GetElement(partsContainer.FirstOrDefault().Element.Document, partsContainer.Key)));

                foreach ((_, List<Part> frameHostsLayersWithPart) in fraimHostsLayersWithPart)
                {
                    // Parts are matched to a layer by element id, and layers with no matching part
                    // are skipped so that no empty system is created.
                    IEnumerable<ElementHost> partHulls = partsContainer
                        .Where(x => frameHostsLayersWithPart.Any(y => y.Id == x.Element.Id));
                    if (partHulls.Any())
                    {
                        ElementHostSystem system = new(partHulls);
                        elementHostSystems.Add(system);
                    }
                }
            }

            return elementHostSystems;
        }
    }
}
