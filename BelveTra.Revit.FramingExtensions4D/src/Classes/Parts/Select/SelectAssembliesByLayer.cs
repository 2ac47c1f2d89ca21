/*
 * Turns a selection of framed part assemblies into a selection of every assembly in the document
 * whose main part lies on the same layer of the same host as a selected one. It reads the current
 * selection through FramedPartAssemblySelectionFilter and falls back to a single prompted pick.
 * Each assembly is reduced to its main part, then to that part's top-level parent and host. For
 * each host it binds layers to parts, keeps the layers holding a selected main part, and matches
 * every filtered assembly of the document against them. It returns Failed when nothing ends up
 * selected.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Select
{
    public class SelectAssembliesByLayer
    {
        private readonly UIDocument _uiDoc = null!;

        public SelectAssembliesByLayer(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        public Result Select()
        {
            FramedPartAssemblySelectionFilter partAssemblyFilter = new FramedPartAssemblySelectionFilter();

            var selectedAssemblyinstances = _uiDoc.GetElementsFromSelection(partAssemblyFilter).Cast<AssemblyInstance>().ToList();

            // The prompt is shown only when the existing selection holds no assembly that passes
            // the filter, and it adds at most one assembly.
            if (selectedAssemblyinstances.Count == 0)
            {
                if (_uiDoc.PromptUserToSelectInModel(
                    ObjectType.Element,
                    partAssemblyFilter, Ac.Mui.Localization.GetString("messageSelectAssembly"), true) is AssemblyInstance selectedAssemblyinstance)
                {
                    selectedAssemblyinstances.Add(selectedAssemblyinstance);
                }
            }

            if (selectedAssemblyinstances.Any())
            {
                // Assemblies without a main part are skipped; this sequence stays lazy and is
                // enumerated again in each later Any check.
                var mainPartsOfAssemblies = selectedAssemblyinstances.Select(x => x.GetMainPartFromAssemblie()).Where(x => x is not null);

                //панели основного слоя сборок
                var mainparts = mainPartsOfAssemblies
                    .Select(x => x.GetPartsMostParentPart())
                    .DistinctByExt(x => x.Id).ToList();

                if (mainparts.Any())
                {
                    List<Element> finalSelection = new List<Element>();

                    //рамные элементы, в которых определены панели
                    var distinctFrameHosts = mainparts.Select(x => x.GetPartsHost()).Where(x => x is not null).DistinctByExt(x => x.Id).ToList();

                    // Hosts come from the top-level parents of the main parts, deduplicated by Id,
                    // so each host is processed once.
                    if (distinctFrameHosts.Any())
                    {
                        // The document-wide assembly list is rebuilt on every host iteration,
                        // using the same filter as the initial pick.
                        foreach (var frameHost in distinctFrameHosts)
                        {
                            //найти все сборки документа, проходящие фильтр
                            List<Element> assemblies = new FilteredElementCollector(_uiDoc.Document)
                                .OfCategory(BuiltInCategory.OST_Assemblies)
                                .WhereElementIsNotElementType()
                                .Where(x => partAssemblyFilter.AllowElement(x)).ToList();

                            if (assemblies.Any())
                            {
                                // Each binding pairs a layer with its parts in Item2, and a layer
                                // is kept only when Item2 contains a main part of a selected
                                // assembly, compared by Id.
                                var layersWithParts = AssemblyPartsByConfigUtilities.GetLayersWithPartsBinding(new FramingHost(frameHost));

                                var layersWithPartsAgregated = layersWithParts.FindAll(x => x.Item2.Any(y => mainPartsOfAssemblies.Any(z => y.Id == z.Id)));

                                //отобрать те сборки, в основных слоях которых есть точно такие же панели этого рамного элемента
                                foreach (var assemblie in assemblies)
                                {
                                    // The match uses the assembly's own main part, not its
                                    // top-level parent; for example, with a kept layer holding
                                    // parts A and B and a selected assembly whose main part is A,
                                    // another assembly whose main part is B is selected too.
                                    var partMain = (assemblie as AssemblyInstance).GetMainPartFromAssemblie();

                                    if (partMain is not null)
                                    {
                                        bool isMatch = layersWithPartsAgregated.Any(x => x.Item2.Any(y => y.Id == partMain.Id));

                                        if (isMatch)
                                        {
                                            finalSelection.Add(assemblie);
                                        }
                                    }
                                }

                            }
                        }
                    }

                    // The same assembly can match under several hosts, so duplicates are removed
                    // by Id.
                    finalSelection = finalSelection.DistinctByExt(x => x.Id).ToList();

                    if (finalSelection.Any())
                    {
                        _uiDoc.SelectElements(finalSelection, true);
                        return Result.Succeeded;
                    }
                }
            }

            // Reached when there was no pick, no main parts, no hosts, or no matching assemblies.
            return Result.Failed;
        }
    }
}
