/*
 * Builds TextNoteFormulaEvaluator instances wired to three callbacks: parameter lookup through
 * SmartDimensionTextNoteParameterEvaluator, a count of measured elements read from a dimension's
 * stored settings, and an element's group ID from ElementGroupingByMeasureConfig.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.WorkshopDrawings.TextNote.TextNoteFormula;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure
{
    public class TextNoteFormuleEvaluatorFactory
    {
        Document _doc;
        ISmartDimensionsAvailableParameterFilters _documentParameterProvider;
        IValueProvider<Element, MeasurementSettingsFromDimensionConfig> _smartDimensionInfoProvider;

        public TextNoteFormuleEvaluatorFactory(Document doc, 
            ISmartDimensionsAvailableParameterFilters documentParameterProvider)
        {
            _doc = doc;
            _documentParameterProvider = documentParameterProvider;
            _smartDimensionInfoProvider = new DimensionSettingsPersister();
        }

        public TextNoteFormulaEvaluator Create()
        {
            // Each call builds a fresh parameter evaluator, and with it a fresh repository lookup
            // for the document.
            return new TextNoteFormulaEvaluator(
                        new SmartDimensionTextNoteParameterEvaluator(_doc, _documentParameterProvider).Evaluate,
                        GetSmartDimensionsMeasuredElementCountWithoutTotal,
                        element => ElementGroupingByMeasureConfig.GetGroupId(element));
        }

        /// <summary>
        /// Returns the stored count of measured elements excluding the total, or defaultCount when
        /// the dimension is null, the stored value is -1, or reading the settings fails.
        /// </summary>
        private int GetSmartDimensionsMeasuredElementCountWithoutTotal(Dimension dim, int defaultCount)
        {
            try
            {
                if (dim != null)
                {
                    MeasurementSettingsFromDimensionConfig settings = _smartDimensionInfoProvider.Provide(dim);
                    // A null settings object passes this test because null differs from -1, so the
                    // next line throws and the catch returns defaultCount; for example, a stored 5
                    // returns 5 and a stored -1 returns defaultCount.
                    if (settings?.TotalMeasuredElementWithoutTotal != -1)
                    {
                        return settings.TotalMeasuredElementWithoutTotal;
                    }
                }
            }
            catch { }
            return defaultCount;
        }
    }
}
