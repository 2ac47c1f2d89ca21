/*
 * Builds and shows the dialog for replacing missing types. It loads the valid types from a type
 * cache and turns them into a list sorted by name, topped with a "select type" placeholder. The
 * logged missing items are grouped by UID into one MissingItemVM each, and both of each row's
 * callbacks are wired to one ReplaceTypesInConfigurations. Selections change the items straight
 * away, but the configurations are persisted only when the dialog is accepted.
 */
using Autodesk.Revit.DB;

using BelveTra.Common.Model;
using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class ReplaceMissingTypes
    {
        private Document _doc;

        public ReplaceMissingTypes(Document doc)
        {
            _doc = doc;
        }

        public void PromptToRepair(List<AssemblyErrorLogItemFraming> items, bool isDetails, 
            FrameConfigurationData openingConfData = null, CustomConnectionBase studBlock = null)
        {
            // This is created before the rows so every selection callback reaches the same
            // instance, and its PersistChanges runs only on accept.
            ReplaceTypesInConfigurations replaceTypes = 
                new ReplaceTypesInConfigurations(openingConfData, studBlock);

            BeamTypesCahce cache = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
            List<ElementAndKeyValue> cachedTypes = null;
            if (isDetails)
            {
                // In details mode the types come from GLOBAL_SETTINGS.DocumentStatic, and the new
                // cache replaces GlobalDetailsStatic.
                BeamTypesCahce cacheDet = DefaultSettingsUtilities.InitMaterialClassTypes(GLOBAL_SETTINGS.DocumentStatic, true, false);
                GLOBAL_SETTINGS.GlobalDetailsStatic = cacheDet;                
                cachedTypes = cacheDet.GetCurrentToolValidTypes(isDetails);
            }
            else
            {
                cachedTypes = cache.GetCurrentToolValidTypes(false);
            }

            // This guards the Select below against a null list; an empty list leaves only the
            // placeholder to choose.
            if (cachedTypes == null)
            {
                cachedTypes = new List<ElementAndKeyValue>();
            }

            // Items sharing a UID become one row; for example, three items with UID "a" and one
            // with "b" give two rows, where the first "a" item stands for its group and the other
            // two are passed as otherOfSameType.
            var groups = items.GroupBy(missingItem => missingItem.TypeUID).ToList();
            // Both the value and the id are the element's UniqueId, and the display name comes
            // from KeyValue.Value; entries with blank names are dropped.
            ObservableCollection<DisplayModel<string>> 
                availableItemsOfSameType = new ObservableCollection<DisplayModel<string>>(
                    cachedTypes.Select(x =>
                    new DisplayModel<string>(x.Element.UniqueId, x.KeyValue.Value, x.Element.UniqueId))
                        .Where(x => !string.IsNullOrWhiteSpace(x.Name)).OrderBy(x => x.Name));                    

            // The placeholder sits at index 0 with value "-1", matching each row's initial
            // selection, and the row setter ignores it.
            availableItemsOfSameType.Insert(0,
                new DisplayModel<string>("-1", FramingLocalizationUtils.GetString("globalCaptionSelectType", ""), "-1"));

            List<MissingItemVM> missingItemsVM = new List<MissingItemVM>();

            foreach (var group in groups)
            {
                // GroupBy never yields an empty group, so first is always an item.
                var first = group.FirstOrDefault();
                
                // Every row shares the same AvailableItems collection instance.
                missingItemsVM.Add(new MissingItemVM(first, first.Name, "-1", group.Skip(1), replaceTypes.TypeIsChangingFromTo, replaceTypes.TypeIsChangingFromTo)
                {
                    AvailableItems = availableItemsOfSameType
                });
            }

            RepairMissingTypesVM repairMissingTypesVM = new RepairMissingTypesVM();
            repairMissingTypesVM.Items = new ObservableCollection<MissingItemVM>(missingItemsVM);
            var repairDialog = new FramingMissingTypesReportFixTypes(repairMissingTypesVM) { Title = FramingLocalizationUtils.GetString("globalCaptionFixReplaceTypes", "") };
            // A null or false dialog result persists nothing, yet the UID changes already written
            // to the items during selection remain.
            if (repairDialog.ShowDialog().GetValueOrDefault())
            {
                replaceTypes.PersistChanges();
            }
        }
    }
}
