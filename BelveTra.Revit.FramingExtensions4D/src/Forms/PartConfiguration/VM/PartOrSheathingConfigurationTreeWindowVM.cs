/*
 * Builds the node-and-tab model for a configuration tree window around one settings object of type
 * T, and keeps the tab images in step with that object. The constructor takes the object it is
 * given or a fresh T, subscribes to its PropertyChanged when it offers one, and then calls
 * InitTabs. InitTabs picks one of two builders by the object's runtime type, PartConfigurationVM
 * or SheathingConfigurationVM. Each builder appends ten TreeViewNodeProvider entries to the
 * inherited TreeNodes, and each node holds a list of tab providers whose Data points at a part of
 * the settings object. SettingsChangeed runs once right after building and again on each change
 * notification, calling every tab's public RefreshTabImages method by reflection with the current
 * settings object.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.F;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.L;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Layout;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Shared;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Utilities.ErrorLogUtils;
using Autodesk.Revit.DB;
using System;
using System.CodeDom;
using System.Reflection;
using System.Windows.Controls;
using TreeViewTabProviders = BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces.ITreeViewTabProvider>;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    /// <summary>
    /// The new() constraint is what allows the field initializer below to create a default T. The
    /// class constraint allows the null default on the constructor parameter and the "sas ??
    /// this._sas" fallback.
    /// </summary>
    public class PartOrSheathingConfigurationTreeWindowVM<T> : TreeWindowVM
        where T : class, Repository.Configuration.IXmlConfiguration, Repository.Configuration.IXmlConfigurationWithPersistance<T>, new()
    {
        /// <summary>
        /// Backing field for RDOC. Nothing else in this class reads or writes it.
        /// </summary>
        WPF_DOC_HACk _RDOC;
        /// <summary>
        /// Plain get and set that raise no change notification, so a binding to RDOC only sees the
        /// value it had when it first read it.
        /// </summary>
        public WPF_DOC_HACk RDOC
        {
            get => _RDOC;
            set { _RDOC = value; }
        }
        /// <summary>
        /// Assigning here rebuilds no tree nodes and moves no PropertyChanged subscription; both
        /// were set up in the constructor against the object held at that time. SettingsChangeed
        /// reads SAS, not the event sender, so any later refresh passes whatever object is assigned
        /// here to the tabs.
        /// </summary>
        public T SAS
        {
            get => _sas;
            set => _sas = value;
        }
        /// <summary>
        /// The initializer runs before the constructor body, so _sas is non-null even when no
        /// object is passed in.
        /// </summary>
        T _sas = new T();
        /// <summary>
        /// Passing null, or nothing, keeps the default T from the field initializer. Any other
        /// value replaces it before the subscription and the tab build take place.
        /// </summary>
        public PartOrSheathingConfigurationTreeWindowVM(T sas = null)
        {
            // A non-null value passed here replaces the field initializer. Every later
            // step reads _sas, not a fresh T.
            this._sas = sas ?? this._sas;
            // When T does not implement INotifyPropertyChanged, no handler is attached, and tab
            // images are only refreshed by the single call at the end of InitTabs.
            if (_sas is System.ComponentModel.INotifyPropertyChanged)
                ((System.ComponentModel.INotifyPropertyChanged)_sas).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SettingsChangeed);

            // Runs after the subscription is made, so a change the settings object raises while
            // the tabs are being built already reaches SettingsChangeed.
            InitTabs();
        }

        /// <summary>
        /// Node image folder for the part builder, chosen from two flags. For example, a non-wall
        /// host with the steel tool gives the ImagesFloorMetal folder, and a wall frame without the
        /// steel tool gives the Images folder. Each value ends in a backslash so a file name can be
        /// appended directly.
        /// </summary>
        private string TreeImagesBasePathPartConf
        {
            get
            {
                // Any host type other than WallFrame takes the floor folders.
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                {
                    if (GLOBAL_STATE.IsSteelTool())
                    {
                        return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\ImagesFloorMetal\\Tree\\";
                    }
                    return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\ImagesFloorWood\\Tree\\";
                }
                if (GLOBAL_STATE.IsSteelTool())
                {
                    return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\ImagesM\\Tree\\";
                }
                return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tree\\";
            }
        }
        /// <summary>
        /// Same four-way choice as TreeImagesBasePathPartConf, but the folders lack the
        /// NonSheathingParts segment. Only the sheathing builder reads it. It is read once per node
        /// while building, so a later change to GLOBAL_STATE does not change images that are
        /// already set.
        /// </summary>
        private string TreeImagesBasePathSheathingConf
        {
            get
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                {
                    if (GLOBAL_STATE.IsSteelTool())
                    {
                        return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\ImagesFloorMetal\\Tree\\";
                    }
                    return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\ImagesFloorWood\\Tree\\";
                }
                if (GLOBAL_STATE.IsSteelTool())
                {
                    return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\ImagesM\\Tree\\";
                }
                return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images\\Tree\\";
            }
        }

        #region Tabs

        /// <summary>
        /// Errors are logged and not rethrown. If a builder throws partway through, TreeNodes keeps
        /// the nodes already added, and the initial image refresh at the end of the try block is
        /// skipped.
        /// </summary>
        private void InitTabs()
        {
            bool isVisibleTreeOrTab = true; // visible na drzewie i tabach podczas edycji

            try
            {
                // The flag becomes false only when the host is not a wall frame and OPEN_ALL_TREE
                // is off. Both builders apply it to the L, V and T connection nodes and to some
                // free-end tabs.
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame && !GLOBAL_SETTINGS.OPEN_ALL_TREE)
                    isVisibleTreeOrTab = false;

                // The cast goes through object because the language gives no direct conversion
                // from a type parameter to an unrelated class type.
                if (_sas is PartConfigurationVM)
                {
                    InitTabsPartConfiguration((PartConfigurationVM)(object)_sas, isVisibleTreeOrTab);
                }
                // This is a separate if rather than an else, so each runtime type check is made on
                // its own.
                if (_sas is SheathingConfigurationVM)
                {
                    InitTabsSheathingConfiguration((SheathingConfigurationVM)(object)_sas, isVisibleTreeOrTab);
                }

                // Gives every tab its first images once all nodes exist. SettingsChangeed ignores
                // both arguments, so null is enough here.
                SettingsChangeed(null, null);
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e);
            }
        }
        /// <summary>
        /// Appends ten nodes to TreeNodes in this order: dimensions, layout, division profile,
        /// mark, opening, L, V, free end, T and CNC nailing. Every tab uses a single-layer settings
        /// object taken directly from sas.
        /// </summary>
        void InitTabsPartConfiguration(PartConfigurationVM sas, bool isVisibleTreeOrTab)
        {
            // Prepares the display attributes on the whole settings object before any tab's Data
            // is pointed at its parts.
            sas.InitDisplayAttributes();

            // The first and last string arguments are the same here, while the other tabs built
            // with this class pass different strings in those positions.
            var GeneralSettingsTabPLateProvider = new GenericMouseMoveChangeImageTabProviderBase(
                            "SheathingDimensionsTree_Tab1",
                            Ac.Mui.Localization.GetString("globalCaptionPartDimensions"),
                            "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\SheatingDimensions\\",
                            "SheathingDimensionsTree_Tab1");

            // The tab and its node (see the Data assignment on the node below) are both given the
            // same SheatingDimensionSettings object.
            GeneralSettingsTabPLateProvider.Data = sas.SheatingDimensionSettings;
            TreeViewTabProviders tabsList = new TreeViewTabProviders();

            tabsList.Add(GeneralSettingsTabPLateProvider);
            // The third argument is the node key. Both builders reuse the same keys for the
            // matching nodes.
            TreeViewNodeProvider SheatingDimensionsTreeProvider = new TreeViewNodeProvider(Ac.Mui.Localization.GetString("globalCaptionPartDimensions"), tabsList, "SheatingDimensions");
            SheatingDimensionsTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "SheathingDimensionsTree.png";
            SheatingDimensionsTreeProvider.Data = sas.SheatingDimensionSettings;


            TreeNodes.Add(SheatingDimensionsTreeProvider);


            var Layout_Tab1 = new GenericMouseMoveChangeImageTabProviderBase("SheathingLayoutTabSingleLayer",
                    FramingLocalizationUtils.GetString("globalCaptionPartLayout"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\SheathingLayout\\",
                     "Sheathing_LayoutTree_Tab1");
            Layout_Tab1.Data = sas.SheatingLayoutSettings;


            // The split tab has its own provider class and works on sas.SplitSettings, not on the
            // layout settings.
            var splitTab = new SplitSettingsTabProvider();
            // Fills in a default SplitSettings when SplitS is missing, so the split tab never
            // receives a container whose SplitS is null.
            if (sas.SplitSettings.SplitS == null)
                sas.SplitSettings.SplitS = new SplitExtentions.SplitSettings();
            splitTab.Data = sas.SplitSettings;




            string SheatingLayoutTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionPartLayout");
            TreeViewTabProviders SheatingLayoutTreeProviderTabs = new TreeViewTabProviders();
            // The layout node holds two tabs, the layout tab first and then the split tab.
            SheatingLayoutTreeProviderTabs.Add(Layout_Tab1);
            SheatingLayoutTreeProviderTabs.Add(splitTab);
            TreeViewNodeProvider SheatingLayoutTreeProvider = new TreeViewNodeProvider(SheatingLayoutTreeProviderText, SheatingLayoutTreeProviderTabs, "SheathingLayout");
            SheatingLayoutTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "SheathingLayoutTree.png";
            SheatingLayoutTreeProvider.Data = sas.SheatingLayoutSettings;
            TreeNodes.Add(SheatingLayoutTreeProvider);



            // Uses the same caption key, image folder, last string argument and Data object as
            // Layout_Tab1. Only the first string and the node it is added to differ.
            var divisionProfileTab = new GenericMouseMoveChangeImageTabProviderBase("DivisionProfileSingleLayerTab",
                    FramingLocalizationUtils.GetString("globalCaptionPartLayout"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\SheathingLayout\\",
                     "Sheathing_LayoutTree_Tab1");
            divisionProfileTab.Data = sas.SheatingLayoutSettings;

            string divisionProF = Ac.Mui.Localization.GetString("globalCaptionDivisionProfile");
            TreeViewTabProviders divisionProTabs = new TreeViewTabProviders();
            divisionProTabs.Add(divisionProfileTab);
            TreeViewNodeProvider divisionPrTreeProvider = new TreeViewNodeProvider(divisionProF, divisionProTabs, "DivisionProfile");
            divisionPrTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "SheathingLayoutTree.png";
            divisionPrTreeProvider.Data = sas.SheatingLayoutSettings;
            TreeNodes.Add(divisionPrTreeProvider);

            // The mark tab binds to SheatingMarkSettings, but its node below reuses the layout
            // tree image.
            var markTab = new GenericMouseMoveChangeImageTabProviderBase("SheatingMarkTabSingleLayer",
                    FramingLocalizationUtils.GetString("globalCaptionSheathingMark"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\Mark\\",
                     "Sheathing_MarkTree_Tab1");
            markTab.Data = sas.SheatingMarkSettings;
            string SheatingMarkTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionSheathingMark");
            TreeViewTabProviders SheatingMarkTreeProviderTabs = new TreeViewTabProviders();
            SheatingMarkTreeProviderTabs.Add(markTab);
            TreeViewNodeProvider SheatingMarkTreeProvider = new TreeViewNodeProvider(SheatingMarkTreeProviderText, SheatingMarkTreeProviderTabs, "SheathingMark");
            SheatingMarkTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "SheathingLayoutTree.png";
            SheatingMarkTreeProvider.Data = sas.SheatingMarkSettings;
            TreeNodes.Add(SheatingMarkTreeProvider);


            // The opening tab and its node both point at AdditionalOpeningOffsets.
            var openingOffsetTab = new GenericMouseMoveChangeImageTabProviderBase("AdditionalOpeningOffsetTabTabSingleLayer",
                    FramingLocalizationUtils.GetString("globalCaptionOpening"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\Opening\\",
                     "Sheathing_OpeningTree_Tab1");
            openingOffsetTab.Data = sas.AdditionalOpeningOffsets;
            string AdditionalOpeningOffestTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionOpening");
            TreeViewTabProviders AdditionalOpeningOffestTreeProviderTabs = new TreeViewTabProviders();
            AdditionalOpeningOffestTreeProviderTabs.Add(openingOffsetTab);
            TreeViewNodeProvider AdditionalOpeningOffestTreeProvider = new TreeViewNodeProvider(AdditionalOpeningOffestTreeProviderText, AdditionalOpeningOffestTreeProviderTabs, "Opening");
            AdditionalOpeningOffestTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "OpeningTree.png";
            AdditionalOpeningOffestTreeProvider.Data = sas.AdditionalOpeningOffsets;
            TreeNodes.Add(AdditionalOpeningOffestTreeProvider);

            var LConnectionSettingsTab_Tab1 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTabSingleLayer", Ac.Mui.Localization.GetString("globalCaptionOuterCorner"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\L\\Outer-Corner-Inner-Sheating\\",
                    "LConnectionTree_Tab1");
            // Each L tab gets one corner of LConnectionSettings, while the node itself gets the
            // whole object.
            LConnectionSettingsTab_Tab1.Data = sas.LConnectionSettings.OuterCorner;


            var LConnectionSettingsTab_Tab4 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTabSingleLayer", Ac.Mui.Localization.GetString("globalCaptionInnerInnerCorner"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\L\\Inner-Corner-Inner-Sheating\\",
                    "LConnectionTree_Tab2");
            LConnectionSettingsTab_Tab4.Data = sas.LConnectionSettings.InnerCorner;




            string LConnectionTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionLConnection");

            TreeViewTabProviders LConnectionTreeProviderTabs = new TreeViewTabProviders();
            // The inner-corner tab is added before the outer-corner tab, so the list order is the
            // reverse of the order in which they are built.
            LConnectionTreeProviderTabs.Add(LConnectionSettingsTab_Tab4);
            LConnectionTreeProviderTabs.Add(LConnectionSettingsTab_Tab1);



            TreeViewNodeProvider LConnectionTreeProvider = new TreeViewNodeProvider(LConnectionTreeProviderText, LConnectionTreeProviderTabs, "LOutterCornerInner");
            LConnectionTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "LConnectionTree.png";
            LConnectionTreeProvider.Data = sas.LConnectionSettings;
            // The L node is hidden when the flag computed in InitTabs is false.
            LConnectionTreeProvider.IsVisible = isVisibleTreeOrTab;
            TreeNodes.Add(LConnectionTreeProvider);




            // Same as the L tabs above but with the V image folders and VConnectionSettings. The
            // node key passed below is the same one used by the L node.
            var VConnectionSettingsTab_Tab1 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTabSingleLayer", Ac.Mui.Localization.GetString("globalCaptionOuterCorner"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\V\\Outer-Corner-Inner-Sheating\\",
                    "LConnectionTree_Tab1");
            VConnectionSettingsTab_Tab1.Data = sas.VConnectionSettings.OuterCorner;




            var VConnectionSettingsTab_Tab4 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTabSingleLayer", Ac.Mui.Localization.GetString("globalCaptionInnerInnerCorner"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\V\\Inner-Corner-Inner-Sheating\\",
                    "LConnectionTree_Tab2");
            VConnectionSettingsTab_Tab4.Data = sas.VConnectionSettings.InnerCorner;


            string VConnectionTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionVConnectionTree");

            TreeViewTabProviders VConnectionTreeProviderTabs = new TreeViewTabProviders();
            // As with L, the inner corner comes first in the tab list.
            VConnectionTreeProviderTabs.Add(VConnectionSettingsTab_Tab4);
            VConnectionTreeProviderTabs.Add(VConnectionSettingsTab_Tab1);


            TreeViewNodeProvider VConnectionTreeProvider = new TreeViewNodeProvider(VConnectionTreeProviderText, VConnectionTreeProviderTabs, "LOutterCornerInner");
            VConnectionTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "VConnectionTree.png";
            VConnectionTreeProvider.Data = sas.VConnectionSettings;
            VConnectionTreeProvider.IsVisible = isVisibleTreeOrTab;
            TreeNodes.Add(VConnectionTreeProvider);



            // This first free-end tab can be hidden on its own through IsVisible, while the other
            // two tabs and their node stay visible.
            var FreeEndConnectionSettingsTabStart_Tab4 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTabSingleLayer", Ac.Mui.Localization.GetString("globalCaptionStartEndConnection"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\EndConnection\\Start-End-Connection-Inner\\",
                    "EndConnectionTree_Tab1");
            FreeEndConnectionSettingsTabStart_Tab4.Data = sas.FreeEndConnectionSettings.StartEndConnectionSheatingSettings;
            FreeEndConnectionSettingsTabStart_Tab4.IsVisible = isVisibleTreeOrTab;

            var FreeEndConnectionSettingsTabStart_Tab0 = new GenericMouseMoveChangeImageTabProviderBase(
                   "PartConnectionSingleSettingsTabSingleLayer", FramingLocalizationUtils.GetString("globalCaptionFreeEndStart"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\EndConnection\\Free-End-Outer-Inner\\",
                    "EndConnectionTree_Tab3");
            FreeEndConnectionSettingsTabStart_Tab0.Data = sas.FreeEndConnectionSettings.FreeEndConnectionSheatingSettings;

            var FreeEndConnectionSettingsTab_Tab5 = new GenericMouseMoveChangeImageTabProviderBase(
                   "PartConnectionSingleSettingsTabSingleLayer", Ac.Mui.Localization.GetString("globalCaptionFreeEndEnd"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\EndConnection\\Free-End-End-Outer-Inner\\",
                    "EndConnectionTree_Tab4");
            FreeEndConnectionSettingsTab_Tab5.Data = sas.FreeEndConnectionSettings.FreeEndEndConnectionSheatingSettings;

            string FreeEndConnectionTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionFreeEndConnection");
            TreeViewTabProviders FreeEndConnectionTreeProviderTabs = new TreeViewTabProviders();
            // Tab order in the list is start-end connection, free-end start, then free-end end.
            FreeEndConnectionTreeProviderTabs.Add(FreeEndConnectionSettingsTabStart_Tab4);
            FreeEndConnectionTreeProviderTabs.Add(FreeEndConnectionSettingsTabStart_Tab0);
            FreeEndConnectionTreeProviderTabs.Add(FreeEndConnectionSettingsTab_Tab5);
            TreeViewNodeProvider FreeEndConnectionTreeProvider = new TreeViewNodeProvider(FreeEndConnectionTreeProviderText, FreeEndConnectionTreeProviderTabs, "FConnection");
            FreeEndConnectionTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "EndConnectionTree.png";
            FreeEndConnectionTreeProvider.Data = sas.FreeEndConnectionSettings;
            TreeNodes.Add(FreeEndConnectionTreeProvider);



            // Despite the variable name, this tab is the T connection tab and binds to the whole
            // TConnectionSettings object.
            var LConnectionSettingsTab_SinglePartConnectionSettings = new GenericMouseMoveChangeImageTabProviderBase(
                   "PartConnectionSettingsTabSingleLayer", Ac.Mui.Localization.GetString("globalCaptionTConnection"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images\\Tabs\\T\\",
                    "TConnectionTree_Tab1");
            LConnectionSettingsTab_SinglePartConnectionSettings.Data = sas.TConnectionSettings;


            string SinglePartConnectionTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionTConnection");
            TreeViewTabProviders SinglePartConnectionTreeProviderTabs = new TreeViewTabProviders();
            SinglePartConnectionTreeProviderTabs.Add(LConnectionSettingsTab_SinglePartConnectionSettings);
            TreeViewNodeProvider SinglePartConnectionTreeProvider = new TreeViewNodeProvider(SinglePartConnectionTreeProviderText, SinglePartConnectionTreeProviderTabs, "TConnection");
            SinglePartConnectionTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "TConnectionTree.png";
            SinglePartConnectionTreeProvider.Data = sas.TConnectionSettings;
            // The T node follows the same visibility flag as the L and V nodes.
            SinglePartConnectionTreeProvider.IsVisible = isVisibleTreeOrTab;
            TreeNodes.Add(SinglePartConnectionTreeProvider);

            // CNC nailing uses its own tab class rather than the generic image tab, and it gets
            // its caption through DisplayName.
            var CncNailingTab = new CncNailingTab();
            CncNailingTab.DisplayName = Ac.Mui.Localization.GetString("globalCaptionPartCncNailing");
            CncNailingTab.Data = sas.CncNailingSettings;

            string CncNailingTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionPartCncNailing");
            TreeViewTabProviders CncNailingTreeProviderTabs = new TreeViewTabProviders();
            CncNailingTreeProviderTabs.Add(CncNailingTab);
            TreeViewNodeProvider CncNailingTreeProvider = new TreeViewNodeProvider(CncNailingTreeProviderText, CncNailingTreeProviderTabs, "SheathingCncNailing");
            CncNailingTreeProvider.ImageResourceName = TreeImagesBasePathPartConf + "SheathingLayoutTree.png";
            // The node's Data is SheatingLayoutSettings while its only tab works on
            // CncNailingSettings.
            CncNailingTreeProvider.Data = sas.SheatingLayoutSettings;
            // Visibility here depends only on OPEN_ALL_TREE, not on the host type, so the CNC node
            // is shown on wall frames too when the setting is off.
            CncNailingTreeProvider.IsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
            TreeNodes.Add(CncNailingTreeProvider);
        }
        /// <summary>
        /// Produces the same ten node keys, in the same order, as the part builder. Most settings
        /// here are split into inner and outer sheathing, and each half gets its own tab, mostly
        /// through dedicated provider classes.
        /// </summary>
        void InitTabsSheathingConfiguration(SheathingConfigurationVM sas, bool isVisibleTreeOrTab)
        {
            // Display attributes are prepared on each part before the tabs bind to it. V
            // connection gets true, while dimensions and L connection get false.
            sas.SheatingDimensionSettings.InitDisplayAttributes(false);
            sas.LConnectionSettings.InitDisplayAttributes(false);
            sas.VConnectionSettings.InitDisplayAttributes(true);
            sas.TConnectionSettings.InitDisplayAttributes();
            sas.FreeEndConnectionSettings.InitDisplayAttributes();
            sas.SheatingLayoutSettings.InitDisplayAttributes();
            sas.SheatingMarkSettings.InitDisplayAttributes();
            sas.AdditionalOpeningOffsets.InitDisplayAttributes();


            SheatingDimensionsTabProvider SheatingDimensionTab = new SheatingDimensionsTabProvider();
            SheatingDimensionTab.Data = sas.SheatingDimensionSettings;

            string SheatingDimensionsTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionSheatingDimensions");
            TreeViewTabProviders SheatingDimensionsTreeProviderTabs = new TreeViewTabProviders();
            SheatingDimensionsTreeProviderTabs.Add(SheatingDimensionTab);
            TreeViewNodeProvider SheatingDimensionsTreeProvider = new TreeViewNodeProvider(SheatingDimensionsTreeProviderText, SheatingDimensionsTreeProviderTabs, "SheatingDimensions");
            SheatingDimensionsTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "SheathingDimensionsTree.png";
            SheatingDimensionsTreeProvider.Data = sas.SheatingDimensionSettings;
            TreeNodes.Add(SheatingDimensionsTreeProvider);



            // Layout tabs bind to the inner and outer halves of SheatingLayoutSettings, and the
            // division profile tabs below bind to the same two halves.
            var SheatingLayoutInnerTab = new SheatingLayoutInnerTabProvider();
            SheatingLayoutInnerTab.Data = sas.SheatingLayoutSettings.InnerSheathing;

            var SheatingLayoutOuterTab = new SheatingLayoutOuterTabProvider();
            SheatingLayoutOuterTab.Data = sas.SheatingLayoutSettings.OuterSheathing;


            var divisionProfileInner = new DivisionProfileInnerTabProvider();
            divisionProfileInner.Data = sas.SheatingLayoutSettings.InnerSheathing;

            var divisionProfileOuter = new DivisionProfileOuterTabProvider();
            divisionProfileOuter.Data = sas.SheatingLayoutSettings.OuterSheathing;


            // The layout node holds only the two layout tabs. The division profile tabs built
            // above go to their own node.
            string SheatingLayoutTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionSheathingLayout");
            TreeViewTabProviders SheatingLayoutTreeProviderTabs = new TreeViewTabProviders();
            SheatingLayoutTreeProviderTabs.Add(SheatingLayoutInnerTab);
            SheatingLayoutTreeProviderTabs.Add(SheatingLayoutOuterTab);
            TreeViewNodeProvider SheatingLayoutTreeProvider = new TreeViewNodeProvider(SheatingLayoutTreeProviderText, SheatingLayoutTreeProviderTabs, "SheathingLayout");
            SheatingLayoutTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "SheathingLayoutTree.png";
            SheatingLayoutTreeProvider.Data = sas.SheatingLayoutSettings;
            TreeNodes.Add(SheatingLayoutTreeProvider);


            string divisionProF = Ac.Mui.Localization.GetString("globalCaptionDivisionProfile");
            TreeViewTabProviders divisionProTabs = new TreeViewTabProviders();
            divisionProTabs.Add(divisionProfileInner);
            divisionProTabs.Add(divisionProfileOuter);
            TreeViewNodeProvider divisionPrTreeProvider = new TreeViewNodeProvider(divisionProF, divisionProTabs, "DivisionProfile");
            divisionPrTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "SheathingLayoutTree.png";
            divisionPrTreeProvider.Data = sas.SheatingLayoutSettings;
            TreeNodes.Add(divisionPrTreeProvider);



            // Mark settings are split the same way, with an inner tab and an outer tab.
            var SheatingMarkInnerTab = new SheatingMarkInnerTabProvider();
            SheatingMarkInnerTab.Data = sas.SheatingMarkSettings.InnerSheathing;

            var SheatingMarkOuterTab = new SheatingMarkOuterTabProvider();
            SheatingMarkOuterTab.Data = sas.SheatingMarkSettings.OuterSheathing;

            string SheatingMarkTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionSheathingMark");
            TreeViewTabProviders SheatingMarkTreeProviderTabs = new TreeViewTabProviders();
            SheatingMarkTreeProviderTabs.Add(SheatingMarkInnerTab);
            SheatingMarkTreeProviderTabs.Add(SheatingMarkOuterTab);
            TreeViewNodeProvider SheatingMarkTreeProvider = new TreeViewNodeProvider(SheatingMarkTreeProviderText, SheatingMarkTreeProviderTabs, "SheathingMark");
            SheatingMarkTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "SheathingLayoutTree.png";
            SheatingMarkTreeProvider.Data = sas.SheatingMarkSettings;
            TreeNodes.Add(SheatingMarkTreeProvider);


            // Opening offsets also get one tab per sheathing side, and the node holds the whole
            // AdditionalOpeningOffsets object.
            var AdditionalOpeningOffsetInnerTab = new AdditionalOpeningOffsetInnerTabProvider();
            AdditionalOpeningOffsetInnerTab.Data = sas.AdditionalOpeningOffsets.InnerSheathing;

            var AdditionalOpeningOffsetOuterTab = new AdditionalOpeningOffsetOutterTabProvider();
            AdditionalOpeningOffsetOuterTab.Data = sas.AdditionalOpeningOffsets.OuterSheathing;

            string AdditionalOpeningOffsetTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionOpening");
            TreeViewTabProviders AdditionalOpeningOffsetTreeProviderTabs = new TreeViewTabProviders();
            AdditionalOpeningOffsetTreeProviderTabs.Add(AdditionalOpeningOffsetInnerTab);
            AdditionalOpeningOffsetTreeProviderTabs.Add(AdditionalOpeningOffsetOuterTab);
            TreeViewNodeProvider AdditionalOpeningOffsetTreeProvider = new TreeViewNodeProvider(AdditionalOpeningOffsetTreeProviderText, AdditionalOpeningOffsetTreeProviderTabs, "Opening");
            AdditionalOpeningOffsetTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "OpeningTree.png";
            AdditionalOpeningOffsetTreeProvider.Data = sas.AdditionalOpeningOffsets;
            TreeNodes.Add(AdditionalOpeningOffsetTreeProvider);


            // Four L tabs, one for each pairing of corner kind and sheathing side.
            var Lisol = new LOutterCornerInnerTabProvider();
            Lisol.Data = sas.LConnectionSettings.OuterCornerInnerSheatingSettings;

            var Los = new LOuterCornerOuterTabProvider ();
            Los.Data = sas.LConnectionSettings.OuterCornerOuterSheatingSettings;


            var Lis = new LInnerCornerOuterTabProvider  ();
            Lis.Data = sas.LConnectionSettings.InnerCornerOuterSheatingSettings;

            var Lii = new LInnerCornerInnerTabProvider  ();
            Lii.Data = sas.LConnectionSettings.InnerCornerInnerSheatingSettings;
             
            // Built here but only added to the T node near the end of this method, so it must
            // exist before that point. It binds to TConnectionSettings.Settings, not to the whole
            // object as in the part builder.
            var connTSettings = new ConnectionTabProvider();
            connTSettings.Data = sas.TConnectionSettings.Settings;

            string L_TreeProviderText = Ac.Mui.Localization.GetString("globalCaptionLConnection");
            TreeViewTabProviders L_TreeProviderTabs = new TreeViewTabProviders();
            // List order is outer corner inner side, inner corner inner side, outer corner outer
            // side, inner corner outer side, which differs from the order the tabs were built in.
            L_TreeProviderTabs.Add(Lisol);
            L_TreeProviderTabs.Add(Lii);
            L_TreeProviderTabs.Add(Los);
            L_TreeProviderTabs.Add(Lis);



            TreeViewNodeProvider L_TreeProvider = new TreeViewNodeProvider(L_TreeProviderText, L_TreeProviderTabs, "LOutterCornerInner");
            L_TreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "LConnectionTree.png";
            L_TreeProvider.Data = sas.LConnectionSettings;
            L_TreeProvider.IsVisible = isVisibleTreeOrTab;
            TreeNodes.Add(L_TreeProvider);



            // V tabs use the generic image tab with fixed Images folders. Only the node image
            // below follows the host type and tool kind.
            var V_ConnectionSettings_Tab1 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTab", Ac.Mui.Localization.GetString("globalCaptionOuterInnerSheating"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images\\Tabs\\V\\Outer-Corner-Inner-Sheating\\",
                    "LConnectionTree_Tab1");
            V_ConnectionSettings_Tab1.Data = sas.VConnectionSettings.OuterCornerInnerSheatingSettings;


            var V_ConnectionSettings_Tab3 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTab", Ac.Mui.Localization.GetString("globalCaptionOuterOutterSheating"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images\\Tabs\\V\\Outer-Corner-Outer-Sheating\\",
                    "LConnectionTree_Tab3");
            V_ConnectionSettings_Tab3.Data = sas.VConnectionSettings.OuterCornerOuterSheatingSettings;




            var V_ConnectionSettings_Tab4 = new GenericMouseMoveChangeImageTabProviderBase(
                    "PartConnectionSettingsTab", Ac.Mui.Localization.GetString("globalCaptionInnerOuterSheating"),
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images\\Tabs\\V\\Inner-Corner-Outer-Sheating\\",
                    "LConnectionTree_Tab4");
            V_ConnectionSettings_Tab4.Data = sas.VConnectionSettings.InnerCornerOuterSheatingSettings;



            var V_ConnectionSettings_Tab2 = new GenericMouseMoveChangeImageTabProviderBase(
                 "PartConnectionSettingsTab", Ac.Mui.Localization.GetString("globalCaptionInnerInnerSheating"),
                 "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images\\Tabs\\V\\Inner-Corner-Inner-Sheating\\",
                 "LConnectionTree_Tab2");
            V_ConnectionSettings_Tab2.Data = sas.VConnectionSettings.InnerCornerInnerSheatingSettings;


            string V_ConnectionTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionVConnectionTree");

            TreeViewTabProviders V_ConnectionTreeProviderTabs = new TreeViewTabProviders();
            // Adding Tab1, Tab2, Tab3, Tab4 in that order gives the V list the same corner and
            // side order as the L list.
            V_ConnectionTreeProviderTabs.Add(V_ConnectionSettings_Tab1);
            V_ConnectionTreeProviderTabs.Add(V_ConnectionSettings_Tab2);
            V_ConnectionTreeProviderTabs.Add(V_ConnectionSettings_Tab3);
            V_ConnectionTreeProviderTabs.Add(V_ConnectionSettings_Tab4);


            TreeViewNodeProvider VConnectionTreeProvider = new TreeViewNodeProvider(V_ConnectionTreeProviderText, V_ConnectionTreeProviderTabs, "LOutterCornerInner");
            VConnectionTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "VConnectionTree.png";
            VConnectionTreeProvider.Data = sas.VConnectionSettings;
            VConnectionTreeProvider.IsVisible = isVisibleTreeOrTab;
            TreeNodes.Add(VConnectionTreeProvider);

            // Both start-end tabs are hidden together by the flag, while the node itself has no
            // IsVisible setting.
            var start_inner = new Tabs.F.FreeStartEndInner();
            start_inner.Data = sas.FreeEndConnectionSettings.StartEndConnectionInnerSheatingSettings;
            start_inner.IsVisible = isVisibleTreeOrTab;

            var start_outer = new Tabs.F.FreeStartEndOuter();
            start_outer.Data = sas.FreeEndConnectionSettings.StartEndConnectionOuterSheatingSettings;
            start_outer.IsVisible = isVisibleTreeOrTab;


            var F_ConnectionSettings_Tab1 = new FreeEndStartTabProvider();
            F_ConnectionSettings_Tab1.Data = sas.FreeEndConnectionSettings.FreeEndConnectionSheatingSettings;

            var F_ConnectionSettings_Tab3 = new Tabs.F.FreeEndEndTabProvider();
            F_ConnectionSettings_Tab3.Data = sas.FreeEndConnectionSettings.FreeEndEndConnectionSheatingSettings;

            string F_ConnectionTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionFreeEndConnection");
            TreeViewTabProviders F_ConnectionTreeProviderTabs = new TreeViewTabProviders();
            // Order is start inner, start outer, free-end start, free-end end.
            F_ConnectionTreeProviderTabs.Add(start_inner);
            F_ConnectionTreeProviderTabs.Add(start_outer);

            F_ConnectionTreeProviderTabs.Add(F_ConnectionSettings_Tab1);
            F_ConnectionTreeProviderTabs.Add(F_ConnectionSettings_Tab3);
            TreeViewNodeProvider F_ConnectionTreeProvider = new TreeViewNodeProvider(F_ConnectionTreeProviderText, F_ConnectionTreeProviderTabs, "FConnection");
            F_ConnectionTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "EndConnectionTree.png";
            F_ConnectionTreeProvider.Data = sas.FreeEndConnectionSettings;
            TreeNodes.Add(F_ConnectionTreeProvider);



            string T_TreeProviderText = Ac.Mui.Localization.GetString("globalCaptionTConnection");
            TreeViewTabProviders T_TreeProviderTabs = new TreeViewTabProviders();
            T_TreeProviderTabs.Add(connTSettings);
            TreeViewNodeProvider T_TreeProvider = new TreeViewNodeProvider(T_TreeProviderText, T_TreeProviderTabs, "TConnection");
            T_TreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "TConnectionTree.png";
            T_TreeProvider.Data = sas.TConnectionSettings;
            T_TreeProvider.IsVisible = isVisibleTreeOrTab;
            TreeNodes.Add(T_TreeProvider);





            // Unlike the part builder, no DisplayName is set on this CNC tab, and the node caption
            // comes from a different key.
            var CncNailingTab = new CncNailingTab();
            CncNailingTab.Data = sas.CncNailingSettings;

            string CncNailingTreeProviderText = Ac.Mui.Localization.GetString("globalCaptionSheathingCncNailing");
            TreeViewTabProviders CncNailingTreeProviderTabs = new TreeViewTabProviders();
            CncNailingTreeProviderTabs.Add(CncNailingTab);
            TreeViewNodeProvider CncNailingTreeProvider = new TreeViewNodeProvider(CncNailingTreeProviderText, CncNailingTreeProviderTabs, "SheathingCncNailing");
            CncNailingTreeProvider.ImageResourceName = TreeImagesBasePathSheathingConf + "SheathingLayoutTree.png";
            CncNailingTreeProvider.Data = sas.SheatingLayoutSettings;
            // Same rule as in the part builder: shown only when OPEN_ALL_TREE is set.
            CncNailingTreeProvider.IsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
            TreeNodes.Add(CncNailingTreeProvider);


        }

        #endregion

        /// <summary>
        /// Po zmianie ustawień np. typu przekroju sprawdza co maja być za ikony dodawane do Tabów w obu 
        /// Tree
        /// </summary>
        public void SettingsChangeed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any exception in this outer block, such as a TreeNodes entry that is not a
            // TreeViewNodeProvider failing the foreach cast, ends the refresh pass with nothing
            // reported.
            try
            {
                // Only part and sheathing settings are passed on to the tabs.
                if (!(SAS is PartConfigurationVM || SAS is SheathingConfigurationVM))
                {
                    return;
                }

                // TreeNodes holds both builders' nodes only if both type checks in InitTabs
                // passed. Otherwise it holds the ten nodes of one builder.
                foreach (TreeViewNodeProvider f in this.TreeNodes)
                {
                    foreach (ITreeViewTabProvider l in f.TabsProvider)
                    {
                        // Each tab gets its own try, so one failing tab does not stop the refresh
                        // of the tabs after it.
                        try
                        {
                            // GetMethod finds only a public method with this exact name. Tabs
                            // without one are skipped, and a tab with overloads of that name
                            // throws an ambiguous-match error, which the catch below swallows.
                            MethodInfo refreshTabImages = l.GetType().GetMethod("RefreshTabImages");
                            if (refreshTabImages != null)
                            {
                                // Exactly one argument, the current SAS, is passed to the method.
                                // A RefreshTabImages that takes a different number of parameters
                                // throws on Invoke, and the empty catch then moves on to the next
                                // tab.
                                refreshTabImages.Invoke(l, new object[] { SAS });
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
