/*
 * Expands a pick of main-layer parts into a selection of every part on the frame layers of their
 * hosts, including the sibling panels of any split roof a host belongs to. Picked parts are
 * reduced to their top-level parent parts, and those parents lead to host elements. The hosts are
 * widened through roof split data stored in the document. Each host's frame-layer parts are then
 * gathered, deduplicated and selected, and the command reports success whether or not anything was
 * selected.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Result = Autodesk.Revit.UI.Result;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Select
{
    public class RoofPartSelectionManagerWithPanelsSupport
    {
        private readonly UIDocument _uiDoc = null!;

        public RoofPartSelectionManagerWithPanelsSupport(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        public Result SelectPartsByLayer()
        {
            //выбираем панели мансардной крыши
            var selectedParts = _uiDoc.GetSelectedElementsOrPrompt(
                    new NonFramedMainLayerPartSelectionFilter(true),
                    Ac.Mui.Localization.GetString("messageSelectPart"))
                .Cast<Part>().ToList();

            // Several picked sub-parts of one panel collapse to the same parent part, so parents
            // are deduplicated by Id.
            var mainparts = selectedParts
                .Select(x => x.GetPartsMostParentPart())
                .DistinctByExt(x => x.Id).ToList();

            if (mainparts.Any())
            {
                List<Element> resultFullPartsSelection = new List<Element>();

                // Parents without a host are dropped, and two parents sharing one host yield that
                // host once.
                var distinctFrameHosts = mainparts.Select(x => x.GetPartsHost()).Where(x => x is not null).DistinctByExt(x => x.Id).ToList();

                if (distinctFrameHosts.Any())
                {
                    //найти мегакрышу и добавить её панели к выбору
                    var megaRoofs = HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema().GetAll(_uiDoc.Document);

                    // Runs from the original last index downward so that panels appended inside
                    // the loop are never visited themselves; for example, with 2 hosts, i takes
                    // only 1 and 0, however many panels get added.
                    for(int i = distinctFrameHosts.Count - 1; i >=0; i--)
                    {
                        var frameHost = distinctFrameHosts[i];

                        if (GLOBAL_STATE.IsValidFrameHostPredicate()(frameHost))
                        {
                            // A host belongs to a split roof when a side panel of one of its
                            // stored host sides has that host's UniqueId as its created element
                            // GUID; the first such record is used.
                            HostInfo? megaRoof = megaRoofs.Find(megaRoof => megaRoof.HostSides.Any(hs => hs.SidePanels.Any(sp => sp.CreatedElementGUID == frameHost.UniqueId)));

                            if (megaRoof is not null)
                            {
                                var panels = megaRoof.HostSides.SelectMany(x => x.AllCreatedPanelsGuids).Select(x => CollectorUtils.GetElement(_uiDoc.Document, x));
                                // Every valid created panel of all sides is appended, which can
                                // include the current host itself, so the list is deduplicated
                                // after the loop.
                                panels.Where(x => GLOBAL_STATE.IsValidFrameHostPredicate()(x)).ForEachExt(x => distinctFrameHosts.Add(x));
                            }
                        }
                    }

                    distinctFrameHosts = distinctFrameHosts.DistinctByExt(x => x.Id).ToList();

                    foreach (var frameHost in distinctFrameHosts)
                    {
                        // Only layers whose type is Frame contribute parts; other layer types of
                        // the host are ignored.
                        var layersWithParts = AssemblyPartsByConfigUtilities.GetLayersWithLayerConfigAndParts(new FramingHost(frameHost), false);

                        resultFullPartsSelection.AddRange(layersWithParts
                        .Where(layerWithParts => layerWithParts.LayerWithLinkInfo.LayerWithLinkInfo.FramingLayerType == Frame.Layers.FrameLayerType.Frame)
                        .SelectMany(x => x.Parts));

                    }
                }

                // A part can be gathered from more than one host, so the combined list is
                // deduplicated by Id before selecting.
                resultFullPartsSelection = resultFullPartsSelection.DistinctByExt(x => x.Id).ToList();

                _uiDoc.SelectElements(resultFullPartsSelection, true);
            }

            // Success is returned even when no parent parts were found and nothing was selected.
            return Result.Succeeded;
        }
    }
}
