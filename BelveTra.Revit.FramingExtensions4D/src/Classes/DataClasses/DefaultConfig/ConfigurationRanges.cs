/*
 * Maintains an editable, XML-serialized list of from/to range items, each of which offers a list
 * of configuration templates, and keeps the ranges running end to end. The New and Delete commands
 * call AddNewItem and RemoveItem. These work on a copy of the list, normalize it with
 * ProcessOffsetsCollection and then replace Ranges wholesale. The Ranges setter moves the
 * item-change subscription to the new collection and raises PropertyChanged, so bound views
 * refresh. Editing an item's To reruns the normalization through Refresh. Toggling an item's
 * IsLinkWithConfiguration passes that item to the link logic, built from ConfData and the opening,
 * bearing and join fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using System.ComponentModel;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Ac.Mui;
using Localization = Ac.Mui.Localization;

using BelveTra.CollectionExtensions;
using BelveTra.Common.UI;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions;

using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;

using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.LinkWithCusomJoinConfiguration;


using BelveTra.Revit.FramingExtensions4D.Forms;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public partial class ConfigurationRanges : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list, read through Ranges, which recreates it when null; replacements go through
        /// the Ranges setter so the item handler follows the live collection.
        /// </summary>
        private ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem> _ranges = new ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem>();

        [XmlIgnore]
        private PropertyChangedEventHandler _weakItemHandler;

        [XmlIgnore]
        public WallOpeningType OpeniningType = WallOpeningType.Window;

        [XmlIgnore]
        public BearingType BearingType = BearingType.NonBearing;

        [XmlIgnore]
        public Config.ConfigurationType CT = Config.ConfigurationType.Wood;

        private OpeningOpeningJoinType _openingToOpeningJoinType = OpeningOpeningJoinType.Invalid;

        [XmlIgnore]
        public FrameConfigurationData ConfData;


        [XmlIgnore]
        private System.Windows.Input.ICommand _delete;

        [XmlIgnore]
        private System.Windows.Input.ICommand _new;

        [XmlIgnore]
        public WeakAction<DefaultConfig.Config.ConfigurationType> RefreshhOpeningRangeConfigurations;
        [XmlIgnore]
        public WeakAction CloseParentFormAction;


        [XmlIgnore]
        public System.Windows.Input.ICommand Delete
        {
            get
            {
                if (_delete == null)
                {
                    // Created once and cached; enabled only while at least one range is selected
                    // and the light-version join lock is off.
                    _delete = new RelayCommandWithRS(param => this.RemoveItem(), param => IsAnySelected(null) && !IsLightVersionAndOpeningJoin(null));
                }
                return _delete;
            }
            set
            {
                _delete = value;
            }
        }

        [XmlIgnore]
        public System.Windows.Input.ICommand New
        {
            get
            {
                if (_new == null)
                {
                    // The command parameter is passed straight to AddNewItem, which expects an
                    // object array of document and bearing type.
                    _new = new RelayCommandWithRS(param => this.AddNewItem(param), param => !IsLightVersionAndOpeningJoin(null));
                }
                return _new;
            }
            set
            {
                _new = value;
            }
        }

        
        /// <summary>
        /// Any exception while scanning counts as no selection, so Delete stays disabled instead of
        /// failing in CanExecute.
        /// </summary>
        public bool IsAnySelected(object command)
        {
            try
            {
                if (_ranges.Any(x => x.IsSelected))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// True only when this list belongs to an opening-to-opening join and the LT version is
        /// running; both commands are then disabled.
        /// </summary>
        public bool IsLightVersionAndOpeningJoin(object param)
        {
            return OpeningToOpeningJoinType != OpeningOpeningJoinType.Invalid && GLOBAL_STATE.IsLTVersion();
        }

        /// <summary>
        /// Deletes selected ranges only when more than one range exists, so a lone range is never
        /// removed; if every range is selected, Ranges ends up empty. Survivors are renormalized to
        /// close the gap: removing 2-5 from 0-2, 2-5, 5-8 leaves 0-2, 2-8.
        /// </summary>
        public void RemoveItem()
        {
            try
            {
                if (_ranges != null && _ranges.Count > 1)
                {
                    List<CobnfigurationFromToItem> items = _ranges.ToList();
                    items.RemoveAll(x => x.IsSelected);

                    if (items.Count > 0)
                    {
                        ProcessOffsetsCollection(ref items);
                    }
                    
                    Ranges = new ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem>(items);
                }

            }
            catch { }

        }

        /// <summary>
        /// Invalid means the ranges belong to a single opening; any other value switches AddNewItem
        /// to join configurations and turns on the light-version lock.
        /// </summary>
        [XmlIgnore]
        public OpeningOpeningJoinType OpeningToOpeningJoinType
        {
            get { return _openingToOpeningJoinType; }
            set { _openingToOpeningJoinType = value; }
        }


        /// <summary>
        /// Appends one range that starts where the last one ends, or at 0 when the list is empty,
        /// then rebuilds Ranges. parameters must be an object array holding a Revit Document, which
        /// may be null so that metric is assumed, and a value whose text parses as a BearingType.
        /// Any failure, including a null ConfData when templates must be built, is swallowed and no
        /// range is added.
        /// </summary>
        public void AddNewItem(object parameters)
        {
            try
            {
                object[] parrs = parameters as Object[];


                Document doc = parrs[0] as Document;
                BearingType bearingType = (BearingType)Enum.Parse(typeof(BearingType), parrs[1].ToString());
               
                DisplayUnit displayUnit = DisplayUnit.METRIC;

                if (doc != null)
                {
                    displayUnit = doc.DisplayUnitSystem;
                }

                if (_ranges == null)
                    _ranges = new ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem>();

                List<CobnfigurationFromToItem> items = _ranges.ToList();

                CobnfigurationFromToItem itemNew = new CobnfigurationFromToItem();
                itemNew.From = items.Count == 0 ? 0 : items.Last().To;
                // Example: a last range of 0-2 and a step of 1 give a new range of 2-3; the step
                // setting is chosen by the document's display unit system.
                itemNew.To = itemNew.From + (displayUnit == DisplayUnit.IMPERIAL ? GLOBAL_SETTINGS.NewRangeStepM : GLOBAL_SETTINGS.NewRangeStepI);

                // Reuses the first range's template list so all ranges offer the same choices;
                // templates are built only when there is no first range or it has none.
                if (items.Count > 0)
                    if (items[0].AllTemplates != null)
                        itemNew.SetAllTemplates(items[0].AllTemplates);

                if (itemNew.AllTemplates == null)
                {
                    List<GuidAndName> validConfigs = new List<GuidAndName>();

                    // ConfData is rebuilt with this list's material, bearing, opening and join
                    // types so the repository queries below see the right context; it must already
                    // be non-null.
                    ConfData = new FrameConfigurationData(ConfData.ConfigurationGUID, ConfData.ConfigurationName, CT, bearingType, OpeniningType, OpeningToOpeningJoinType);

                    if (OpeningToOpeningJoinType == OpeningOpeningJoinType.Invalid)
                    {
                        List<FrameInfoOpeningConfig> configs = CobnfigurationFromToItem.GetAllDimensioningConfigsFull(
                            ConfData, StructuralMaterialType.Wood, new BeamTypesCahce(), null); // only GUID and name are read here: no stud block needed

                        // Only configurations for this list's opening type are offered.
                        configs.Where(x => x.OpeningType == OpeniningType).ToList().ForEach(x => validConfigs.Add(new GuidAndName(x.GUID, x.ConfigurationName)));

                    }
                    else
                    {
                        // For joined openings every join configuration is offered, without
                        // filtering by opening type.
                        List<JoinedOpeningConfig> configs = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetAllJoinConfigsFull(
                            ConfData, StructuralMaterialType.Wood, new BeamTypesCahce());

                        validConfigs = configs.Select(x => new GuidAndName(x.GUID, x.ConfigurationName)).ToList();
                    }

                    // A none entry is always offered, and the sort places it by its name like any
                    // other entry.
                    validConfigs.Add(CobnfigurationFromToItem.GetNoneConfig());

                    validConfigs = validConfigs.OrderBy(x => x.Name).ToList();
                    itemNew.SetAllTemplates(validConfigs);
                }

                items.Add(itemNew);
                // Assigning a new collection through the setter, rather than adding to the old
                // one, re-attaches the item handler and raises PropertyChanged for Ranges.
                Ranges = new ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem>(items);

            }
            catch { }
        }

        #region Ranges

        /// <summary>
        /// Attaches the item handler to the initial empty list; with USE_WEAK_EVENTS it goes
        /// through a weak wrapper whose removal lambda detaches it from _ranges.
        /// </summary>
        public ConfigurationRanges()
        {
            try
            {
                if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
                {
                    _weakItemHandler = EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(Ranges_ItemPropertyChanged, (h) => _ranges.ItemPropertyChanged -= h);
                    _ranges.ItemPropertyChanged += _weakItemHandler;
                }
                else
                    _ranges.ItemPropertyChanged += Ranges_ItemPropertyChanged;


            }
            catch { }

        }

        /// <summary>
        /// Seeds a single 0-2 range when the list is empty.
        /// </summary>
        public ConfigurationRanges(bool x) : this()
        {
            try
            {
                if (Ranges.Count == 0)
                    Ranges.Add(new CobnfigurationFromToItem(0, 2));
            }
            catch { }
        }

        /// <summary>
        /// Carries no XmlIgnore, so XmlSerializer treats it as the serialized range list.
        /// </summary>
        public ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem> Ranges
        {
            get
            {
                if (_ranges == null)
                {
                    _ranges = new ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem>();
                }
                return _ranges;
            }
            set
            {
                // Both the direct handler and the weak handler are removed, since either one may
                // have been attached depending on USE_WEAK_EVENTS; otherwise edits to the old
                // items would still trigger Refresh.
                if (_ranges != null)
                {
                    _ranges.ItemPropertyChanged -= Ranges_ItemPropertyChanged;
                    if (_weakItemHandler != null)
                        _ranges.ItemPropertyChanged -= _weakItemHandler;
                }
                _ranges = null;
                _ranges = value;
                
                // value must not be null, because the subscription below dereferences the new
                // collection.
                if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
                {
                    _weakItemHandler = EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(Ranges_ItemPropertyChanged, (h) => _ranges.ItemPropertyChanged -= h);
                    _ranges.ItemPropertyChanged += _weakItemHandler;
                }
                else
                    _ranges.ItemPropertyChanged += Ranges_ItemPropertyChanged;


                OnPropertyChanged("Ranges");
            }
        }

        /// <summary>
        /// Only To and IsLinkWithConfiguration changes act here. Because From is ignored, the From
        /// edits that Refresh makes while normalizing do not trigger another Refresh.
        /// </summary>
        void Ranges_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null && !String.IsNullOrWhiteSpace(e.PropertyName) &&
                e.PropertyName == "To")
            {
                Refresh();
            }

            if (e != null && !String.IsNullOrWhiteSpace(e.PropertyName) &&
               e.PropertyName == "IsLinkWithConfiguration")
            {
                CobnfigurationFromToItem cobnfigurationFromToItemSourse = sender as CobnfigurationFromToItem;

                if (cobnfigurationFromToItemSourse != null)
                {
                    // The link context combines ConfData's GUID, name and CT with this list's
                    // bearing, opening and join types, so ConfData must be set.
                    new CommonLinkWithConfigurationForOpening(new FrameConfigurationData(ConfData.ConfigurationGUID, ConfData.ConfigurationName, ConfData.CT, this.BearingType, OpeniningType, OpeningToOpeningJoinType)).LinkWithConfigurationChanged(cobnfigurationFromToItemSourse.IsLinkWithConfiguration, cobnfigurationFromToItemSourse);
                }
            }
        }

        /// <summary>
        /// Normalizes the current ranges and, when there are any, replaces Ranges with a new
        /// collection of the same items so bindings refresh; an empty list is left as it is.
        /// </summary>
        public void Refresh()
        {
            if (_ranges == null)
                _ranges = new ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem>();

            List<CobnfigurationFromToItem> items = _ranges.ToList();

            if (items.Count > 0)
            {
                ProcessOffsetsCollection(ref items);
                Ranges = new ObservableCollectionWithItemChangeEvent<CobnfigurationFromToItem>(items);
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        [XmlIgnore]
        public Visibility IsLinkWithConfigurationVisibility
        {
            get
            {
                // Shown only when GLOBAL_SETTINGS.EnableLinkToConfiguration is on; the setter
                // discards any value.
                if (GLOBAL_SETTINGS.EnableLinkToConfiguration)
                {
                    return Visibility.Visible;
                }
                else
                    return Visibility.Collapsed;

            }
            set { }
        }

        /// <summary>
        /// The first range is never changed: normalization starts at the second range, with the
        /// first range's To as the expected start. Lists of zero or one range are left untouched.
        /// </summary>
        private void ProcessOffsetsCollection(ref List<CobnfigurationFromToItem> interferencesTmp)
        {
            if (interferencesTmp.Count > 1)
            {
                ProcessOffsetsToFromRanges(ref interferencesTmp, interferencesTmp[0].To, 1);
            }
        }

        /// <summary>
        /// Walks the list recursively so that each range starts at nextFrom, the To of the last
        /// kept range, with index being the position checked. A range starting after nextFrom is
        /// pulled back to close the gap; one ending at or before nextFrom is removed; one starting
        /// before nextFrom is trimmed to start there. Doubles are compared with IsDoublesEqual
        /// tolerance. Example: 0-2, 3-5, 4-4.5, 4.5-6 becomes 0-2, 2-5, 5-6.
        /// </summary>
        private void ProcessOffsetsToFromRanges(ref List<CobnfigurationFromToItem> interferencesTmp, double nextFrom, int index)
        {
            int countRanges = interferencesTmp.Count;
            int prevToIndex = countRanges - 1;

            #region doubles are not equal
            if (!interferencesTmp[index].From.IsDoublesEqual(nextFrom))
            {
                // Gap case: a range that is not the last is accepted at once and its To becomes
                // the next start. The last range stays at index and is accepted by the equal
                // branch on the next call.
                if (interferencesTmp[index].From > nextFrom)
                {
                    interferencesTmp[index].From = nextFrom;
                    if (prevToIndex > index)
                    {
                        nextFrom = interferencesTmp[index].To;
                        index = index + 1;
                    }
                }
                else if (interferencesTmp[index].To < nextFrom ||
                    interferencesTmp[index].To.IsDoublesEqual(nextFrom))
                {
                    // The range lies wholly before nextFrom; removing it shifts the next range
                    // into index, so index is not advanced.
                    interferencesTmp.RemoveAt(index);
                }

                else if (interferencesTmp[index].From < nextFrom &&
                    interferencesTmp[index].To > nextFrom)
                {
                    // Overlap case: the range is trimmed without advancing, so the next call
                    // reaches the equal branch, which accepts it.
                    interferencesTmp[index].From = nextFrom;
                }
                else
                    index = index + 1;
            }
            #endregion

            #region doubles are equal
            else
            {
                // A range whose start matches but whose To is not past nextFrom has zero or
                // negative length and is dropped.
                if (interferencesTmp[index].From.IsDoublesEqual(nextFrom) &&
                    (interferencesTmp[index].To < nextFrom ||
                    interferencesTmp[index].To.IsDoublesEqual(nextFrom)))
                {
                    interferencesTmp.RemoveAt(index);
                }
                else
                {
                    nextFrom = interferencesTmp[index].To;
                    index = index + 1;
                }

            }
            
            #endregion

            // Recursion ends once index passes the last range, because each call removes a range,
            // advances index, or adjusts a range that the next call then accepts.
            if (index < interferencesTmp.Count)
            {
                ProcessOffsetsToFromRanges(ref interferencesTmp, nextFrom, index);
            }
        }

    }
}
