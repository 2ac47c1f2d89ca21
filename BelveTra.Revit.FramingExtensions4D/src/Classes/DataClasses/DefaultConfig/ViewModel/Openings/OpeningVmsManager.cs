/*
 * Builds and keeps the view models of every custom join of one opening configuration, and lists
 * them with the configuration itself as ordered tab pages. A caller runs CreateRuleParameters
 * first, which stores the configuration and creates each join view model with its rules. GetTabs
 * then lists the pages, ReTriggerBeamTypesOpening sets the beam type rows again, and
 * UpdateFromRuleParameters writes the join pages back. Every later method skips a view model that
 * is still null, so before CreateRuleParameters they do nothing and GetTabs returns an empty
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    /// <summary>
    /// The opening pages of the framing window for one opening configuration: the configuration's
    /// own page, then the custom joins of header, top support header, sill (not for doors), kings,
    /// trimmers, top and bottom trimmers and the top and bottom cripples.
    /// </summary>
    public class OpeningVmsManager
    {
        /// <summary>
        /// These values are set once in the constructor and passed to every join view model that is
        /// created.
        /// </summary>
        private readonly TypesFilter _typesFilter;
        private readonly bool _extendEndsEnabled;
        private readonly IEventAggregator _eventAggregator;
        private readonly Window _ownerWindow;

        /// <summary>
        /// Set by CreateRuleParameters and listed as the first page.
        /// </summary>
        private DefaultOpeningFrameInfoBase _openingConfig;
        private CustomJoinVmBase _headerVm;
        private CustomJoinVmBase _topSupportHeaderVm;
        private CustomJoinVmBase _sillVm;
        private CustomKingLeftAndRightVm _kingsVm;
        private CustomTrimmerLeftAndRightVm _trimmersVm;
        private CustomTopBottomTrimmerLeftAndRightVm _topTrimmersVm;
        private CustomTopBottomTrimmerLeftAndRightVm _bottomTrimmersVm;
        private CustomTopBottomCrippleVm _cripplesVm;

        /// <param name="ownerWindow">The framing window the pages are shown in.</param>
        public OpeningVmsManager(TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator, Window ownerWindow)
        {
            _typesFilter = typesFilter;
            _extendEndsEnabled = extendEndsEnabled;
            _eventAggregator = eventAggregator;
            _ownerWindow = ownerWindow;
        }

        /// <summary>
        /// Builds the pages. The configuration's own rule parameters must be created before
        /// (openingConfig.CreateRuleParameters).
        /// </summary>
        /// <param name="isDoor">A door has no sill: its sill page is hidden.</param>
        /// <param name="isInstanceConfiguration">True when one opening of a frame is edited.</param>
        public void CreateRuleParameters(DefaultOpeningFrameInfoBase openingConfig, Document doc, BeamTypesCahce beamCache,
            ConfigurationType ct, StructuralMaterialType mt, bool isDoor, bool isInstanceConfiguration = false)
        {
            // The configuration is stored first, so AllPages can list it ahead of the join pages.
            _openingConfig = openingConfig;

            // The header, top support header and sill all go through CreateJoinVm, which builds
            // their rules and marks them visible.
            _headerVm = CreateJoinVm(openingConfig.CustommHeaderType, StudType.HeaderStud,
                FramingLocalizationUtils.GetString("globalCaptionHeader", "Header"), doc, beamCache, ct, mt, isInstanceConfiguration);
            _topSupportHeaderVm = CreateJoinVm(openingConfig.CustommTopSupportHeaderType, StudType.TopSupportHeaderStud,
                FramingLocalizationUtils.GetString("globalCaptionTopSupportHeader", "Top support header"), doc, beamCache, ct, mt, isInstanceConfiguration);
            _sillVm = CreateJoinVm(openingConfig.CustomSillType, StudType.SillStud,
                FramingLocalizationUtils.GetString("globalCaptionSillPlate", "Sill"), doc, beamCache, ct, mt, isInstanceConfiguration);
            // For a door, the sill view model is still created, listed as a tab and written back.
            // Only its IsVisible flag is false.
            _sillVm.IsVisible = !isDoor;

            // The kings and trimmers take the whole configuration and each produce a left and a
            // right page.
            _kingsVm = new CustomKingLeftAndRightVm(openingConfig, _eventAggregator);
            _kingsVm.CreateRuleParameters(doc, beamCache, ct, mt, isInstanceConfiguration, _typesFilter, _extendEndsEnabled);

            _trimmersVm = new CustomTrimmerLeftAndRightVm(openingConfig, _eventAggregator);
            _trimmersVm.CreateRuleParameters(doc, beamCache, ct, mt, isInstanceConfiguration, _typesFilter, _extendEndsEnabled);

            // The top and bottom trimmers share one class. The matching custom type is passed with
            // true for the top and false for the bottom.
            _topTrimmersVm = new CustomTopBottomTrimmerLeftAndRightVm(openingConfig, openingConfig.CustomTopTrimmerType, true, _eventAggregator);
            _topTrimmersVm.CreateRuleParameters(doc, beamCache, ct, mt, isInstanceConfiguration, _typesFilter, _extendEndsEnabled);

            _bottomTrimmersVm = new CustomTopBottomTrimmerLeftAndRightVm(openingConfig, openingConfig.CustomBottomTrimmerType, false, _eventAggregator);
            _bottomTrimmersVm.CreateRuleParameters(doc, beamCache, ct, mt, isInstanceConfiguration, _typesFilter, _extendEndsEnabled);

            // Missing cripple blocks and their connection and settings objects are created on the
            // configuration itself. This way the cripple view model never receives null parts, and
            // the configuration keeps the new objects.
            openingConfig.TopCrippleBlock ??= new TopCrippleBlock();
            openingConfig.TopCrippleBlock.CustomConnection ??= new CustomConnectionBase();
            openingConfig.TopCrippleBlock.Settings ??= new TopCrippleSettings();
            openingConfig.BottomCrippleBlock ??= new BottomCrippleBlock();
            openingConfig.BottomCrippleBlock.CustomConnection ??= new CustomConnectionBase();
            openingConfig.BottomCrippleBlock.Settings ??= new BottomCrippleSettings();

            _cripplesVm = new CustomTopBottomCrippleVm(openingConfig.TopCrippleBlock, openingConfig.BottomCrippleBlock, _eventAggregator);
            // This call takes its arguments in a different order than the other
            // CreateRuleParameters calls.
            _cripplesVm.CreateRuleParameters(_extendEndsEnabled, isInstanceConfiguration, _typesFilter, doc, beamCache, ct, mt);
        }

        private CustomJoinVmBase CreateJoinVm(CustomConnectionBase connection, StudType studType, string displayName, Document doc,
            BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool isInstanceConfiguration)
        {
            // Every single-page join is built as a non-left side, with the shared filter, the
            // extend-ends flag and the event aggregator.
            var vm = new CustomJoinVmBase(connection, _extendEndsEnabled, studType, isInstanceConfiguration, _typesFilter, doc, false, _eventAggregator)
            {
                DisplayName = displayName,
                IsVisible = true,
            };
            // The rules are created right away with true as the fourth argument, so the page is
            // complete when it is returned.
            vm.CreateCustomJoinRuleParameters(beamCache, ct, mt, true);
            return vm;
        }

        /// <summary>
        /// The yield order is the tab order: configuration, header, top support header, sill, then
        /// left before right and top before bottom for each pair.
        /// </summary>
        private IEnumerable<IRuleParameterExtendedProvider> AllPages()
        {
            if (_openingConfig != null) yield return _openingConfig;
            if (_headerVm != null) yield return _headerVm;
            if (_topSupportHeaderVm != null) yield return _topSupportHeaderVm;
            if (_sillVm != null) yield return _sillVm;
            if (_kingsVm != null) { yield return _kingsVm.LeftKingsVm; yield return _kingsVm.RightKingsVm; }
            if (_trimmersVm != null) { yield return _trimmersVm.LeftTrimmersVm; yield return _trimmersVm.RightTrimmersVm; }
            if (_topTrimmersVm != null) { yield return _topTrimmersVm.LeftVm; yield return _topTrimmersVm.RightVm; }
            if (_bottomTrimmersVm != null) { yield return _bottomTrimmersVm.LeftVm; yield return _bottomTrimmersVm.RightVm; }
            if (_cripplesVm != null) { yield return _cripplesVm.TopCrippleVM; yield return _cripplesVm.BottomCrippleVM; }
        }

        public ObservableCollectionEx<IRuleParameterExtendedProvider> GetTabs()
        {
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            // The null filter also drops a pair page that is null even though its pair view model
            // exists.
            foreach (var page in AllPages().Where(x => x != null))
            {
                tabs.Add(page);
            }
            return tabs;
        }

        /// <summary>
        /// Sets every beam type row of the join pages again, so the rows that depend on it are set
        /// up once all pages exist.
        /// </summary>
        public void ReTriggerBeamTypesOpening()
        {
            // The kings and trimmers set their own beam type rows. The single-page joins are
            // handled in the loop below.
            _kingsVm?.ReTriggerBeamTypesOpening();
            _trimmersVm?.ReTriggerBeamTypesOpening();

            foreach (var vm in new[] { _headerVm, _topSupportHeaderVm, _sillVm })
            {
                if (vm == null) continue;
                try
                {
                    // Only rows whose name starts with the page's GroupName followed by
                    // "ruleBeamType" are set again. ToList copies them before any value is
                    // assigned.
                    foreach (var rule in vm.RuleParameters.Where(x => x.Name != null && x.Name.StartsWith(vm.GroupName + "ruleBeamType")).ToList())
                    {
                        // Assigning the same value goes through the ValueString setter once more.
                        // The value itself does not change.
                        rule.ValueString = rule.ValueString;
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Writes the join pages back into the opening configuration (the configuration's own page
        /// is written by its UpdateFromRuleParameters).
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            // The single-page joins are written first, then each pair with false, and the cripples
            // last.
            _headerVm?.UpdateCustomJoinParameters();
            _topSupportHeaderVm?.UpdateCustomJoinParameters();
            _sillVm?.UpdateCustomJoinParameters();
            _kingsVm?.UpdateCustomJoinParameters(false);
            _trimmersVm?.UpdateCustomJoinParameters(false);
            _topTrimmersVm?.UpdateCustomJoinParameters(false);
            _bottomTrimmersVm?.UpdateCustomJoinParameters(false);
            _cripplesVm?.UpdateRuleParameters(false);
        }
    }
}
