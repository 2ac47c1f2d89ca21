/*
 * Shows the logged assembly warnings in a WPF window and groups the list by one property of the
 * items. Clicking a column header regroups the list by that column. Export builds a one-page fixed
 * document from a copy of the list, writes it to a temporary XPS file, and converts that file to
 * the PDF path the user picks. A button selects the chosen row's element in Revit and shows it.
 * The view model supplies the items, and grouping is applied to the default collection view of the
 * list's source.
 */
using BelveTra.ElementUtils;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using PdfSharp.Xps;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;

namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport
{
  /// <summary>
  /// Interaction logic for AssemblyReport.xaml
  /// </summary>
  public partial class AssemblyReport : Window
  {
    AssemblyErrorLogerVM vm;

    /// <summary>
    /// Names the item property used for grouping. It must match a property of the log items for
    /// groups to form.
    /// </summary>
    private string GroupingHeader = "AssemblyName";

    public AssemblyReport(string groupingHeader = "")
    {
      // A blank or whitespace argument keeps the "AssemblyName" default.
      if (!string.IsNullOrWhiteSpace(groupingHeader))
        GroupingHeader = groupingHeader;

      InitializeComponent();

      vm = new AssemblyErrorLogerVM();

      this.DataContext = vm;
      ListView.ItemsSource = vm.LogItems;

      //group by assemebly name:
      //https://stackoverflow.com/questions/11870266/grouping-listview-items-in-wpf
      CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(ListView.ItemsSource);
      PropertyGroupDescription groupDescription = new PropertyGroupDescription(GroupingHeader);
      view.GroupDescriptions.Add(groupDescription);


    }

    private void results_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
        // The grouping property comes from the path of the clicked column's DisplayMemberBinding.
        // A click that does not come from a header, or a column without a Binding, throws and is
        // ignored by the catch.
        string header = ((System.Windows.Data.Binding)headerClicked.Column.DisplayMemberBinding).Path.Path;

        if (!string.IsNullOrWhiteSpace(header))
        {
          GroupingHeader = header;
          ListView.ItemsSource = null;
          ListView.ItemsSource = vm.LogItems;

          CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(ListView.ItemsSource);
          PropertyGroupDescription groupDescription = new PropertyGroupDescription(GroupingHeader);
          // The old description is cleared first so the list groups by a single property rather
          // than adding another nested level.
          view.GroupDescriptions.Clear();
          view.GroupDescriptions.Add(groupDescription);
        }
      }
      catch
      {
      }
    }

    public FixedDocument ReturnFixedDoc()
    {
      FixedDocument fixedDoc = new FixedDocument();

      PageContent pageContent = new PageContent();
      FixedPage fixedPage = new FixedPage();

      // The list is round-tripped through XAML to get a separate copy, because an element already
      // shown in this window cannot also be added to the page's panel.
      string ListViewXAML = XamlWriter.Save(ListView);

      StringReader stringReader = new StringReader(ListViewXAML);

      System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader);

      ListView ListViewCopy = (ListView)XamlReader.Load(xmlReader);

      ListViewCopy.UpdateLayout();

      //Avoid column width > page width
      try
      {
        (ListViewCopy.View as GridView).Columns[2].Width = (ListView.View as GridView).Columns[2].ActualWidth;
      }
      catch { }

      ListView lstview = ListViewCopy;
      Label lbltitletext = new Label();
      lbltitletext.Content = Title;
      lbltitletext.HorizontalContentAlignment = HorizontalAlignment.Center;
      lbltitletext.HorizontalAlignment = HorizontalAlignment.Center;
      lbltitletext.FontWeight = FontWeights.Bold;
      lbltitletext.FontSize = 20;
      lbltitletext.Margin = new Thickness(0, 50, 0, 20);
      lbltitletext.UpdateLayout();


      Label lblheader = new Label();
      // Reuses the info group box's own format string and header, so the page header matches what
      // the window shows.
      lblheader.Content = string.Format(groupboxInfo.HeaderStringFormat, groupboxInfo.Header);
      lblheader.HorizontalContentAlignment = HorizontalAlignment.Left;
      lblheader.FontWeight = FontWeights.Bold;
      lblheader.FontSize = 14;
      lblheader.Margin = new Thickness(2);
      lblheader.UpdateLayout();


      Label lbltxt = new Label();
      lbltxt.Content = "Related Warnings: ";
      lbltxt.HorizontalContentAlignment = HorizontalAlignment.Left;
      lbltxt.FontWeight = FontWeights.Bold;
      lbltxt.FontSize = 14;
      lbltxt.Margin = new Thickness(2);
      lbltxt.UpdateLayout();

      // Stacks the title, the group box header, the "Related Warnings" caption and the list copy
      // from top to bottom. All of it goes on the document's only page.
      StackPanel sp = new StackPanel();
      sp.Children.Add(lbltitletext);
      sp.Children.Add(lblheader);
      sp.Children.Add(lbltxt);

      sp.Children.Add(lstview);



      fixedPage.Children.Add(sp);

      ((IAddChild)pageContent).AddChild(fixedPage);
      fixedDoc.Pages.Add(pageContent);
      return fixedDoc;
    }

    public void ExportToPDF()
    {
      // Any exception from the dialog, the XPS write, the conversion or the delete is swallowed,
      // so a failed export shows nothing to the user.
      try
      {
        SaveFileDialog dialog = new SaveFileDialog();
        // Default name offered in the dialog; the user can change it.
        dialog.FileName = "SmartAssembliesReport";
        dialog.DefaultExt = ".pdf";
        dialog.Filter = "PDF Documents (.pdf)|*.pdf";

        // ShowDialog returns a nullable bool, so only an explicit true, from Save, continues.
        // Cancel gives false.
        if (dialog.ShowDialog() == true)
        {
          var pdffilename = dialog.FileName;

          //Generating temporary XPS file first
          string filename_xps = ApplicationData.GetFileNameInToolsFolder(dialog.SafeFileName, true);

          FixedDocument doc = ReturnFixedDoc();
          // The XPS package is closed before conversion so its contents are written to disk for
          // the converter to read.
          var xpsDocument = new XpsDocument(filename_xps, FileAccess.Write);
          var xpsWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
          xpsWriter.Write(doc);
          xpsDocument.Close();

          //Convert temporary XPS file to PDF file via PdfSharp
          XpsConverter.Convert(filename_xps, pdffilename, 0);

          //Delete temporary XPS file
          File.Delete(filename_xps);
        }
      }
      catch { }
    }

    private void buttonExport_Click(object sender, RoutedEventArgs e)
    {
      ExportToPDF();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Nothing happens when no row is selected or when the item gives no element.
        var item = ListView.SelectedItem as AssemblyErrorLogItem;
        if (item != null)
        {
          var element = item.GetElementForShowElement();
          if (element != null)
          {

            // Builds a UIDocument from the element's own document, then selects the element and
            // moves the view to show it.
            var d = new Autodesk.Revit.UI.UIDocument(element.Document);
            BelveTra.ElementUtils.SelectionUtils.SelectElementsInDocument<Element>(d, new List<Element>() { element }, true);
            d.ShowElements(element.Id);

          }
        }
      }
      catch
      {
      }
    }

   
  }


}
