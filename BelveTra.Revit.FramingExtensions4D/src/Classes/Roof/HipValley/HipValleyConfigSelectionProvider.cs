/*
 * Shows a combobox dialog listing the configurations of an already loaded hip/valley repository,
 * with the repository default preselected. When the user confirms, it returns a
 * RafterInsertionConfig pairing the configuration that matches the chosen GUID with the mark
 * configuration for the repository's frame layer. Cancelling or closing the dialog returns null.
 * The repository passed in must not be null, because it is used without a check. Exceptions are
 * not caught here and reach the caller.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using System.Linq;
using System.Windows;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyConfigSelectionProvider : IProvider<RafterInsertionConfig>
    {
        private HipValleyConfigRepository _hipValleyConfigRepository;
        private string _formCaption;

        public HipValleyConfigSelectionProvider(
            string formCaption,
            HipValleyConfigRepository hipValleyConfigRepository)
        {
            _formCaption = formCaption;
            _hipValleyConfigRepository = hipValleyConfigRepository;
        }

        public RafterInsertionConfig Provide()
        {
            // Items and SelectedId both use GUIDs, so the selection can be mapped back to a
            // configuration after the dialog closes.
            var vm = new SelectItemVm
            {
                Items = _hipValleyConfigRepository.Configurations
                    .Select(x => new DisplayModel(x.Item.GUID, x.Item.ConfigurationName)).ToList(),
                SelectedId = _hipValleyConfigRepository.GetDefaultConfigItem().GUID,
            };

            var form = new SelectValueWithCombobox
            {
                Title = _formCaption,
                DataContext = vm,
                Width = 300,
            };

            var resDialog = form.ShowDialog();
            var shouldProceed = resDialog.HasValue && resDialog.Value;
            
            if (shouldProceed)
            {
                var config = _hipValleyConfigRepository.Configurations.FirstOrDefault(x => x.Item.GUID == vm.SelectedId)?.Item;
                
                // The mark configuration follows the repository's FrameLayerFilter, so a Siding
                // repository is paired with Siding marks.
                var hipValleyMark = HipValleyMarkRepository
                    .GetRepository()
                    .GetConfiguration(_hipValleyConfigRepository.FrameLayerFilter);
                
                return new RafterInsertionConfig
                {
                    Config = config,
                    MarkConfig = hipValleyMark
                };
            }

            return null;
        }
    }
    
}
