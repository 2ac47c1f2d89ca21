/*
 * Builds the ordered commands for the dimensioning side menu. CreateTaskActions yields one
 * TaskAction per command, each with a localized label, a group key and a localized tooltip. Nine
 * of the actions forward the UIApplication to a command object. The other two run methods of this
 * class, which build DimensionElements with an element source (either the active view's elements
 * or elements picked by the user) plus the stored icon and configuration path. A static flag
 * records whether a live instance exists: the icon constructor clears it and Dispose sets it, and
 * AsyncMainViewModelProvider checks it before creating a new instance.
 */
using Ac.Mui;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Media.Imaging;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using BelveTra.Revit.WPFStyles.Controls;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.Common.Selectors;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using System;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers {

    public class SmartDimensionsAsyncMainViewVM : IMovableMenuViewMainVM, IDisposable {
        /// <summary>
        /// Static, so all instances share it. It starts true, so the first parameterless
        /// AsyncMainViewModelProvider creates an instance. Only the (icon, flag) constructor sets
        /// it to false.
        /// </summary>
        private static bool _disposed = true;
        private BitmapImage _icon;
        public static bool Disposed { get => _disposed; }
        /// <summary>
        /// Only sets the shared flag back to true, which lets the next provider build a new
        /// instance; no other state is released.
        /// </summary>
        public void Dispose() {
            _disposed = true;
        }

        public string Title { get; set; }

        /// <summary>
        /// Readonly with a default of true; only the (icon, flag) constructor can turn off the
        /// configuration-locations entry.
        /// </summary>
        private readonly bool _showConfigurationsFileLocationSettingsMenu = true;
        /// <summary>
        /// Leaves the icon and the configuration path null and does not touch the shared flag.
        /// </summary>
        public SmartDimensionsAsyncMainViewVM() { }
        /// <summary>
        /// The only constructor that sets the configuration path passed on to DimensionElements; it
        /// leaves the icon null and does not change the shared flag.
        /// </summary>
        public SmartDimensionsAsyncMainViewVM(string configurationPath) {
            _configurationPath = configurationPath;
        }
        /// <summary>
        /// AsyncMainViewModelProvider calls this with a null icon and true. It marks the shared
        /// flag as in use, and the configuration path stays null.
        /// </summary>
        public SmartDimensionsAsyncMainViewVM(BitmapImage icon, bool showConfigurationsFileLocationSettingsMenu) {
            _icon = icon;
            _showConfigurationsFileLocationSettingsMenu = showConfigurationsFileLocationSettingsMenu;
            _disposed = false;
        }
        private readonly string _configurationPath;

        /// <summary>
        /// An iterator: the command objects are created only when the sequence is enumerated, and
        /// each enumeration creates fresh ones that are shared by that pass's lambdas. Labels and
        /// tooltips are read from Localization at enumeration time, so they follow whatever
        /// language is set by then.
        /// </summary>
        IEnumerable<TaskAction> IMovableMenuViewMainVM.CreateTaskActions() {
            OpenConfigurations showConfigStart = new OpenConfigurations(_icon);
            UpdateDimensionsInView updateDimensionsInView = new UpdateDimensionsInView();
            DeleteDimensionsInView deleteDimensionsInView = new DeleteDimensionsInView();
            OpenConfigLocations openConfigLocations = new OpenConfigLocations();
            ModifyDimensions modifyDimensions = new ModifyDimensions();
            UpdateDimensions updateDimensions = new UpdateDimensions();
            DeleteDimensions deleteDimensionsStart = new DeleteDimensions();
            DimensionElement dimensionElement = new DimensionElement();
            OpenElementConfiguration openElementConfiguration = new OpenElementConfiguration(_icon);

            // The third argument runs in the order 1, 2, 2, 2, 3, 4, 4, 4, 5, 5, 6, so actions
            // with the same key sit next to each other.
            yield return new TaskAction(uiApp => showConfigStart.Start(uiApp), 
                                        Localization.GetString("openConfigurations"), "1",
                                        new CustomTooltip(Localization.GetString("openConfigurations"), Localization.GetString("openConfigurationsTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            // Passed as a method group rather than a lambda, so this instance's icon and
            // configuration path are used when it runs.
            yield return new TaskAction(DimensionElementsInView, Localization.GetString("dimensionElementsInView", "Dimension Elements in View"), "2",
                                        new CustomTooltip(Localization.GetString("dimensionElementsInView"), Localization.GetString("dimensionElementsInViewTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(uiApp => updateDimensionsInView.Start(uiApp), Localization.GetString("updateDimensionsInView", "Update Dimensions in View"), "2",
                                        new CustomTooltip(Localization.GetString("updateDimensionsInView"), Localization.GetString("updateDimensionsInViewTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(uiApp => deleteDimensionsInView.Start(uiApp), Localization.GetString("deleteDimensionsInView", "Delete Dimensions in View"), "2",
                                        new CustomTooltip(Localization.GetString("deleteDimensionsInView"), Localization.GetString("deleteDimensionsInViewTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(uiApp => modifyDimensions.Start(uiApp), Localization.GetString("modifyDimensions", "Modify Dimensions"), "3",
                                        new CustomTooltip(Localization.GetString("modifyDimensions"), Localization.GetString("modifyDimensionsTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(DimensionSelectedElements, Localization.GetString("dimensionSelectedElements", "Dimension Selected Elements"), "4",
                                        new CustomTooltip(Localization.GetString("dimensionSelectedElements"), Localization.GetString("dimensionSelectedElementsTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(uiApp => updateDimensions.Start(uiApp), Localization.GetString("updateDimensions", "Update Dimensions"), "4",
                                        new CustomTooltip(Localization.GetString("updateDimensions"), Localization.GetString("updateDimensionsTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(uiApp => deleteDimensionsStart.Start(uiApp), Localization.GetString("deleteDimensions", "Delete Dimensions"), "4",
                                        new CustomTooltip(Localization.GetString("deleteDimensions"), Localization.GetString("deleteDimensionsTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(uiApp => dimensionElement.Start(uiApp), Localization.GetString("dimensionElement", "Dimension Element"), "5",
                                        new CustomTooltip(Localization.GetString("dimensionElement"), Localization.GetString("dimensionElementTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            yield return new TaskAction(uiApp => openElementConfiguration.Start(uiApp), Localization.GetString("openElementConfiguration", "Dimension Configuration"), "5",
                                        new CustomTooltip(Localization.GetString("openElementConfiguration"), Localization.GetString("openElementConfigurationTooltip")),
                                        imagePath: "",
                                        imageSize: "");
            // Only this last entry is optional; with the flag false, the sequence ends after ten
            // actions.
            if(_showConfigurationsFileLocationSettingsMenu)
                yield return new TaskAction(uiApp => openConfigLocations.Start(uiApp), Localization.GetString("openConfigLocations", "Configuration Locations"), "6",
                                            new CustomTooltip(Localization.GetString("openConfigLocations"), Localization.GetString("openConfigLocationsTooltip")),
                                            imagePath: "",
                                            imageSize: "");
        }

        public void DimensionElementsInView(UIApplication uiApp) {
            // The active view is captured when the action runs, and the selector reads elements
            // from that view. This requires an active document.
            IProvider<Autodesk.Revit.DB.View> viewProvider = new QuickProvider<Autodesk.Revit.DB.View>(uiApp.ActiveUIDocument.ActiveView);
            ElementsSelectorFromView elementsSelectorFromView = new ElementsSelectorFromView(viewProvider);
            // The second argument is false here and true in DimensionSelectedElements; apart from
            // the element source, that is the only difference between the two paths.
            Starts.DimensionElements dimensionElements = new Starts.DimensionElements(elementsSelectorFromView, false, _icon, _configurationPath);
            dimensionElements.Start(uiApp);
        }

        public void DimensionSelectedElements(UIApplication uiApp) {
            // Elements come from an ElementPicker on the active document rather than from the
            // view.
            ElementPicker elementPicker = new ElementPicker(uiApp.ActiveUIDocument);
            Starts.DimensionElements dimensionElements = new Starts.DimensionElements(elementPicker, true, _icon, _configurationPath);
            dimensionElements.Start(uiApp);
        }
    }

}
