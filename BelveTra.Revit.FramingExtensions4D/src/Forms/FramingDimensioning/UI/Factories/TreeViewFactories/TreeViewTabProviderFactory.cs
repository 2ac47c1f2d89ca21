/*
 * Turns a node's measure rules into tab providers, one per rule, each carrying a
 * MeasureRuleWrapper around that single rule and a caption numbered by position. The two static
 * GetName methods resolve the label of a rule's details for one view type, from measure details or
 * tagging details, and fall back to a localized caption for the view type. The constructor stores
 * the lookup repositories, the event aggregator and the text note display flag as fields.
 */
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using BelveTra.Common.Model;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using BelveTra.WorkshopDrawings.TextNote;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.TreeViewFactories
{
    /// <summary>
    /// Builds the tabs of a tree node: one tab per rule of the node. The repositories are those
    /// the rule editors list their choices from (dimension and tag types, filters, measure groups,
    /// text notes).
    /// </summary>
    public class TreeViewTabProviderFactory
    {
        private readonly IDimensionTypesRepository _dimensionTypesRepository;
        /// <summary>
        /// Tag types come through the same IDimensionTypesRepository interface as dimension types,
        /// so only the constructor argument they arrive in tells the two apart.
        /// </summary>
        private readonly IDimensionTypesRepository _tagTypesRepository;
        private readonly IGetRepositoryWithMaybe<DisplayModel> _availableFilterTypesRepository;
        private readonly AvailableParameterFiltersRepository _availableParameterFiltersRepository;
        private readonly MeasureGroupRepository _measureGroupRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly TextNoteTypesRepository _textNoteTypesRepository;
        private readonly TextNoteParameterRepository _textNoteParameterRepository;
        private readonly bool _displayTextNoteSettings;

        public TreeViewTabProviderFactory(IDimensionTypesRepository dimensionTypesRepository,
            IDimensionTypesRepository tagTypesRepository,
            IGetRepositoryWithMaybe<DisplayModel> availableFilterTypesRepository,
            AvailableParameterFiltersRepository availableParameterFiltersRepository,
            MeasureGroupRepository measureGroupRepository,
            IEventAggregator eventAggregator,
            TextNoteTypesRepository textNoteTypesRepository,
            TextNoteParameterRepository textNoteParameterRepository,
            bool displayTextNoteSettings)
        {
            _dimensionTypesRepository = dimensionTypesRepository;
            _tagTypesRepository = tagTypesRepository;
            _availableFilterTypesRepository = availableFilterTypesRepository;
            _availableParameterFiltersRepository = availableParameterFiltersRepository;
            _measureGroupRepository = measureGroupRepository;
            _eventAggregator = eventAggregator;
            _textNoteTypesRepository = textNoteTypesRepository;
            _textNoteParameterRepository = textNoteParameterRepository;
            _displayTextNoteSettings = displayTextNoteSettings;
        }


        /// <summary>
        /// The tab caption follows the rule's position in the node: "Dimension 1", "Dimension 2", ...
        /// </summary>
        public IEnumerable<ITreeViewTabProvider> CreateTabProviders(IEnumerable<MeasureRule> rules)
        {
            // The index overload of Select gives a zero-based i, so three rules yield captions
            // ending in 1, 2 and 3. Each wrapper holds one rule, so its GetRules returns a
            // one-item list. The result is lazy: every enumeration builds new providers and new
            // wrappers, so callers that keep references should materialize it once.
            return rules.Select((rule, i) => new TreeViewTabProviderBase
            {
                TAG = "DimensionsTabsInTab",
                DisplayName = Localization.GetString("glCaptionDimension", "Dimension") + " " + (i + 1),
                Data = new MeasureRuleWrapper(rule)
            });
        }

        /// <summary>
        /// The name of the rule's details for the view type: the details' own name when they have
        /// one, else the view type's caption.
        /// </summary>
        public static string GetName(MeasureRule rule, ElementViewType viewType)
        {
            // The null-conditional chain yields null when MeasureDetails is null, when no detail
            // has this view type, or when the matching detail has no name. If several details
            // share the view type, only the first one counts.
            string name = rule.MeasureDetails?.FirstOrDefault(d => d.ViewType == viewType)?.Name;
            // The resource key is "caption" followed by the enum value's name, and that name is
            // also the default text. An empty name falls back the same way as a missing one.
            return string.IsNullOrEmpty(name) ? Localization.GetString("caption" + viewType, viewType.ToString()) : name;
        }

        /// <summary>The same for a tagging rule's details.</summary>
        public static string GetName(BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TaggingRule rule, ElementViewType viewType)
        {
            // Same lookup and fallback as the measure version, read from TaggingDetails instead.
            string name = rule.TaggingDetails?.FirstOrDefault(d => d.ViewType == viewType)?.Name;
            return string.IsNullOrEmpty(name) ? Localization.GetString("caption" + viewType, viewType.ToString()) : name;
        }
    }
}
