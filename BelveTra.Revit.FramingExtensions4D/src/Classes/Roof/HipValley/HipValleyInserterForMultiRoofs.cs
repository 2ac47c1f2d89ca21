/*
 * Runs the hip, valley and ridge beam commands on Revit roofs. Each insert path gathers roof
 * analyzers, from the selection or a prompt or from connected roof pairs, then asks for an
 * insertion config through a selection form. It purges stored hip/valley records whose host UID is
 * no longer valid and hands each analyzer to a HipValleyInserter limited by a RoofBeamType
 * predicate. Delete paths prompt for structural framing filtered by the type's "Usage" parameter,
 * find the stored HipValleyInsertedData entry listing the picked beam, delete beams from it and
 * persist that entry back to its DataStorage. Insert paths return Cancelled when selection or the
 * config form yields nothing, while delete paths swallow exceptions and return Succeeded.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.SplitExtentions.Selection.RoofsProviders;
using BelveTra.SplitExtentions.Utilities;
using BelveTra.Utilities;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using ElementCategoryFilter = BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyInserterForMultiRoofs
    {
        private readonly UIApplication _uiApp;
        /// <summary>
        /// Captured once from the active UI document in the constructor, so an instance keeps
        /// working on the document that was active when it was built.
        /// </summary>
        private readonly Document _doc;

        public HipValleyInserterForMultiRoofs(UIApplication uiApp)
		{
            _uiApp = uiApp;
            _doc = uiApp.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Returns Succeeded once inserters have run, and Cancelled when no roof analyzer is found
        /// or the config form returns null; the inserters' return values are ignored here.
        /// </summary>
        public Result InsertHipValley(FrameLayerType allowedFrameLayerType, string formCaption)
        {
            var roofAnalyzers = HostSplitMUtils.GetRoofAnalyzerOrPromptToSelectIncludindLinked(_uiApp, true);
            if (!roofAnalyzers.IsNullOrEmptyIList())
            {
                var hipValleyConfigRepository = HipValleyConfigRepository.GetRepository(_doc, allowedFrameLayerType);
                var rafterConfigProvider = new RafterInsertionConfigBySelectionProvider(new DocumentContainer(_uiApp), formCaption, hipValleyConfigRepository);
                var insertionConfig = rafterConfigProvider.Provide();

                if (insertionConfig is not null)
                {
                    // Stale records are purged only after a config is chosen, so cancelling the
                    // form leaves stored data untouched; the ridge path below purges before the
                    // form instead.
                    HipValleyInsertedData.DeleteWithInvalidHostUid(_doc);
                    // Every analyzer's layer faces are analyzed before the first inserter runs.
                    roofAnalyzers.ForEach(x => x.AnalyzeLayerFacesForBeamTypes());

                    var roofBeamTypeAllowFilter = GetRoofBeamTypeAllowFilterHipValley();
                    roofAnalyzers.ForEach(x => new HipValleyInserter(_doc, insertionConfig, x, hipValleyConfigRepository, roofBeamTypeAllowFilter, allowedFrameLayerType, formCaption).InsertRoofBeams(true));

                    return Result.Succeeded;
                }
            }

            return Result.Cancelled;
        }

        /// <summary>
        /// Works from pairs of connected roof faces rather than from selected roofs, and gathers
        /// every inserted beam so a follow-up parameter pass can run after all roofs are done.
        /// </summary>
        public Result InsertHipValleyBetweenTwoRoofs(FrameLayerType allowedFrameLayerType, string formCaption)
        {
            var docContainer = new DocumentContainer(_uiApp);
            var connectedRoofs = new ConnectedRoofsFacesProvider(docContainer, formCaption).Provide();
            if (!connectedRoofs.IsNullOrEmptyIList())
            {
                var roofAnalyzerProvider = new ConnectedRoofsAnalyzerProvider(docContainer);
                List<RoofAnalyzer> roofAnalyzers = new List<RoofAnalyzer>();

                foreach (var connectedRoof in connectedRoofs)
                {
                    // An analyzer that cannot be built for a connected roof yields null and is
                    // skipped; if all are skipped, the method returns Cancelled without showing
                    // the config form.
                    var roofAnalyzer = roofAnalyzerProvider.Provide(connectedRoof);
                    if (roofAnalyzer is not null)
                    {
                        roofAnalyzers.Add(roofAnalyzer);
                    }
                }

                if (!roofAnalyzers.IsNullOrEmptyIList())
                {
                    var hipValleyConfigRepository = HipValleyConfigRepository.GetRepository(_doc, allowedFrameLayerType);
                    var rafterConfigProvider = new RafterInsertionConfigBySelectionProvider(docContainer, formCaption, hipValleyConfigRepository);
                    var insertionConfig = rafterConfigProvider.Provide();

                    if (insertionConfig is not null)
                    {
                        // Unlike InsertHipValley, this path does not call
                        // AnalyzeLayerFacesForBeamTypes on the analyzers before inserting.
                        HipValleyInsertedData.DeleteWithInvalidHostUid(_doc);
                        var roofBeamTypeAllowFilter = GetRoofBeamTypeAllowFilterHipValley();
                        List<RoofBeamMInserted> roofBeamMInserteds = new List<RoofBeamMInserted>();

                        foreach (var roofAnalyzer in roofAnalyzers)
                        {
                            // InsertRoofBeams(false) returns the beams it placed, which are
                            // collected across all roofs.
                            var currentlyinsertedBeams = new HipValleyInserter(_doc, insertionConfig, roofAnalyzer, hipValleyConfigRepository, roofBeamTypeAllowFilter, allowedFrameLayerType, formCaption).InsertRoofBeams(false);

                            if (!currentlyinsertedBeams.IsNullOrEmptyIList())
                            {
                                roofBeamMInserteds.AddRange(currentlyinsertedBeams);
                            }
                        }

                        // Regeneration happens once, after every roof is processed and before
                        // Delta_Z is written on the collected beams.
                        docContainer.RegenerateDocument();

                        if (!roofBeamMInserteds.IsNullOrEmptyIList())
                        {
                            foreach (var inserted in roofBeamMInserteds)
                            {
                                // Only hip/valley rafters whose connection type is
                                // ReversedEndToEnd get Delta_Z set to 1; other inserted beams are
                                // left as they are.
                                if (inserted.BeamInfo.RoofbeamType == RoofBeamType.HipValleyRafter && inserted.BeamInfo.ConnectionType == CurvesConnectionType.ReversedEndToEnd)
                                {
                                    FramingParameterUtils.SetParameterValue(inserted.Beam, "Delta_Z", 1);
                                }
                            }
                        }

                        return Result.Succeeded;
                    }
                }
            }

            return Result.Cancelled;
        }


        /// <summary>
        /// Accepts HipValleyRafter and ValleyBeamOnMultilayerRoof; the same predicate limits what
        /// gets inserted and, in PromptToDeleteAllHipValleys, which beams of a stored entry get
        /// deleted.
        /// </summary>
        private static Predicate<RoofBeamType> GetRoofBeamTypeAllowFilterHipValley()
        {
            Predicate<RoofBeamType> roofBeamTypeAllowFilter = x => ((x == RoofBeamType.HipValleyRafter) || (x == RoofBeamType.ValleyBeamOnMultilayerRoof));
            return roofBeamTypeAllowFilter;
        }

        public Result InsertAllRidges(FrameLayerType allowedFrameLayerType, string formCaption)
        {
            return InsertSingleOrAllRidges(allowedFrameLayerType, formCaption, false);
        }

        public Result InsertRidge(FrameLayerType allowedFrameLayerType, string formCaption)
        {
            return InsertSingleOrAllRidges(allowedFrameLayerType, formCaption, true);
        }


        /// <summary>
        /// With single true, each ridge candidate must pass AllowRidge; with single false, every
        /// ridge the inserter proposes is accepted.
        /// </summary>
        private Result InsertSingleOrAllRidges(FrameLayerType allowedFrameLayerType, string formCaption, bool single)
        {
            var roofAnalyzers = HostSplitMUtils.GetRoofAnalyzerOrPromptToSelectIncludindLinked(_uiApp, false);

            if (!roofAnalyzers.IsNullOrEmptyIList())
            {
                // Here the purge runs before the config form, so it happens even if the user then
                // cancels.
                HipValleyInsertedData.DeleteWithInvalidHostUid(_doc);

                var hipValleyConfigRepository = HipValleyConfigRepository.GetRepository(_doc, allowedFrameLayerType);
                var rafterConfigProvider = new RafterInsertionConfigBySelectionProvider(new DocumentContainer(_uiApp), formCaption, hipValleyConfigRepository);
                var insertionConfig = rafterConfigProvider.Provide();

                if (insertionConfig is not null)
                {
                    roofAnalyzers.ForEach(x => x.AnalyzeLayerFacesForBeamTypes());

                    var roofBeamTypeAllowFilter = RoofBeamTypeAllowFilterRidges();

                    // The method group is converted to the Func the inserter expects; below it is
                    // swapped for an always-true lambda when all ridges are wanted.
                    Func<RoofBeamM, RoofAnalyzer, bool> allowToPlaceRidge = AllowRidge;
                    if (!single)
                    {
                        allowToPlaceRidge = (x, y) => { return true; };
                    }
                    roofAnalyzers.ForEach(x => new HipValleyInserter(_doc, insertionConfig, x, hipValleyConfigRepository, roofBeamTypeAllowFilter, allowToPlaceRidge, allowedFrameLayerType, formCaption).InsertRoofBeams(true));

                    return Result.Succeeded;
                }
            }

            return Result.Cancelled;
        }

        private static Predicate<RoofBeamType> RoofBeamTypeAllowFilterRidges()
        {
            Predicate<RoofBeamType> roofBeamTypeAllowFilter = x => x == RoofBeamType.RidgeBeam;
            return roofBeamTypeAllowFilter;
        }

        /// <summary>
        /// Returns true when the beam's curve, LC or LCTransformed, is found by FindEdgeCurve on a
        /// face of a host originally picked in the UI. A host without a SelectedFace is searched
        /// across all its faces, and a host with one only on that face. Checks run in order and
        /// stop at the first match. Returns false when the analyzer has no originating hosts, the
        /// list is empty, nothing matches, or anything throws.
        /// </summary>
        public bool AllowRidge(RoofBeamM beam, RoofAnalyzer roofAnalyzer)
        {
            try
            {
                if (roofAnalyzer.SelectedHostInUiWhichLeadedToFormingThisObject is not null)
                {
                    // Cast throws if any item is not a HostSplitM; the catch below turns that into
                    // false.
                    var originalHosts = roofAnalyzer.SelectedHostInUiWhichLeadedToFormingThisObject.Cast<BelveTra.SplitExtentions.Models.HostSplitM>().ToList();
                    if (originalHosts.Any())
                    {
                        bool hasHostWithFaceNotFound = originalHosts.Any(originalHost => originalHost.HostModel.SelectedFace == null &&
                                                                                        originalHost.HostModel.HostAllFaces.Any(x => x.FaceI.FindEdgeCurve(beam.LC) != null));
                        if (!hasHostWithFaceNotFound)
                        {
                            hasHostWithFaceNotFound = originalHosts.Any(originalHost => originalHost.HostModel.SelectedFace == null &&
                                                                                        originalHost.HostModel.HostAllFaces.Any(x => x.FaceI.FindEdgeCurve(beam.LCTransformed) != null));
                        }

                        if (!hasHostWithFaceNotFound)
                        {
                            hasHostWithFaceNotFound = originalHosts.Any(originalHost => originalHost.HostModel.SelectedFace != null && originalHost.HostModel.SelectedFace.FaceI.FindEdgeCurve(beam.LC) != null);
                        }

                        if (!hasHostWithFaceNotFound)
                        {
                            hasHostWithFaceNotFound = originalHosts.Any(originalHost => originalHost.HostModel.SelectedFace != null && originalHost.HostModel.SelectedFace.FaceI.FindEdgeCurve(beam.LCTransformed) != null);
                        }

                        return hasHostWithFaceNotFound;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Selectable elements are framing whose type "Usage" is exactly "Valley Rafter" or "Hip
        /// Rafter"; the RoofBeamType filter then decides which beams of the matched entry are
        /// deleted.
        /// </summary>
        public Result PromptToDeleteAllHipValleys()
        {
            return PromptToDeleteHipValleyRidge(GetRoofBeamTypeAllowFilterHipValley(), x => ((ParameterUtilsAc.GetParameterValueString(x.GetObjectTypeAsElement(), "Usage")) == "Valley Rafter") ||
                                                                                            ((ParameterUtilsAc.GetParameterValueString(x.GetObjectTypeAsElement(), "Usage")) == "Hip Rafter"), Localization.GetString("messageSelectHipValleyToDelete"));
        }

        /// <summary>
        /// Picking is limited to framing whose type "Usage" is "Ridge Joist", and deletion to
        /// RidgeBeam records of the matched entry.
        /// </summary>
        public Result PromptToDeleteAllRidges()
        {
            return PromptToDeleteHipValleyRidge(RoofBeamTypeAllowFilterRidges(), x => (ParameterUtilsAc.GetParameterValueString(x.GetObjectTypeAsElement(), "Usage")) == "Ridge Joist", Localization.GetString("messageSelectRidgeToDelete"));
        }

        /// <summary>
        /// Deletes only each picked ridge and its own record, unlike PromptToDeleteHipValleyRidge,
        /// which clears every ridge of the entry the pick belongs to.
        /// </summary>
        public Result PromptToDeleteSingleRidge()
        {
            try
            {
                ElementCategoryFilter structuralFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming);
                Predicate<Element> allowElement = x => (structuralFilter.AllowElement(x) && (ParameterUtilsAc.GetParameterValueString(x.GetObjectTypeAsElement(), "Usage")) == "Ridge Joist");
                var filter = new PredicateSelectionFilter(allowElement);

                var selectedRidges = _uiApp.ActiveUIDocument.GetSelectedFamilyInsatncesOrPrompt(filter, Localization.GetString("messageSelectRidgeToDelete"));

                if (selectedRidges.Any())
                {
                    var allData = HipValleyPeristance.GetAllDataStoragesWithEntities<HipValleyInsertedData>(_doc);

                    foreach (var selected in selectedRidges)
                    {
                        bool found = false;
                        foreach (var data in allData)
                        {
                            // The inner loop stops at the first record whose BeamUid equals the
                            // picked element's UniqueId, and the outer break then skips the
                            // remaining storages for that pick.
                            for (int i = data.Value.InsertedHipValleyBeams.Count - 1; i >= 0; i--)
                            {
                                if (data.Value.InsertedHipValleyBeams[i].BeamUid == selected.UniqueId)
                                {
                                    // The element is deleted before its record is removed and the
                                    // entry re-persisted, so the stored list and the model stay in
                                    // step for each pick.
                                    DocumentUtils.DeleteElement(_doc, data.Value.InsertedHipValleyBeams[i].BeamUid);
                                    data.Value.InsertedHipValleyBeams.RemoveAt(i);
                                    data.Value.Persist(_doc, data.StorageAndEntity.DataStorage);
                                    found = true;
                                    break;
                                }
                            }

                            if (found)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch { }

            return Result.Succeeded;
        }

        /// <summary>
        /// A picked element only identifies which stored entry to act on; DeleteAllBeams then
        /// removes every beam in that entry allowed by roofBeamTypeFilter, not just the picked one.
        /// Persisting writes the shrunken entry back to the DataStorage it was read from.
        /// </summary>
        public Result PromptToDeleteHipValleyRidge(Predicate<RoofBeamType> roofBeamTypeFilter, Predicate<Element> additionnalPredicate, string promotCaption)
        {
            try
            {
                ElementCategoryFilter structuralFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming);
                // Both conditions must hold: the element is in the structural framing category and
                // passes the caller's predicate.
                Predicate<Element> allowElement = x => (structuralFilter.AllowElement(x) && additionnalPredicate.Invoke(x));
                var filter = new PredicateSelectionFilter(allowElement);

                var selectedRidges = _uiApp.ActiveUIDocument.GetSelectedFamilyInsatncesOrPrompt(filter, promotCaption);

                if (selectedRidges.Any())
                {
                    var allData = HipValleyPeristance.GetAllDataStoragesWithEntities<HipValleyInsertedData>(_doc);

                    foreach (var selected in selectedRidges)
                    {
                        bool found = false;
                        foreach (var data in allData)
                        {
                            for (int i = data.Value.InsertedHipValleyBeams.Count - 1; i >= 0; i--)
                            {
                                if (data.Value.InsertedHipValleyBeams[i].BeamUid == selected.UniqueId)
                                {
                                    data.Value.DeleteAllBeams(_doc, roofBeamTypeFilter);
                                    data.Value.Persist(_doc, data.StorageAndEntity.DataStorage);
                                    found = true;
                                    break;
                                }
                            }

                            if (found)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch { }

            return Result.Succeeded;
        }

        /// <summary>
        /// Shows the configuration form and returns Succeeded whatever the user does there.
        /// </summary>
        public Result PromptToConfigureHipValley()
        {
            TMainWindow2ipValleyVmShower.ShowForm(_uiApp);

            return Result.Succeeded;
        }
    }
}
