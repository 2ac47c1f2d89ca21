/*
 * Writes whichever report is active (area lines, compound-structure layer results or general
 * validation results) to a CSV file chosen in a save dialog. The owner sets the item collections
 * and Doc, then switches ExportArea and ExportCompoundStructure as tabs change. CanExecute, the
 * suggested file name and the class map all test those flags in the same order, so ExportArea wins
 * if both are set. Each report type has its own CsvHelper class map that fixes the column headers
 * and, for areas, converts values to display strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.AreaReport;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using CsvHelper;
using Microsoft.Win32;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public class ExportToCSVCommand
    {
        public CompoundStructureReportVm CompoundStructure { get; set; }
        
        public IEnumerable<IValidationResultBase> ValidationItems;

        public IEnumerable<AreaReportLine> AreaItems;

        public string ProjectName => ProjectInfoUtils.GetProjectNameOrTitle(Doc);

        public bool ExportArea;
        public bool ExportCompoundStructure;
        public Document Doc;
        private ICommand _exportToCSV;

        public ICommand ExportToCsv
        {
            // Created once on first read and disabled through CanExecute while the active report's
            // collection is null or empty.
            get { return _exportToCSV ?? (_exportToCSV = new RelayCommandWithRS(param => ExportToCSV(), param => CanExecute())); }
            set { _exportToCSV = value; }
        }

        /// <summary>
        /// Only the active report is checked: with ExportArea true and AreaItems empty this returns
        /// false even when ValidationItems has rows.
        /// </summary>
        private bool CanExecute()
        {
            if (ExportArea)
            {
                return AreaItems?.Any() == true;
            }
            if (ExportCompoundStructure)
            {
                return CompoundStructure?.Items?.Any() == true;
            }
            return ValidationItems?.Any() == true;
        }

        private bool IsAnyItemsAvailable(object o)
        {
            return true;
        }

        /// <summary>
        ///     This method shows SaveFileDialog and export the list of currently selected items to CSV file
        /// </summary>
        public void ExportToCSV()
        {
            try
            {
                var saveFileDialog = new SaveFileDialog();

                if (ExportArea)
                {
                    saveFileDialog.FileName = $"{ProjectName} - Areas";
                }
                else if (ExportCompoundStructure)
                {
                    saveFileDialog.FileName = $"{ProjectName} - Layers";
                }
                else
                {
                    saveFileDialog.FileName = $"{ProjectName} - Validation";
                }

                saveFileDialog.DefaultExt = ".csv";
                saveFileDialog.Filter = "CSV Documents (.csv)|*.csv";

                bool? result = saveFileDialog.ShowDialog();

                // Only an explicit OK writes anything; cancelling returns without touching the
                // disk.
                if (result == true)
                {
                    string filePath = saveFileDialog.FileName;

                    // The false argument overwrites an existing file at the path instead of
                    // appending to it.
                    using (var sw = new System.IO.StreamWriter(filePath, false))
                    using (var writer = new CsvWriter(sw))
                    {
                        // The map is registered before WriteRecords so that headers and
                        // conversions follow it rather than the plain property names.
                        if (ExportArea)
                        {
                            writer.Configuration.RegisterClassMap(new AreaReportLineMap(Doc));
                            writer.WriteRecords(AreaItems);
                        }
                        else if (ExportCompoundStructure)
                        {
                            writer.Configuration.RegisterClassMap(new CompoundStructureLayerValidationResultBaseMap());
                            writer.WriteRecords(CompoundStructure.Items);
                        }
                        else
                        {
                            writer.Configuration.RegisterClassMap(new IValidationResultBaseMap());
                            writer.WriteRecords(ValidationItems);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a locked file or a value that fails to convert, surfaces
                // only as a message box with the exception text.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// Column map for area lines. Doc is stored before MapProperties runs and is read by the
    /// conversion lambdas each time a row is written. Those lambdas turn the three area values from
    /// API units into the document's display strings.
    /// </summary>
    public sealed class AreaReportLineMap : CsvHelper.Configuration.ClassMap<AreaReportLine>
    {
        private Document Doc;

        public AreaReportLineMap(Document doc)
        {
            Doc = doc;
            MapProperties();
        }

        public void MapProperties()
        {
            Map(m => m.HostFunction).Name("Function");
            Map(m => m.ElementId).Name("Wall Id");
            Map(m => m.ElementName).Name("Wall Mark");
            Map(m => m.GrossArea).Name("Gross Area").ConvertUsing(l => l.GrossArea.ConvertAreaFromApiToVisibleStringValue(Doc));
            Map(m => m.AreaWithOpenings).Name("Area").ConvertUsing(l => l.AreaWithOpenings.ConvertAreaFromApiToVisibleStringValue(Doc));
            Map(m => m.OpeningsArea).Name("Openings Area").ConvertUsing(l => l.OpeningsArea.ConvertAreaFromApiToVisibleStringValue(Doc));
            // Percentage uses CsvHelper's default conversion, unlike the three area columns.
            Map(m => m.Percentage).Name("Openings Area as % of Gross");
        }
    }

    public sealed class IValidationResultBaseMap : CsvHelper.Configuration.ClassMap<IValidationResultBase>
    {
        public IValidationResultBaseMap()
        {
            Map(m => m.ElementName).Name("Wall Mark");
            Map(m => m.ElementId).Name("Wall Id");
            Map(m => m.Message).Name("Message");
        }
    }

    public sealed class CompoundStructureLayerValidationResultBaseMap : CsvHelper.Configuration.ClassMap<CompoundStructureLayerValidationResult>
    {
        public CompoundStructureLayerValidationResultBaseMap()
        {
            // The header text comes from localization lookups by key instead of fixed strings.
            Map(m => m.ElementName).Name(FramingLocalizationUtils.GetString("globalCaptionFrameHostType", ""));
            Map(m => m.ElementId).Name(FramingLocalizationUtils.GetString("globalCaptionId", ""));
            Map(m => m.Message).Name(FramingLocalizationUtils.GetString("globalCaptionMessage", ""));
        }
    }
}
