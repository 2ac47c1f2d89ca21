/*
 * Holds one framing join configuration in Definition, which is what gets XML-serialized, next to
 * UI-only state that is marked XmlIgnore. It also answers queries over the configuration's join
 * items. AssignConfigurationFromDatabase first replaces Definition with a converted configuration.
 * Only then does it attach the list-refresh callback and the event aggregator, so both land on the
 * new object. The other helpers read item counts, spacing and rotation, or build a one-item
 * connection from a single type.
 */
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.WPFStyles.Base;
using Prism.Events;
using System.Linq;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    public class CustomConnectionBase : BindableBase
    {
        private CustomConnectionBaseBase _definition = new CustomConnectionBaseBase();
        private CustomConnectionBaseUiData _uiData = new CustomConnectionBaseUiData();
        private ComboBoxRevitVM _comboBoxRevitVmDataContext = new ComboBoxRevitVM();
        private SymbolicOpeningPreviewManager _symbolicOpeningPreviewManager;

        public CustomConnectionBase()
        {
        }

        /// <summary>
        /// Public, mutable static field, used as the configuration name by
        /// CreateSingleItemCustomConnection.
        /// </summary>
        public static string EmptyConfigurationName = "Default Configuration";
        public CustomConnectionBaseBase Definition
        {
            get => _definition;
            set => SetProperty(ref _definition, value);
        }

        /// <summary>
        /// XmlIgnore keeps this and the next two properties out of XML serialization, so only
        /// Definition is written.
        /// </summary>
        [XmlIgnore]
        public CustomConnectionBaseUiData UiData
        {
            get => _uiData;
            set => SetProperty(ref _uiData, value);
        }

        [XmlIgnore]
        public ComboBoxRevitVM ComboBoxRevitVMDataContext
        {
            get => _comboBoxRevitVmDataContext;
            set => SetProperty(ref _comboBoxRevitVmDataContext, value);
        }

        [XmlIgnore]
        public SymbolicOpeningPreviewManager SymbolicOpeningPreviewManager
        {
            get => _symbolicOpeningPreviewManager;
            set => SetProperty(ref _symbolicOpeningPreviewManager, value);
        }

        public void AssignConfigurationFromDatabase(CustomConnectionBaseBase selectedConfig, IEventAggregator eventAggregator)
        {
            // The converter receives the selected configuration, the current Definition and this
            // connection; the result goes through the setter, which raises a change notification.
            Definition = CustomConnectionToConnectionWithTypesConverter.ConvertToWithTypes(selectedConfig, Definition, this);
            // Runs after the replacement so the callback and aggregator are set on the new
            // Definition; setting them earlier would leave them on the discarded object.
            Definition.RaiseConfigurationListChangedEvent = new WeakAction(() =>
            {
                UiData.OnPropertyChanged("AllAvailableConfigurations");
            }, false);
            Definition._eventAggregator = eventAggregator;
        }

        public void NullifyBeamCount()
        {
            try
            {
                // Zeroes Count on every item; any exception is swallowed, so items handled before
                // it stay zeroed.
                Definition.Items.ForEachExt(x => x.JoinItemDefinition.Count = 0);
            }
            catch
            {
            }
        }

        public double GetFirstItemSpacing()
        {
            // Only the first item is checked: for items [Count 0, Count 3 with Spacing 40] the
            // result is 0, not 40.
            CustomJoinItemWithType firstitem = Definition?.Items?.FirstOrDefault();
            if (firstitem?.JoinItemDefinition?.Count > 0)
            {
                return firstitem.JoinItemDefinition.Spacing;
            }
            return 0;
        }

        public bool IsLastItemRotate90()
        {
            // Zero-count items are skipped: for [Rotate90 true Count 2, Rotate90 false Count 0]
            // the answer is true.
            var lastitem = Definition?.Items?.LastOrDefault(x => x.JoinItemDefinition.Count > 0);
            if (lastitem?.JoinItemDefinition?.Rotate90 == true) return true;
            return false;
        }

        public static CustomConnectionBase CreateSingleItemCustomConnection(CommonTypeInfoBase type)
        {
            CustomConnectionBase connection = new CustomConnectionBase();
            connection.Definition.ConfigurationName = EmptyConfigurationName;
            // The type is wrapped twice, as two separate SerializedTypeByDepth instances from the
            // same type.
            connection.Definition.Items.Add(new CustomJoinItemWithType()
            {
                TypeDefinition = new SerializedTypeByDepth(type),
                JoinItemDefinition = new ItemInJoinVm()
                {
                    Count = 1,
                    Position = JoinItemPossition.Standart,
                    DepthByLayer = true,
                    TypeDefinition =  new SerializedTypeByDepth(type)
                }
            });
            return connection;
        }

        public bool HasDefinedBeams()
        {
            // A null Definition makes the lifted comparison false.
            return Definition?.GetTotalBeamCount() > 0;
        }
    }
}
