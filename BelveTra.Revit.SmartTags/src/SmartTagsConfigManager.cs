/*
 * Places Revit tags in views according to rules in saved tagging configurations, and opens the
 * editor for those configurations. AddSTags walks the given views and picks a configuration for
 * each one: from a view configuration item, the only configuration available, or a selection
 * dialog. It then gathers the view's elements in the rule categories and passes them to
 * CreateSTags, which resolves rules and tag types per element, creates each tag and moves it by
 * push, overlap and offset steps. Static state is shared by every call: TryInitialize fills the
 * filter provider and built-in filters that rule filtering reads, and InitalizeByView sets the
 * plane and direction map that GetElementViewType reads. Placed tags are persisted on each view
 * under one key, so a later run loads them and drops deleted ones first.
 */
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryManager.Views;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.UI;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Repository.Common;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Providers.ParameterProviders;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Revit.SmartTags.TreeView;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace BelveTra.Revit.SmartTags
{
    /// <summary>
    /// Almost all members are static and share the fields below. The tagging entry points can
    /// therefore be called without an instance, but they depend on TryInitialize having run for the
    /// current document.
    /// </summary>
    public class SmartTagsConfigManager : TaggingRepository, ISmartTags
    {

        /// <summary>
        /// Holds the name of the configuration last confirmed in the selection dialog.
        /// ChooseTaggingConfiguration preselects it next time and falls back to the first
        /// configuration when no name matches.
        /// </summary>
        public static string LastSelectedTaggingConfigName { get; set; } = null;
        /// <summary>
        /// Per-category filter parameter cache, assigned by InitSmartTagsConfigManager. Both
        /// TaggingAvailableFilterParametersProvider methods dereference it, so initialization has
        /// to come before any rule filtering.
        /// </summary>
        private static ISmartDimensionsAvailableParameterFilters TaggingAvailableFilterParametersProvider = null;
        /// <summary>
        /// Fallback filter list, rebuilt for each document by InitSmartTagsConfigManager with an
        /// EmptyFilterBy at index 0. The provider methods hand out copies of it rather than the
        /// list itself.
        /// </summary>
        private static List<IFilterBy<Element, Parameter, object>> _builtInFilters = new List<IFilterBy<Element, Parameter, object>>();
        /// <summary>
        /// PathName of the document the static filter state was built for. TryInitialize rebuilds
        /// that state only when this differs from the active document's path, or when a reload is
        /// forced.
        /// </summary>
        private static string _docpathName = null;
        /// <summary>
        /// Together with the three fields below, this is per-view state that InitalizeByView
        /// overwrites for each view CreateSTags handles; GetElementViewType and
        /// GetElementDirectionOnPlane read it.
        /// </summary>
        private static ElementDirectionProvider _directionProvider;
        private static PointEqualityComparer _pointEqualityComparer;
        private static Plane _viewPlane;

        private static Dictionary<XYZ, ElementViewType> _elementViewTypeDirection;
        private UIApplication _uiApp;
        /// <summary>
        /// Instance entry point. It forwards to AddSTags with no pre-creation action and no
        /// UIDocument, so UI view switching only happens when uiApp is given, through its
        /// ActiveUIDocument.
        /// </summary>
        public void AddSmartTagsFromViewConfig(List<View> allViewsOfHost, IViewConfig viewConfig, Transaction tr, Document doc,  UIApplication uiApp = null, List<Element> elsToTag = null, List<Element> elsForParts = null)
        {
            AddSTags(allViewsOfHost, viewConfig, tr, doc, null, uiApp,null, elsToTag, elsForParts);
        }


        /// <summary>
        /// Whitelist of assembly view types that receive tags. Both the listed excluded types and
        /// any type not named here, through the default branch, return false.
        /// </summary>
        private static bool IsViewTypeForTagging(IViewConfigItem sviewItem)
        {
            switch (sviewItem.AssemblieViewType)
            {
                case RevitAssemblyViewType.PLAN:
                case RevitAssemblyViewType.FLOOR_STRUCTURE_GENERAL:
                case RevitAssemblyViewType.FLOOR_STRUCTURE_ELEVATION_2D:
                case RevitAssemblyViewType.FLOOR_STRUCTURE_ELEVATION_3D:
                case RevitAssemblyViewType.TOP_PLATE_SECTION:
                case RevitAssemblyViewType.SECTIONS_ELEVATIONS_2D:
                case RevitAssemblyViewType.SECTIONS_SECTION_2D:
                    return false;
                case RevitAssemblyViewType.ELEVATION:
                case RevitAssemblyViewType.SECTION:
                case RevitAssemblyViewType._3D:
                case RevitAssemblyViewType.BALLON_VIEW:
                case RevitAssemblyViewType.EXTERNAL_STRUCTURE_PLAN_2D:
                case RevitAssemblyViewType.INTERNAL_STRUCTURE_PLAN_2D:
                case RevitAssemblyViewType.INTERNAL_STRUCTURE_ELEVATION_2D:
                case RevitAssemblyViewType.INTERNAL_STRUCTURE_ELEVATION_3D:
                case RevitAssemblyViewType.SECTIONS_PLAN_2D:
                case RevitAssemblyViewType.ROOF_PLAN_STRUCT_2D:
                case RevitAssemblyViewType.ROOF_SECTION_VIEW_2D:
                case RevitAssemblyViewType.PANELIZATION_3D_VIEW:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Loops over the host's views, chooses a configuration and view type per view, collects
        /// the elements of the configured categories, and creates tags through CreateSTags. The
        /// transaction (tr, or GlobalTransaction.Transaction when tr is null) is committed and
        /// restarted around active-view switches, so callers must pass it in a started state.
        /// </summary>
        public static void AddSTags(List<View> allViewsOfHost, IViewConfig viewConfig, Transaction tr, 
            Document doc, Action doBeforeTagsCreation = null, UIApplication uiApp = null, UIDocument uiDoc = null, List<Element> elsToTag=null, List<Element> elsForParts = null)
        {
            // Points the inherited repository at the unit-system folder for this document before
            // configurations are read.
            SetTaggingConfigPath(doc);
            ViewTags viewTags = new ViewTags();

            // Loaded once for all views. With a view configuration, each view then picks its own
            // entry by ID.
            List<TaggingConfiguration> configs = GetTaggingConfigs(false);
            View activeView = null;
            IList<UIView> openUIViews = null;
            // An application-level UIDocument overrides the uiDoc argument. Without either one, no
            // view switching or closing happens.
            if (uiApp != null)
                uiDoc = uiApp.ActiveUIDocument;
            if (uiDoc != null)
            {
               activeView = uiDoc.ActiveView;
               // Snapshot of the views open before tagging, used at the end to close only the
               // views this method opened.
               openUIViews = uiDoc.GetOpenUIViews();
            }

            // Default used when there is no view configuration; it stays null when no
            // configurations exist.
            TaggingConfiguration config = configs.FirstOrDefault();
            foreach (View v in allViewsOfHost)
            {
                // Checked before each view so a cancel in the progress UI stops further views;
                // tags already created stay in place.
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                    break;
                // Placeholder view type used only when viewConfig is null.
                RevitAssemblyViewType vType = RevitAssemblyViewType.TOP_PLATE_SECTION;
                if (viewConfig != null)
                {
                    IViewConfigItem sviewItem = viewConfig.GetIViewParameters(v);
                    if (sviewItem == null || sviewItem == null || !IsViewTypeForTagging(sviewItem))
                        continue;
                    vType = sviewItem.AssemblieViewType;
                    // The configuration is matched by comparing its ID as a string with the GUID
                    // stored on the view item's tagging template. Views whose template matches no
                    // configuration are skipped.
                    config = configs.FirstOrDefault(x => x.ID.ToString() == sviewItem.TaggingTemplate.TaggingGUID.GUID);
                    if (config == null)
                        continue;
                }
                else
                {
                    // With several configurations the dialog can appear once per view,
                    // preselecting the previous choice. Cancelling it ends the whole method
                    // immediately, skipping the final restore of the active view.
                    if (configs.Count > 1)
                    {
                        // The dialog is a method of its own, so that tagging by one configuration needs no WPF.
                        config = ChooseTaggingConfiguration(configs);
                        if (config == null)
                            return;
                    }
                    // Reached only when no configuration exists at all, so the remaining views are
                    // skipped too.
                    if (config == null)
                        break;
                }

                doBeforeTagsCreation?.Invoke();

                FilteredElementCollector viewCollector = new FilteredElementCollector(v.Document, v.Id);

                var configCategories = new List<BuiltInCategory>();
                // Only rules that have at least one detail with a real template (GUID other than
                // "-1") contribute categories. A rule with only "-1" templates adds nothing to the
                // collector.
                foreach (TaggingRule rule in config.TaggingRules)
                {
                    if (rule.TaggingDetails.Any(x => x.TaggingTemplate.TaggingGUID.GUID != "-1"))
                    {
                        // A rule with a concrete category uses it directly. A rule with category
                        // -1 is a group rule and is mapped to the categories that
                        // GetTaggingDetails later examines for that group.
                        if (rule.Category != -1)
                            configCategories.Add((BuiltInCategory)rule.Category);
                        else
                        {
                            switch (rule.GroupId)
                            {
                                case (int)ElementGroupType.PointAndHosted: configCategories.Add(BuiltInCategory.OST_StructuralColumns); break;
                                case (int)ElementGroupType.PointBasedDetails:
                                case (int)ElementGroupType.LinesAndCurvesBased: configCategories.AddRange(new BuiltInCategory[] { BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_StructConnections}); break;
                                case (int)ElementGroupType.FaceBasedDetails: configCategories.AddRange(new BuiltInCategory[] { BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_StructConnections }); break;
                                case (int)ElementGroupType.PointBased: configCategories.AddRange(new BuiltInCategory[] { BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_StructConnections }); break;
                            }
                        }
                    }
                }
                // Distinct keeps the first occurrence, so the list order still follows rule order.
                // That order drives the sort below.
                configCategories = configCategories.Distinct().ToList();

                var categoryFilter = new ElementMulticategoryFilter(configCategories);

                // Elements are sorted by the position of their category in configCategories. For
                // example, with [StructuralColumns, StructuralFraming], every column is tagged
                // before any beam, so columns claim space first in the overlap list CreateSTags
                // keeps.
                var elements = viewCollector.WherePasses(categoryFilter).OrderBy(x => configCategories.IndexOf((BuiltInCategory)x.Category.Id.IntegerValue)).ToList();
                // Loads the tags persisted on this view from an earlier run under the same key
                // that Persist writes below.
                viewTags = ViewTags.GetViewTags(v, "SmartViewTags");

                // Removes records of tags that no longer exist in the document, so the list passed
                // on holds only live tags.
                viewTags.DeleteMissingTags(v.Document);

                // The transaction is committed before the active view is changed and restarted in
                // finally, whether or not the switch succeeds, so the later tag creation runs
                // inside an open transaction again. Errors from the switch are swallowed.
                if (uiDoc != null && (tr != null || GlobalTransaction.Transaction != null))
                {
                    try
                    {
                        (tr ?? GlobalTransaction.Transaction).Commit();
                        uiDoc.ActiveView = v;
                        uiDoc.RefreshActiveView();
                    }
                    catch { }
                    finally
                    {
                       (tr ?? GlobalTransaction.Transaction).Start();
                    }
                }

                // When the view has an underlay parameter, it is set through the SetParameterValue
                // extension with true before tags are created.
                var underlay = v.get_Parameter(BuiltInParameter.VIEW_UNDERLAY_ID);
                if (underlay != null)
                {
                    underlay.SetParameterValue(true);
                }

                // New tags are added to the loaded viewTags, so the persisted list grows across
                // runs instead of being replaced.
                viewTags = CreateSTags(v.Document, v, vType, config, TagMode.TM_ADDBY_CATEGORY, elements, tr ?? GlobalTransaction.Transaction, viewTags);
                // Writes the combined list back under the same key read above.
                viewTags.Persist(v, "SmartViewTags");
            }

            // After all views, the transaction is committed once more so the original active view
            // can be restored. Any UI view not in the opening snapshot, such as one opened by the
            // switching above, is closed before the transaction restarts.
            if (uiDoc != null)
            {
                try
                {
                    (tr ?? GlobalTransaction.Transaction).Commit();
                    uiDoc.ActiveView = activeView;
                    uiDoc.RefreshActiveView();

                    foreach(UIView ov in uiDoc.GetOpenUIViews())
                    {
                        if(!openUIViews.Any(x => x.ViewId == ov.ViewId))
                        {
                            ov.Close();
                        }
                    }
                }
                catch { }
                finally
                {
                    (tr ?? GlobalTransaction.Transaction).Start();
                }
            }
        }

        /// <summary>
        /// NoInlining keeps the JIT from folding this method into AddSTags. The WPF view and
        /// view-model types are therefore only resolved when the dialog is actually needed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static TaggingConfiguration ChooseTaggingConfiguration(List<TaggingConfiguration> configs)
        {
            TaggingConfiguration config = null;
            ConfigSelectionMainView cs = new ConfigSelectionMainView();
            {
                // Configurations are wrapped without a file path, only so the generic selection
                // view model can list them.
                var csVm = new ConfigSelectionMainVM<DeserializedObjectFromFile<TaggingConfiguration>>(cs);
                csVm.AvailableConfigurations = configs.Select(e => new DeserializedObjectFromFile<TaggingConfiguration>(e, null)).ToList();
                // Preselection: the configuration whose name equals LastSelectedTaggingConfigName,
                // otherwise the first one in the list.
                csVm.CurrentConfig = csVm.AvailableConfigurations.FirstOrDefault(x => x.Item.ConfigurationName == LastSelectedTaggingConfigName) ??
                    csVm.AvailableConfigurations.FirstOrDefault();

                cs.Title = Localization.GetString("SelectSmartTagsConfiguration");
                cs.DataContext = csVm;

                // Binds the dialog's window settings to the named file, so the dialog's window
                // settings are bound to that file each time the dialog is shown.
                BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(cs, "SmartTagsConfigSelectionMainView.xml");

                // Only an explicit true result counts as a choice; false or null returns null,
                // which AddSTags treats as a cancel.
                bool? diaologRes = cs.ShowDialog();
                if (diaologRes == true)
                {
                    var vm = cs.DataContext as ConfigSelectionMainVM<DeserializedObjectFromFile<TaggingConfiguration>>;
                    config = vm.CurrentConfig.Item;
                     // Remembers the chosen name so the next dialog preselects it.
                     LastSelectedTaggingConfigName = config.ConfigurationName;
                }
                else
                {
                    return null;
                }
            }
            return config;
        }

        /// <summary>
        /// Rebuilds the static per-view geometry: a plane through the origin spanned by the view's
        /// right and up directions, a direction provider built from their cross product, and the
        /// direction-to-view-type map. CreateSTags calls it once per view before any element is
        /// classified.
        /// </summary>
        private static void InitalizeByView(View view)
        {
            XYZ right = view.RightDirection;
            XYZ forward = view.UpDirection;
            // Create a plane which describes a view coordinate system.
            XYZ normal = right.CrossProduct(forward);
            // The plane passes through XYZ.Zero rather than the view origin; only directions are
            // compared against it, so position does not matter.
            _viewPlane = PlaneUtils.NewPlane(right, forward, XYZ.Zero);
            _directionProvider = new ElementDirectionProvider(normal);

            // Initialize comparers.
            _pointEqualityComparer = new PointEqualityComparer(3);
            var vectorEqualityComparer = new ParallelVectorEqualityComparer(_pointEqualityComparer);

            // Keys are compared with the parallel-vector comparer, not by reference, so a lookup
            // succeeds for directions that comparer treats as equal to right, up or the normal.
            // Right maps to Back, up to Front and the normal to Unknown.
            _elementViewTypeDirection = new Dictionary<XYZ, ElementViewType>(vectorEqualityComparer)
            {
                {normal, ElementViewType.Unknown},
                {right, ElementViewType.Back},
                {forward, ElementViewType.Front}
            };
        }

        /// <summary>
        /// Returns the element's direction from the direction provider, flattened onto the view
        /// plane and normalized. A null direction is passed through unchanged.
        /// </summary>
        private static XYZ GetElementDirectionOnPlane(ElementOrLinkedElement element, Plane viewPlane)
        {
            XYZ elementDirection = _directionProvider.Provide(element);
            if (elementDirection == null)
            {
                return elementDirection;
            }
            
            XYZ elementDirectionOnPlane = viewPlane.Project(elementDirection);

            // When the projection is zero by the point comparer (the element points along the
            // plane normal), the original 3D direction is returned instead. It then matches the
            // normal key and is classified Unknown.
            return _pointEqualityComparer.Equals(elementDirectionOnPlane, XYZ.Zero) ?
                elementDirection :
                elementDirectionOnPlane.Normalize();
        }
        
        /// <summary>
        /// Classifies an element as Front, Back, Unknown or Other from its direction in the view.
        /// Example: a beam whose direction projects onto the view's right direction is looked up
        /// under the right key and returns Back.
        /// </summary>
        private static ElementViewType GetElementViewType(ElementOrLinkedElement e, Plane viewPlane,
            IDictionary<XYZ, ElementViewType> elementViewTypeDirection)
        {
            XYZ elementDirectionOnPlane = GetElementDirectionOnPlane(e, viewPlane);
            if (elementDirectionOnPlane == null)
            {
                return ElementViewType.Unknown;
            }

            // A unit-length line from the plane origin along the direction is projected onto the
            // plane, and its Direction is used as the dictionary key.
            var line = Line.CreateBound(viewPlane.Origin, viewPlane.Origin + elementDirectionOnPlane);
            Line lineProjectedToView = viewPlane.Project(line, true);

            // Directions that match none of the three keys, such as a diagonal one, fall back to
            // Other. No tagging detail with another view type accepts those unless an exception in
            // GetTaggingDetails applies.
            ElementViewType viewType = ElementViewType.Other;
            if (elementViewTypeDirection.ContainsKey(lineProjectedToView.Direction))
            {
                viewType = elementViewTypeDirection[lineProjectedToView.Direction];
            }

            return viewType;
        }
        /// <summary>
        /// Picks the configuration rules that apply to one element, keeps those whose filters
        /// accept it, and returns their tagging details that fit the element's view type. The
        /// if/else chain is ordered and the first match wins, so an element matching several groups
        /// gets rules from only one.
        /// </summary>
        private static List<TaggingDetails> GetTaggingDetails(int elCategoryId, ElementViewType vtype, Element element, TaggingConfiguration tggConfig)
        {
            IEnumerable<TaggingRule> rules = null;

            // Curve-based, line-based framing, generic model or connection elements that are
            // neither point/face details nor hosted point elements use the LinesAndCurvesBased
            // group. These take precedence even over rules written for their exact category.
            if ((elCategoryId == (int)BuiltInCategory.OST_StructuralFraming || 
                elCategoryId == (int)BuiltInCategory.OST_GenericModel || 
                elCategoryId == (int)BuiltInCategory.OST_StructConnections) &&
                    ElementGroupingByMeasureConfig.IsFamilyCurveBased(element) &&
                    ElementGroupingByMeasureConfig.IsLineBasedElement(element) &&
                    !ElementGroupingByMeasureConfig.IsPointFaceBasedDetail(element) && !(ElementGroupingByMeasureConfig.IsHosted(element) && ElementGroupingByMeasureConfig.IsPointBasedElement(element)))
            {
                rules = tggConfig.TaggingRules.Where(x => x.GroupId == (int)ElementGroupType.LinesAndCurvesBased);
            }
            else if (tggConfig.TaggingRules.Any(x => x.Category == elCategoryId))
            {
                rules = tggConfig.TaggingRules.Where(x => x.Category == elCategoryId);
            }
            else if (ElementGroupingByMeasureConfig.IsColumn(element))
            {
                rules = tggConfig.TaggingRules.Where(x => x.GroupId == (int)ElementGroupType.PointAndHosted);
            }
            else if (ElementGroupingByMeasureConfig.IsPointFaceBasedDetail(element))
            {
                rules = tggConfig.TaggingRules.Where(x => x.GroupId == (int)ElementGroupType.FaceBasedDetails);
            }
            else if (ElementGroupingByMeasureConfig.IsHosted(element) && ElementGroupingByMeasureConfig.IsPointBasedElement(element))
            {
                rules = tggConfig.TaggingRules.Where(x => x.GroupId == (int)ElementGroupType.PointBasedDetails);
            }
            else if (ElementGroupingByMeasureConfig.IsPointBasedElement(element))
            {
                rules = tggConfig.TaggingRules.Where(x => x.GroupId == (int)ElementGroupType.PointBased);
            }

            // An element matching no branch gets no details, and no tags are created for it.
            if (rules == null)
                return new List<TaggingDetails>();

            // A point/face detail without a real category is looked up under
            // OST_StructConnections, the same substitute the rule editor uses for these groups in
            // TaggingAvailableFilterParametersProviderByRule.
            elCategoryId = (elCategoryId == -1 && ElementGroupingByMeasureConfig.IsPointFaceBasedDetail(element) ? (int)BuiltInCategory.OST_StructConnections : elCategoryId);

            var parametersProvider = TaggingAvailableFilterParametersProviderByCategory(elCategoryId);

            // Deferred filter: each rule's common filters are evaluated against the element with
            // the parameter list for its category, only when the ToList below runs.
            rules = rules.Where(r =>
            {
                var filterInstance = new TypesFilterInstance(r.CommonSettings.Filters, parametersProvider);

                return filterInstance.AllowElement(element);
            });

            // A detail is kept when its ViewType equals the element's, or the element is a column,
            // or the element is a part facing Front and the detail is for Back, or the element is
            // an unhosted point-based element that is not a point/face detail. In every case the
            // template GUID must not be "-1". Example: a Front-facing beam drops a Back detail.
            return rules.SelectMany(x => x.TaggingDetails)
                .Where(x => (x.ViewType == vtype || ElementGroupingByMeasureConfig.IsColumn(element) ||
                                    (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Parts && x.ViewType == ElementViewType.Back && vtype == ElementViewType.Front) ||
                                    (ElementGroupingByMeasureConfig.IsPointBasedElement(element) && !ElementGroupingByMeasureConfig.IsHosted(element) && !ElementGroupingByMeasureConfig.IsPointFaceBasedDetail(element))) &&
                                    x.TaggingTemplate.TaggingGUID.GUID != "-1")
                .ToList();
        }

        /// <summary>
        /// Finds tag family types for the element's category by name, trying progressively looser
        /// forms. When none match, it falls back to the tag categories given in tryCategory,
        /// matched by category id, and returns an empty list if nothing matches.
        /// </summary>
        public static List<FamilySymbol> GetTagCategoryForElement(Element element, BuiltInCategory[] tryCategory = null)
        {
            string cName = element.Category.Name;
            // First attempt drops the last character of the category name and appends " Tags". For
            // example, a category named "Doors" looks for a tag category named "Door Tags".
            var catTag = new FilteredElementCollector(element.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(f => f.Family.FamilyCategory.IsTagCategory && f.Family.FamilyCategory.Name == (cName.Remove(cName.Length - 1) + " Tags")).ToList();
            if (catTag.Count == 0)
            {
                // For names ending in "ies" the ending becomes "ys" before dropping the last
                // character. "Assemblies" becomes "Assemblys" and then looks for "Assembly Tags".
                if (cName.EndsWith("ies"))
                {
                    cName = cName.Remove(cName.Length - 3) + "ys";
                    catTag = new FilteredElementCollector(element.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(f => f.Family.FamilyCategory.IsTagCategory && f.Family.FamilyCategory.Name == (cName.Remove(cName.Length - 1) + " Tags")).ToList();
                }
            }
            if (catTag.Count == 0)
            {
                // Third attempt appends " Tags" to the name as is, after any "ies" rewrite above.
                catTag = new FilteredElementCollector(element.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(f => f.Family.FamilyCategory.IsTagCategory && f.Family.FamilyCategory.Name == (cName + " Tags")).ToList();
            }
            // Categories from tryCategory are only consulted when every name attempt failed, and
            // the results from all of them are combined.
            if(catTag.Count == 0 && tryCategory != null && tryCategory.Length > 0)
            {
                foreach(var item in tryCategory)
                {
                    catTag.AddRange(new FilteredElementCollector(element.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(f => f.Family.FamilyCategory.IsTagCategory && f.Family.FamilyCategory.Id.IntegerValue == (int)item).ToList());
                } 
            }
            return catTag;
        }

        /// <summary>
        /// Creates tags in one view for the visible elements, one tag per matching tagging detail,
        /// then positions each tag by centering, pushing, overlap correction and optional offsets.
        /// Created tags are added to the passed list, or to a new one, which is returned even when
        /// an exception stops the loop early.
        /// </summary>
        private static ViewTags CreateSTags(Document doc, View view, RevitAssemblyViewType vType, TaggingConfiguration taggingConfiguration,
            TagMode tagMode, List<Element> elements, Transaction tr, ViewTags currentViewsPersistedTags = null)
        {
            bool tagWithLeader = true;
            TagOrientation tagOrientation = TagOrientation.Horizontal;
            // Only elements the view actually shows are tagged, so elements that are hidden or
            // outside the view's crop are dropped from the collected list.
            var visibleIds = new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType().ToElementIds();
            var visibleElements = elements.Where(x => visibleIds.Contains(x.Id)).ToList();
            var viewTags = currentViewsPersistedTags??new ViewTags();
            try
            {
                // Resets the shared plane and direction map for this view before any element is
                // classified.
                InitalizeByView(view);

                // Outlines of tags placed so far in this view. Overlap checks for later tags run
                // against this list, which is why element order matters.
                var alreadyPlaced = new List<Outline>();

                foreach (Element e in visibleElements)
                {
                    XYZ TagHeadPosition = XYZ.Zero;
                    if (e.Category == null)
                        continue;
                    try
                    {
                        // An element whose "Visibility" parameter has value 0 is skipped, while a
                        // missing or unset parameter leaves it in.
                        var visibility = e.GetParameter("Visibility");
                        if (visibility != null && visibility.HasValue && visibility.AsInteger() == 0)
                            continue;
                        var elementViewDir = GetElementViewType(new ElementOrLinkedElement(e, doc), _viewPlane, _elementViewTypeDirection);
                        var elementTaggingDetails = GetTaggingDetails(e.Category.Id.IntegerValue, elementViewDir, e, taggingConfiguration);

                        // Created lazily on the first detail that reaches placement, then shared
                        // by all further details of the same element, and cleared after the
                        // element.
                        PlacePointInPrefferedElementEdgePosition placePoint = null;

                        foreach (TaggingDetails tagD in elementTaggingDetails)
                        {
                            // Fallback tag categories for GetTagCategoryForElement, derived from
                            // the element's category id.
                            BuiltInCategory[] categoryTagFamily = TaggingRule.GetCategoryTagFromCategory(e.Category.Id.IntegerValue);

                            var tagCategory = GetTagCategoryForElement(e, categoryTagFamily);
                            if (tagCategory.Count == 0)
                            {
                                continue;
                            }
                            ElementId tagFamilyElId = null;

                            // The template GUID is first read as an integer element id and used
                            // only if it names one of the candidate tag types. Otherwise the
                            // template name is matched against "Family : Type" of each candidate,
                            // and the detail is skipped when neither matches.
                            int tagTypeId = -1;
                            if (int.TryParse(tagD.TaggingTemplate.TaggingGUID.GUID, out tagTypeId))
                                tagFamilyElId = new ElementId(tagTypeId);
                            if (tagFamilyElId == null || !tagCategory.Any(x => x.Id.IntegerValue == tagFamilyElId.IntegerValue))
                            {
                                if(!tagCategory.Any(x => (x.FamilyName + " : " + x.Name) == tagD.TaggingTemplate.TaggingGUID.Name))
                                    continue;
                                var tagType = tagCategory.FirstOrDefault(x => (x.FamilyName + " : " + x.Name) == tagD.TaggingTemplate.TaggingGUID.Name);
                                tagFamilyElId = new ElementId(tagType.Id.IntegerValue);
                            }
                            if (placePoint == null)
                                placePoint = new PlacePointInPrefferedElementEdgePosition(e, view);
                            tagWithLeader = tagD.LeaderConfig.TagWithLeader;
                            tagOrientation = tagD.TagOrientation;
                            TagHeadPosition = placePoint.GetPoint(tagD);

                            // A non-zero face offset moves the start point along the family
                            // instance's facing orientation, for example 0.5 units outward.
                            // Elements that are not family instances ignore it.
                            if (tagD.PreferredPosition.VerticalOffsetByElementFace != 0)
                            {
                                var fi = e as FamilyInstance;
                                if (fi != null)
                                    TagHeadPosition += fi.FacingOrientation * tagD.PreferredPosition.VerticalOffsetByElementFace;
                            }


                            ITagElement tag = null;
                            // Rooms get room tags placed at the X and Y of the computed point; all
                            // other elements get an independent tag through IndependentTagUtils.
                            if (e is Room r)
                            {
                                var pos = new UV(TagHeadPosition.X, TagHeadPosition.Y);
                                tag = new TagRoom(doc.Create.NewRoomTag(new LinkElementId(r.Id), pos, view.Id));
                            }
                            else
                            {
                                tag = new TagIndependent(IndependentTagUtils.CreateTag(doc, view, e, tagWithLeader, tagMode, tagOrientation, TagHeadPosition));
                            }

                            if (tag == null || tag.GetElement() == null)
                                continue;
                            // A tag with no bounding box in this view cannot be measured for
                            // placement, so it is deleted and the detail skipped.
                            if (tag.get_BoundingBox(view) == null)
                            {
                                doc.Delete(tag.GetElement().Id);
                                continue;
                            }

                            if (tag != null && tagFamilyElId != null)
                            {
                                tag.ChangeTypeId(tagFamilyElId);
                            }

                            // The leader is switched off while the tag is measured and moved, and
                            // switched back on at the end of the detail when the detail asks for
                            // one.
                            if (tagWithLeader)
                            {
                                if(tag != null)
                                tag.HasLeader = false;
                            }
                            var box = tag.get_BoundingBox(view);
                            // Moves the tag so its box center lands on the original head point.
                            // Example: head at (0,0) and box center at (1,0) give an offset of
                            // (-1,0), and the box center ends up at (0,0).
                            XYZ centerOffset = tag.TagHeadPosition - (box.Min + box.Max) / 2.0;

                            tag.TagHeadPosition += centerOffset;

                            // Push vector away from the element, or from its host in the
                            // right-of-face cases, as computed by
                            // PrefferedPositionPushOutOfElement; only half of it is applied.
                            XYZ pttoPush = PrefferedPositionPushOutOfElement(tag.GetElement(), view, tagD, placePoint.GetElementForGeometryMeasure());
                            pttoPush *= 0.5;
                            // Room tags are moved through their location because they are handled
                            // through RoomTag rather than by setting a head position.
                            if (e is Room)
                            {
                                (tag.GetElement() as RoomTag).Location.Move(pttoPush);
                            }
                            else
                            {
                                tag.TagHeadPosition += pttoPush;
                            }
                            var pushedBox = tag.get_BoundingBox(view);

                            Outline tagOutline = pushedBox.GetOutline();
                            tagOutline.MinimumPoint += pttoPush;
                            tagOutline.MaximumPoint += pttoPush;

                            // Computes a vector that moves the tag's outline clear of the outlines
                            // already placed, then applies it to the tag.
                            XYZ fixingVector = TagOverlapFixer.AvoidOverlapForTags(
                                doc, view, alreadyPlaced, e, tagD, tag, tagOutline
                                );
                            TagOverlapFixer.ApplyMoveAfterOverlap(e, tag.GetElement(), fixingVector, tagOutline);

                            var offsetVectorResult = XYZ.Zero;

                            // Offsets follow the push direction when the position is
                            // ToTheRightPartOfTheFace and a push happened; otherwise they use the
                            // view's right or up direction. Example: HorizontalOffset 0.5 with no
                            // push gives 0.5 times RightDirection.
                            if (tagD.PreferredPosition.HorizontalOffset != 0)
                            {
                                if (tagD.PreferredPosition.TagginRulePositionHorizontal == TagginRulePositionHorizontal.ToTheRightPartOfTheFace && !pttoPush.IsAlmostEqualTo(XYZ.Zero))
                                {
                                    offsetVectorResult = pttoPush.Normalize() * tagD.PreferredPosition.HorizontalOffset;
                                }
                                else
                                    offsetVectorResult = view.RightDirection * tagD.PreferredPosition.HorizontalOffset;
                            }
                            if (tagD.PreferredPosition.VerticalOffset != 0)
                            {
                                if (tagD.PreferredPosition.TagginRulePositionVertical == TagginRulePositionVertical.ToTheRightPartOfTheFace && !pttoPush.IsAlmostEqualTo(XYZ.Zero))
                                {
                                    offsetVectorResult += pttoPush.Normalize() * tagD.PreferredPosition.VerticalOffset;
                                }
                                else
                                    offsetVectorResult += view.UpDirection * tagD.PreferredPosition.VerticalOffset;
                            }

                            // Candidate outline is built from the current box, shifted by the push
                            // and overlap vectors, and then by the offset when there is one.
                            var movedBox = tag.get_BoundingBox(view);
                            var nextObb = movedBox.GetOutline();
                            nextObb.MinimumPoint += pttoPush; nextObb.MaximumPoint += pttoPush;
                            //apply vector for avoiding overlap
                            nextObb.MinimumPoint += fixingVector; nextObb.MaximumPoint += fixingVector;

                            if (!offsetVectorResult.IsAlmostEqualTo(XYZ.Zero))
                            {
                                nextObb.MinimumPoint += offsetVectorResult; nextObb.MaximumPoint += offsetVectorResult;

                                // The offset is applied only if the moved outline would not hit
                                // the element (checked unless both positions are centered) and,
                                // when AvoidTagOverlap is set, would not hit an earlier tag.
                                var willIntersect = (tagD.PreferredPosition.TagginRulePositionHorizontal != TagginRulePositionHorizontal.Centered ||
                                    tagD.PreferredPosition.TagginRulePositionVertical != TagginRulePositionVertical.Center) &&
                                    TagOverlapFixer.CheckIfTagAndElementIntersects(nextObb, e, view, placePoint);
                                if (tagD.PreferredPosition.AvoidTagOverlap)
                                {
                                    willIntersect = willIntersect ||  TagOverlapFixer.CheckIfThereAreIntersectingTags(alreadyPlaced, nextObb, view,e);
                                }

                                if (!willIntersect)
                                {
                                    tagOutline = nextObb;
                                    tag.TagHeadPosition = tag.TagHeadPosition + offsetVectorResult;
                                }
                            }
                            tagOutline = nextObb;
                            // The recorded outline is what later tags in this view are tested
                            // against.
                            alreadyPlaced.Add(tagOutline);
                            // Records the tag in the view's list so it is persisted and later
                            // checked by DeleteMissingTags.
                            viewTags.TagInstances.Add(new ViewTagInstance(tag.GetElement()));
                            
                            tag.LeaderEndCondition = tagD.LeaderConfig.LeaderEndCondition;
                            if (tagWithLeader == true)
                            {
                                tag.HasLeader = true;
                            }
                        }
                        placePoint = null;
                    }
                    catch
                    {
                    }
                    // Cancel is checked after each element, and the per-element catch lets other
                    // elements continue after one fails.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        break;
                }
            }
            catch (Exception)
            {
            }
            return viewTags;
        }

        /// <summary>
        /// Returns the vector that moves a tag out of the element toward the requested face side.
        /// Generic models are moved by the tag box size; other elements use a free-space search
        /// from TagOverlapFixer.
        /// </summary>
        private static XYZ PrefferedPositionPushOutOfElement(Element tag, View view, TaggingDetails td, Element elementToTag, XYZ tagOutlineDelta = null)
        {
            var pushMove = XYZ.Zero;
            XYZ first = XYZ.Zero, second = XYZ.Zero;
            // Vertical and horizontal "beginning of face" positions each give one direction. When
            // both are set, the two moves are summed further down, for example top and left
            // produce an up move plus a leftward move.
            if (td.PreferredPosition.TagginRulePositionVertical == TagginRulePositionVertical.BeginningOfFaceAsTopOfFace)
            {
                first = view.UpDirection;
            }
            if (td.PreferredPosition.TagginRulePositionVertical == TagginRulePositionVertical.BeginningOfFaceAsBottomOfFace)
            {
                first = -view.UpDirection;
            }
            if (td.PreferredPosition.TagginRulePositionHorizontal == TagginRulePositionHorizontal.BeginningOfFaceAsLeftOfFace)
            {
                second = -view.RightDirection;
            }
            if (td.PreferredPosition.TagginRulePositionHorizontal == TagginRulePositionHorizontal.BeginningOfFaceAtRightOfFace)
            {
                second = view.RightDirection;
            }
            // Right-of-face placement on a hosted element measures against the host instead and
            // returns at once, ignoring the first and second directions. For a generic model host,
            // the shorter of the left and right moves wins, with ties going left.
            if (td.PreferredPosition.TagginRulePositionHorizontal == TagginRulePositionHorizontal.ToTheRightPartOfTheFace && HostUtils.GetHost(elementToTag) != null)
            {
                elementToTag = HostUtils.GetHost(elementToTag);
                if (elementToTag.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    var negX = TagOverlapFixer.MoveToDesiredDirectioByTagBoxSize(tag, view, -view.RightDirection);
                    var plusX = TagOverlapFixer.MoveToDesiredDirectioByTagBoxSize(tag, view, view.RightDirection);
                    return negX.GetLength() <= plusX.GetLength() ? negX : plusX;
                }
                else
                {
                    return TagOverlapFixer.SearchForEmptyNoElmentPst(tag, view, view.RightDirection, elementToTag, true, null, tagOutlineDelta, true, null);
                }
            }
            // Same as above along the view's up direction, with ties going down. It is only
            // reached when the horizontal right-of-face case did not return.
            if (td.PreferredPosition.TagginRulePositionVertical == TagginRulePositionVertical.ToTheRightPartOfTheFace && HostUtils.GetHost(elementToTag) != null)
            {
                elementToTag = HostUtils.GetHost(elementToTag);
                if (elementToTag.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    var negY = TagOverlapFixer.MoveToDesiredDirectioByTagBoxSize(tag, view, -view.UpDirection);
                    var plusY = TagOverlapFixer.MoveToDesiredDirectioByTagBoxSize(tag, view, view.UpDirection);
                    return negY.GetLength() <= plusY.GetLength() ? negY : plusY;
                }
                else
                {
                    return TagOverlapFixer.SearchForEmptyNoElmentPst(tag, view, view.UpDirection, elementToTag, true, null, tagOutlineDelta, true, null);
                }
            }

            if (!first.IsAlmostEqualTo(XYZ.Zero))
            {
                if (elementToTag.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    var tagBoxMove = TagOverlapFixer.MoveToDesiredDirectioByTagBoxSize(tag, view, first);
                    pushMove += tagBoxMove;
                }
                else
                {
                    var freeSpaceMove
                        = TagOverlapFixer.SearchForEmptyNoElmentPst(tag, view, first, elementToTag, true, null, tagOutlineDelta, false, null);
                    pushMove += freeSpaceMove;
                }
            }

            if (!second.IsAlmostEqualTo(XYZ.Zero))
            {
                if (elementToTag.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    var tagBoxMove = TagOverlapFixer.MoveToDesiredDirectioByTagBoxSize(tag, view, second);
                    pushMove += tagBoxMove;
                }
                else
                {
                    var freeSpaceMove = TagOverlapFixer.SearchForEmptyNoElmentPst(tag, view, second, elementToTag, true, null, tagOutlineDelta, false, null);
                    pushMove += freeSpaceMove;
                }
            }

            // Zero when no position asks for a push, which leaves the centered tag where it is.
            return pushMove;
        }

        /// <summary>
        /// Sets the inherited repository path to a unit-system folder under the configured root,
        /// creating that folder if it does not exist yet.
        /// </summary>
        public static void SetTaggingConfigPath(Document doc)
        {
            // An empty root from the app-domain settings makes the paths below relative.
            string appBaseDir = AppDomainUtils.ConfigAppDomain.GetValue("ApplicationData_ConfigsRootPath", "");

            string subPath = Path.Combine(appBaseDir, "Smart Tags configs");
            string subPathNew = Path.Combine(appBaseDir, "Tags");

            // An existing "Smart Tags configs" folder is renamed to "Tags" only when "Tags" does
            // not exist yet, so existing configurations move to the new name once.
            if(Directory.Exists(subPath) && !Directory.Exists(subPathNew))
            {
                Directory.Move(subPath, subPathNew);
            }

            appBaseDir = subPathNew;

            // The folder name is the display unit system name lowercased and then passed through
            // FirstLetterToUpper.
            DisplayUnit du = doc.DisplayUnitSystem;
            string duName = du.ToString().ToLower();
            duName = duName.FirstLetterToUpper();

            string unitSystemPath = Path.Combine(appBaseDir, duName);
            // Directory.CreateDirectory does nothing if the folder already exists, so calling this
            // repeatedly is harmless.
            Directory.CreateDirectory(unitSystemPath);

            SaveTaggingConfigPath(unitSystemPath);
        }

        /// <summary>
        /// Returns the cached parameter list for the category when it holds more than one entry,
        /// after making sure an EmptyFilterBy sits at index 0. Otherwise it returns a copy of the
        /// built-in filters.
        /// </summary>
        public static List<IFilterBy<Element, Parameter, object>> TaggingAvailableFilterParametersProviderByCategory(int category)
        {
            var builtInFiltersCopy = new List<IFilterBy<Element, Parameter, object>>(_builtInFilters);
            if (TaggingAvailableFilterParametersProvider.CachedParametersByCategory.ContainsKey(category) &&
                TaggingAvailableFilterParametersProvider.CachedParametersByCategory[category].Count > 1)
            {
                // The insert changes the cached list itself, and the Any check keeps it from being
                // added twice across calls. The caller gets that cached list, not a copy.
                if (!TaggingAvailableFilterParametersProvider.CachedParametersByCategory[category].Any(x => x is EmptyFilterBy<Element, Parameter>))
                {
                    TaggingAvailableFilterParametersProvider.CachedParametersByCategory[category].Insert(0, new EmptyFilterBy<Element, Parameter>());
                }
                return TaggingAvailableFilterParametersProvider.CachedParametersByCategory[category];
            }
            return builtInFiltersCopy;
        }
        /// <summary>
        /// Same lookup as TaggingAvailableFilterParametersProviderByCategory, but for a rule. A
        /// group rule with category -1 is first given a substitute category, and the one actually
        /// used is returned through elCategoryId.
        /// </summary>
        public static List<IFilterBy<Element, Parameter, object>> TaggingAvailableFilterParametersProviderByRule(TaggingRule rule, out int elCategoryId)
        {
            elCategoryId = rule.Category;
            // Substitutes: FaceBasedDetails, PointBasedDetails and PointBased map to
            // OST_StructConnections, PointAndHosted to OST_StructuralColumns, and
            // LinesAndCurvesBased to OST_StructuralFraming. A rule with a real category keeps it.
            elCategoryId = (elCategoryId == -1 && (rule.GroupId == (int)ElementGroupType.FaceBasedDetails || rule.GroupId == (int)ElementGroupType.PointBasedDetails || rule.GroupId == (int)ElementGroupType.PointBased) ? (int)BuiltInCategory.OST_StructConnections : elCategoryId);
            elCategoryId = (elCategoryId == -1 && rule.GroupId == (int)ElementGroupType.PointAndHosted ? (int)BuiltInCategory.OST_StructuralColumns : elCategoryId);
            elCategoryId = (elCategoryId == -1 && rule.GroupId == (int)ElementGroupType.LinesAndCurvesBased ? (int)BuiltInCategory.OST_StructuralFraming : elCategoryId);



            var builtInFiltersCopy = new List<IFilterBy<Element, Parameter, object>>(_builtInFilters);
            if (TaggingAvailableFilterParametersProvider.CachedParametersByCategory.ContainsKey(elCategoryId) &&
                TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId].Count > 1)
            {
                if (!TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId].Any(x => x is EmptyFilterBy<Element, Parameter>))
                {
                    TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId].Insert(0, new EmptyFilterBy<Element, Parameter>());
                }
                return TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId];
            }
            // For face-based detail rules whose category has no usable cache, the lookup is
            // retried with OST_GenericModel, and elCategoryId then reports OST_GenericModel.
            // Example: category -1, FaceBasedDetails, no connection cache gives the generic model
            // list if it has more than one entry.
            if(rule.GroupId == (int)ElementGroupType.FaceBasedDetails)
            {
                elCategoryId = (int)BuiltInCategory.OST_GenericModel;
                if (!(TaggingAvailableFilterParametersProvider.CachedParametersByCategory.ContainsKey(elCategoryId) &&
                TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId].Count > 1))
                    return builtInFiltersCopy;
            }
            else return builtInFiltersCopy;
            if (!TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId].Any(x => x is EmptyFilterBy<Element, Parameter>))
            {
                TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId].Insert(0, new EmptyFilterBy<Element, Parameter>());
            }
            return TaggingAvailableFilterParametersProvider.CachedParametersByCategory[elCategoryId];
        }

        /// <summary>
        /// Sets the configuration root and repository path, then rebuilds the static filter state
        /// only on the first call, after the active document's path changes, or when
        /// forceFullReload is true.
        /// </summary>
        public static void TryInitialize(UIApplication uiApp, ISmartDimensionsAvailableParameterFilters availableFiltersProvider = null, bool forceFullReload = false)
        {
            // The configured path from the framing settings wins; an empty one falls back to the
            // shared workshop and dimensioning root folder.
            var path = FramingConfigurationPathConfigUtils.GetPathSettings();
            if (string.IsNullOrEmpty(path))
            {
                path = GLOBAL_PARAMETERS.GetRootFolderOfWorkshopAndDimensioning();
            }

            // When IsWoodFramingCltOrSmartDocumentation is true, the root path setting is left as
            // it already is.
            if (AppDomainUtils.ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
            {

            }
            else
            {
                AppDomainUtils.ConfigAppDomain.SetValue("ApplicationData_ConfigsRootPath", path);
            }

            SetTaggingConfigPath(uiApp.ActiveUIDocument.Document);
            // _docpathName is updated only after a successful rebuild, so a failed rebuild is
            // tried again on the next call.
            if (_docpathName == null || (_docpathName != uiApp.ActiveUIDocument.Document.PathName)||forceFullReload)
            {
                InitSmartTagsConfigManager(uiApp, availableFiltersProvider);
                _docpathName = uiApp.ActiveUIDocument.Document.PathName;
            }
        }

        /// <summary>
        /// Builds the per-document filter state: loads the document's tag types, selects the
        /// parameter provider, and rebuilds _builtInFilters.
        /// </summary>
        private static void InitSmartTagsConfigManager(
            UIApplication uiApp,
            ISmartDimensionsAvailableParameterFilters availableFiltersProvider = null)
        {
            SetTaggingConfigPath(uiApp.ActiveUIDocument.Document);
            LoadDocumentTagTypes(uiApp.ActiveUIDocument.Document);
             var doc = uiApp.ActiveUIDocument.Document;

            // A caller-supplied provider is used as given; otherwise one is built from the
            // document and its shared parameters.
            if (availableFiltersProvider != null)
            {
                TaggingAvailableFilterParametersProvider = availableFiltersProvider;
                
            }
            else
            {
                var quick = new QuickProvider<Document>(doc);
                var sharedParameterProvider = new DocumentSharedParameterProvider(quick);
                TaggingAvailableFilterParametersProvider = new SmartDimensionsAvailableParametersProvider(uiApp.ActiveUIDocument.Document, sharedParameterProvider);
            }
            // The family and type filters get name value providers, so they compare family and
            // type names.
            var category = ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ELEM_FAMILY_PARAM, doc, StorageType.String);
            category.ValueProvider = new FamilyNameProvider();
            var name = ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ELEM_TYPE_PARAM, doc, StorageType.String);
            name.ValueProvider = new TypeNameProvider();

            // Rebuilt from scratch with 14 entries: EmptyFilterBy first, then the family and type
            // name filters, eleven string parameter filters and one ElementId filter for the
            // level.
            _builtInFilters = new List<IFilterBy<Element, Parameter, object>>();
            _builtInFilters.Add(new EmptyFilterBy<Element, Parameter>());
            _builtInFilters.Add(category);
            _builtInFilters.Add(name);
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.UNIFORMAT_CODE, doc, StorageType.String, null ,true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.UNIFORMAT_DESCRIPTION, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.KEYNOTE_PARAM, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_URL, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_DESCRIPTION, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.DOOR_FIRE_RATING, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_COST, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_MODEL, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_TYPE_MARK, doc, StorageType.String, null, true));
            _builtInFilters.Add(ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.FAMILY_LEVEL_PARAM, doc, StorageType.ElementId, null, false));
        }

        /// <summary>
        /// Opens the tagging configuration editor for the active document and returns the result of
        /// its ShowView.
        /// </summary>
        public static bool ShowStags(UIApplication uiApp, BitmapImage imgDoc = null)
        {
            // Forces a full reload so the editor's filter lists reflect the current document even
            // if its path is unchanged.
            TryInitialize(uiApp, forceFullReload:true);
            GLOBAL_SETTINGS.DocumentStatic = uiApp.ActiveUIDocument.Document;
            SetTaggingConfigPath(uiApp.ActiveUIDocument.Document);
            var tvc = new TreeConfigMainWindow("D1CE403F-9D94-4ADE-A960-B9B98A9D57A5", true, imgDoc);
            TreeConfigWindowHelper.SetTemplateDictionaries(tvc);
            MainTreeViewModelProvider.InjectPlusMinusTabDictionary(tvc);
            ConfigurationFileRepository<TaggingConfiguration> taggingRepository = GetRepository(false);
            // One event aggregator is shared by the tree, selection and main view models, so their
            // events reach each other.
            EventAggregator eventAggregator = new EventAggregator();
            TaggingTreeViewModel editorTreeViewModel = new TaggingTreeViewModel(tvc, eventAggregator, uiApp);
            var configurationSelectionViewModel = new TaggingTreeConfigurationSelectionViewModel(tvc, editorTreeViewModel, taggingRepository, eventAggregator);

            var mainTreeViewModel = new TaggingMainTreeViewModel(tvc, eventAggregator, editorTreeViewModel, configurationSelectionViewModel);
            ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(tvc, "SmartTagsConfigView.xml");
            // Wires the tree window and its view models, then shows the window through the main
            // view model.
            return mainTreeViewModel.ShowView();
        }
    }


}
