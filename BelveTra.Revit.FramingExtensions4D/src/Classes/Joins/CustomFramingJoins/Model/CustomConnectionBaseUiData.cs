/*
 * Holds the state the custom joint configuration editor binds to: which joint it is, the
 * configurations and type entries offered for choosing, and the view model drawn as its preview.
 * Each property is set through SetProperty, so bound controls can be told of a new value.
 */
using System.Collections.Generic;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// What the configuration editor shows for a custom joint: its identity, the stored
    /// configurations and beam types to pick from, and the preview of its items.
    /// </summary>
    public class CustomConnectionBaseUiData : BindableBase
    {
        private CustomJoinTypeIdentity _identity;
        private CustomJoinVm _previewData;
        /// <summary>
        /// Both lists start empty rather than null, so bindings have a collection to show before
        /// any data is loaded.
        /// </summary>
        private ObservableCollectionEx<CustomConnectionBaseBase> _allAvailableConfigurations = new ObservableCollectionEx<CustomConnectionBaseBase>();
        private List<KeyValue> _allAvailableTypes = new List<KeyValue>();

        public CustomConnectionBaseUiData()
        {
        }

        public CustomJoinTypeIdentity Identity
        {
            get => _identity;
            set => SetProperty(ref _identity, value);
        }

        public CustomJoinVm PreviewData
        {
            get => _previewData;
            set => SetProperty(ref _previewData, value);
        }

        public ObservableCollectionEx<CustomConnectionBaseBase> AllAvailableConfigurations
        {
            get => _allAvailableConfigurations;
            set => SetProperty(ref _allAvailableConfigurations, value);
        }

        /// <summary>
        /// A plain List: adding or removing entries raises no notification; only assigning a new
        /// list goes through SetProperty.
        /// </summary>
        public List<KeyValue> AllAvailableTypes
        {
            get => _allAvailableTypes;
            set => SetProperty(ref _allAvailableTypes, value);
        }
    }
}
