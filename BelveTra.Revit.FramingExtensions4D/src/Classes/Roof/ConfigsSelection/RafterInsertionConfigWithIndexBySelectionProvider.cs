/*
 * Asks the user to pick a hip/valley configuration and an index in a modal dialog, then turns the
 * choice into a RafterInsertionConfig. The configuration repository comes from the constructor. If
 * that was null, it is loaded for the Frame layer on the first Provide call and kept in the field.
 * The dialog's view model lists every repository configuration by GUID and name, preselects the
 * default item and starts the index at 1. Provide returns null when the dialog is not confirmed,
 * when no configuration matches the selected id, or when any step throws.
 */
using BelveTra.Common.Model;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Ac.Mui;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection
{
    public class RafterInsertionConfigWithIndexBySelectionProvider : IProvider<RafterInsertionConfig>
    {
        private DocumentContainer _docH;
        private string _caption;
        private HipValleyConfigRepository _hipValleyConfigRepository;


        public RafterInsertionConfigWithIndexBySelectionProvider(
            DocumentContainer docH,
            string caption,
            HipValleyConfigRepository hipValleyConfigRepository) 
        {
            _docH = docH;
            _caption = caption;
            _hipValleyConfigRepository = hipValleyConfigRepository;
        }


        public RafterInsertionConfig Provide()
        {
            try
            {
                if (_hipValleyConfigRepository == null)
                {
                    // Loaded lazily and stored, so later calls reuse this repository instead of
                    // loading it again.
                    _hipValleyConfigRepository = HipValleyConfigRepository.GetRepository(
                        _docH.Doc,
                        FrameLayerType.Frame);
                }

                SelectItemWithIndexVm vm = new SelectItemWithIndexVm()
                {
                        Index = 1,
                        IndexLabel = Localization.GetString("labelSleeperNumber"),
                        Items = new SelectItemVm()
                        {
                            Items = _hipValleyConfigRepository.Configurations.Select(x => new DisplayModel(x.Item.GUID, x.Item.ConfigurationName)).ToList(),
                            SelectedId = _hipValleyConfigRepository.GetDefaultConfigItem().GUID,
                        }
                };


                SelectValueWithComboboxAndIndex f = new SelectValueWithComboboxAndIndex()
                {
                        Title = _caption,
                        DataContext = vm,
                        Width = 300,
                };

                if (f.ShowDialog() == true)
                {
                    // Matches the view model's selected id against configuration GUIDs. A stale or
                    // missing id gives null and falls through to the null return.
                    var hipValleyConfiguration = _hipValleyConfigRepository.Configurations.FirstOrDefault(x => x.Item.GUID == vm.SelectedId)?.Item;
                    if (hipValleyConfiguration != null)
                    {
                        // The mark configuration is always the Frame-layer one from the mark
                        // repository, whichever hip/valley configuration was chosen.
                        return new RafterInsertionConfig()
                        {
                            Index = vm.Index,
                            Config = hipValleyConfiguration,

                            MarkConfig = HipValleyMarkRepository.GetRepository()
                                .GetConfiguration(FrameLayerType.Frame),

                        };
                    }
                }
            } catch { }

            return null;
        }
    }
}
