/*
 * Accepts unsplit parts from the framing tool's categories that sit in a layer whose framing type
 * is Frame. Layer types are looked up per host through AssemblyPartsByConfigUtilities and stored
 * by part id. The first part read from a host therefore fills the cache for all sibling parts of
 * that host. Entries are never removed for the life of the filter.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class NonFramedMainLayerPartSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Integer ids of the built-in categories the framing tool works on, read once at
        /// construction; a part's original category must be among them.
        /// </summary>
        private readonly List<int> _builtinCategoriesOfFramingTool;
        private bool _allowExcludedParts;
        /// <summary>
        /// Maps part ids to the framing type of the layer they belong to; AddToCache fills it one
        /// host at a time.
        /// </summary>
        private readonly Dictionary<ElementId, FrameLayerType> _partIdToFramingLayerCache = new Dictionary<ElementId, FrameLayerType>();

        public NonFramedMainLayerPartSelectionFilter(bool allowExcludedParts = true)
        {
            // When false, parts reported as excluded are rejected; when true, the exclusion test
            // is skipped.
            _allowExcludedParts = allowExcludedParts;
            _builtinCategoriesOfFramingTool = GLOBAL_STATE.GetBuiltinCategoriesOfToolInt(false);
        }

        public bool AllowElement(Element elem)
        {
            if (elem is Part part && _builtinCategoriesOfFramingTool.Contains(part.OriginalCategoryId.IntegerValue) &&
                !part.IsPartSplitted() && (_allowExcludedParts || (!_allowExcludedParts && !part.IsPartExcluded())))
            {
                // Parts whose layer type cannot be resolved come back as INVALID and so are
                // rejected here.
                return GetPartLayerFramingType(part) == FrameLayerType.Frame;
            }

            return false;
        }

        private FrameLayerType GetPartLayerFramingType(Part part)
        {
            if (_partIdToFramingLayerCache.ContainsKey(part.Id))
            {
                return _partIdToFramingLayerCache[part.Id];
            }

            // On a miss, all layers and parts of this part's host are collected and cached in one
            // pass, so later parts of the same host hit the cache.
            Element host = part.GetPartsHost();
            var hostObjectLayers = AssemblyPartsByConfigUtilities.GetAllPartsWithLinkInfo(new FramingHost(host));
            AddToCache(hostObjectLayers);

            if (_partIdToFramingLayerCache.ContainsKey(part.Id))
            {
                return _partIdToFramingLayerCache[part.Id];
            }

            // Reached when the part was not among the parts collected for its host.
            return FrameLayerType.INVALID;
        }

        private void AddToCache(List<LayerWithLayerLinkInfoAndParts> hostObjectLayers)
        {
            foreach (var layer in hostObjectLayers)
            {
                // Ids already present are skipped, so a part listed in two layers keeps the type
                // of the first layer seen, and Add never meets a duplicate key.
                layer.Parts.Where(part => !_partIdToFramingLayerCache.ContainsKey(part.Id))
                     .ForEachExt(part => _partIdToFramingLayerCache.Add(part.Id, layer.LayerWithLinkInfo.LayerWithLinkInfo.FramingLayerType));
            }
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
