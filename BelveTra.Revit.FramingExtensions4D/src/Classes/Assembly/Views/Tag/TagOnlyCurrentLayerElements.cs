/*
 * Tags the members of an assembly view according to that view's configured tag templates. The
 * constructor fixes a layer predicate that accepts everything unless host data is given; with host
 * data it uses the current-layer filter for the given view. CreateTagsByViewConfig then runs up to
 * four tagging passes in a fixed order, each in its own try block. The tag collection and outline
 * list returned by each pass are passed into the next. In truss mode, lists are also cut down to
 * elements visible in the view with non-zero volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.Tags;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Autodesk.Revit.DB;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Tag
{
    public class TagOnlyCurrentLayerElements
    {
        private readonly AssemblyViewConfig _assemblyConfig;
        /// <summary>
        /// Defaults to accepting every element, so without host data only the volume checks filter
        /// anything.
        /// </summary>
        private readonly Predicate<Element> _isCurrentLayerStrFraming = x => true;
        public TagOnlyCurrentLayerElements(List<WallAndFrames> hostWithFrames, AssemblyViewConfig assemblyConfig, View v)
        {
            _assemblyConfig = assemblyConfig;
            if (hostWithFrames != null)
            {
                // The filter is built for view v and its config, and this predicate is applied
                // whatever view CreateTagsByViewConfig is later given.
                _isCurrentLayerStrFraming = new FilterOnlyCurrentLayerElementsMultiHost(hostWithFrames, v, assemblyConfig.GetViewParameters(v)).Passes;
            }
        }
        public List<Element> GetFilteredElements(List<Element> allFrameBeams)
        {
            // Keeps elements with non-zero volume that the layer predicate accepts.
            return allFrameBeams.FindAll(x => x.IsNonZeroVolume()).Where(x => _isCurrentLayerStrFraming(x)).Cast<Element>().ToList();
        }
        public void CreateTagsByViewConfig<T>(View v, List<T> allFrameBeams, List<Element> assemblyMembers) where T : Element
        {
            // Duplicates by element id are removed first, so a pass never receives the same
            // element twice.
            allFrameBeams = allFrameBeams.DistinctByExt(x => x.Id).ToList();
            assemblyMembers = assemblyMembers.DistinctByExt(x => x.Id).ToList();
            FamilySymbol structuralFramingTag = null;
            FamilySymbol structuralColumnTag = null;
            FamilySymbol wallTag = null;
            var isTagOthers = false;
            // With no config for this view, every template stays null and isTagOthers stays false,
            // so no tags are created.
            var thisViewConfig = _assemblyConfig.GetViewParameters(v);
            if (thisViewConfig != null)
            {
                isTagOthers = thisViewConfig.TagOtherCategories;
                if (((thisViewConfig.TagTemplate != null) || (thisViewConfig.TagTemplateSecond != null)) || (thisViewConfig.TagTemplateThird != null))
                {
                    // Each template drives one pass: TagTemplate tags structural connections,
                    // TagTemplateSecond tags parts, and TagTemplateThird tags structural framing
                    // taken from the beam list.
                    if (thisViewConfig.TagTemplate != null)
                    {
                        structuralFramingTag = thisViewConfig.TagTemplate.GetTemplate(v.Document);
                    }
                    if (thisViewConfig.TagTemplateSecond != null)
                    {
                        structuralColumnTag = thisViewConfig.TagTemplateSecond.GetTemplate(v.Document);
                    }
                    if (thisViewConfig.TagTemplateThird != null)
                    {
                        wallTag = thisViewConfig.TagTemplateThird.GetTemplate(v.Document);
                    }
                }
            }
            var skipElementTaggingPredicate = DoNotTagElementsWitSpecialParameters.GetSkipElementTaggingPredicate();
            var createdTag = new ViewTags();
            var annoBoxes = new List<Outline>();
            if (wallTag != null)
            {
                try
                {
                    // Unlike the other template passes, this one draws from allFrameBeams and also
                    // applies the volume check and layer predicate.
                    var mems = allFrameBeams.FindAll(x => x.IsElementOfCategory(BuiltInCategory.OST_StructuralFraming) && x.IsNonZeroVolume()).Where(x => _isCurrentLayerStrFraming(x)).Cast<Element>().ToList();
                    if (GLOBAL_PARAMETERS.IsTruss)
                    {
                        mems = FilterOutInvisibleAndZeroVolumeElementsInView(v, mems);
                    }
                    // The outlines and tags from this pass reach the next pass through annoBoxes
                    // and createdTag.
                    createdTag = AssemblyDimensionManager.CreateTags(v.Document, v, TagMode.TM_ADDBY_CATEGORY, _assemblyConfig.TagWithLeaders,
                        TagOrientation.Horizontal, mems,
                        false, wallTag, ref annoBoxes,
                        createdTag, false, true, false);
                }
                catch
                {
                    // ignored
                }
            }
            if (structuralFramingTag != null)
            {
                try
                {
                    // The connection and parts passes take assembly members without the layer
                    // predicate; only truss mode adds the visibility and volume filter.
                    var mems = assemblyMembers.FindAll(x => x.IsElementOfCategory(BuiltInCategory.OST_StructConnections));
                    if (GLOBAL_PARAMETERS.IsTruss)
                    {
                        mems = FilterOutInvisibleAndZeroVolumeElementsInView(v, mems);
                    }
                    createdTag = AssemblyDimensionManager.CreateTags(v.Document, v, TagMode.TM_ADDBY_CATEGORY, _assemblyConfig.TagWithLeaders,
                        TagOrientation.Horizontal, mems,
                        false, structuralFramingTag, ref annoBoxes,
                        createdTag, false, true, false);
                }
                catch
                {
                    // ignored
                }
            }
            if (structuralColumnTag != null)
            {
                try
                {
                    var mems = assemblyMembers.FindAll(x => x.IsElementOfCategory(BuiltInCategory.OST_Parts));
                    if (GLOBAL_PARAMETERS.IsTruss)
                    {
                        mems = FilterOutInvisibleAndZeroVolumeElementsInView(v, mems);
                    }
                    createdTag = AssemblyDimensionManager.CreateTags(v.Document, v, TagMode.TM_ADDBY_CATEGORY, _assemblyConfig.TagWithLeaders,
                        TagOrientation.Horizontal, mems,
                        false, structuralColumnTag, ref annoBoxes,
                        createdTag, false, true, false);
                }
                catch
                {
                    // ignored
                }
            }
            if (isTagOthers)
            {
                try
                {
                    // Tags the remaining assembly members outside parts, connections and framing,
                    // with no template and no truss filtering.
                    createdTag = AssemblyDimensionManager.CreateTags(v.Document, v, TagMode.TM_ADDBY_CATEGORY, _assemblyConfig.TagWithLeaders,
                        TagOrientation.Horizontal, assemblyMembers.FindAll(x => (x.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Parts) && (x.Category.Id.IntegerValue != (int)BuiltInCategory.OST_StructConnections) && (x.Category.Id.IntegerValue != (int)BuiltInCategory.OST_StructuralFraming)),
                        false, null, ref annoBoxes,
                        createdTag, false, true, false);
                }
                catch
                {
                    // ignored
                }
            }
        }
        /// <summary>
        /// Collects the ids of non-type elements the view shows. It keeps the input elements found
        /// among them that also have non-zero volume, in their input order.
        /// </summary>
        public static List<Element> FilterOutInvisibleAndZeroVolumeElementsInView(View v, List<Element> tagElements)
        {
            var visibleIds = new FilteredElementCollector(v.Document, v.Id).WhereElementIsNotElementType().ToElementIds();
            tagElements = tagElements.Where(x => visibleIds.Contains(x.Id)).Where(x => x.IsNonZeroVolume()).ToList();
            return tagElements;
        }
    }
}
