/*
 * Tests the shared file, settings and value helpers: ApplicationData file paths and XML round
 * trips, ConfigAppDomain values kept for the whole process, the XML Serializer, tolerant double
 * comparisons, collection checks, alphanumeric comparers and string suffix counters.
 * ConfigAppDomain values persist across tests, so each test that sets a path or sub-product key
 * clears it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities.Comparers;
using BelveTra.Utilities.SerializationUtils;
using Xunit;

namespace BelveTra.Tests.Utilities
{
    /// <summary>
    /// Public settable properties and an implicit public parameterless constructor let
    /// XmlSerializer write and read this type.
    /// </summary>
    public class Setting
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    public class UtilitiesTests
    {
        [Fact]
        public void AppDataFileNamesLieInTheProductFolderAndXmlRoundTrips()
        {
            // An absolute product folder keeps the test inside a temporary folder.
            string root = Path.Combine(Path.GetTempPath(), "BelveTraUtil" + Guid.NewGuid().ToString("N"));
            // This key sets the product folder that ApplicationData resolves file names under. The
            // finally block sets it back to null.
            ConfigAppDomain.SetValue("ApplicationData_ProductD47", root);
            try
            {
                ApplicationData.SerializeXml(new Setting { Name = "stud", Value = 1.5 }, "set.xml");
                string path = ApplicationData.GetFileName("set.xml", ApplicationData.FileExistsAction.None);
                Assert.StartsWith(root, path);
                Assert.True(File.Exists(path));
                var read = (Setting)ApplicationData.DeserializeXml(typeof(Setting), "set.xml");
                Assert.Equal("stud", read.Name);
                Assert.Equal(1.5, read.Value);
                // Because set.xml now exists, AddIndex returns set1.xml instead of the taken name.
                Assert.Equal("set1.xml", Path.GetFileName(ApplicationData.GetFileName("set.xml", ApplicationData.FileExistsAction.AddIndex)));
                // A file that does not exist gives null rather than an exception.
                Assert.Null(ApplicationData.DeserializeXml(typeof(Setting), "missing.xml"));
            }
            finally
            {
                ConfigAppDomain.SetValue("ApplicationData_ProductD47", null);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public void FileInAFolderNotYetMadeCanBeWritten()
        {
            string root = Path.Combine(Path.GetTempPath(), "BelveTraUtil" + Guid.NewGuid().ToString("N"));
            try
            {
                // The folder does not exist yet. The returned path must still be writable, so the
                // call prepares the folder.
                string path = ApplicationData.GetFileNameInFolder("set.xml", root, ApplicationData.FileExistsAction.None);
                File.WriteAllText(path, "x");
                Assert.Equal("x", File.ReadAllText(path));
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AppDomainSettingsAreSharedAndFallBackToDefaults()
        {
            ConfigAppDomain.SetComponentDisplayName("Framing");
            Assert.Equal("Framing", ConfigAppDomain.GetComponentDisplayName());
            Assert.Equal("dflt", ConfigAppDomain.GetValue("BelveTra.Tests.NeverSet", "dflt"));
            ConfigAppDomain.SetDesiredLanguage(" ");
            // A blank desired language falls back to "en" rather than to the "de" passed as the
            // default.
            Assert.Equal("en", ConfigAppDomain.GetDesiredLanguage("de"));
            ConfigAppDomain.SetValue("ApplicationData_SubProductD47CLT", "DOCUMENTATION");
            Assert.True(ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation());
            ConfigAppDomain.SetValue("ApplicationData_SubProductD47CLT", null);
            // Once the sub-product key is cleared, the smart documentation check is false again.
            Assert.False(ConfigAppDomain.IsSmartDocumentation());
        }

        [Fact]
        public void XmlSerializerClonesAndRejectsForeignText()
        {
            var copy = Serializer.CloneObjectByXmlSerialization(new Setting { Name = "plate", Value = 2 });
            Assert.Equal("plate", copy.Name);
            Assert.Equal(2, copy.Value);
            // XML whose root element names another type gives null rather than throwing.
            Assert.Null(Serializer.DeserializeXml("<Other/>", typeof(Setting)));
            Assert.Null(Serializer.DeserializeXml(typeof(Setting), Path.Combine(Path.GetTempPath(), "none" + Guid.NewGuid() + ".xml")));
        }

        [Fact]
        public void DoublesCompareWithinTolerance()
        {
            // 0.1 + 0.2 misses 0.3 by about 5.5e-17, which is within the default tolerance. A
            // difference of 0.001 is not, unless a tolerance of 0.01 is passed.
            Assert.True((0.1 + 0.2).IsDoublesEqual(0.3));
            Assert.False(1.0.IsDoublesEqual(1.001));
            Assert.True(1.0.IsDoublesEqual(1.001, 0.01));
            // 1.0000000001 counts as equal to 1, so less-or-equal holds and strictly-more does
            // not.
            Assert.True(DoubleUtilities.IsLessOrEqual(1.0000000001, 1));
            Assert.False(DoubleUtilities.IsMoreAndNotEqual(1.0000000001, 1));
            Assert.True(DoubleUtilities.IsBetween(1, 0, 1));
            // Math.Sin(Math.PI) is about 1.2e-16, and SafeSin returns exactly 0.
            Assert.Equal(0, Math.PI.SafeSin());
            Assert.True(DoubleUtilities.Is90Or270AnglePlusOrMinus(-Math.PI / 2));
            // -1 and 0 are skipped as not positive, leaving 3 and 2, so the minimum is 2.
            Assert.Equal(2, DoubleUtilities.GetMinOnlyPossitive(-1, 0, 3, 2));
            // A comma is accepted as the decimal separator.
            Assert.True(DoubleUtilities.TryParse("2,5", out double parsed) && parsed == 2.5);
            // With 3 as its argument, the comparer treats 1.0001 and 1.0 as equal.
            var comparer = new DoubleEqualityComparerWithTolerance(3);
            Assert.True(comparer.Equals(1.0001, 1.0));
        }

        [Fact]
        public void CollectionChecksTreatNullAsEmptyAndFindCommonItems()
        {
            List<int> none = null;
            Assert.True(none.IsNullOrEmptyIList());
            Assert.True(CollectionUtils.IsEmpty(new Dictionary<string, int>()));
            Assert.False(new HashSet<string> { "a" }.IsNullOrEmpty());
            Assert.True(Enumerable.Empty<int>().IsNullOrEmptyList());
            var common = CollectionUtils.GetCommonList(new List<List<int>> { new List<int> { 3, 1, 2 }, new List<int> { 2, 3 } });
            // The common items keep the first list's order, 3 then 2. An empty list of lists gives
            // an empty result.
            Assert.Equal(new[] { 3, 2 }, common);
            Assert.Empty(CollectionUtils.GetCommonList(new List<List<int>>()));
        }

        [Fact]
        public void AlphanumericOrderComparesNumbersByValue()
        {
            var names = new[] { "Stud 10", "stud 2", "Stud 1a", null, "Plate" };
            // null sorts first. Digit runs compare by value, so 1a comes before 2, which comes
            // before 10, and "stud" sorts with "Stud", which shows case is ignored.
            Assert.Equal(new[] { null, "Plate", "Stud 1a", "stud 2", "Stud 10" },
                names.OrderBy(x => x, new AlphanumComparatorIvariantCultureInfo<string>()).ToArray());
            // Passing false makes case count, while the default constructor treats "a" and "A" as
            // equal.
            Assert.True(new AlphanumComparatorFast<string>(false).Compare("a", "A") != 0);
            Assert.Equal(0, new AlphanumComparatorFast<string>().Compare("a", "A"));
        }

        [Fact]
        public void TypeSuffixesCountLikeColumns()
        {
            // Suffixes count like spreadsheet columns: Z rolls over to AA, lowercase stays
            // lowercase, and 9 rolls over to 10.
            Assert.Equal("AA", StringUtils.getNextSymbolFromSymbol("Z"));
            Assert.Equal("ba", StringUtils.getNextSymbolFromSymbol("az"));
            Assert.Equal("10", StringUtils.getNextSymbolFromSymbol("9"));
            // AA is 27 because A through Z take 1 to 26.
            Assert.Equal(27, StringUtils.LetterToNumber("AA"));
            Assert.Equal("B", StringUtils.getSymbolsAfterSeparator("Stud-A-B", "-"));
            // With no separator in the text, an empty string comes back.
            Assert.Equal(string.Empty, StringUtils.getSymbolsAfterSeparator("Stud", "-"));
            Assert.False(InputOutputUtilities.ValidateFileName("a:b"));
        }
    }
}
