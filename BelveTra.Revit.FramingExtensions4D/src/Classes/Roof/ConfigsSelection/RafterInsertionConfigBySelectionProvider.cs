/*
 * Lets the user pick a hip/valley configuration in a modal combobox dialog and turns the choice
 * into a RafterInsertionConfig. Provide loads the Frame-layer repository itself when none was
 * passed in, lists each configuration by GUID and name with the repository default preselected,
 * and looks the chosen GUID up again after the dialog closes. The result pairs that configuration
 * with the Frame-layer mark configuration. Cancelling, an unmatched GUID or any exception inside
 * Provide all yield null.
 */
using System;
using System.Linq;
using System.Windows;
using BelveTra.Common.Model;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection
{
    public class RafterInsertionConfigBySelectionProvider : IProvider<RafterInsertionConfig>
    {
        private readonly DocumentContainer _docH;
        private readonly string _caption;
        private HipValleyConfigRepository _hipValleyConfigRepository;

        public RafterInsertionConfigBySelectionProvider(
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
                // The repository is created here on first use and kept in the field, so later
                // calls reuse the same loaded configurations.
                if (_hipValleyConfigRepository == null)
                    _hipValleyConfigRepository =
                        HipValleyConfigRepository.GetRepository(_docH.Doc, Frame.Layers.FrameLayerType.Frame);

                // The dialog binds by GUID: Items carries GUID/name pairs, and SelectedId comes
                // back as the chosen GUID.
                var vm = new SelectItemVm
                {
                    Items = _hipValleyConfigRepository.Configurations
                        .Select(x => new DisplayModel(x.Item.GUID, x.Item.ConfigurationName)).ToList(),
                    SelectedId = _hipValleyConfigRepository.GetDefaultConfigItem().GUID,
                };
                
                var form = new SelectValueWithCombobox
                {
                    Title = _caption,
                    DataContext = vm,
                    Width = 300,
                };

                // ShowDialog returns bool?, so a null or false result (closed or cancelled) both
                // stop here and fall through to return null.
                var resDialog = form.ShowDialog();
                var shouldProceed = resDialog.HasValue && resDialog.Value;
                
                if (shouldProceed)
                {
                    // The GUID chosen in the dialog is resolved back to the full configuration
                    // object.
                    var config = _hipValleyConfigRepository.Configurations.FirstOrDefault(x => x.Item.GUID == vm.SelectedId)?.Item; 

                    if (config != null)
                        return new RafterInsertionConfig
                        {
                            Config = config,
                            MarkConfig = HipValleyMarkRepository
                                .GetRepository()
                                .GetConfiguration(Frame.Layers.FrameLayerType.Frame)
                        };
                }
            }
            catch { }

            return null;
        }
    }

    /// <summary>
    /// Result handed to rafter insertion: the chosen hip/valley configuration plus its mark
    /// configuration.
    /// </summary>
    public class RafterInsertionConfig
    {
        public int Index { get; set; }
        public HipValleyConfigVm Config { get; set; }
        public HipValleyMarkConfiguration MarkConfig { get; set; }
    }
}
