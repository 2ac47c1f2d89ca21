/*
 * Checks the helpers that convert between the API's internal units and a document's display units,
 * using a default metric document and one set to imperial units. Lengths, areas, temperatures,
 * forces and slopes are converted with worked values, text is formatted and parsed back, and unit
 * labels and type catalog descriptions are read.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.UnitUtilities.HelperUtilities;
using Xunit;

namespace BelveTra.Tests.UnitUtilities
{
    public class UnitUtilitiesTests
    {
        /// <summary>
        /// A new document displays length in millimetres, as the 609.6 for 2 feet below shows.
        /// </summary>
        private static Document Metric() => new Document();

        private static Document FeetInches()
        {
            var doc = new Document();
            doc.SetUnits(new Units(UnitSystem.Imperial));
            return doc;
        }

        [Fact]
        public void InternalLengthGoesToTheDocumentUnitAndBack()
        {
            Document mm = Metric(), ftIn = FeetInches();
            // 2 feet × 304.8 gives 609.6 mm. With rounding, 1.5 feet (457.2 mm) comes out as a
            // whole 457.
            Assert.Equal(609.6, 2.0.Document_Length_DUT_FromApi(mm), 9);
            Assert.Equal(2.0, 609.6.Document_Length_DUT_ToApi(mm), 9);
            Assert.Equal(457.0, MyUnit.ConvertFromApiWithRounding(1.5, SpecTypeId.Length, mm));
            // In the imperial document the display length stays in feet, so 1.5 passes through
            // unchanged. The millimetre helper still gives 457.2, and the other helper gives 18
            // inches.
            Assert.Equal(1.5, 1.5.Document_Length_DUT_FromApi(ftIn), 9);
            Assert.Equal(457.2, MyUnit.ConvertToMillimetersFromApiWithRounding(1.5, ftIn), 9);
            Assert.Equal(18.0, 1.5.ConvertToLengthToMillimetersOrDecimalInchesFromApiWithRounding(ftIn), 9);
            Assert.Equal(0.5, MyUnit.DefaultLengthToApiByDocumentUnits(ftIn, 100, 6), 9);
            Assert.Equal(DisplayUnit.IMPERIAL, ftIn.DisplayUnitSystem);
        }

        [Fact]
        public void NumberGoesToTheDocumentTextAndBack()
        {
            Document mm = Metric(), ftIn = FeetInches();
            // 18.5 inches is 1 foot 6 1/2 inches, which is 469.9 mm and is shown rounded as 470.
            double length = 18.5 / 12;
            Assert.Equal("470", MyUnit.ConvertLengthFromApiToVisibleStringValue(length, mm));
            // Parsing "470" back gives 470 / 304.8 feet, not the original 18.5 / 12, because the
            // rounding is lost.
            Assert.Equal(470 / 304.8, MyUnit.ConvertLengthToApiFromVisibleStringValue("470", mm), 9);
            string text = MyUnit.ConvertLengthFromApiToVisibleStringValue(length, ftIn);
            Assert.Equal("1' - 6 1/2\"", text);
            Assert.True(MyUnit.CheckStringForFractions(text));
            Assert.Equal(length, MyUnit.ConvertLengthToApiFromVisibleStringValue(text, ftIn), 9);
            // The internal area is square feet: 12.5 m² divided by 0.09290304 m² per square foot.
            Assert.Equal("12.5 m²", MyUnit.ConvertAreaFromApiToVisibleStringValue(12.5 / 0.09290304, mm));
        }

        [Fact]
        public void LabelsAndSymbolsComeFromTheUnit()
        {
            Assert.Equal("mm", MyUnit.GetLenghtUnitsSymbol(UnitTypeId.Millimeters));
            Assert.Equal("", MyUnit.GetLenghtUnitsSymbol(UnitTypeId.Feet));
            Assert.Equal("Millimeters", MyUnit.GetLabelForMillimeters());
            Assert.Equal("Feet and fractional inches", MyUnit.GetLengthUnitTypes()[1].Item1);
            Assert.Equal("Square meters", MyUnit.GetLabelForArea(Metric()));
        }

        [Fact]
        public void TextParsesWithOtherUnitsAndDigitGroupingButNotGarbage()
        {
            Document ftIn = FeetInches();
            // Feet-and-inches text with no spaces around the dash also parses: 1 foot 6 inches is
            // 1.5.
            Assert.Equal(1.5, MyUnit.ConvertLengthToApiFromVisibleStringValue("1'-6\"", ftIn), 9);
            Units units = Metric().GetUnits();
            FormatOptions fo = units.GetFormatOptions(SpecTypeId.Length);
            fo.UseDigitGrouping = true;
            units.SetFormatOptions(SpecTypeId.Length, fo);
            // With digit grouping on, the comma is read as a thousands separator, so "1,500" means
            // 1500 mm.
            Assert.True(MyUnit.ConvertToApiFromVisibleStringValue("1,500", units, SpecTypeId.Length, out double grouped));
            Assert.Equal(1500 / 304.8, grouped, 9);
            bool converted = false;
            // Unparseable text returns 0 and leaves the flag false, so only the flag tells failure
            // apart from a real zero.
            Assert.Equal(0, MyUnit.ConvertLengthToApiFromVisibleStringValue("abc", ftIn, ref converted));
            Assert.False(converted);
            // Without the closing inch mark the text is not recognised as holding a fraction.
            Assert.False(MyUnit.CheckStringForFractions("1'-6 1/2"));
        }

        [Fact]
        public void TemperaturesAndForcesConvertWithOffsetsAndTrueFactors()
        {
            // Internal temperature is in kelvin, so conversion applies an offset as well as a
            // factor: 273.15 K is 0 °C and 32 °F.
            Assert.Equal(0, MyUnit.CovertFromAPI(UnitTypeId.Celsius, 273.15), 9);
            Assert.Equal(32, MyUnit.CovertFromAPI(UnitTypeId.Fahrenheit, 273.15), 9);
            Assert.Equal(273.15, 32.0.CovertToAPI(UnitTypeId.Fahrenheit), 9);
            Assert.Equal(1.0, MyUnit.CovertBetweenValues(1000, UnitTypeId.Millimeters, UnitTypeId.Meters), 9);
            // 1 kN is about 224.809 pounds-force, compared to 4 places.
            Assert.Equal(224.80894, MyUnit.CovertBetweenValues(1, UnitTypeId.Kilonewtons, UnitTypeId.PoundsForce), 4);
            // Slope is stored as rise over run, so 1.0 is 45 degrees.
            Assert.Equal(45, MyUnit.CovertFromAPI(UnitTypeId.SlopeDegrees, 1.0), 9);
        }

        [Fact]
        public void TypeCatalogNamesOnlyMeasurableSpecsAndSingleUnits()
        {
            var family = FeetInches();
            var length = new FamilyParameter(family, new InternalDefinition { DataType = SpecTypeId.Length }, StorageType.Double);
            Assert.Equal("LENGTH", TypeCatalogUtils.ParameterTypeDescription(length.Definition));
            Assert.Equal("OTHER", TypeCatalogUtils.ParameterTypeDescription(new InternalDefinition { DataType = SpecTypeId.String.Text }));
            Assert.Null(TypeCatalogUtils.ParameterUnitsDescription(length));
            // The inches part 1 1/2 comes back rounded to 2", with or without a dash after the
            // feet mark.
            Assert.Equal("2\"", "4' 1 1/2\"".GetInchesPartFromFeetFractionalInches());
            Assert.Equal("2\"", "4' - 1 1/2\"".GetInchesPartFromFeetFractionalInches());
        }
    }
}
