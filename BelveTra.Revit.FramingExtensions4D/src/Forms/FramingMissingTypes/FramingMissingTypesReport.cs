/*
 * WPF report window that lists framing log items grouped and sorted by one property. It offers
 * actions to refresh, to fix items by replacing types, and to export the list to PDF. The grouping
 * property starts as LocationOnForm or the constructor's argument and changes when a column header
 * is clicked. Refresh is a callback set by the owner and invoked by the refresh button and after
 * each fix. The optional opening configuration data decides whether the fix-in-all-configurations
 * button is shown and, with the stud block, is passed to the replacement helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using PdfSharp.Xps;
using BelveTra.Common.UI;
using DefaultConfig = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes
{
    public partial class FramingMissingTypesReport
    {
        public Action Refresh;
        private FramingMissingTypesLogerVm vm;

        /// <summary>
        /// Name of the log-item property that the list is grouped and sorted by.
        /// </summary>
        private string GroupingHeader = "LocationOnForm";


        private bool _isDetails;
        private DefaultConfig.FrameConfigurationData _openingConfData;
        private readonly CustomConnectionBase _studBlock;

        public FramingMissingTypesReport(List<AssemblyErrorLogItemFraming> logItems, string configurationName,
            string groupingHeader = "LocationOnForm",
            bool isDetails = false,
            DefaultConfig.FrameConfigurationData openingConfData = null,
            CustomConnectionBase studBlock = null)
        {
            _isDetails = isDetails;
            _openingConfData = openingConfData;
            _studBlock = studBlock;
            // A null or blank argument keeps the default.
            if (!string.IsNullOrWhiteSpace(groupingHeader))
            {
                GroupingHeader = groupingHeader;
            }

            // Must come before InitData, which sets ListView and the window's controls.
            InitializeComponent();
            InitData(configurationName, logItems);
            InitGrouping();

            // Building types is disabled when the steel tool is active.
            buttonBuildTypes.IsEnabled = !GLOBAL_STATE.IsSteelTool();
        }


        /// <summary>
        /// Adds a group and an ascending sort on GroupingHeader to the default view of the current
        /// items source. It has to be called after InitData has set that source.
        /// </summary>
        public void InitGrouping()
        {
            var itemsSource = (CollectionView) CollectionViewSource.GetDefaultView(ListView.ItemsSource);
            var groupDescription =
                new PropertyGroupDescription(GroupingHeader);
            itemsSource.GroupDescriptions.Add(groupDescription);
            itemsSource.SortDescriptions.Add(new SortDescription(GroupingHeader, System.ComponentModel.ListSortDirection.Ascending));
        }

        public void InitData(string configurationName, List<AssemblyErrorLogItemFraming> logItems)
        {
            vm = new FramingMissingTypesLogerVm(logItems);
            vm.ProjectName = configurationName;
            // The property is cleared first so the bindings re-evaluate against the new view
            // model.
            this.DataContext = null;
            this.DataContext = vm;
            // Resetting ItemsSource makes the list use the default view of the new collection.
            ListView.ItemsSource = null;
            ListView.ItemsSource = vm.LogItems;

            // This only shows the button; it is never hidden here, so callers collapse it
            // themselves.
            if (_openingConfData != null)
            {
                btFixInAllOpeningConfigurations.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Clicking a column header regroups the list by that column's DisplayMemberBinding path.
        /// For example, a column bound to "Message" groups and sorts by Message. Clicks that are
        /// not on a header, or on a column without such a binding, throw and are swallowed, which
        /// leaves the grouping unchanged.
        /// </summary>
        private void results_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Retrieve the clicked column's header from the Original source.
                var headerClicked = e.OriginalSource as GridViewColumnHeader;
                var binding = ((Binding) headerClicked.Column.DisplayMemberBinding);
                var path = binding.Path.Path;

                if (!string.IsNullOrWhiteSpace(path))
                {
                    GroupingHeader = path;
                    // Rebinding yields a fresh default view before its descriptions are replaced.
                    ListView.ItemsSource = null;
                    ListView.ItemsSource = vm.LogItems;

                    var itemsSource = (CollectionView) CollectionViewSource.GetDefaultView(ListView.ItemsSource);
                    var groupDescription =
                        new PropertyGroupDescription(GroupingHeader);
                    // Clearing first keeps exactly one group and one sort description.
                    itemsSource.GroupDescriptions.Clear();
                    itemsSource.GroupDescriptions.Add(groupDescription);
                    itemsSource.SortDescriptions.Clear();
                    itemsSource.SortDescriptions.Add(new SortDescription(GroupingHeader, System.ComponentModel.ListSortDirection.Ascending));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a single-page fixed document with a title, a label and the window's own list. The
        /// list is detached from its Grid because a visual can have only one parent, so afterwards
        /// the window no longer shows it.
        /// </summary>
        public FixedDocument ReturnFixedDoc()
        {
            var fixedDoc = new FixedDocument();
            var pageContent = new PageContent();
            var fixedPage = new FixedPage();

            var _dataGrid = this.ListView;
            (_dataGrid.Parent as Grid).Children.Remove(_dataGrid);

            try
            {
                // try change column size so nothing is left out
                ((_dataGrid.View as GridView).Columns)[2].Width = ((ListView.View as GridView).Columns)[2]
                    .ActualWidth;
            }
            catch
            {
            }

            var dataGrid = _dataGrid;
            var PDFtitle = new Label();
            PDFtitle.Content = this.Title;
            PDFtitle.HorizontalContentAlignment = HorizontalAlignment.Center;
            PDFtitle.HorizontalAlignment = HorizontalAlignment.Center;
            PDFtitle.FontWeight = FontWeights.Bold;
            PDFtitle.FontSize = 20;
            PDFtitle.Margin = new Thickness(0, 50, 0, 20);
            PDFtitle.UpdateLayout();


            var label = new Label();
            label.Content = "Related Warnings: ";
            label.HorizontalContentAlignment = HorizontalAlignment.Left;
            label.FontWeight = FontWeights.Bold;
            label.FontSize = 14;
            label.Margin = new Thickness(2);
            label.UpdateLayout();

            var panel = new StackPanel();
            panel.Children.Add(PDFtitle);
            panel.Children.Add(label);
            panel.Children.Add(dataGrid);

            fixedPage.Children.Add(panel);


            // Add created page to actual document page
            ((IAddChild) pageContent).AddChild(fixedPage);

            // Add your page in document's pages collection
            fixedDoc.Pages.Add(pageContent);

            return fixedDoc;
        }

        public void ExportToPDF()
        {
            try
            {
                // Configure save file dialog box
                var dlg = new SaveFileDialog();
                dlg.FileName = "FramingMissingTypesReport";
                dlg.DefaultExt = ".pdf";
                dlg.Filter = "PDF Documents (.pdf)|*.pdf";

                // Show save file dialog box
                bool? result = dlg.ShowDialog();

                if (result == true)
                {
                    // Save document
                    var filename = dlg.FileName;
                    // The temporary XPS path comes from GetFileNameInToolsFolder, built from the
                    // chosen file name without its folder.
                    var safeFileName = ApplicationData.GetFileNameInToolsFolder(dlg.SafeFileName, true);

                    FixedDocument currentFixedPage = ReturnFixedDoc();

                    XpsDocument xps = new XpsDocument(safeFileName, System.IO.FileAccess.Write);
                    XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xps);
                    writer.Write(currentFixedPage);
                    // The XPS package must be closed before the converter reads the file.
                    xps.Close();


                    // The PDF goes to the chosen path, and the temporary XPS file is deleted
                    // afterwards.
                    XpsConverter.Convert(safeFileName, filename, 0);
                    File.Delete(safeFileName);
                    // Closed after export because the list now belongs to the printed page.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("PDF export failed: " + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                // The list may already have been moved into the printed page.
                if (!(ListView.Parent is Grid))
                {
                    this.Close();
                }
            }
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            ExportToPDF();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Refresh?.Invoke();
        }


        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Replaces types for the listed items without opening configuration data or a stud block,
        /// then lets the owner rerun its check.
        /// </summary>
        private void ButtonFixReplaceTypesClicked(object sender, RoutedEventArgs e)
        {
            var helper = new ReplaceMissingTypes(GLOBAL_SETTINGS.DocumentStatic);
            helper.PromptToRepair(vm.LogItems, _isDetails, null, null);
            Refresh?.Invoke();
        }

        /// <summary>
        /// Same as the fix button, but passes the opening configuration data and stud block given
        /// to the constructor.
        /// </summary>
        private void BtFixInAllOpeningConfigurations_OnClick(object sender, RoutedEventArgs e)
        {
            var helper = new ReplaceMissingTypes(GLOBAL_SETTINGS.DocumentStatic);
            helper.PromptToRepair(vm.LogItems, _isDetails, _openingConfData, _studBlock);
            Refresh?.Invoke();
        }
    }
}
