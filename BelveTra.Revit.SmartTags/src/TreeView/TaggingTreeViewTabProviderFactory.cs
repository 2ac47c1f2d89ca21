/*
 * Builds the tab view models for the tagging tree. Each rule gets a top-level tab titled with a
 * localized caption and its 1-based position. That tab's data is a NestedTreeViewTabModel holding
 * a common-settings tab followed by one tab per TaggingDetails. While building the inner tabs, a
 * fallback category is resolved for the filter parameter lookup, filters stored only by id are
 * re-matched and initialized, and Filter1–3 are bound to the available parameters. The nested
 * model computes a header colour from its details and notifies only when TaggingSettingChanged is
 * called.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Ac.Mui;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.TreeViewFactories;
using BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BelveTra.Revit.SmartTags.TreeView
{
    public class TaggingTreeViewTabProviderFactory
    {
        public IEnumerable<TaggingTreeViewTabViewModel> CreateTabProviders(IEnumerable<TaggingRule> rules)
        {
            var tabProviders = new List<TaggingTreeViewTabViewModel>();

            // The counter is only for captions. The third rule gets the caption followed by " 3".
            var i = 0;
            foreach (var rule in rules)
            {
                var innerTabs = CreateNonNestedRuleTabProviders(rule);

                var name = Localization.GetString("glCaptionTag") + " " + (i + 1);

                var nodeVM = new TaggingTreeViewTabViewModel(innerTabs, name)
                {
                    TAG = "DimensionsTabsInTab",
                    Rule = rule
                };

                tabProviders.Add(nodeVM);
                i++;
            }

            return tabProviders;
        }

        private NestedTreeViewTabModel CreateNonNestedRuleTabProviders(TaggingRule rule)
        {
            int category = rule.Category;
            // By De Morgan, the condition holds when Category is -1 and GroupId is
            // FaceBasedDetails, PointBasedDetails or PointBased, which maps the category to
            // structural connections. The next two branches map -1 with PointAndHosted to
            // structural columns and -1 with LinesAndCurvesBased to structural framing. Any other
            // case keeps the category as it is.
            if (!(category != -1 || rule.GroupId != (int)ElementGroupType.FaceBasedDetails && rule.GroupId != (int)ElementGroupType.PointBasedDetails && rule.GroupId != (int)ElementGroupType.PointBased)) category = (int) BuiltInCategory.OST_StructConnections;
            else if (!(category != -1 || rule.GroupId != (int)ElementGroupType.PointAndHosted)) category = (int)BuiltInCategory.OST_StructuralColumns;
            else if (!(category != -1 || rule.GroupId != (int)ElementGroupType.LinesAndCurvesBased)) category = (int)BuiltInCategory.OST_StructuralFraming;

            // FaceBasedDetails rules look up parameters by rule, and that lookup also overwrites
            // category through the out argument. The overwritten category is the one InitFilters
            // receives below.
            var availableFilterParameters = rule.GroupId == (int)ElementGroupType.FaceBasedDetails ?
                SmartTagsConfigManager.TaggingAvailableFilterParametersProviderByRule(rule, out category) :
                SmartTagsConfigManager.TaggingAvailableFilterParametersProviderByCategory(category);

            var innerTabs = new NestedTreeViewTabModel();

            // When no parameters are available, the filters are neither re-matched nor
            // initialized.
            if (availableFilterParameters != null)
            {
                // if the list of filter is empty, set ids (recover compability)
                // ids saved in filter are used to get actual filter (parameters) for RevitAPI
                if (rule.CommonSettings.Filter1 is null)
                {
                    // Each stored filter whose id matches no available parameter is re-matched by
                    // suffix.
                    foreach (var fi in rule.CommonSettings.Filters.Filters)
                    {
                        if (!availableFilterParameters.Any(x => x.Guid == fi.FilterByGuid))
                        {
                            // The suffix starts at the last "Type" when the id contains it, and at
                            // the last "Instance" otherwise. For example, a stored
                            // "Old.Type.Width" yields "Type.Width", which matches an available
                            // "New.Type.Width".
                            string by = "Instance";
                            if (fi.FilterByGuid.Contains("Type")) by = "Type";
                            var indexOfBy = fi.FilterByGuid.LastIndexOf(by);
                            // If neither marker occurs, the stored id is left unchanged.
                            if (indexOfBy != -1)
                            {
                                string valAfterType = fi.FilterByGuid.Substring(indexOfBy);
                                var matchingFilter = availableFilterParameters.FirstOrDefault(x => x.Guid.EndsWith(valAfterType));
                                if (matchingFilter != null)
                                {
                                    fi.FilterByGuid = matchingFilter.Guid;
                                }
                            };
                        }
                    }
                    // Runs only on the path where Filter1 was null, using the category resolved
                    // above.
                    rule.CommonSettings.InitFilters(category);
                }

                // All three filters are bound to the same parameter list.
                rule.CommonSettings.Filter1.Init(availableFilterParameters);
                rule.CommonSettings.Filter2.Init(availableFilterParameters);
                rule.CommonSettings.Filter3.Init(availableFilterParameters);
            }

            // The common-settings tab is always first in the nested list, ahead of the detail
            // tabs.
            var nodePropertyVM = new TaggingTreeViewTabViewModel(rule.CommonSettings, Localization.GetString("globalCaptionCommonSettings"))
            {
                TAG = "TaggingRuleCommonSettings"
            };

            innerTabs.Add(nodePropertyVM);

            foreach(var detail in rule.TaggingDetails)
            {
                var nodeVM = new TaggingTreeViewTabViewModel(detail, TreeViewTabProviderFactory.GetName(rule, detail.ViewType))
				{
                    TAG = "TaggingRuleDetailsView"
                };
                // Each detail takes the caption of its tab as its name.
                detail.Name = nodeVM.DisplayName;

                innerTabs.Add(nodeVM);
            }

            return innerTabs;
        }

        /// <summary>
        /// A plain List, so adding or removing tabs raises no collection notifications. Only the
        /// header colour property notifies.
        /// </summary>
        public class NestedTreeViewTabModel : List<TaggingTreeViewTabViewModel>, INotifyPropertyChanged
        {
            /// <summary>
            /// The first detail with a non-default colour, in list order, wins. The colour is
            /// Default when no detail sets one, including when only the common-settings tab is
            /// present.
            /// </summary>
            public CustomTabControlHeaderColor CustomTabHeaderColor 
            { 
                get 
                { 
                    var ret = CustomTabControlHeaderColor.Default; 
                    
                    foreach (TaggingTreeViewTabViewModel item in this)
                    {
                        if (item.Data is TaggingDetails td)
						{
                            if (td.CustomTabHeaderColor != CustomTabControlHeaderColor.Default)
							{
                                ret = td.CustomTabHeaderColor;
                                break;
							}
                        }
                    }


                    return ret; 
                } 
            }

            /// <summary>
            /// RebindNestedTabColor calls this, as do TaggingTab123SettingChanged events, so
            /// bindings re-read the computed colour.
            /// </summary>
            public void TaggingSettingChanged()
            {
                OnPropertyChanged("CustomTabHeaderColor");
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
