/*
 * Checks that a dimensioning configuration written to disk and loaded again through
 * SmartAssembliesCache keeps its name and settings, and that it resolves its dimension type in the
 * document. The type is stored only by name, so the reload must find the DimensionType named
 * "Linear 2.5" and return that same object. A copy keeps the GUID but owns a separate dimension
 * type entry. The XML file is named after the configuration and deleted in finally, so a failing
 * run leaves nothing behind for the next one.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class SmartAssembliesDimensioningConfigTests
    {
        [Fact]
        public void ASavedConfigurationIsReadBackWithItsDimensionTypeFoundInTheDocument()
        {
            var doc = new Document();
            var linear = new DimensionType(doc) { Name = "Linear 2.5" };
            linear.AddParameter(new Parameter(BuiltInParameter.DIM_LINEAR_DIM_TYPE, "Dimension String Type", StorageType.Integer, 0));
            var config = new SmartAssembliesSettingsVM { ConfigurationName = "H23b test dims" };
            config.CommonDimensionType.Name = "Linear 2.5";
            config.DistanceFromElementFactor = 5;
            string file = Path.Combine(GLOBAL_PARAMETERS.GetDimensioningConfigPath(), "H23b test dims.xml");
            try
            {
                config.Persist("");
                SmartAssembliesCache.RefreshDimensioningConfigsCache(doc);

                // The lookup is by GUID rather than name, so other saved configurations in the
                // folder don't matter; Single fails if the file was not read back or appears
                // twice.
                var read = SmartAssembliesCache.GetAllDimensioningConfigsFull(doc).Single(c => c.GUID == config.GUID);
                Assert.Equal("H23b test dims", read.ConfigurationName);
                Assert.Same(linear, read.CommonDimensionType.GetDimensionType(doc));
                var copy = read.GetCopy();
                Assert.Equal(read.GUID, copy.GUID);
                Assert.NotSame(read.CommonDimensionType, copy.CommonDimensionType);
                Assert.Equal(5, copy.DistanceFromElementFactor);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
