/*
 * Holds the two filter flags of the smart details tree and publishes the whole model through a
 * Prism event aggregator whenever either flag is set, so subscribers can refilter. The aggregator
 * is supplied after construction through SetEventAgregator. Until then the setters only store the
 * value.
 */
using BelveTra.Revit.WPFStyles.Base;
using Prism.Commands;
using Prism.Events;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Controls;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    public class FilterSmartDetailsTreeViewModel : BindableBase
    {
        private bool _hideLineBased;
        private bool _showOnlyNodesWithInsertDetails;
        private IEventAggregator _eventAggregator;

        public bool HideLineBased
        {
            get => _hideLineBased;
            set
            {
                SetProperty(ref _hideLineBased, value);
                // Publishes on every assignment, including one that leaves the value unchanged.
                AnyPropertyChanged();
            }
        }

        public bool ShowOnlyNodesWithInsertDetails
        {
            get => _showOnlyNodesWithInsertDetails;
            set
            {
                SetProperty(ref _showOnlyNodesWithInsertDetails, value);
                AnyPropertyChanged();
            }
        }      

        /// <summary>
        /// Not persisted because it is derived from the global tool type: the option is collapsed
        /// when that type IsMepHanges and visible otherwise.
        /// </summary>
        [XmlIgnore]
        public Visibility HideLineBasedVisibility
        {
            get
            {
                if (SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges()) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }


        public void SetEventAgregator(IEventAggregator eventAggregator)
        {
            this._eventAggregator = eventAggregator;
        }

        private void AnyPropertyChanged()
        {
            // The null-conditional call skips publishing until an aggregator has been supplied,
            // for example while XML deserialization assigns the flags.
            _eventAggregator?.GetEvent<FilterSmartDetailsTreeViewModelChangedEvent>().Publish(this);
        }
    }
}
