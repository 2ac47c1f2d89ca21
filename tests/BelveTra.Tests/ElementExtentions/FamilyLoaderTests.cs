/*
 * Exercises the family-loading helpers with a family file written as XML into a new temp folder.
 * The file holds one type, 900x2100, whose Width is 2.95. The first test shows how a repeated load
 * is refused, how it keeps edited parameter values, and how it resets them when told to overwrite.
 * The second test covers a missing file and reuse of an already loaded type. Each call reports its
 * outcome through the ref LoadFamilyResult.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using Xunit;

namespace BelveTra.Tests.ElementExtentions
{
    /// <summary>Loading a family file (the stand-in's XML form of an .rfa) into a project.</summary>
    public class FamilyLoaderTests
    {
        private static string FamilyFile()
        {
            // A new GUID-named folder per call keeps files from separate tests apart. The file
            // name gives the loaded family its name.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string path = Path.Combine(folder, "Single Door.rfa");
            File.WriteAllText(path, "<Family Category=\"Doors\"><FamilyType Name=\"900x2100\"><Parameter Name=\"Width\" Type=\"Double\" Value=\"2.95\" /></FamilyType></Family>");
            return path;
        }

        /// <summary>
        /// Single requires exactly one symbol in the document, so any reload that added a second
        /// type would make this helper throw.
        /// </summary>
        private static Parameter Width(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Single().LookupParameter("Width");

        [Fact]
        public void SecondLoadIsRefusedPlainKeepsValuesWithoutOverwriteAndResetsThemWithIt()
        {
            string path = FamilyFile();
            var doc = new Document("Project");
            var code = LoadFamilyResult.Unknown;
            using (var t = new Transaction(doc, "Load"))
            {
                t.Start();
                Family family = FamilyLoaderUtilities.LoadFamily(doc, path, false, ref code, "");
                Assert.Equal(LoadFamilyResult.Loaded, code);
                Assert.Equal("Single Door", family.Name);

                // Loading the same file a second time with the plain call returns null and reports
                // AlreadyExistsOrRevitFailed instead of replacing the family.
                Assert.Null(FamilyLoaderUtilities.LoadFamily(doc, path, false, ref code, ""));
                Assert.Equal(LoadFamilyResult.AlreadyExistsOrRevitFailed, code);

                // Changing Width away from the file's 2.95 makes it visible whether a later reload
                // writes the file's values back.
                Width(doc).Set(3.5);
                Assert.Same(family, FamilyLoaderUtilities.LoadFamilyDoNotOverwriteParameters(doc, path, false, ref code, ""));
                Assert.Equal(LoadFamilyResult.Loaded, code);
                Assert.Equal(3.5, Width(doc).AsDouble());

                // The overwrite variant returns the same family but restores Width to the 2.95
                // from the file.
                Assert.Same(family, FamilyLoaderUtilities.LoadFamilyOverwriteExisting(doc, path, false, ref code, ""));
                Assert.Equal(2.95, Width(doc).AsDouble());
                t.Commit();
            }
        }

        [Fact]
        public void MissingFileGivesFileNotFoundAndAnExistingTypeIsReused()
        {
            string path = FamilyFile();
            var doc = new Document("Project");
            var code = LoadFamilyResult.Unknown;
            Assert.Null(FamilyLoaderUtilities.LoadFamily(doc, path + ".missing", false, ref code, ""));
            Assert.Equal(LoadFamilyResult.FileNotFound, code);

            FamilySymbol loaded = FamilyLoaderUtilities.LoadFamilySymbol(doc, path, "900x2100", false, ref code, "");
            Assert.Equal(LoadFamilyResult.Loaded, code);
            // Asking again for a type that is already loaded returns the same symbol and reports
            // AlreadyExists.
            Assert.Same(loaded, FamilyLoaderUtilities.LoadFamilySymbol(doc, path, "900x2100", false, ref code, ""));
            Assert.Equal(LoadFamilyResult.AlreadyExists, code);
        }
    }
}
