/*
 * Lets the user re-split parts one after another. PromptToModifyPartSplit gets a part from the
 * current selection or from a prompt. It wraps the part's host in a FramingHost and finds the
 * layer group that holds the part. It then chooses a configuration, taken from data stored on the
 * part's most parent part or from the repository, and has the user confirm it in a form. The
 * chosen configuration goes into a DummyPartOrSheathingRepository as SheathingConfigRepository
 * before the base class's ResetAndSplitSelectedPart runs. The loop ends when no part is chosen,
 * the form is dismissed or a split is cancelled.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.PartConfiguration;
using BelveTra.ElementUtils;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelveTra.Repository.Configuration;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Repository.Common;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify
{
    public class ModifyPartSplit : PartSplitter
    {
        readonly UIDocument _uiDoc;
        readonly ISelectionFilter _selectionFilter;
        /// <summary>
        /// The same selection filter limits both the parts read from the current selection and the
        /// parts the user may pick at the prompt.
        /// </summary>
        public ModifyPartSplit(UIDocument uiDoc) : base(uiDoc.Document)
        {
            _uiDoc = uiDoc;
            _selectionFilter = new PartInHostObjectFilter();
        }

        /// <summary>
        /// Returns Cancelled only when a split is cancelled, and Succeeded when the user dismisses
        /// the configuration form or selects nothing more. A part that is in no layer group is
        /// skipped, and the user is asked for the next one.
        /// </summary>
        public Result PromptToModifyPartSplit()
        {
            var part = GetPartToModify();
            while (part != null)
            {
                var parentConfig = PartUtilities.GetPartsHost(part);
                var frameHost = new FramingHost(parentConfig);

                var framesWithAssociationInfo = AssemblyPartsByConfigUtilities.GetSheathingPartsWithLinkInfo(frameHost, true);

                // Takes the first layer group whose parts include the selected part, matched by
                // element Id.
                var relatedRepository = framesWithAssociationInfo.Find(x => x.Parts.Any(p => p.Id == part.Id));
                if (relatedRepository!=null)
                {
                    var config = PickPartOrSheathingConfiguration(relatedRepository, part);
                    if (config != null)
                    {
                        // Replacing the base class repository before the split makes every layer
                        // of this split receive the configuration just confirmed.
                        SheathingConfigRepository = new DummyPartOrSheathingRepository(config);
                        var result = ResetAndSplitSelectedPart(part, _uiDoc.Document);
                        if (result == Result.Cancelled)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        return Result.Succeeded;
                    }
                }
                // Without clearing, the part still selected would be returned again, and the loop
                // would repeat on it.
                part = GetPartToModify(true); //first selection was used,so  do not keep it for next time
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// The flag is true when the layer has a sheathing configuration assigned and its framing
        /// layer type is not a sheathing type. In that case the PartConfigurationVM repository is
        /// used, and otherwise the SheathingConfigurationVM repository.
        /// </summary>
        PartOrSheathingConfiguration PickPartOrSheathingConfiguration(LayerWithLayerLinkInfoAndParts layerWithLayerLinkInfoAndParts, Part partToModify)
        {
            var isSheathing = layerWithLayerLinkInfoAndParts.LayerWithLinkInfo.LayerWithLinkInfo.HasSheathingConfigAssigned() &&
                !FrameLayerTypeUtils.IsSheathing(layerWithLayerLinkInfoAndParts.LayerWithLinkInfo.LayerWithLinkInfo.FramingLayerType);

            var assignedConfigName = layerWithLayerLinkInfoAndParts.LayerWithLinkInfo.LayerWithLinkInfo.SheathingConfigurationName;
            var assignedConfigGuid = layerWithLayerLinkInfoAndParts.LayerWithLinkInfo.LayerWithLinkInfo.SheathingConfigurationGUID;

            var selectedConfiguration = isSheathing ?
                PickConfigPanelingOrSheathing<PartConfigurationVM>(assignedConfigName, assignedConfigGuid, layerWithLayerLinkInfoAndParts.LayerWithLinkInfo.LayerWithLinkInfo.FramingLayerType, partToModify) :
                PickConfigPanelingOrSheathing<SheathingConfigurationVM>(assignedConfigName, assignedConfigGuid, layerWithLayerLinkInfoAndParts.LayerWithLinkInfo.LayerWithLinkInfo.FramingLayerType, partToModify);
            return selectedConfiguration;
        }
        /// <summary>
        /// Data stored on the part wins. Without it, the repository is searched in order: by the
        /// applied split configuration's name or GUID, then by the layer's assigned name or GUID,
        /// then its first entry. With an empty repository and no stored data, the method returns
        /// null without showing the form.
        /// </summary>
        PartOrSheathingConfiguration PickConfigPanelingOrSheathing<T>(string configurationName, string configurationGuid, FrameLayerType framingLayerType, Part partToModify) where T : class, IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
        {
            var config = GetPersistedConfigurationOrPickAnyFromDisk(partToModify);
            var configurationVm = PartOrSheathingConfigurationVmRepository<T>.GetRepository();
            if (config == null)
            {
                T neededConfig = null;
                var appliedSplitInfo = new PartSplitInfoProvider().Provide(PartUtilities.GetPartsMostParentPart(partToModify));
                if (appliedSplitInfo?.AppliedSplitConfiguration != null)
                {
                    neededConfig = configurationVm.Configurations.FirstOrDefault(x => x.Item.ConfigurationName == appliedSplitInfo.AppliedSplitConfiguration.ConfigurationName || x.Item.GUID == appliedSplitInfo.AppliedSplitConfiguration.GUID)?.Item;
                }
                if (neededConfig == null)
                {
                    neededConfig = configurationVm.Configurations.FirstOrDefault(x => x.Item.ConfigurationName == configurationName || x.Item.GUID == configurationGuid)?.Item;
                }
                if (neededConfig == null)
                {
                    neededConfig = configurationVm.Configurations.FirstOrDefault()?.Item;                    
                }                
                if (neededConfig != null)
                {
                    // Each `as` cast yields the item only when it is of that type, otherwise null,
                    // so at most the matching property is filled.
                    config = new PartOrSheathingConfiguration(neededConfig as SheathingConfigurationVM, neededConfig as PartConfigurationVM, framingLayerType);
                }
            }
            if (config != null)
            {
                var neededRepo = new ModifySingePartOrSheathingConfigurationVmRepository<T>(config);

                // Removing every entry with the default's name and then inserting the default at
                // index 0 puts it once at the top of the list. Any other configuration sharing
                // that name is dropped.
                var allConfigsInOrder = configurationVm.Configurations.ToList();
                var defaultConfig = neededRepo.GetDefaultConfig();
                allConfigsInOrder.RemoveAll(x=>x.Item.ConfigurationName == defaultConfig.Item.ConfigurationName);
                allConfigsInOrder.Insert(0, defaultConfig);
                neededRepo.SetConfigurations = allConfigsInOrder;

                var showSelectionOption = TMainWindow2PartOrSheathingConfigurationShower.ShowForm<T>(new UIApplication(_uiDoc.Application.Application), neededRepo, true);
                // A null or false dialog result counts as a cancel, and the method returns null.
                if (showSelectionOption.GetValueOrDefault(false))
                {
                    config.PanelingConfiguration = neededRepo.GetDefaultConfig().Item as PartConfigurationVM;
                    config.SheathingConfiguration = neededRepo.GetDefaultConfig().Item as SheathingConfigurationVM;

                    // Runs only after both configuration properties have been replaced, so it
                    // works from the user's final choice.
                    config.UpdateDivisionProfileType();

                    return config;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the PartSplitInfo stored on the part's most parent part and returns null when none
        /// is stored. Each configuration view model found is passed to OnDeserializedFillNeededData
        /// before the configuration is returned.
        /// </summary>
        static PartOrSheathingConfiguration GetPersistedConfigurationOrPickAnyFromDisk(Part partToModify)
        {
            var info = new PartSplitInfoProvider().Provide(PartUtilities.GetPartsMostParentPart(partToModify));
            var config = info?.Configuration;
            if (config?.SheathingConfiguration != null)
            {
                ModifySingePartOrSheathingConfigurationVmRepository<SheathingConfigurationVM>.OnDeserializedFillNeededData(config.SheathingConfiguration);
            }
            if (config?.PanelingConfiguration != null)
            {
                ModifySingePartOrSheathingConfigurationVmRepository<PartConfigurationVM>.OnDeserializedFillNeededData(config.PanelingConfiguration);
            }
            return config;
        }

        /// <summary>
        /// With several parts selected, the selection is cleared and the user is prompted. With
        /// none, the prompt appears, and a pick that is not a Part gives null. With exactly one,
        /// that part is used without prompting. selectElementForFuture then leaves only the
        /// returned part selected in Revit.
        /// </summary>
        public Part GetPartToModify(bool clearSelection = false, bool selectElementForFuture = false)
        {
            Part selectedPart = null;
            if (clearSelection)
            {
                _uiDoc.ClearSelection();
            }
            List<Part> currentSelectionParts = _uiDoc.GetElementsFromSelection(_selectionFilter).Cast<Part>().ToList();
            if (currentSelectionParts.Count > 1)
            {
                _uiDoc.ClearSelection();
                currentSelectionParts.Clear();
            }
            if (currentSelectionParts.Count == 0)
            {
                var oPart = _uiDoc.PromptUserToSelectInModel(ObjectType.Element, _selectionFilter, FramingLocalizationUtils.GetString("globalCaptionSelectPart", ""), true) as Part;
                if (oPart != null)
                {
                    selectedPart = oPart;
                }
            }
            else if (currentSelectionParts.Count == 1)
            {
                selectedPart = currentSelectionParts[0];
            }
            if (selectElementForFuture && selectedPart != null)
            {
                _uiDoc.Selection.SetElementIds(new Autodesk.Revit.DB.ElementId[] { selectedPart.Id });
            }
            return selectedPart;
        }
    }
}
