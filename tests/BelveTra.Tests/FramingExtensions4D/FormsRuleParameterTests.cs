/*
 * Checks length entry in the framing dialog's rule parameters: values go in project units, are
 * stored in feet, and text that isn't a number sets the error message.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsRuleParameterTests
    {
        [Fact]
        public void LengthEntryOfTheFramingDialogReadsProjectUnitsAndRejectsText()
        {
            var metric = new Document(); // lengths entered in millimetres
            // 600 / 304.8 ft is 600 mm.
            var spacing = RuleParameterExtended.CreateDoubleLengthParameter("SPACING", "Stud spacing", 600 / 304.8, metric);
            // No validation error for the initial value.
            Assert.Null(spacing["ValueString"]);
            Assert.Equal(600 / 304.8, spacing.GetLenghtValueDoubleFromDoubleOfFractional(metric, 0), 6);
            spacing.ValueString = "400";
            // "400" is read in millimetres: 400 / 304.8 ft, about 1.312 ft.
            Assert.Equal(400 / 304.8, spacing.GetLenghtValueDoubleFromDoubleOfFractional(metric, 0), 6);

            var imperial = new Document();
            imperial.SetUnits(new Units(UnitSystem.Imperial));
            var height = RuleParameterExtended.CreateDoubleLengthParameter("HEIGHT", "Height", 8, imperial);
            Assert.Null(height["ValueString"]);
            height.ValueString = "abc";
            // The error is returned as this message key.
            Assert.Equal("$(messageEnterNumericValue)", height["ValueString"]);
        }
    }
}
