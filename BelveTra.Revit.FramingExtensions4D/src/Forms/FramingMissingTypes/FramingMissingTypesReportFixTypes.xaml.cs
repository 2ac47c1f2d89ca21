/*
 * Window that shows a RepairMissingTypesVM's Items in a data grid. One button invokes the Refresh
 * delegate assigned by the owner, and the other closes the window with a true dialog result.
 */
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes;
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes
{
    public partial class FramingMissingTypesReportFixTypes : Window
    {
        public System.Action Refresh; 
        private FramingMissingTypesLogerVm vm;
        private string GroupingHeader = "LocationOnForm";

        public FramingMissingTypesReportFixTypes(RepairMissingTypesVM vm)
        {
            this.InitializeComponent();
            InitData(vm);
        }

        /// <summary>
        /// Can be called again to rebind the window. Clearing DataContext first makes the bindings
        /// re-evaluate even when the same view model instance is passed.
        /// </summary>
        public void InitData(RepairMissingTypesVM vm)
        {
            this.DataContext = null;
            this.DataContext = vm;
            dataGridItems.ItemsSource = vm.Items;
        }



        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.Refresh != null)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Setting DialogResult throws InvalidOperationException when the window was not opened
        /// with ShowDialog. The catch makes sure Close still runs in that case.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch
            {

            }
            Close();
        }

    }
}
