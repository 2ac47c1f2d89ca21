/*
 * Builds the tree of nodes and tabs for a CNC/part marking configuration window from a
 * MarkingConfigVM settings object, guided by the flags in MarkingConfigUISettings. The constructor
 * stores the settings, subscribes to their PropertyChanged event and calls InitTabs. InitTabs adds
 * one TreeViewNodeProvider per enabled flag, each with its own collection of tab providers whose
 * Data points at a part of the settings. Missing naming rules are filled with new
 * NamingRuleByParameter objects, and their list-selection view models get a default parameter when
 * nothing is selected. Filter view models passed in per category are loaded from the saved filter
 * rules and stored back on the settings. Once the tree is built, and after each settings property
 * change, SettingsChangeed calls RefreshTabImages on every tab provider through reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Common.Filtering.Model;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Ac.Mui;
using BelveTra.BimCore.Models.NamingPartInfo;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Utilities;
using Visibility = System.Windows.Visibility;
using System.Reflection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
    /// <summary>
    /// view model for CNC/part marking configuration
    /// </summary>
    public class MarkingConfigTreeWindowVM : TreeWindowVM
    {

        /// <summary>
        /// Backing field for RDOC. The property only reads and writes it, and nothing else in this
        /// class uses it.
        /// </summary>
        private WPF_DOC_HACk _rdoc;


        /// <summary>
        /// revit document to use
        /// </summary>
        public WPF_DOC_HACk RDOC
        {
            get { return _rdoc; }
            set
            {
                _rdoc = value;
            }
        }
        /// <summary>
        /// file configuration settings
        /// </summary>
        public MarkingConfigVM SAS
        {
            get
            {
                // Returns the settings object that every tab's Data and each naming rule view
                // model built in InitTabs point into.
                return _sas;
            }
            set
            {
                // Replacing the settings here does not move the PropertyChanged subscription made
                // in the constructor, which stays on the original object. SettingsChangeed,
                // however, always passes the current SAS value to the tab providers.
                _sas = value;

            }
        }
        /// <summary>
        /// file configuration settings
        /// </summary>
        MarkingConfigVM _sas = new MarkingConfigVM();

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="sas"></param>
        public MarkingConfigTreeWindowVM(
            MarkingConfigVM sas,
            MarkingConfigUISettings markingUiSettings,
            Dictionary<MarkingUiCategory, FilteringBy3ViewModel<Element, Parameter, object>> filteringVmsByCategories,
            Dictionary<MarkingUiCategory, List<ParamInfo>> availableNnamingPartsByCategories
            )
        {
            // Replaces the default instance from the field initializer with the caller's settings.
            // A null sas makes the subscription on the next line throw NullReferenceException.
            _sas = sas;
            // The handler ignores its arguments and refreshes the tab images of the whole tree.
            // Any settings property change therefore refreshes every tab, not only the tab bound
            // to the changed property.
            _sas.PropertyChanged += SettingsChangeed;
            // InitTabs adds nodes in a fixed order: Frame, Plates/Rim Joists, Studs/Joists, CLT
            // Panels, Element Filtering, Wooden Details and then Wooden Details Filtering. A
            // disabled flag just leaves its node out, so the tree order follows the order of the
            // if blocks below.
            InitTabs(markingUiSettings, filteringVmsByCategories, availableNnamingPartsByCategories);
        }

        /// <summary>
        /// Pack URI prefix for the tree node icons inside this assembly. Each node appends a file
        /// name to it, for example the Plates node ends up with the prefix followed by "Plate.png".
        /// </summary>
        string TreeImagesBasePath => "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images\\Tree\\";

        /// <summary>
        /// view model of available tabs
        /// </summary>
        private void InitTabs(
            MarkingConfigUISettings markingUiSettings,
            Dictionary<MarkingUiCategory, FilteringBy3ViewModel<Element, Parameter, object>> filteringVmsByCategories,
            Dictionary<MarkingUiCategory, List<ParamInfo>> availableNamingPartsByCategoriesVms)
        {

            // The Frame node holds three parameter-naming tabs (job, bundle and component name),
            // all built from the HostFrame parameter list.
            if (markingUiSettings.AddFrameNamingNode)
            {
                // Each node gets a fresh tab collection, so tab providers are never shared between
                // nodes.
                ObservableCollectionEx<ITreeViewTabProvider> t = new ObservableCollectionEx<ITreeViewTabProvider>();

                // With a null naming-parts dictionary the Frame node is still added, but with no
                // tabs. When the dictionary is not null, it must contain the HostFrame key,
                // because InitNamigRulesViewModel indexes it directly and this branch does not
                // check the key first.
                if (availableNamingPartsByCategoriesVms != null)
                {
                    #region frame naming tabs

                    // With no saved frame rules, a default configuration is created before any of
                    // its sub-rules are touched. The null checks below depend on FrameMarkingRules
                    // being non-null.
                    if (_sas.FrameMarkingRules == null)
                    {
                        _sas.FrameMarkingRules = CNCMarkingRuleByParameters.CreateDefaultFrameNamigConfiguration();
                    }

                    // The view model is built from the rule object, so a rule must exist first; a
                    // freshly created rule starts with an empty selection.
                    if (_sas.FrameMarkingRules.FrameNamingRule == null)
                    {
                        _sas.FrameMarkingRules.FrameNamingRule = new NamingRuleByParameter();
                    }

                    // The view model is stored back on the rules object, so the tab's Data and the
                    // settings share the same instance. Edits made in the tab are therefore
                    // visible through SAS.
                    _sas.FrameMarkingRules.FrameNamingRuleVM = this.InitFrameNamigRulesViewModel(_sas.FrameMarkingRules.FrameNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.HostFrame);

                    // All parameter-naming tabs share the "MarkingByParametersConfigTab" key and
                    // differ only in label and Data. The label is looked up by resource key, with
                    // the English text as fallback.
                    FrameMarkingConfigTabProvider jobNameTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelJobName", "Job Name"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.FrameMarkingRules.FrameNamingRuleVM
                    };

                    // Tabs appear in the order they are added: job name, bundle name, then
                    // component name.
                    t.Add(jobNameTabProv);



                    // The mark naming rule backs the tab labelled "Bundle Name"; it gets the same
                    // null fill-in and view model setup as the job name rule.
                    if (_sas.FrameMarkingRules.MarkNamingRule == null)
                    {
                        _sas.FrameMarkingRules.MarkNamingRule = new NamingRuleByParameter();
                    }

                    // This uses the same HostFrame parameter list and the same default
                    // preselection as the job name rule.
                    _sas.FrameMarkingRules.MarkNamingRuleVM = this.InitFrameNamigRulesViewModel(_sas.FrameMarkingRules.MarkNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.HostFrame);

                    FrameMarkingConfigTabProvider bundlenameTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelBundleName", "Bundle Name"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.FrameMarkingRules.MarkNamingRuleVM
                    };

                    t.Add(bundlenameTabProv);


                    // The component naming rule is handled like the two rules above.
                    if (_sas.FrameMarkingRules.ComponentNamingRule == null)
                    {
                        _sas.FrameMarkingRules.ComponentNamingRule = new NamingRuleByParameter();
                    }

                    _sas.FrameMarkingRules.ComponentNamingRuleVM = this.InitFrameNamigRulesViewModel(_sas.FrameMarkingRules.ComponentNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.HostFrame);

                    FrameMarkingConfigTabProvider componentnameTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelComponentName", "Component Name"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.FrameMarkingRules.ComponentNamingRuleVM
                    };

                    t.Add(componentnameTabProv);
                    #endregion
                }

                // Data is FrameMarkingRules, which stays null when no rules were saved and the
                // naming-parts dictionary was null, because the default is only created inside the
                // branch above. VisibilitySettings indexes TabsUiSettings directly, so the
                // HostFrame entry must exist.
                TreeViewNodeProvider pnode = new TreeViewNodeProvider(Localization.GetString("globalCaptionFrameMark", "Frame"), t, "FrameMarkingSettings")
                {
                    ImageResourceName = TreeImagesBasePath + "MainSettings.png",
                    Data = _sas.FrameMarkingRules,
                    VisibilitySettings = markingUiSettings.TabsUiSettings[MarkingUiCategory.HostFrame]
                };
                TreeNodes.Add(pnode);
            }

            // The Plates/Rim Joists node binds every tab to PlatesMarkingRules or to one of its
            // naming rule view models.
            if (markingUiSettings.AddPlatesMarkingNode)
            {
                ObservableCollectionEx<ITreeViewTabProvider> t = new ObservableCollectionEx<ITreeViewTabProvider>();

                // The common settings tab is optional; the Mark tab below is always added when
                // this node exists.
                if (markingUiSettings.AddCommonSettingsTab)
                {
                    PlatesMarkingConfigTabProvider commonTabProv = new PlatesMarkingConfigTabProvider("CommonPlatesMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionCommonMarkingConfiguration", "Common Settings"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.PlatesMarkingRules
                    };

                    t.Add(commonTabProv);
                }

                // The Mark tab is the only tab this node always contains.
                PlatesMarkingConfigTabProvider platesmarkingTabProv = new PlatesMarkingConfigTabProvider("MarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionMarkingConfiguration", "Mark"))
                {
                    TabOutterImageVisible = false,
                    GroupBoxDisplayName = null,
                    Data = _sas.PlatesMarkingRules
                };

                t.Add(platesmarkingTabProv);

                // The material tab needs both the flag and a StructuralFraming entry in the
                // naming-parts dictionary. The null-conditional access with "?? false" treats a
                // null dictionary the same as a missing key.
                if (markingUiSettings.AddMaterialTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region material tab

                    if (_sas.PlatesMarkingRules.MaterialNamingRule == null)
                    {
                        _sas.PlatesMarkingRules.MaterialNamingRule = new NamingRuleByParameter();
                    }

                    // Material uses its own default-selection order from
                    // InitMaterialNamigRulesViewModel, preferring the structural material
                    // parameter.
                    _sas.PlatesMarkingRules.MaterialNamingRuleVM = this.InitMaterialNamigRulesViewModel(_sas.PlatesMarkingRules.MaterialNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    // Although this tab sits in the Plates node, it uses
                    // FrameMarkingConfigTabProvider with the shared parameter-naming key, because
                    // its Data is a naming view model rather than the plates rules.
                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelMaterial", "Material"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.PlatesMarkingRules.MaterialNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }

                // The Type Name tab is built like the material tab, with its default chosen by
                // InitMemberTypesNamigRulesViewModel.
                if (markingUiSettings.AddMemberTypeNameTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region MemberTypeName tab

                    if (_sas.PlatesMarkingRules.MemberTypeNamingRule == null)
                    {
                        _sas.PlatesMarkingRules.MemberTypeNamingRule = new NamingRuleByParameter();
                    }

                    // The member type view model is stored back on PlatesMarkingRules, as with the
                    // other naming rules.
                    _sas.PlatesMarkingRules.MemberTypeNamingRuleVM = this.InitMemberTypesNamigRulesViewModel(_sas.PlatesMarkingRules.MemberTypeNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelTypeName", "Type Name"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.PlatesMarkingRules.MemberTypeNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }

                // The Type ID tab is built from its own rule but uses the same default-selection
                // chain as the Type Name tab.
                if (markingUiSettings.AddMemberTypeIdNameTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region MemberTypeIdName tab

                    if (_sas.PlatesMarkingRules.MemberTypeIdNamingRule == null)
                    {
                        _sas.PlatesMarkingRules.MemberTypeIdNamingRule = new NamingRuleByParameter();
                    }

                    // The type ID and type name rules share the StructuralFraming parameter list
                    // but keep separate selections.
                    _sas.PlatesMarkingRules.MemberTypeIdNamingRuleVM = this.InitMemberTypesNamigRulesViewModel(_sas.PlatesMarkingRules.MemberTypeIdNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelTypeID", "Type ID"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.PlatesMarkingRules.MemberTypeIdNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }

                // Despite the flag's name, this does not add a separate node. It adds a Module
                // Mark tab inside the Plates node, bound to PlatesMarkingRules.
                if (markingUiSettings.AddModuleMarkingNode)
                {
                    ModuleMarkingConfigTabProvider modulemarkTabProv = new ModuleMarkingConfigTabProvider("ModuleMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionModuleMarkingConfiguration", "Module Mark"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.PlatesMarkingRules
                    };

                    t.Add(modulemarkTabProv);
                }

                // Only Visibility.Visible adds the position marking tab; Hidden and Collapsed both
                // leave it out.
                if (markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming].PrintElementPositionMarkingVisible == Visibility.Visible)
                {
                    PlatesMarkingConfigTabProvider tProv = new PlatesMarkingConfigTabProvider("PositionMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionPositionMarkingConfiguration", "Position Marking"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.PlatesMarkingRules
                    };

                    t.Add(tProv);
                }

                // The annotation tab follows the same visibility rule, using the StructuralFraming
                // tab settings.
                if (markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming].ElementAnnotationTabVisible == Visibility.Visible)
                {
                    PlatesMarkingConfigTabProvider tProv = new PlatesMarkingConfigTabProvider("ElementAnnotationConfigTab", FramingLocalizationUtils.GetString("labelAnnotation", "Annotation"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.PlatesMarkingRules
                    };

                    t.Add(tProv);
                }

                // The node's Data is the whole PlatesMarkingRules object, and its visibility
                // follows the StructuralFraming tab settings.
                TreeViewNodeProvider pnode = new TreeViewNodeProvider(Localization.GetString("globalCaptionPlatesAndRimJoists", "Plates/Rim Joists"), t, "PlatesMarkingSettings")
                {
                    ImageResourceName = TreeImagesBasePath + "Plate.png",
                    Data = _sas.PlatesMarkingRules,
                    VisibilitySettings = markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming]
                };
                // Adding to TreeNodes only after all tabs are collected means the node appears
                // with its full tab list.
                TreeNodes.Add(pnode);
            }

            // The Studs/Joists node mirrors the Plates node, but binds to StudsMarkingRules and
            // its naming rule view models.
            if (markingUiSettings.AddStudsMarkingNode)
            {
                // A new collection is used for this node; the Plates node's collection is not
                // reused.
                ObservableCollectionEx<ITreeViewTabProvider> t = new ObservableCollectionEx<ITreeViewTabProvider>();

                if (markingUiSettings.AddCommonSettingsTab)
                {
                    StudsMarkingConfigTabProvider commonTabProv = new StudsMarkingConfigTabProvider("CommonStudsMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionCommonMarkingConfiguration", "Common Settings"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.StudsMarkingRules
                    };

                    t.Add(commonTabProv);
                }

                // The Mark tab is always present in this node.
                StudsMarkingConfigTabProvider studsmarkingTabProv = new StudsMarkingConfigTabProvider("MarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionMarkingConfiguration", "Mark"))
                {
                    TabOutterImageVisible = false,
                    GroupBoxDisplayName = null,
                    Data = _sas.StudsMarkingRules
                };

                t.Add(studsmarkingTabProv);

                // Material uses the StructuralFraming parameter list, with the same
                // null-dictionary handling as in the Plates node.
                if (markingUiSettings.AddMaterialTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region material tab

                    if (_sas.StudsMarkingRules.MaterialNamingRule == null)
                    {
                        _sas.StudsMarkingRules.MaterialNamingRule = new NamingRuleByParameter();
                    }

                    // Studs keep their own material rule and view model, separate from the plates
                    // ones, even though both draw from the same parameter list.
                    _sas.StudsMarkingRules.MaterialNamingRuleVM = this.InitMaterialNamigRulesViewModel(_sas.StudsMarkingRules.MaterialNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelMaterial", "Material"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.StudsMarkingRules.MaterialNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }

                // The Type Name tab for studs is built from
                // StudsMarkingRules.MemberTypeNamingRule.
                if (markingUiSettings.AddMemberTypeNameTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region MemberTypeName tab

                    if (_sas.StudsMarkingRules.MemberTypeNamingRule == null)
                    {
                        _sas.StudsMarkingRules.MemberTypeNamingRule = new NamingRuleByParameter();
                    }

                    _sas.StudsMarkingRules.MemberTypeNamingRuleVM = this.InitMemberTypesNamigRulesViewModel(_sas.StudsMarkingRules.MemberTypeNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelTypeName", "Type Name"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.StudsMarkingRules.MemberTypeNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }

                // The Type ID tab for studs is built from
                // StudsMarkingRules.MemberTypeIdNamingRule.
                if (markingUiSettings.AddMemberTypeIdNameTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region MemberTypeIdName tab

                    if (_sas.StudsMarkingRules.MemberTypeIdNamingRule == null)
                    {
                        _sas.StudsMarkingRules.MemberTypeIdNamingRule = new NamingRuleByParameter();
                    }

                    _sas.StudsMarkingRules.MemberTypeIdNamingRuleVM = this.InitMemberTypesNamigRulesViewModel(_sas.StudsMarkingRules.MemberTypeIdNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelTypeID", "Type ID"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.StudsMarkingRules.MemberTypeIdNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }

                // As in the Plates node, this adds a Module Mark tab to the existing node and does
                // not create a new node.
                if (markingUiSettings.AddModuleMarkingNode)
                {
                    ModuleMarkingConfigTabProvider tProv = new ModuleMarkingConfigTabProvider("ModuleMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionModuleMarkingConfiguration", "Module Mark"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.StudsMarkingRules
                    };

                    t.Add(tProv);
                }

                // The position marking tab for studs is gated by the same StructuralFraming
                // visibility setting as for plates.
                if (markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming].PrintElementPositionMarkingVisible == Visibility.Visible)
                {
                    StudsMarkingConfigTabProvider tProv = new StudsMarkingConfigTabProvider("PositionMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionPositionMarkingConfiguration", "Position Marking"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.StudsMarkingRules
                    };

                    t.Add(tProv);
                }

                // The annotation tab here is bound to StudsMarkingRules.
                if (markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming].ElementAnnotationTabVisible == Visibility.Visible)
                {
                    PlatesMarkingConfigTabProvider tProv = new PlatesMarkingConfigTabProvider("ElementAnnotationConfigTab", FramingLocalizationUtils.GetString("labelAnnotation", "Annotation"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.StudsMarkingRules
                    };

                    t.Add(tProv);
                }

                // This node sets only its image and visibility; its tabs carry StudsMarkingRules
                // as their Data.
                TreeViewNodeProvider pnode = new TreeViewNodeProvider(Localization.GetString("globalCaptionStudsAndJoists", "Studs/Joists"), t, "StudsMarkingSettings")
                {
                    ImageResourceName = TreeImagesBasePath + "Stud.png",
                    VisibilitySettings = markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming]
                };
                TreeNodes.Add(pnode);
            }

            // The CLT Panels node has just the optional common settings tab and the Mark tab, both
            // bound to CltPanelsMarkingRules, and no naming rule tabs.
            if (markingUiSettings.AddCltPanelsMarkingNode)
            {
                ObservableCollectionEx<ITreeViewTabProvider> t = new ObservableCollectionEx<ITreeViewTabProvider>();

                if (markingUiSettings.AddCommonSettingsTab)
                {
                    CltPanelsMarkingConfigTabProvider commonTabProv = new CltPanelsMarkingConfigTabProvider("CommonMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionCommonMarkingConfiguration", "Common Settings"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.CltPanelsMarkingRules
                    };

                    t.Add(commonTabProv);
                }

                CltPanelsMarkingConfigTabProvider platesmarkingTabProv = new CltPanelsMarkingConfigTabProvider("MarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionMarkingConfiguration", "Mark"))
                {
                    TabOutterImageVisible = false,
                    GroupBoxDisplayName = null,
                    Data = _sas.CltPanelsMarkingRules
                };

                t.Add(platesmarkingTabProv);

                // Visibility follows the StructuralFraming tab settings.
                TreeViewNodeProvider pnode = new TreeViewNodeProvider(Localization.GetString("globalCaptionCltPanels", "CLT Panels"), t, "CltPanelsMarkingSettings")
                {
                    ImageResourceName = TreeImagesBasePath + "CltPanels.png",
                    VisibilitySettings = markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming]
                };
                TreeNodes.Add(pnode);
            }

            // The Element Filtering node can hold up to two tabs, one for structural framing
            // filters and one for part filters.
            if (markingUiSettings.AddFiltersNode)
            {
                ObservableCollectionEx<ITreeViewTabProvider> t = new ObservableCollectionEx<ITreeViewTabProvider>();
                // The StructuralFraming filter tab needs a non-null dictionary, the key, and a
                // non-null view model under that key. Otherwise this node gets no framing filter
                // tab.
                if (filteringVmsByCategories != null && filteringVmsByCategories.ContainsKey(MarkingUiCategory.StructuralFraming) && filteringVmsByCategories[MarkingUiCategory.StructuralFraming] != null)
                {
                    // Loads the view model's three filters from the saved rules. A null
                    // FilterRules or Filters passes null as the config. A non-null Filters is read
                    // at indexes 0, 1 and 2, so it needs at least three entries.
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.StructuralFraming].Filter1, _sas.FilterRules?.Filters?[0]);
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.StructuralFraming].Filter2, _sas.FilterRules?.Filters?[1]);
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.StructuralFraming].Filter3, _sas.FilterRules?.Filters?[2]);
                    // The loaded view model is stored on the settings, so the tab below and the
                    // node's Data reach the same filter state as SAS.
                    _sas.FilteringVM = filteringVmsByCategories[MarkingUiCategory.StructuralFraming];

                    // Filter tabs use StudsMarkingConfigTabProvider with the "FilteringConfigTab"
                    // key, and their Data is the filter view model itself.
                    StudsMarkingConfigTabProvider studsmarkingTabProv = new StudsMarkingConfigTabProvider("FilteringConfigTab", FramingLocalizationUtils.GetString("globalCaptionStructuralFraming", "Structural Framing"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.FilteringVM
                    };

                    t.Add(studsmarkingTabProv);
                }

                // The parts filter tab also needs the AddPartFiltersTab flag. It is loaded from
                // FilterPartsRules with the same three-slot indexing as above.
                if (markingUiSettings.AddPartFiltersTab && filteringVmsByCategories != null && filteringVmsByCategories.ContainsKey(MarkingUiCategory.Parts) && filteringVmsByCategories[MarkingUiCategory.Parts] != null)
                {
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.Parts].Filter1, _sas.FilterPartsRules?.Filters?[0]);
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.Parts].Filter2, _sas.FilterPartsRules?.Filters?[1]);
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.Parts].Filter3, _sas.FilterPartsRules?.Filters?[2]);

                    // The parts filter state is kept apart from the framing filter state through
                    // its own settings property.
                    _sas.FilteringPartsVM = filteringVmsByCategories[MarkingUiCategory.Parts];

                    StudsMarkingConfigTabProvider studsmarkingTabProv = new StudsMarkingConfigTabProvider("FilteringConfigTab", FramingLocalizationUtils.GetString("globalCaptionParts", "Parts Filtering"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.FilteringPartsVM
                    };

                    t.Add(studsmarkingTabProv);
                }

                // Data is FilteringVM, which keeps its earlier value when the framing filter
                // branch was skipped. VisibilitySettings is the whole markingUiSettings object
                // rather than a per-category entry.
                TreeViewNodeProvider pnode = new TreeViewNodeProvider(Localization.GetString("globalCaptionElementFiltering", "Element Filtering"), t, "FilteringSettings")
                {
                    ImageResourceName = TreeImagesBasePath + "Stud.png",
                    Data = _sas.FilteringVM,
                    VisibilitySettings = markingUiSettings
                };
                TreeNodes.Add(pnode);
            }

            // The Wooden Details node binds its tabs to WoodenDetailsMarkingRules. It can be
            // followed by a separate details filtering node.
            if (markingUiSettings.AddDetailsNode)
            {
                ObservableCollectionEx<ITreeViewTabProvider> t = new ObservableCollectionEx<ITreeViewTabProvider>();

                if (markingUiSettings.AddCommonSettingsTab)
                {
                    DetailsMarkingConfigTabProvider commonTabProv = new DetailsMarkingConfigTabProvider("CommonMarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionCommonMarkingConfiguration", "Common Settings"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.WoodenDetailsMarkingRules
                    };

                    t.Add(commonTabProv);
                }

                // The Mark tab is always added to this node.
                DetailsMarkingConfigTabProvider detailsmarkingTabProv = new DetailsMarkingConfigTabProvider("MarkingConfigTab", FramingLocalizationUtils.GetString("globalCaptionMarkingConfiguration", "Mark"))
                {
                    TabOutterImageVisible = false,
                    GroupBoxDisplayName = null,
                    Data = _sas.WoodenDetailsMarkingRules
                };

                t.Add(detailsmarkingTabProv);

                // Unlike the other nodes, material naming here depends on the
                // StructuralFramingDetails parameter list.
                if (markingUiSettings.AddMaterialTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFramingDetails) ?? false))
                {
                    #region material tab

                    if (_sas.WoodenDetailsMarkingRules.MaterialNamingRule == null)
                    {
                        _sas.WoodenDetailsMarkingRules.MaterialNamingRule = new NamingRuleByParameter();
                    }

                    // The rule view model is built and stored even when the tab ends up hidden by
                    // the count check below.
                    _sas.WoodenDetailsMarkingRules.MaterialNamingRuleVM = this.InitMaterialNamigRulesViewModel(_sas.WoodenDetailsMarkingRules.MaterialNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFramingDetails);

                    // Example: if the StructuralFramingDetails entry is an empty list,
                    // MaterialNamingRuleVM is still set on the settings, but no Material tab is
                    // added.
                    if (availableNamingPartsByCategoriesVms[MarkingUiCategory.StructuralFramingDetails].Count > 0)
                    {
                        FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelMaterial", "Material"))
                        {
                            TabOutterImageVisible = false,
                            GroupBoxDisplayName = null,
                            Data = _sas.WoodenDetailsMarkingRules.MaterialNamingRuleVM
                        };

                        t.Add(materialTabProv);
                    }

                    #endregion
                }

                // The Type Name and Type ID tabs of this node check for, and read from, the
                // StructuralFraming parameter list, not the details one.
                if (markingUiSettings.AddMemberTypeNameTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region MemberTypeName tab

                    if (_sas.WoodenDetailsMarkingRules.MemberTypeNamingRule == null)
                    {
                        _sas.WoodenDetailsMarkingRules.MemberTypeNamingRule = new NamingRuleByParameter();
                    }

                    _sas.WoodenDetailsMarkingRules.MemberTypeNamingRuleVM = this.InitMemberTypesNamigRulesViewModel(_sas.WoodenDetailsMarkingRules.MemberTypeNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelTypeName", "Type Name"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.WoodenDetailsMarkingRules.MemberTypeNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }

                // The Type ID tab of this node follows the same pattern, using
                // WoodenDetailsMarkingRules.MemberTypeIdNamingRule.
                if (markingUiSettings.AddMemberTypeIdNameTab && (availableNamingPartsByCategoriesVms?.ContainsKey(MarkingUiCategory.StructuralFraming) ?? false))
                {
                    #region MemberTypeIdName tab

                    if (_sas.WoodenDetailsMarkingRules.MemberTypeIdNamingRule == null)
                    {
                        _sas.WoodenDetailsMarkingRules.MemberTypeIdNamingRule = new NamingRuleByParameter();
                    }

                    _sas.WoodenDetailsMarkingRules.MemberTypeIdNamingRuleVM = this.InitMemberTypesNamigRulesViewModel(_sas.WoodenDetailsMarkingRules.MemberTypeIdNamingRule, availableNamingPartsByCategoriesVms, MarkingUiCategory.StructuralFraming);


                    FrameMarkingConfigTabProvider materialTabProv = new FrameMarkingConfigTabProvider("MarkingByParametersConfigTab", FramingLocalizationUtils.GetString("labelTypeID", "Type ID"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.WoodenDetailsMarkingRules.MemberTypeIdNamingRuleVM
                    };

                    t.Add(materialTabProv);
                    #endregion
                }


                // The details node is added before the optional details filtering node, so the
                // filtering node directly follows it in the tree.
                TreeViewNodeProvider pnode = new TreeViewNodeProvider(Localization.GetString("globalCaptionWoodenDetails", "Wooden Details"), t, "DetailsMarkingSettings")
                {
                    ImageResourceName = TreeImagesBasePath + "WoodDetails.png",
                    Data = _sas.WoodenDetailsMarkingRules,
                    VisibilitySettings = markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFramingDetails]
                };
                TreeNodes.Add(pnode);

                // The details filtering node is created only inside the AddDetailsNode branch. It
                // needs a non-null StructuralFramingDetails filter view model and does not depend
                // on AddFiltersNode.
                if (filteringVmsByCategories != null && filteringVmsByCategories.ContainsKey(MarkingUiCategory.StructuralFramingDetails) && filteringVmsByCategories[MarkingUiCategory.StructuralFramingDetails] != null)
                {
                    // Loads the three details filter slots from FilterDetailsRules, with the same
                    // null handling and three-entry indexing as the other filter blocks.
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.StructuralFramingDetails].Filter1, _sas.FilterDetailsRules?.Filters?[0]);
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.StructuralFramingDetails].Filter2, _sas.FilterDetailsRules?.Filters?[1]);
                    PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(filteringVmsByCategories[MarkingUiCategory.StructuralFramingDetails].Filter3, _sas.FilterDetailsRules?.Filters?[2]);

                    _sas.FilteringDetailsVM = filteringVmsByCategories[MarkingUiCategory.StructuralFramingDetails];
                    // The filtering node gets its own tab collection, separate from the details
                    // node's collection t.
                    ObservableCollectionEx<ITreeViewTabProvider> t1 = new ObservableCollectionEx<ITreeViewTabProvider>();
                    StudsMarkingConfigTabProvider studsmarkingTabProv = new StudsMarkingConfigTabProvider("FilteringConfigTab", FramingLocalizationUtils.GetString("globalCaptionWoodenDetailsFiltering", "Wooden Details Filtering"))
                    {
                        TabOutterImageVisible = false,
                        GroupBoxDisplayName = null,
                        Data = _sas.FilteringDetailsVM
                    };

                    t1.Add(studsmarkingTabProv);

                    // This second node's visibility comes from the StructuralFraming tab settings,
                    // not the StructuralFramingDetails ones used by the details node above.
                    TreeViewNodeProvider pnode1 = new TreeViewNodeProvider(Localization.GetString("globalCaptionWoodenDetailsFiltering", "Wooden Details Filtering"), t1, "FilteringDetailsSettings")
                    {
                        ImageResourceName = TreeImagesBasePath + "Stud.png",
                        Data = _sas.FilteringDetailsVM,
                        VisibilitySettings = markingUiSettings.TabsUiSettings[MarkingUiCategory.StructuralFraming]
                    };
                    TreeNodes.Add(pnode1);
                }
            }

            // Runs the image refresh once after all nodes exist. Both arguments are null, which
            // works because SettingsChangeed never reads them.
            SettingsChangeed(null, null);
        }

        /// <summary>
        /// inits job name view model
        /// </summary>
        /// <param name="namingRules"></param>
        /// <returns></returns>
        private ListViewItemSelectionViewModel<NamingPartParamInfo> InitFrameNamigRulesViewModel(NamingRuleByParameter namingRules, Dictionary<MarkingUiCategory, List<ParamInfo>> namingPartsByCategoriesVms, MarkingUiCategory paramsCategory)
        {
            // Gets the base view model, then preselects a default only when no saved selection
            // exists.
            ListViewItemSelectionViewModel<NamingPartParamInfo> vm = this.InitNamigRulesViewModel(namingRules, namingPartsByCategoriesVms, paramsCategory);

            // A saved selection is left exactly as loaded, so the defaults below apply only to new
            // or empty rules.
            if (CollectionUtils.IsNullOrEmptyIList(vm.SelectedItems))
            {
                // Because both ids are tested in one predicate, whichever of the two comes first
                // in AvailableItems wins. If neither is present, the first available item is used.
                var i = vm.AvailableItems.FirstOrDefault(x => x.Id == "DOOR_NUMBER-Instance--1--1001203" || x.Id == "ALL_MODEL_MARK-Instance--1--1001203") ?? vm.AvailableItems.FirstOrDefault();
                // With an empty available list, nothing is selected and the selection stays empty.
                if (i != null)
                {
                    // The item is moved rather than copied, so it does not show up in both the
                    // available and the selected list.
                    vm.AvailableItems.Remove(i);
                    vm.SelectedItems.Add(i);
                }
            }

            return vm;
        }

        /// <summary>
        /// inits material naming view model
        /// </summary>
        /// <param name="namingRules"></param>
        /// <returns></returns>
        private ListViewItemSelectionViewModel<NamingPartParamInfo> InitMaterialNamigRulesViewModel(NamingRuleByParameter namingRules, Dictionary<MarkingUiCategory, List<ParamInfo>> namingPartsByCategoriesVms, MarkingUiCategory paramsCategory)
        {
            // Same pattern as the frame variant, but with a longer fallback chain aimed at
            // material parameters.
            ListViewItemSelectionViewModel<NamingPartParamInfo> vm = this.InitNamigRulesViewModel(namingRules, namingPartsByCategoriesVms, paramsCategory);

            if (CollectionUtils.IsNullOrEmptyIList(vm.SelectedItems))
            {
                // Each rule is tried only if all earlier ones found nothing. Example: with items
                // "Finish Material" (text) and "Mat Id" (ElementId storage), no Guid or exact
                // "material" name matches, so "Mat Id" is chosen by the third rule before the
                // name-contains rule is reached.
                var i = vm.AvailableItems.FirstOrDefault(x => x.Value.P.Guid == "STRUCTURAL_MATERIAL_PARAM-Type--1--1005500") ??
                    vm.AvailableItems.FirstOrDefault(x => x.Name.ToLower() == "material") ??
                    vm.AvailableItems.FirstOrDefault(x => x.Value.P.ParamStorageType == StorageType.ElementId) ??
                    vm.AvailableItems.FirstOrDefault(x => x.Name.ToLower().Contains("material")) ??
                    vm.AvailableItems.FirstOrDefault();

                // A null here means AvailableItems was empty.
                if (i != null)
                {
                    vm.AvailableItems.Remove(i);
                    vm.SelectedItems.Add(i);
                }
            }

            return vm;
        }

        /// <summary>
        /// inits member type naming view model
        /// </summary>
        /// <param name="namingRules"></param>
        /// <returns></returns>
        private ListViewItemSelectionViewModel<NamingPartParamInfo> InitMemberTypesNamigRulesViewModel(NamingRuleByParameter namingRules, Dictionary<MarkingUiCategory, List<ParamInfo>> namingPartsByCategoriesVms, MarkingUiCategory paramsCategory)
        {
            // Same pattern, used for both the Type Name and the Type ID rules of plates, studs and
            // wooden details.
            ListViewItemSelectionViewModel<NamingPartParamInfo> vm = this.InitNamigRulesViewModel(namingRules, namingPartsByCategoriesVms, paramsCategory);

            if (CollectionUtils.IsNullOrEmptyIList(vm.SelectedItems))
            {
                // Ids are tried one at a time in this order, so an earlier id wins even if a later
                // one appears first in the list. If none match, the first available item is used.
                var i = vm.AvailableItems.FirstOrDefault(x => x.Id == "Framing Member Description-InstanceShared-712e8e18-0163-48d2-95ec-842226a82b4a--1") ??
                    vm.AvailableItems.FirstOrDefault(x => x.Id == "Framing Member Type-InstanceShared-a7982d47-bfdc-4508-872a-c48c8a3909cd--1") ??
                    vm.AvailableItems.FirstOrDefault(x => x.Id == "Framing Member-InstanceShared-3897ac6d-c7e7-4a0b-96c7-751965dba46d--1") ??
                    vm.AvailableItems.FirstOrDefault(x => x.Id == "DOOR_NUMBER-Instance--1--1001203") ??
                    vm.AvailableItems.FirstOrDefault(x => x.Id == "ALL_MODEL_MARK-Instance--1--1001203") ??
                    vm.AvailableItems.FirstOrDefault();

                // Moving the default out of AvailableItems keeps the two lists disjoint.
                if (i != null)
                {
                    vm.AvailableItems.Remove(i);
                    vm.SelectedItems.Add(i);
                }

            }

            return vm;
        }

        /// <summary>
        /// inits naming rules view model
        /// </summary>
        /// <param name="namingRules"></param>
        /// <returns></returns>
        private ListViewItemSelectionViewModel<NamingPartParamInfo> InitNamigRulesViewModel(NamingRuleByParameter namingRules, Dictionary<MarkingUiCategory, List<ParamInfo>> namingPartsByCategoriesVms, MarkingUiCategory paramsCategory)
        {
            // Indexes the dictionary directly, so a missing category throws KeyNotFoundException
            // and a null dictionary throws NullReferenceException. The callers above check the key
            // first, except in the Frame branch.
            return NamingRuleByParameter.InitNamigRulesViewModel(namingRules, namingPartsByCategoriesVms[paramsCategory]);
        }

        /// <summary>
        /// refreshes the tab images after a settings change
        /// </summary>
        public void SettingsChangeed(object sender, PropertyChangedEventArgs e)
        {
            // The outer catch swallows any failure while walking the tree, so a refresh never
            // throws back to the PropertyChanged raiser or to the constructor.
            try
            {
                // Every node is visited, filter nodes included, and every tab in each node's
                // TabsProvider.
                foreach (var tn in TreeNodes)
                {
                    foreach (var t in tn.TabsProvider)
                    {
                        try
                        {
                            // GetMethod finds a public method by name only. When a provider type
                            // has no RefreshTabImages, mi is null and Invoke throws, and the inner
                            // catch skips that tab.
                            MethodInfo mi = t.GetType().GetMethod("RefreshTabImages");
                            // Passes the current SAS value, not the event sender. The method must
                            // therefore accept a single MarkingConfigVM-compatible argument, or
                            // Invoke throws and the tab is skipped.
                            mi.Invoke(t, new object[] { SAS });
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
