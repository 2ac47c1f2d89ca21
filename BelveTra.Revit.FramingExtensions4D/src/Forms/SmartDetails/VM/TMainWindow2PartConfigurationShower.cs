/*
 * Shows the smart details configuration dialog modally and wires its list box and tab control so
 * that picking a tree node swaps the tabs shown and records what was picked. ShowForm builds a
 * shower keyed by a fixed identifier string. It sets up the form, the config manager and the
 * window settings only when that shower reports it was not already opened. It then attaches one of
 * two list-box handlers, depending on whether a single rule is being edited. The handlers and
 * Tc_SelectionChanged share static state: the current shower, the configuration of the selected
 * node and the tab index to restore. Because that state is static, only one dialog's selection is
 * tracked at a time, and CurrentShower must be set before any handler fires.
 */
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Repository.Configuration;
using BelveTra.ElementExtentions;
using BelveTra.Common.UI;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;
using System.Windows.Controls;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.WPFStyles.General;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM
{
    /// <summary>
    /// Derives from the generic shower but does its work through static members; the constructor
    /// passes the same identifier string that ShowForm uses.
    /// </summary>
    public class TMainWindow2PartConfigurationShower
        : TMainWindow2Shower<ConfigurationTreeWindowVM>
    {
        /// <summary>
        /// Shower whose Form the handlers read; Shower() sets it in the single-rule path, and
        /// ShowForm assigns it directly in the multi-rule path.
        /// </summary>
        private static TMainWindow2Shower<ConfigurationTreeWindowVM> _currentShower;
        /// <summary>
        /// Configuration of the node last picked in the list box; it is null when that node's data
        /// is not a SmartDetailsConfiguration, and Tc_SelectionChanged writes the chosen tab index
        /// into it.
        /// </summary>
        private static SmartDetailsConfiguration oneTabConfiguration;
        /// <summary>
        /// Tab index that ListBox_Selectionchanged restores after each node change; ShowForm sets
        /// it from the rule being modified, and it starts at 0.
        /// </summary>
        private static int _currentTabControlIndex = 0;

        public TMainWindow2PartConfigurationShower(Document doc, string activateConfiguration = "")
                : base("E216E2CB-D52C-4833-BC56-2F7B62230BD5")
        {

        }

        /// <summary>
        /// Returns the dialog result, or null when the shower was already open, when setup throws,
        /// or when showing the dialog throws; only a successful dialog reaches the return inside
        /// the inner try.
        /// </summary>
        public static bool? ShowForm(string title, ConfigurationTreeWindowVM nodes,
            UIApplication uiApp, string helpURl, bool isUpdate,
            List<SmartDetailHost> selectedElements,
            SmartDetailsConfiguration externalConfigFromElement = null, bool isOneUpdate = false, SDRule modifyOneRule = null)
        {
            // A new shower is built on every call with the same identifier as the constructor; the
            // setup below runs only when its WasAlreadyOpened flag is false.
            TMainWindow2Shower<ConfigurationTreeWindowVM> form = new TMainWindow2Shower<ConfigurationTreeWindowVM>("E216E2CB-D52C-4833-BC56-2F7B62230BD5", false);
            bool? result;
            try
            {
                if (!form.WasAlreadyOpened)
                {

                    TreeConfigWindowHelper.SetTemplateDictionaries(form.Form);
                    new SmartDetailsTabDragDrop(form.Form);
                    // The view model bound two lines later comes from this manager, so it must be
                    // created before BindCurrentConfig is called.
                    form.ConfigManager = new ConfigManagerSettings(uiApp, form.Form,
                        uiApp.ActiveUIDocument.Document, isUpdate, selectedElements, externalConfigFromElement, isOneUpdate);
                    form.Form.DocHolder = new DocumentContainer(uiApp);
                    form.Form.BindCurrentConfig(form.ConfigManager.GetCurentConfigVM());
                    form.Form.Width = 1209;
                    form.Form.Height = 652;
                    form.Form.HelpUrl = helpURl;
                    form.Form.grid.ColumnDefinitions[0].Width = new GridLength(185);
                    form.Form.Icon = new System.Windows.Media.Imaging.BitmapImage(
                   new System.Uri(@"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/SmartDetails/Resources/Images/SmartConnections16.png", UriKind.RelativeOrAbsolute)); ;
                    form.Form.Title = title;

                    ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(form.Form, "SmartDetailsWindowSettings.xml");


                    // Single-rule path: handlers are attached only when a rule to modify is given,
                    // so without one the dialog opens with neither the list-box handler nor the
                    // tab handler.
                    if (isOneUpdate)
                    {

                        if (modifyOneRule != null)
                        {

                            // The tab index saved on the rule is kept so that
                            // ListBox_Selectionchanged reopens the same tab once the rule's node
                            // is selected.
                            _currentTabControlIndex = modifyOneRule.SelectedTabIndex;
                            Shower(form);
                            // The handlers are attached before SelectedIndex is set, so when
                            // assigning the index below changes the selection,
                            // ListBox_Selectionchanged fills the tab control for that rule's node.
                            form.Form.listBox.SelectionChanged += ListBox_Selectionchanged;
                            form.Form.tc.SelectionChanged += Tc_SelectionChanged;

                            form.Form.listBox.SelectedIndex = SmartDetailsTreeNodesDragDropReorderer
                                .GetTreeNodeIndexFromSingleRule(modifyOneRule, externalConfigFromElement);


                        }

                    }
                    else
                    {
                        // Multi-rule path: the shower is stored directly, and every node change
                        // resets the tab control to its first tab.
                        _currentShower = form;
                        form.Form.tc.SelectionChanged += Tc_SelectionChanged;
                        form.Form.listBox.SelectionChanged += ListBox_SelectionChangedMultiRule;
                    }


                    if (isUpdate)
                    {
                        // Hidden rather than Collapsed, so the OK button still takes its place in
                        // the layout.
                        form.Form.buttonOk.Visibility = Visibility.Hidden;

                    }
                    try
                    {

                        result = form.Form.ShowDialog();


                        // Placement order is saved only for a configuration taken from an element
                        // and only when the dialog returned true; a failure while saving is
                        // swallowed and the result is still returned.
                        if (externalConfigFromElement != null && result.Value)
                        {
                            try
                            {
                                SmartDetailsTreeNodesDragDropReorderer.SavePlacementOrder(form.Form.Nodes.TreeNodes,
                                    externalConfigFromElement);
                            }
                            catch
                            {
                            }
                        }

                        return result;
                    }
                    catch
                    {
                        // An exception from ShowDialog yields null and, unlike the outer catch,
                        // leaves WasAlreadyOpened as it is.
                        return null;

                    }


                }
            }
            catch
            {
                // A setup failure clears the flag so the next ShowForm call runs the setup again;
                // the method then falls through to return null.
                form.WasAlreadyOpened = false;
            }
            return null;
        }

        /// <summary>
        /// Stores the shower the handlers will use; called in the single-rule path before the
        /// handlers are attached.
        /// </summary>
        private static void Shower(TMainWindow2Shower<ConfigurationTreeWindowVM> currentShower)
        {
            _currentShower = currentShower;
        }

        /// <summary>
        /// Exposes the same static field the handlers read, so outside code that replaces it
        /// changes which form they act on.
        /// </summary>
        public static TMainWindow2Shower<ConfigurationTreeWindowVM> CurrentShower
        {
            get
            {
                return _currentShower;
            }
            set
            {
                _currentShower = value;
            }
        }
        /// <summary>
        /// Same field the handlers overwrite on each node change and that Tc_SelectionChanged
        /// writes the tab index into.
        /// </summary>
        public static SmartDetailsConfiguration OneTabConfiguration
        {
            get
            {
                return oneTabConfiguration;
            }
            set
            {
                oneTabConfiguration = value;
            }
        }
        public static int CurrentTabControlIndex
        {
            get
            {
                return _currentTabControlIndex;
            }
            set
            {
                _currentTabControlIndex = value;
            }
        }

        /// <summary>
        /// Makes the sending window size its height to its content; sender is cast with as, so it
        /// must be a TreeConfigMainWindow.
        /// </summary>
        private static void Form_ResizeEnd(object sender, EventArgs e)
        {
            TreeConfigMainWindow window = sender as TreeConfigMainWindow;
            window.SizeToContent = SizeToContent.Height;
        }

      

        /// <summary>
        /// Single-rule handler. It reads the node from CurrentShower's list box rather than from
        /// sender and pushes its data and visibility settings to the form. It records the list
        /// index in the node's configuration, enables group boxes for indices 4 to 6, then refills
        /// the tabs with only the visible providers and selects the stored tab index. Any exception
        /// is swallowed.
        /// </summary>
        private static void ListBox_Selectionchanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged bubbles, so selection changes from other selectors inside the
                // items, such as a ComboBox, also reach this handler; only events whose source is
                // a ListBox go on.
                if (e.Source is ListBox)
                {
                    TreeViewNodeProvider selectedNode
                        = (CurrentShower.Form.listBox.SelectedItem as TreeViewNodeProvider);
                    if (selectedNode != null)
                    {
                        CurrentShower.Form.NodeData = selectedNode.Data;
                        CurrentShower.Form.VisibilitySettings = selectedNode.VisibilitySettings;

                        oneTabConfiguration = _currentShower.Form.NodeData as SmartDetailsConfiguration;

                        if (oneTabConfiguration != null)
                        {
                            oneTabConfiguration.SelectedTreeNodeIndex =
                                 CurrentShower.Form.listBox.SelectedIndex;

                            oneTabConfiguration =
                        _currentShower.Form.NodeData as SmartDetailsConfiguration;

                            // Example: selecting the entry at index 6 enables the group boxes of
                            // all four PointBased settings, index 5 enables the four PointEndFaces
                            // ones and index 4 the four PointSideFaces ones; nothing here disables
                            // them again.
                            if (oneTabConfiguration.SelectedTreeNodeIndex == 6)
                            {
                                oneTabConfiguration.PointBased.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointBased2.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointBased3.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointBased4.ConnTypeSettings.EnabledGroupBox = true;
                            }

                            if (oneTabConfiguration.SelectedTreeNodeIndex == 5)
                            {
                                oneTabConfiguration.PointEndFaces.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointEndFaces2.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointEndFaces3.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointEndFaces4.ConnTypeSettings.EnabledGroupBox = true;
                            }

                            if (oneTabConfiguration.SelectedTreeNodeIndex == 4)
                            {
                                oneTabConfiguration.PointSideFaces.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointSideFaces2.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointSideFaces3.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointSideFaces4.ConnTypeSettings.EnabledGroupBox = true;
                            }

                        }

                        ObservableCollectionEx<ITreeViewTabProvider> tabsProvider = selectedNode.TabsProvider;

                        // The tab control gets a new collection of the providers visible at this
                        // moment, so it does not follow later changes to TabsProvider.
                        CurrentShower.Form.tc.ItemsSource = new ObservableCollection<ITreeViewTabProvider>(
                        (selectedNode.TabsProvider.Where(x => x.IsVisible)));
                    }

                   
                        // Runs even when the selected item is not a TreeViewNodeProvider; when the
                        // index changes, Tc_SelectionChanged fires and writes it back into
                        // oneTabConfiguration.
                        CurrentShower.Form.tc.SelectedIndex = _currentTabControlIndex;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Multi-rule handler: the same steps as ListBox_Selectionchanged, except that after each
        /// node change it always opens the first tab instead of a stored one.
        /// </summary>
        private static void ListBox_SelectionChangedMultiRule(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.Source is ListBox)
                {
                    TreeViewNodeProvider selectedNode
                        = (CurrentShower.Form.listBox.SelectedItem as TreeViewNodeProvider);

                    if (selectedNode != null)
                    {
                        CurrentShower.Form.NodeData = selectedNode.Data;
                        CurrentShower.Form.VisibilitySettings = selectedNode.VisibilitySettings;
                        oneTabConfiguration = _currentShower.Form.NodeData as SmartDetailsConfiguration;

                        if (oneTabConfiguration != null)
                        {
                            oneTabConfiguration.SelectedTreeNodeIndex =
                                 CurrentShower.Form.listBox.SelectedIndex;

                            if (oneTabConfiguration.SelectedTreeNodeIndex == 6)
                            {
                                oneTabConfiguration.PointBased.ConnTypeSettings.EnabledGroupBox = true;

                                oneTabConfiguration.PointBased2.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointBased3.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointBased4.ConnTypeSettings.EnabledGroupBox = true;
                            }

                            if (oneTabConfiguration.SelectedTreeNodeIndex == 5)
                            {
                                oneTabConfiguration.PointEndFaces.ConnTypeSettings.EnabledGroupBox = true;

                                oneTabConfiguration.PointEndFaces2.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointEndFaces3.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointEndFaces4.ConnTypeSettings.EnabledGroupBox = true;
                            }

                            if (oneTabConfiguration.SelectedTreeNodeIndex == 4)
                            {
                                oneTabConfiguration.PointSideFaces.ConnTypeSettings.EnabledGroupBox = true;

                                oneTabConfiguration.PointSideFaces2.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointSideFaces3.ConnTypeSettings.EnabledGroupBox = true;
                                oneTabConfiguration.PointSideFaces4.ConnTypeSettings.EnabledGroupBox = true;
                            }
                        }

                        ObservableCollectionEx<ITreeViewTabProvider> tabsProvider = selectedNode.TabsProvider;

                        CurrentShower.Form.tc.ItemsSource = new ObservableCollection<ITreeViewTabProvider>(
                    (selectedNode.TabsProvider.Where(x => x.IsVisible)));
                    }

                        // When this changes the index, Tc_SelectionChanged stores 0 as
                        // SelectedTabIndex on the newly selected node's configuration.
                        CurrentShower.Form.tc.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Has no Source check, so selection changes bubbling from controls inside the tabs also
        /// run it and store the tab control's current index again. Exceptions are swallowed.
        /// </summary>
        private static void Tc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Null until a node whose data is a SmartDetailsConfiguration has been selected,
                // in which case no tab index is recorded.
                if (oneTabConfiguration != null)
                {
                    oneTabConfiguration.SelectedTabIndex = CurrentShower.Form.tc.SelectedIndex;

                }

                // Raising LostFocus on a focused TextBox lets bindings that update on LostFocus
                // commit the typed value before the tab content is switched.
                if (Keyboard.FocusedElement is System.Windows.Controls.TextBox)
                {
                    ((System.Windows.Controls.TextBox)Keyboard.FocusedElement).RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                }
            }
            catch
            {
            }
        }
    }

}
