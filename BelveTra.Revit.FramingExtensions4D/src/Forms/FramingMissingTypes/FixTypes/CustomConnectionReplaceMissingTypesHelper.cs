/*
 * Shows a dialog in which each distinct missing type can be given a replacement type that is valid
 * in the current tool, and saves the edits through the replacement collector it is handed. Log
 * items are grouped by TypeUID, so one row stands for every item sharing that UID. The rest of the
 * group and the collector's TypeIsChangingFromTo, passed for both callback parameters, go to the
 * row. Persistence happens only when the dialog is confirmed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class CustomConnectionReplaceMissingTypesHelper
    {
        private Document _doc;

        public CustomConnectionReplaceMissingTypesHelper(Document doc)
        {
            _doc = doc;
        }


        public void PromptToRepair(List<AssemblyErrorLogItemFraming> items,
            ReplaceTypesInAllCustomConnectionConfigurations helper)
        {
            var cache = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);

            // A null result falls back to an empty list, so the options then hold only the
            // placeholder entry.
            var compatibleSolutions = cache.GetCurrentToolValidTypes(false) ?? new List<ElementAndKeyValue>();

            // Example: three log items with the same TypeUID give one row. The first item is
            // shown, and the other two are passed through Skip(1).
            var distinctItems = items.GroupBy(missingItem => missingItem.TypeUID).ToList();

            /* combine all available Projects/Tools */
            var options = new ObservableCollection<DisplayModel<string>>(compatibleSolutions
                .Select(x => new DisplayModel<string>(x.Element.UniqueId, x.KeyValue.Value, x.Element.UniqueId))
                .Where(x => !string.IsNullOrWhiteSpace(x.Name)).OrderBy(x => x.Name));
            // Inserted after sorting so the placeholder with key "-1" stays first. It is also the
            // initial selection of every row below.
            options.Insert(0,
                new DisplayModel<string>("-1", FramingLocalizationUtils.GetString("globalCaptionSelectType"), "-1"));

            var itemsList = new List<MissingItemVM>();

            foreach (var missingItems in distinctItems)
            {
                var firstMissingItem = missingItems.FirstOrDefault();

                // All rows share the same options collection, and "-1" as the initial value means
                // no replacement is chosen yet.
                itemsList.Add(new MissingItemVM(firstMissingItem, firstMissingItem.Name, "-1",
                    missingItems.Skip(1), helper.TypeIsChangingFromTo, helper.TypeIsChangingFromTo)
                {
                    AvailableItems = options
                });
            }

            var missingTypesForm = new RepairMissingTypesVM
            {
                Items = new ObservableCollection<MissingItemVM>(itemsList)
            };
            var form = new FramingMissingTypesReportFixTypes(missingTypesForm);
            form.Title = FramingLocalizationUtils.GetString("globalCaptionFixReplaceTypes");
            form.labelFramingConfiguration.Text = FramingLocalizationUtils.GetString("globalCaptionFixReplaceTypes");
            // Only a dialog result of true saves the collector's configurations; a cancel skips
            // PersistChanges.
            if ((bool) form.ShowDialog())
            {///save things.....
                helper.PersistChanges();
            }
        }
    }
}
