/*
 * Windows Forms dialog, built in code, that lists sort-mark configurations in a combo box and the
 * chosen configuration's element filters in a list box. It only raises events: picking an entry
 * raises ConfigurationChanged and each management button raises its own event, and the handler is
 * expected to fill the dialog back through LoadConfigurations, SetConfiguration and
 * LoadConfiguration. Combo items are DeserializedObjectFromFile<SMConfig> objects shown by their
 * configuration name. The static FillAvailableFiltersCollection turns the non-calculated
 * parameters into filter definitions that read each parameter from an element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Common;
using BelveTra.Revit.Extentions.Common.ConfigurationFiles;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Forms
{
    /// <summary>
    /// The sort-mark dialog: the configurations of a category, the elements filter of the chosen one and
    /// the buttons that ask its presenter (SMMultiConfigPresenter) to keep them, and OK, which sorts with
    /// the chosen one (SortMarkFunctions.Sort). Only what the presenter and the numbering call is written here.
    /// </summary>
    public partial class FormSortMark : Form, IConfigurationView<DeserializedObjectFromFile<SMConfig>>
    {
        /// <summary>
        /// Raised on every change of the combo selection, including one made by SetConfiguration.
        /// </summary>
        public event EventHandler ConfigurationChanged;
        public event Action<string> ReloadConfigurations;
        public event EventHandler NewConfiguration;
        public event EventHandler SaveConfiguration;
        public event EventHandler DeleteConfiguration;
        public event EventHandler RenameConfiguration;
        public event EventHandler SetDefaultConfiguration;

        /// <summary>
        /// Both controls exist before the constructor body runs, which lets the Format and
        /// SelectedIndexChanged handlers be attached there.
        /// </summary>
        private readonly ComboBox cbConfigurations = new ComboBox { Name = "cbConfigurations", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ListBox lbFilters = new ListBox { Name = "lbFilters", Dock = DockStyle.Fill };

        public FormSortMark()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            // Each button gets a Func that reads the event field when clicked, so handlers
            // subscribed after construction are still reached; capturing the event's value here
            // would capture null.
            foreach (var (name, click) in new (string, Func<EventHandler>)[] {
                ("buttonNew", () => NewConfiguration), ("buttonSave", () => SaveConfiguration), ("buttonDelete", () => DeleteConfiguration),
                ("buttonRename", () => RenameConfiguration), ("buttonSetDefault", () => SetDefaultConfiguration) })
            {
                var button = new Button { Name = name, Text = Ac.Mui.Localization.GetString(name, name) };
                // With no subscriber the click does nothing, because of ?.Invoke.
                button.Click += (s, e) => click()?.Invoke(this, e);
                buttons.Controls.Add(button);
            }
            // OK sorts with the chosen configuration; closing the dialog sorts nothing.
            var buttonOK = new Button { Name = "buttonOK", Text = Ac.Mui.Localization.GetString("buttonOK", "OK"), DialogResult = DialogResult.OK };
            buttons.Controls.Add(buttonOK);
            // Enter presses OK, and its DialogResult closes a modal dialog with OK.
            AcceptButton = buttonOK;
            Text = Ac.Mui.Localization.GetString("FormSortMark_TabPageSortMark");
            // The cast assumes every combo item is a DeserializedObjectFromFile<SMConfig>; the
            // combo shows Item.ConfigurationName.
            cbConfigurations.Format += (s, e) => e.Value = ((DeserializedObjectFromFile<SMConfig>)e.ListItem).Item.ConfigurationName;
            cbConfigurations.SelectedIndexChanged += (s, e) => ConfigurationChanged?.Invoke(this, e);
            // Docking is laid out in reverse order of adding, so the bottom buttons and top combo
            // take their space first and the list box, added first, fills what is left.
            Controls.AddRange(new Control[] { lbFilters, cbConfigurations, buttons });
        }

        /// <summary>
        /// Null when nothing is chosen.
        /// </summary>
        public DeserializedObjectFromFile<SMConfig> SelectedConfiguration => cbConfigurations.SelectedItem as DeserializedObjectFromFile<SMConfig>;

        public void LoadConfigurations(IEnumerable<DeserializedObjectFromFile<SMConfig>> configurations)
        {
            // Clearing first means repeated loads replace the entries instead of appending them.
            cbConfigurations.Items.Clear();
            cbConfigurations.Items.AddRange(configurations.Cast<object>().ToArray());
        }

        /// <summary>Chooses the configuration, or the one read from the same file.</summary>
        public void SetConfiguration(DeserializedObjectFromFile<SMConfig> configuration)
        {
            // A configuration re-read from the same file still matches by FullName; a null
            // argument, or no match at all, clears the selection, and items without
            // FileInformation compare equal to a null argument's missing name.
            cbConfigurations.SelectedItem = cbConfigurations.Items.Cast<DeserializedObjectFromFile<SMConfig>>()
                .FirstOrDefault(x => x == configuration || x.FileInformation?.FullName == configuration?.FileInformation?.FullName);
        }

        public void LoadConfiguration(DeserializedObjectFromFile<SMConfig> configuration)
        {
            lbFilters.Items.Clear();
            // A null configuration or one without an ElementsFilter leaves the list empty.
            if (configuration?.Item.ElementsFilter != null)
                lbFilters.Items.AddRange(configuration.Item.ElementsFilter.Cast<object>().ToArray());
        }

        /// <summary>The elements filter rows the dialog shows.</summary>
        public List<SMFilter> GetCurrentFilterConfigFromUI() => lbFilters.Items.Cast<SMFilter>().ToList();

        /// <summary>
        /// One filter per parameter read from the elements (calculated ones are left out), found by the
        /// parameter's guid and reading the parameter from the element it comes from.
        /// </summary>
        public static List<IFilterBy<Element, Parameter, object>> FillAvailableFiltersCollection(SMParameters parameters, Document doc)
        {
            // The empty filter goes first, so the list always has at least one entry even when no
            // parameter qualifies.
            var filters = new List<IFilterBy<Element, Parameter, object>> { new EmptyFilterBy<Element, Parameter>() };
            // Calculated parameters are skipped because the filters read a Revit Parameter from
            // the element.
            foreach (var param in parameters.Where(x => x.Type != SMParameter.ParameterType.Calculated))
            {
                var parameterProvider = new SMParameterProvider(param);
                IValueGeterAndSetter<Element, Parameter, object> valueProvider;
                List<ICriteriaComparer<Element, Parameter, object>> criterias;
                switch (param.StorageType)
                {
                    case SMParameter.ParameterStorageType.Double:
                        valueProvider = new DoubleByParamValueProvider { ParameterProvider = parameterProvider };
                        criterias = CriteriaProvider<Element, Parameter>.GetAllDoubleCriteriaComparers();
                        break;
                    case SMParameter.ParameterStorageType.Integer:
                        valueProvider = new IntegerByParamValueProvider { ParameterProvider = parameterProvider };
                        // Integer parameters share the double criteria list, so they get the same
                        // numeric comparisons as Double ones.
                        criterias = CriteriaProvider<Element, Parameter>.GetAllDoubleCriteriaComparers();
                        break;
                    default:
                        valueProvider = new StringAsValueProviders(parameterProvider);
                        criterias = CriteriaProvider<Element, Parameter>.GetAllStringCriteriaComparers();
                        break;
                }
                filters.Add(new ElementFilterBy<Element, Parameter>
                {
                    Name = param.DisplayName,
                    Guid = param.FullGuid,
                    ValueProvider = valueProvider,
                    Criterias = criterias,
                });
            }
            return filters;
        }

        /// <summary>
        /// Supplies the Revit parameter for one SMParameter, with the shared flag set for
        /// InstanceShared and TypeShared sources.
        /// </summary>
        private class SMParameterProvider : IValueProvider<Element, Parameter>
        {
            private readonly SMParameter _param;

            public SMParameterProvider(SMParameter param)
            {
                _param = param;
            }

            public Parameter Provide(Element item)
            {
                bool shared = _param.Source == SMParameter.ParameterSource.InstanceShared || _param.Source == SMParameter.ParameterSource.TypeShared;
                return _param[item, true, shared, shared];
            }
        }
    }
}
