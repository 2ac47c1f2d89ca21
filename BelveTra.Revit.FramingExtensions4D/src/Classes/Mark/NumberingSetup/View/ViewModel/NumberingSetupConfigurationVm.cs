/*
 * Builds the numbering setup view model around one NumberingSetupConfiguration. It wraps the
 * model's four sort-mark groups (structural framing, structural connections, the tool's frame host
 * category and parts), the sort-and-numbering modes and the sort mark link. Whenever the sort mark
 * configuration path changes, it rebuilds each group's combobox list from the configurations found
 * for that group's Revit category. It then publishes a some-found or none-found event.
 * SortMarkLinkVm raises the path-changed event and listens for the found events, so the two view
 * models interact only through the shared event aggregator.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.Model;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Prism.Events;
using Ac.Mui;
using NumberingSetupConfiguration = BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering.NumberingSetupConfiguration;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel
{
    public class NumberingSetupConfigurationVm
    {
        private NumberingSetupConfiguration _model;
        /// <summary>
        /// Used only to resolve Revit categories when the combobox lists are rebuilt.
        /// </summary>
        private readonly Document _doc;
        private IEventAggregator _eventAggregator;
        public NumberingSetupConfiguration Model
        {
            get => _model;
            set => _model = value;
        }

        #region sort elements by Sort mark

        #region framing

        public SortElementsBySortMarkConfigurationVm SortStrFamings { get; set; }

        #endregion framing

        #region connections

        public SortElementsBySortMarkConfigurationVm SortStrConnections { get; set; }

        #endregion connections

        #region FrameHost

        public SortElementsBySortMarkConfigurationVm SortFrameHosts { get; set; }

        #endregion FrameHost

        #region PartsVM

        public SortElementsBySortMarkConfigurationVm SortParts { get; set; }

        #endregion PartsVM

        #endregion sort elements by Sort mark

        #region sort and Numbering: mode

        public SortAndNumberingConfigurationVm SortAndNumbering { get; set; }

        #endregion sort and Numbering: mode

        #region sort mark: Choose Sort mark config file

        public SortMarkLinkVm LinkToSortMark { get; set; }

        #endregion sort mark: Choose Sort mark config file

        public NumberingSetupConfigurationVm(NumberingSetupConfiguration model, Document doc, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            _doc = doc;
            _model = model;

            #region Sync Sort mark

            SortStrFamings = new SortElementsBySortMarkConfigurationVm(_model.SortStrFamings);
            SortStrConnections = new SortElementsBySortMarkConfigurationVm(_model.SortStrConnections);
            SortFrameHosts = new SortElementsBySortMarkConfigurationVm(_model.SortFrameHosts);
            SortParts = new SortElementsBySortMarkConfigurationVm(_model.SortParts);
            // Parts use the same view model type as the other groups, so only the caption changes
            // here; the other three keep the default frame host caption set in
            // SortElementsBySortMarkConfigurationVm.
            SortParts.GroupBoxHeaderDisplayName = FramingLocalizationUtils.GetString("globalCaptionFrameHostPartsSortMark", "");
	
            SortAndNumbering = new SortAndNumberingConfigurationVm(_model.SortAndNumbering);

            // The link view model subscribes to the found and none-found events in its
            // constructor, so it must exist before the first refill below publishes one of them.
            LinkToSortMark = new SortMarkLinkVm(_model.LinkToSortMark, eventAggregator);

            // Fills all four lists once for the current path, since the subscription below only
            // reacts to later changes.
            SortMarkConfigurationsPathChanged();

            // Unsubscribing first means this instance holds at most one subscription to the
            // path-changed event.
            _eventAggregator.GetEvent<SortMarkConfigurationsPathChangedEvent>().Unsubscribe(SortMarkConfigurationsPathChanged);
            _eventAggregator.GetEvent<SortMarkConfigurationsPathChangedEvent>().Subscribe(SortMarkConfigurationsPathChanged);

            #endregion Sync Sort mark
        }

        /// <summary>
        /// Runs on every SortMarkConfigurationsPathChangedEvent, for example when SortMarkLinkVm
        /// changes the location type or the linked path.
        /// </summary>
        public void SortMarkConfigurationsPathChanged()
        {
            FillComboboxSource(SortStrFamings, BuiltInCategory.OST_StructuralFraming, _doc);
            FillComboboxSource(SortStrConnections, BuiltInCategory.OST_StructConnections, _doc);
            // The frame host list uses the category that GLOBAL_STATE reports for the current
            // tool, not a fixed category.
            FillComboboxSource(SortFrameHosts, GLOBAL_STATE.GetBuiltinCategoryOfTool(), _doc);
            FillComboboxSource(SortParts, BuiltInCategory.OST_Parts, _doc);

            // Every list starts with the None entry, so a count of one or less means no real
            // configuration was found for that category. For example, framing with two
            // configurations gives a count of three, and the some-found event is published.
            if(    SortStrFamings.ComboboxSource.Count <= 1
                && SortStrConnections.ComboboxSource.Count <= 1
                && SortFrameHosts.ComboboxSource.Count <= 1
                && SortParts.ComboboxSource.Count <= 1)
            {
                _eventAggregator.GetEvent<SortMarkConfigurationsNoneConfigurationsFoundEvent>().Publish();
            }
            else
            {
                _eventAggregator.GetEvent<SortMarkConfigurationsSomeConfigurationsFoundEvent>().Publish();
            }
        }

        /// <summary>
        /// Replaces one group's list, then runs the existing selections through the Id setter again
        /// so they are checked against the new list.
        /// </summary>
        private void FillComboboxSource(SortElementsBySortMarkConfigurationVm groupOfSortMarkConfigs, BuiltInCategory bic, Document doc)
        {
            // Setting null first raises a separate change notification, so bindings let go of the
            // old list before the new one is assigned.
            groupOfSortMarkConfigs.ComboboxSource = null;
            groupOfSortMarkConfigs.ComboboxSource = GetSortMarkConfigurationsForCategory(doc, bic);

            if (groupOfSortMarkConfigs.Items.Any())
            {
                // Reassigning each Id to its own value goes through the Id setter. Where that
                // raises PropertyChanged, the group re-checks read-only state and refreshes names
                // from the new list.
                groupOfSortMarkConfigs.Items.ForEach(x => x.Item.Id = x.Item.Id);
            }
        }

        /// <summary>
        /// Returns the selectable configurations for one category, sorted by name and always headed
        /// by a None entry with Id "-1". For example, configurations named B and A give None, A, B.
        /// </summary>
        private ObservableCollection<DisplayModel> GetSortMarkConfigurationsForCategory(Document doc, BuiltInCategory bic)
        {
            var cboxSource =  new ObservableCollection<DisplayModel>();

            // Any exception while reading is swallowed and leaves the list empty, so the result is
            // then just the None entry.
            try
            {
                // Reads the configurations for the given category from the path the link model
                // currently resolves to.
                var smConfig = new SMConfigRepository(_model.LinkToSortMark.GetPath(), Category.GetCategory(doc, bic));
                // Entries with GUID "-1" are dropped, so the None entry inserted below is the only
                // one with that Id.
                cboxSource = new ObservableCollection<DisplayModel>(smConfig.Configurations
                    .Select(x => new DisplayModel(x.Item.ConfigurationGUID, x.Item.ConfigurationName))
                    .Where(x => x.Id != "-1")
                    .OrderBy(x => x.Name)
                    .ToList());

            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
#pragma warning restore CA1031 // Do not catch general exception types
            {
            }

            // Inserted after sorting, so None stays first whatever the configuration names are.
            cboxSource.Insert(0,new DisplayModel("-1", Localization.GetString("cNone")));

            return cboxSource;
        }
    }
}
