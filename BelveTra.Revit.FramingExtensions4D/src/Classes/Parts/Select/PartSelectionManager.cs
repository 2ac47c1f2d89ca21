/*
 * Selects wall parts by the compound-structure layer they belong to, at three scopes: the hosts of
 * the selected parts, every host on the levels of those parts, or every host in the project. Each
 * public method asks for a selection through NonFramedMainLayerPartSelectionFilter. It then finds
 * the layers of the selected parts and collects every part bound to those layers through
 * GetLayersWithPartsBinding. The collected parts are removed of duplicates by Id before the whole
 * set is selected. The level and project scopes match hosts by type id, can narrow the result to
 * parts identical to a selected one, and use the provider classes below to list candidate hosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Models;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Host;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Select
{
    //класс для выбора нужных частей стен
    public class PartSelectionManager
    {
        #region Class fields,constructors, prooerties

        /// <summary>
        /// The document whose selection is read and replaced by every public method.
        /// </summary>
        private readonly UIDocument _uiDoc;

        #endregion
        public PartSelectionManager(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }
        #region Public methods
        //выделить все части по слоям в основах выбранных частей
        public Result SelectPartsByLayer(bool onlyIdentical = false)
        {
            var selectedParts = _uiDoc.GetSelectedElementsOrPrompt(new NonFramedMainLayerPartSelectionFilter(true), Ac.Mui.Localization.GetString("messageSelectPart"))
                .Cast<Part>().ToList();
            // Each selected part is replaced by its most parent part, and duplicates by Id are
            // dropped, so parts split from the same parent lead to one host lookup.
            var partsInProjectList = selectedParts
                .Select(PartUtilities.GetPartsMostParentPart)
                .DistinctByExt(x => x.Id).ToList();
            if (partsInProjectList.Any())
            {
                var resultList = new List<Element>();
                // In this scope a layer is chosen only when it holds one of the originally
                // selected parts, matched by Id; every part of that layer is then added.
                Func<Part, Part, bool> identicalPredicate = (part, part1) => part.Id == part1.Id;
                //проходим по всем стенам
                foreach (var host in partsInProjectList.Select(PartUtilities.GetPartsHost).Where(x => x != null)
                    .DistinctByExt(x => x.Id))
                {
                    // Hosts are distinct by Id and hosts that are null are skipped, so each host's
                    // layer bindings are built once.
                    var layersWithParts = Assembly.CreateUpdate.Parts.AssemblyPartsByConfigUtilities
                        .GetLayersWithPartsBinding(new FramingHost(host));
                    resultList.AddRange(layersWithParts.Where(layerWithParts =>
                            layerWithParts.Item2.Any(x => selectedParts.Any(y => identicalPredicate(y, x))))
                        .SelectMany(x => x.Item2));
                }
                //убираем дубликаты
                resultList = resultList.DistinctByExt(x => x.Id).ToList();
                _uiDoc.SelectElements(resultList, true);
            }
            // Succeeded is returned even when nothing was selected or matched; in that case the
            // selection is left unchanged.
            return Result.Succeeded;
        }
        //выделить все части по слоям на уровне
        public Result SelectPartsByLayerInLevel(bool onlyIdentical = false)
        {
            //получаем список выделенных частей
            var selectedParts = _uiDoc.GetSelectedElementsOrPrompt(new NonFramedMainLayerPartSelectionFilter(true), Ac.Mui.Localization.GetString("messageSelectPart"))
                .Cast<Part>().ToList();
            if (selectedParts.Any())
            {
                //получаем список нужных: тип стены - слой
                var layers = GetNeededLayersByWallType(selectedParts);
                if (layers.Any())
                {
                    //получаем предикат для сравнения частей
                    Func<Part, Part, bool> identicalPredicate = GetPartsIsIdenticalPredicate(onlyIdentical);
                    //список выделяемых объектов
                    var resultList = new List<Element>();
                    // Only the distinct levels of the selected parts are scanned. For example,
                    // parts picked on two levels lead to two WallsInLevelProvider queries.
                    var levelidList = selectedParts.DistinctByExt(x => x.LevelId).Select(x => x.LevelId).ToList();
                    //получаем списоко уровней
                    foreach (var levelId in levelidList)
                    {
                        //создаем провайдер для получения стен на уровне
                        var wallLevelProvider = new WallsInLevelProvider(levelId);
                        //проходим по всем стенам на уровне
                        foreach (var wall in wallLevelProvider.Provide(_uiDoc.Document))
                        {
                            //если стены в словаре
                            if (layers.ContainsKey(wall.GetTypeId()))
                            {
                                //получаем слои с частями
                                var layersWithParts = Assembly.CreateUpdate.Parts.AssemblyPartsByConfigUtilities
                                    .GetLayersWithPartsBinding(new FramingHost(wall));
                                // A host counts only if its type id is a key of the dictionary,
                                // that is, it has the same type as the host of a selected part.
                                // Within it, only the layers recorded for that type are taken. For
                                // example, a part in layer L of type A selects the L parts of
                                // every type A host on that level.
                                foreach (var layer in layers[wall.GetTypeId()])
                                {
                                    // A candidate part is kept if the predicate holds against at
                                    // least one selected part; with onlyIdentical off this keeps
                                    // every part of the layer.
                                    resultList.AddRange(layersWithParts
                                        .Where(layerWithParts => layerWithParts.Item1.EqualsTo(layer))
                                        .SelectMany(x => x.Item2).Where(x => selectedParts.Any(y => identicalPredicate(y, x))));
                                }
                            }
                        }
                    }
                    //убираем дубликаты
                    resultList = resultList.DistinctByExt(x => x.Id).ToList();
                    // Selection happens only when at least one selected part resolved to a layer;
                    // otherwise the method returns without touching the selection.
                    _uiDoc.SelectElements(resultList, true);
                }
            }
            return Result.Succeeded;
        }
        //выделить все части по слоям в проекте
        public Result SelectPartsByLayerInProject(bool onlyIdentical = false)
        {
            var selectedParts = _uiDoc.GetSelectedElementsOrPrompt(new NonFramedMainLayerPartSelectionFilter(true), Ac.Mui.Localization.GetString("messageSelectPart"))
                .Cast<Part>().ToList();
            if (selectedParts.Any())
            {
                //получаем список нужных: тип стены - слой
                var layers = GetNeededLayersByWallType(selectedParts);
                if (layers.Any())
                {
                    //получаем предикат для сравнения частей
                    Func<Part, Part, bool> identicalPredicate = GetPartsIsIdenticalPredicate(onlyIdentical);
                    //список выделяемых объектов
                    var resultList = new List<Element>();
                    //создаем провайдер для получения стен в проекте
                    var wallLevelProvider = new WallsInProjectProvider();
                    //проходим по всем стенам в проекте
                    foreach (var wall in wallLevelProvider.Provide(_uiDoc.Document))
                    {
                        //если стены в словаре
                        if (layers.ContainsKey(wall.GetTypeId()))
                        {
                            //получаем слои с частями
                            var layersWithParts = Assembly.CreateUpdate.Parts.AssemblyPartsByConfigUtilities
                                .GetLayersWithPartsBinding(new FramingHost(wall));
                            // Same matching as the level scope, but over every host element in the
                            // project of a valid frame host category.
                            foreach (var layer in layers[wall.GetTypeId()])
                            {
                                resultList.AddRange(layersWithParts.Where(layerWithParts => layerWithParts.Item1.EqualsTo(layer))
                                    .SelectMany(x => x.Item2).Where(x => selectedParts.Any(y => identicalPredicate(y, x))));
                            }
                        }
                    }
                    //убираем дубликаты
                    resultList = resultList.DistinctByExt(x => x.Id).ToList();
                    _uiDoc.SelectElements(resultList, true);
                }

            }
            return Result.Succeeded;
        }

        #endregion
        #region Private methods

        //заполняем список слоев для каждого типа стены
        private static Dictionary<ElementId, List<CompoundStructureLayerInfo>> GetNeededLayersByWallType(
            List<Part> selectedParts)
        {
            //словарь: Key - ElementId типа стены, Value - список слоев
            Dictionary<ElementId, List<CompoundStructureLayerInfo>> layers =
                new Dictionary<ElementId, List<CompoundStructureLayerInfo>>();
            //цикл по выделенным частям
            foreach (var part in selectedParts)
            {
                // The layer is resolved through a FramingHost built from the part, and the
                // dictionary key is the type id of that host's ParentHost.
                FramingHost framingHost = new FramingHost(part);
                //получаем слой, в котором создана часть
                CompoundStructureLayerInfo layerOfPart =
                    BelveTra.Revit.FramingExtensions4D.Classes.Framing.Host.FramingPartUtils.GetPartLayer(
                        framingHost, part);
                // Parts whose layer cannot be found are skipped, so the dictionary can be empty
                // and the callers then select nothing.
                if (layerOfPart != null)
                {
                    ElementId parentTypeId = framingHost.ParentHost.GetTypeId();
                    //если в словаре еще нет элемента с заданным ElementId
                    if (!layers.ContainsKey(parentTypeId))
                    {
                        //добавляем слой в словарь
                        layers.Add(parentTypeId, new List<CompoundStructureLayerInfo>() { layerOfPart });
                    }
                    else
                    {
                        //если у заданного типа стены нет заданного слоя, то добавляем его в список слоев
                        if (!layers[parentTypeId].Any(x => x.EqualsTo(layerOfPart)))
                        {
                            // Layers are compared with EqualsTo so each type lists a layer once.
                            // For example, two parts in layer L and one in layer M of type A give
                            // A → [L, M].
                            layers[parentTypeId].Add(layerOfPart);
                        }
                    }
                }
            }
            return layers;
        }
        //получить предикат для сравнения частей
        private Func<Part, Part, bool> GetPartsIsIdenticalPredicate(bool onlyIdentical)
        {
            if (!onlyIdentical)
            {
                // Without the identical option every candidate passes, so layer membership alone
                // decides.
                return (part, part1) => true;
            }
            else
            {
                // With the option on, two parts match only if their length, height and thickness
                // are equal under IsDoublesEqual, both have the same excluded state, and their
                // material ids are equal.
                return (part, part1) => part.GetPartLength().IsDoublesEqual(part1.GetPartLength())
                                        && part.GetPartHeight().IsDoublesEqual(part1.GetPartHeight())
                                        && part.GetPartThickness().IsDoublesEqual(part1.GetPartThickness())
                                        && PartUtilities.IsPartExcluded(part) == PartUtilities.IsPartExcluded(part1)
                                        && part.GetPartMaterialId() == part1.GetPartMaterialId();
            }
        }

        #endregion
    }

    #region Data validation providers
    #region External use
    /// <summary>
    /// Lists the host elements on one level whose categories come from the valid frame host types.
    /// </summary>
    public class WallsInLevelProvider : BelveTra.Common.ValueProviders.Interfaces.IValueProvider<Document, IEnumerable<Element>>
    {
        #region Class fields,constructors, prooerties
        private readonly ElementId _levelId;

        #endregion
        public WallsInLevelProvider(ElementId levelId)
        {
            _levelId = levelId;
        }
        public IEnumerable<Element> Provide(Document doc)
        {
            // Both filters must pass: the element is on the given level and its built-in category
            // belongs to a valid frame host type.
            var elementLevelFilter = new ElementLevelFilter(_levelId);
            var elementMulticategoryFilter = new ElementMulticategoryFilter(
                BelveTra.ElementUtils.HostObjectUtilities.GetBuiltInCategoriesFromHostObjectType(
                    ValidFrameHostTypes.GetValidFrameHostTypes()));
            return new FilteredElementCollector(doc)
                .WherePasses(elementMulticategoryFilter)
                .WherePasses(elementLevelFilter);
        }
    }
    /// <summary>
    /// Lists host elements of the valid frame host categories across the whole document.
    /// </summary>
    public class WallsInProjectProvider : BelveTra.Common.ValueProviders.Interfaces.IValueProvider<Document, IEnumerable<Element>>
    {
        public IEnumerable<Element> Provide(Document doc)
        {
            var validCategories = new ElementMulticategoryFilter(BelveTra.ElementUtils.HostObjectUtilities
                .GetBuiltInCategoriesFromHostObjectType(ValidFrameHostTypes.GetValidFrameHostTypes()));
            // WhereElementIsNotElementType keeps type elements of those categories out, so only
            // placed hosts are returned.
            return new FilteredElementCollector(doc)
                .WherePasses(validCategories).WhereElementIsNotElementType();
        }
    }
    public class PartEqualityProvider
    {
        /// <summary>
        /// Returns false when either part is null and true otherwise; the parts' contents are not
        /// compared.
        /// </summary>
        public bool IsEqual(Part part1, Part part2)
        {
            if (part1 == null || part2 == null)
            {
                return false;
            }
            return true;
        }
    }
    #endregion
    #endregion
}
