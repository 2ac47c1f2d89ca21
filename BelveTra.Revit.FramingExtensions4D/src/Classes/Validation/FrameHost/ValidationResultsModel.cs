using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.AreaReport;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost
{
    /// <summary>
    /// What one pre-frame validation run found: the three result lists shown on the report tabs
    /// and the summary counts.
    /// </summary>
    public class ValidationResultsModel
    {
        public List<IValidationResultBase> ValidationResults { get; set; } = new List<IValidationResultBase>();

        public List<AreaReportLine> AreaReportItems { get; set; } = new List<AreaReportLine>();

        public List<CompoundStructureLayerValidationResult> CompoundStructureValidationResults { get; set; } = new List<CompoundStructureLayerValidationResult>();

        public ValidationSummaryInfo Summary { get; set; } = new ValidationSummaryInfo();
    }
}
