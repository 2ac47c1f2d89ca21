/*
 * Checks the WPF converters that show Revit internal feet and radians as project-unit text and
 * parse edited text back. The multi-value converters get the value and a Document in Convert but
 * only text in ConvertBack, so Convert runs first. Text that does not parse must leave the source
 * untouched.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.WPFStyles.Converters;
using Xunit;

namespace BelveTra.Tests.WPFStyles
{
    public class UnitConvertersTests
    {
        [Fact]
        public void LengthsAndAnglesShowInProjectUnitsAndComeBackInternal()
        {
            var mm = new Document();
            var length = new ToProjectLengthUnitsConverter();
            // 18.5 / 12 feet is 18.5 inches, about 469.9 mm, which is shown rounded as 470 mm.
            var shown = (string)length.Convert(new object[] { 18.5 / 12, mm }, typeof(string), null, null);
            Assert.Equal("470 mm", shown);
            // The rounded text parses back to 470 / 304.8 feet rather than to the original value.
            Assert.Equal(470 / 304.8, (double)length.ConvertBack(shown, new Type[2], null, null)[0], 9);
            // With StorageEnum.Integer as a third value, the number is shown bare and read back
            // unconverted.
            Assert.Equal("12", length.Convert(new object[] { 12, mm, StorageEnum.Integer }, typeof(string), null, null));
            Assert.Equal(12.0, length.ConvertBack("12", new Type[3], null, null)[0]);

            var extension = (ToProjectLengthUnitsMarkupExtension)new ToProjectLengthUnitsMarkupExtension(mm).ProvideValue(null);
            Assert.Equal("470 mm", extension.Convert(18.5 / 12, typeof(string), null, null));
            // Text without a unit is read as millimetres: 152.4 / 304.8 = 0.5 feet.
            Assert.Equal(0.5, (double)extension.ConvertBack("152.4", typeof(double), null, null), 9);
            Assert.Equal("0", new ToProjectLengthUnitsMarkupExtension().Convert(1.0, typeof(string), null, null));

            var angle = new ToProjectAngleUnitsConverter();
            var degrees = (string)angle.Convert(new object[] { Math.PI / 4, mm }, typeof(string), null, null);
            Assert.Equal(Math.PI / 4, (double)angle.ConvertBack(degrees, new Type[2], null, null)[0], 6);
        }

        [Fact]
        public void TextThatDoesNotParseLeavesTheSourceAsItWas()
        {
            var mm = new Document();
            var length = new ToProjectLengthUnitsConverter();
            var area = new ToProjectAreaUnitsConverter();
            length.Convert(new object[] { 1.0, mm }, typeof(string), null, null);
            area.Convert(new object[] { 1.0, mm }, typeof(string), null, null);
            Assert.Same(System.Windows.Data.Binding.DoNothing, length.ConvertBack("abc", new Type[2], null, null)[0]);
            Assert.Same(System.Windows.Data.Binding.DoNothing, area.ConvertBack("abc", new Type[2], null, null)[0]);
            // A ToProjectUnitsConverter whose Convert never ran returns DoNothing even for text
            // that parses.
            Assert.Same(System.Windows.Data.Binding.DoNothing, new ToProjectUnitsConverter().ConvertBack("470", new Type[2], null, null)[0]);
            // The markup extension signals a failed parse with UnsetValue instead of DoNothing.
            Assert.Same(System.Windows.DependencyProperty.UnsetValue, new ToProjectLengthUnitsMarkupExtension(mm).ConvertBack("abc", typeof(double), null, null));
        }
    }
}
