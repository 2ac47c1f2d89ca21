/*
 * Builds Revit parts from a framing host's parent host, matches them to compound-structure layers,
 * and adds the matching parts and the elements they host to an assembly. Parts come from the
 * host's PartMaker: CreateParts divides the host when it has no parts yet, and GetAllParts
 * collects the resulting parts, dropping any part that has been divided again. BindLayersWithParts
 * then pairs each layer (Item1) with its parts (Item2) using the frame's bottom-to-top direction,
 * and requested layers are looked up in that binding with EqualsTo. Elements already in the
 * assembly are dropped before AddMembers is called. Most steps swallow exceptions, so a failure
 * usually yields an empty list or leaves the assembly as it was.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts
{
    public static class AssemblyPartsByConfigUtilities
    {
        /// <summary>
        /// Adds existing sheeting-layer parts and their hosted elements to the assembly without
        /// creating parts; it opens no transaction of its own, unlike CreateAddParts.
        /// </summary>
        public static void UpdateParts(FramingHost frameHost, Autodesk.Revit.DB.AssemblyInstance assembly, List<Autodesk.Revit.DB.Element> assemblyMembers, List<CompoundStructureLayerInfo> sheetingLayers, XYZ frameBottomToTop)
        {
            try
            {
                // A null PartMaker means the host has never been divided, so there are no parts to
                // add and the method does nothing.
                PartMaker partMaker = PartUtils.GetAssociatedPartMaker(assembly.Document, frameHost.ParentHost.Id);

                if (partMaker != null)
                {
                    // Both flags request every descendant part, including intermediate parts that
                    // were divided again; those are removed next so only the leaf parts remain.
                    var associatedPartsIds = PartUtils.GetAssociatedParts(assembly.Document, frameHost.ParentHost.Id, true, true);

                    List<Part> allParts = new List<Part>();

                    foreach (var partId in associatedPartsIds)
                    {
                        Part p = assembly.Document.GetElement(partId) as Part;

                        if (p != null) { allParts.Add(p); }
                    }

                    try
                    {
                        // A part with its own PartMaker has been split further, and only its child
                        // parts are kept; if this lookup throws, the error is ignored.
                        allParts.RemoveAll(part => PartUtils.GetAssociatedPartMaker(frameHost.Document, part.Id) != null);
                    }
                    catch { }

                    List<Part> sheetingParts = new List<Part>();


                    List<CompoundStructureLayerInfo> layers = HostObjectProfileUtilities.GetAllLayers(frameHost.ParentHost);
                    var layersWithParts = HostObjectProfileUtilities.BindLayersWithParts(layers, allParts, frameBottomToTop);

                    foreach (var sheetingLayer in sheetingLayers)
                    {
                        try
                        {
                            // Find returns the first binding whose layer EqualsTo the requested
                            // sheeting layer, and a layer with no match adds nothing.
                            var found = layersWithParts.Find(x => x.Item1.EqualsTo(sheetingLayer));

                            if (found != null)
                            {
                                sheetingParts.AddRange(found.Item2);
                            }
                        }
                        catch { }
                    }

                    if (sheetingParts.Count > 0)
                    {
                        // Only the first part is checked for the "Framing Member Mass" parameter;
                        // if it lacks it, no part of any layer is added.
                        if (sheetingParts[0].GetParameter("Framing Member Mass") != null)
                        {
                            sheetingParts = FrameAssemblyUtilities.FilterOutElementsFromAssembly(sheetingParts);

                            List<ElementId> sheetingPartIds = new List<ElementId>();

                            sheetingParts.ForEach(x => sheetingPartIds.Add(x.Id));

                            List<Element> hostedByParts = new List<Element>();

                            // Each part's hosted elements are found with
                            // ElementInfoCS.GetHostElement as the host resolver, and are then
                            // filtered the same way as the parts.
                            sheetingParts.ForEach(part => hostedByParts.AddRange(part.GetHostedElements(ElementInfoCS.GetHostElement)));

                            hostedByParts = FrameAssemblyUtilities.FilterOutElementsFromAssembly(hostedByParts);
                            

                            var elementIdsToAdd = new List<ElementId>();

                            // Keeps only ids not yet in assemblyMembers, e.g. parts {A, B} with B
                            // already a member gives just A; the next line applies the same test
                            // to the hosted elements.
                            elementIdsToAdd.AddRange(sheetingPartIds.FindAll(x => assemblyMembers.All(y => y.Id != x)).ToList());
                            elementIdsToAdd.AddRange(hostedByParts.FindAll(x => assemblyMembers.All(y => y.Id != x.Id)).Select(id => id.Id).ToList());

                            AssemblyUtils.AddMembers(ref assembly, elementIdsToAdd);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Ensures parts exist, collects the parts of the requested layers plus related elements,
        /// adds the new ones to the assembly, then regenerates and updates the assembly views.
        /// layerFrames.Frames must hold at least one frame, because First() throws and nothing here
        /// catches it.
        /// </summary>
        public static void CreateAddParts(FramingHost frameHost, Autodesk.Revit.DB.AssemblyInstance assembly, List<CompoundStructureLayerInfo> layersToAddToAssembly, AssemblyViewConfig assemblyConfig, WallAndFrames layerFrames)
        {
            if (layersToAddToAssembly != null && layersToAddToAssembly.Count > 0)
            {
                // Parts are created or collected in their own committed transaction inside this
                // call, before the transaction below is opened.
                var elementsToAdd = GetCreatePartsAndTheirHostedElementsBelongingToLayers(frameHost, layersToAddToAssembly, layerFrames.Frames.First().CommonWallFrameInfo.FrameV.BottomToTop);

                if (elementsToAdd.Any())
                {
                    var assemblyMembers = AssemblyUtils.GetMembers(assembly);

                    // Drops elements already in the assembly, so AddMembers sees each member
                    // once.
                    elementsToAdd.RemoveAll(x => assemblyMembers.Any(y => y.Id == x.Id));

                    // The transaction is opened only when there is something to add, and
                    // FramingFailuresPreprocessor handles the failures Revit reports on commit.
                    Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(frameHost.Document, "CreateParts");
                    FailureHandlingUtilities.SetFailureHandling(ref t, new Classes.Utils.FramingFailuresPreprocessor());
                    t.Start();

                    AssemblyUtils.AddMembers(ref assembly, elementsToAdd);

                    // The commit sits in a finally block, so members added by AddMembers are
                    // committed even if the view step throws; a failed commit is ignored.
                    try
                    {
                        CreateAddPartsSubTask(assembly, assemblyConfig);
                    }
                    finally
                    {
                        try
                        {
                            t.Commit();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parts of the given layers, optionally the elements they host, and the host's
        /// linked parts, creating parts first when the host has none. Parts marked as excluded are
        /// removed; on failure the elements gathered so far are returned.
        /// </summary>
        public static List<Element> GetCreatePartsAndTheirHostedElementsBelongingToLayers(FramingHost frameHost, List<CompoundStructureLayerInfo> layersToAddToAssembly, XYZ frameBottomToTop)
        {
            List<Element> elements = new List<Element>();

            if (layersToAddToAssembly != null && layersToAddToAssembly.Count > 0)
            {
                try
                {
                    List<Part> allParts = CreateParts(frameHost);

                    List<Part> elementsBelongingToLayers = GetLayerParts(frameHost, layersToAddToAssembly, allParts, frameBottomToTop);

                    if (elementsBelongingToLayers.Count > 0)
                    {
                        // As in UpdateParts, the first part alone decides whether any layer part
                        // or hosted element is included.
                        if (elementsBelongingToLayers[0].GetParameter("Framing Member Mass") != null)
                        {
                            elementsBelongingToLayers = FrameAssemblyUtilities.FilterOutElementsFromAssembly(elementsBelongingToLayers);

                            elements.AddRange(elementsBelongingToLayers);

                            if (GLOBAL_SETTINGS.ADD_PART_HOSTED_ELEMENTS_TO_ASSEMBLY)
                            {
                                // Hosted elements are searched only among candidates that lie in
                                // the bounding box of the layer parts.
                                var hostedElements = HostUtils.GetHostedElements<Part>(elementsBelongingToLayers, ElementInfoCS.GetHostElement, false, true, FrameAssemblyUtilities.GetElementsInBoundingBoxForHostedElementDetection(elementsBelongingToLayers, frameHost.Document));

                                FrameAssemblyUtilities.FiterOutBuildInPlaceElements(ref hostedElements);
                                
                                elements.AddRange(hostedElements);
                            }
                        }
                    }

                    // Linked parts are added even when the mass check above failed, because this
                    // block sits outside that condition.
                    try
                    {
                        elements.AddRange(FrameAssemblyUtilities.GetLinkedParts(frameHost.ParentHost, allParts));
                    }
                    catch { }
                }
                catch { }
            }

            // DPART_EXCLUDED is Revit's flag for parts excluded from the model; excluded parts are
            // dropped, while non-part elements are always kept.
            elements.RemoveAll(x => x is Part && x.GetParameterValueAsBooleanNotNullable(BuiltInParameter.DPART_EXCLUDED));

            return elements;
        }

        /// <summary>
        /// Divides the parent host into parts if it has none, then returns its leaf parts, or an
        /// empty list when anything fails.
        /// </summary>
        public static List<Part> CreateParts(FramingHost frameHost)
        {
            List<Part> allParts = new List<Part>();

            try
            {
                Autodesk.Revit.DB.Transaction t1 = new Autodesk.Revit.DB.Transaction(frameHost.Document, "CreateParts");
                FailureHandlingUtilities.SetFailureHandling(ref t1, new Classes.Utils.FramingFailuresPreprocessor());

                bool transactionStarted = false;

                // If Start throws, the failure is tolerated and the work below runs without a
                // transaction of its own.
                try
                {
                    t1.Start();
                    transactionStarted = true;
                }
                catch { }

                try
                {
                    try
                    {
                        PartMaker partMaker = PartUtils.GetAssociatedPartMaker(frameHost.Document, frameHost.ParentHost.Id);

                        if (partMaker == null)
                        {
                            PartUtils.CreateParts(frameHost.Document, new List<ElementId> { frameHost.ParentHost.Id });

                            if (transactionStarted)
                            {
                                // The commit makes the new parts exist before GetAllParts reads
                                // them; the restart, with failure handling set again, leaves an
                                // open transaction for the Commit in finally.
                                t1.Commit();
                                FailureHandlingUtilities.SetFailureHandling(ref t1, new Classes.Utils.FramingFailuresPreprocessor());
                                t1.Start();
                            }
                            else
                            {
                                // With no transaction of its own, regenerating the document stands
                                // in for the commit so the new parts can be read.
                                frameHost.Document.RegenerateDocument();
                            }
                        }

                        allParts = GetAllParts(frameHost.ParentHost);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (transactionStarted)
                    {
                        try
                        {
                            t1.Commit();
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return allParts;
        }

        /// <summary>
        /// Gathers, in the order of `layers`, the parts bound to each requested layer; layers with
        /// no match or no parts are skipped.
        /// </summary>
        public static List<Part> GetLayerParts(FramingHost frameHost, List<CompoundStructureLayerInfo> layers, List<Part> parts, XYZ bottomToTop)
        {
            List<Part> sheetingParts = new List<Part>();

            List<CompoundStructureLayerInfo> frameHostLayers = HostObjectProfileUtilities.GetAllLayers(frameHost.ParentHost);
            var bindedLayersWithLayerParts = HostObjectProfileUtilities.BindLayersWithParts(frameHostLayers, parts, bottomToTop);

            foreach (var sheetingLayer in layers)
            {
                try
                {
                    var layerWithItsparts = bindedLayersWithLayerParts.Find(x => x.Item1.EqualsTo(sheetingLayer));

                    if (layerWithItsparts != null && layerWithItsparts.Item2 != null && layerWithItsparts.Item2.Count > 0)
                    {
                        sheetingParts.AddRange(layerWithItsparts.Item2);
                    }
                }
                catch { }
            }

            return sheetingParts;
        }

        /// <summary>
        /// Returns the leaf parts of a host object by removing every part that has its own
        /// PartMaker; an empty list means the host has no parts.
        /// </summary>
        public static List<Part> GetAllParts(this HostObject frameHost)
        {
            var associatedPartsIds = PartUtils.GetAssociatedParts(frameHost.Document, frameHost.Id, true, true);

            List<Part> allParts = new List<Part>();

            foreach (var partId in associatedPartsIds)
            {
                Part p = frameHost.Document.GetElement(partId) as Part;

                if (p != null) { allParts.Add(p); }
            }

            try
            {
                allParts.RemoveAll(part => PartUtils.GetAssociatedPartMaker(frameHost.Document, part.Id) != null);
            }
            catch { }

            return allParts;
        }

        private static void CreateAddPartsSubTask(Autodesk.Revit.DB.AssemblyInstance assembly, AssemblyViewConfig assemblyConfig)
        {
            try
            {
                // Regenerates first so the document reflects the newly added members before the
                // assembly views are changed.
                assembly.Document.Regenerate();

                ViewSectionHidingUtils.HideViewsInAllAssemblyViews(assemblyConfig, assembly.Document, assembly.GetAllAssemblyViews());
            }
            catch { }
        }

        /// <summary>
        /// Pairs the sheathing layers and their link info with the host's parts; layers without
        /// parts are left out, and any failure gives an empty list.
        /// </summary>
        public static List<LayerWithLayerLinkInfoAndParts> GetSheathingPartsWithLinkInfo(FramingHost frameHost, bool takeNonSheathtinglayersIfHasSheathingConfig = false)
        {
            List<LayerWithLayerLinkInfoAndParts> layersWithParts = new List<LayerWithLayerLinkInfoAndParts>();

            try
            {
                var sheathingLayers = FrameAssemblyUtilities.GetSheetingLayersTogetherWithLinkInfo(frameHost, null, takeNonSheathtinglayersIfHasSheathingConfig);
                var bindedLayersWithLayerParts = GetLayersWithPartsBinding(frameHost);
                layersWithParts = AssignPartsToLayersWithConfig(sheathingLayers, bindedLayersWithLayerParts);
            }
            catch { }

            return layersWithParts;
        }

        /// <summary>
        /// Same as GetSheathingPartsWithLinkInfo, but starts from all layers of the host rather
        /// than just the sheathing layers.
        /// </summary>
        public static List<LayerWithLayerLinkInfoAndParts> GetAllPartsWithLinkInfo(FramingHost frameHost)
        {
            List<LayerWithLayerLinkInfoAndParts> layersWithParts = new List<LayerWithLayerLinkInfoAndParts>();

            try
            {
                var sheathingLayers = FrameAssemblyUtilities.GetAllLayersTogetherWithLinkInfo(frameHost);
                var bindedLayersWithLayerParts = GetLayersWithPartsBinding(frameHost);
                layersWithParts = AssignPartsToLayersWithConfig(sheathingLayers, bindedLayersWithLayerParts);
            }
            catch { }

            return layersWithParts;
        }

        /// <summary>
        /// Unlike the two methods above, takes the layer configuration from the host type's layer
        /// config view models through SheatingLayersWithLinkInfo.
        /// </summary>
        public static List<LayerWithLayerLinkInfoAndParts> GetLayersWithLayerConfigAndParts(FramingHost frameHost, bool takeNonSheathtinglayersIfHasSheathingConfig = false)
        {
            try
            {
                var bindedLayersWithLayerParts = GetLayersWithPartsBinding(frameHost);
                var sheathingLayers = SheatingLayersWithLinkInfo(frameHost);

                var layersWithParts = AssignPartsToLayersWithConfig(sheathingLayers, bindedLayersWithLayerParts);

                return layersWithParts;
            }
            catch { }

            return new List<LayerWithLayerLinkInfoAndParts>();
        }

        /// <summary>
        /// For each configured layer, takes the first binding whose layer EqualsTo it and copies
        /// that binding's parts with ToList, so later edits do not change the binding. Layers with
        /// no parts are omitted, so the result can be shorter than the input; order is kept.
        /// </summary>
        private static List<LayerWithLayerLinkInfoAndParts> AssignPartsToLayersWithConfig(List<LayerAndLayersLinkInfo> layersWithLayerConfig, List<Tuple<CompoundStructureLayerInfo, List<Part>>> layerAndPartsBinding)
        {
            List<LayerWithLayerLinkInfoAndParts> layersWithParts = new List<LayerWithLayerLinkInfoAndParts>();

            foreach (var sheetingLayer in layersWithLayerConfig)
            {
                try
                {
                    var foundLayerInfo = layerAndPartsBinding.Find(x => x.Item1.EqualsTo(sheetingLayer.Layer));

                    if (foundLayerInfo?.Item2 != null && foundLayerInfo.Item2.Count > 0)
                    {
                        var layerWithParts = new LayerWithLayerLinkInfoAndParts()
                        {
                            LayerWithLinkInfo = sheetingLayer,
                            Parts = foundLayerInfo.Item2.ToList()
                        };

                        layersWithParts.Add(layerWithParts);
                    }
                }
                catch
                {

                }
            }

            return layersWithParts;
        }

        /// <summary>
        /// Binds the parent host's leaf parts to its layers, using the frame's BottomToTop from Fv
        /// as the direction.
        /// </summary>
        public static List<Tuple<CompoundStructureLayerInfo, List<Part>>> GetLayersWithPartsBinding(this FramingHost frameHost)
        {
            List<Part> parts = frameHost.ParentHost.GetAllParts();
            var layers = HostObjectProfileUtilities.GetAllLayers(frameHost.ParentHost);

            var layersWithParts = HostObjectProfileUtilities.BindLayersWithParts(layers, parts, frameHost.Fv.BottomToTop);

            return layersWithParts;
        }

        /// <summary>
        /// Builds one LayerAndLayersLinkInfo for each layer config of the host type, pairing the
        /// config with the layer that FindInType locates in that type.
        /// </summary>
        private static List<LayerAndLayersLinkInfo> SheatingLayersWithLinkInfo(FramingHost frameHost)
        {
            var hostObjAttributes = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);

            HostObjectAttrbutesAndLayerInfo frameHostWithLayerInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(hostObjAttributes, null);

            List<LayerAndLayersLinkInfo> layers = new List<LayerAndLayersLinkInfo>();

            foreach (HostObjectLayerConfigVM layer in frameHostWithLayerInfo.LayerInfo)
            {
                var ly = layer.FindInType(hostObjAttributes, -1);

                layers.Add(new LayerAndLayersLinkInfo(ly, layer));
            }

            return layers;
        }

        /// <summary>
        /// Among the assembly's members in the Parts category, prefers the first one that has frame
        /// info, otherwise the first part. It returns null when the assembly is null or has no
        /// parts.
        /// </summary>
        public static Part GetMainPartFromAssemblie(this Autodesk.Revit.DB.AssemblyInstance assemblie)
        {
            if (assemblie != null)
            {
                var members = AssemblyUtils.GetMembers(assemblie).Where(x => x.IsElementOfCategory(BuiltInCategory.OST_Parts)).ToList();

                var parentFramePart = members.FirstOrDefault(TotalFrameUtils.HasFrameInfo);

                if (parentFramePart != null) return parentFramePart as Part;
                else return members.FirstOrDefault() as Part;
            }
            else return null;
        }
    }
}
