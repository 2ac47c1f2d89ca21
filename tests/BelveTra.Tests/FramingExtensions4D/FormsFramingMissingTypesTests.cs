/*
 * Checks that the missing-types report lists a framing configuration's type that the model lacks.
 * The plate type is pointed at a family and type the model lacks, the log is cleared, and the
 * configuration validates itself against the model. Validation writes to the static log that the
 * report view model wraps.
 */
using System;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsFramingMissingTypesTests
    {
        [Fact]
        public void TheReportListsAConfigurationTypeThatIsNotInTheModel()
        {
            using (var model = new FramedWallModel("Missing plate", 1.5))
            {
                // Looked up by the same name given to the model.
                var config = WallPlusConfigRepository.GetConfigurationByName("Missing plate");
                var plates = config.DefaultCommonFramingSettings.HorizontalPlatesTypeInfo;
                plates.TypeFamilyName = "M_WF Plate";
                plates.TypeName = "45x195";
                // A fresh UID, so the plate type can't match any type in the model by id.
                plates.TypeUID = Guid.NewGuid().ToString();
                // The log is static and keeps entries from earlier runs, so it is emptied first.
                FramingMissingTypesErrorLoger.LogItems.Clear();
                GLOBAL_SETTINGS.SetStaticDocument(model.Doc);

                bool valid = config.IsAllTypesValid(model.Doc, DefaultSettingsUtilities.InitMaterialClassTypes(model.Doc), null);
                // The report wraps the log entries IsAllTypesValid wrote.
                var report = new FramingMissingTypesLogerVm(FramingMissingTypesErrorLoger.LogItems);

                Assert.False(valid);
                // The stud type is in the model; the plate type is not (types the configuration
                // leaves unnamed, such as bracing, are listed too).
                Assert.DoesNotContain(report.LogItems, x => x.MissingTypeName == "45x145");
                var item = Assert.Single(report.LogItems, x => x.MissingTypeName == "45x195");
                Assert.Equal(config.GUID, item.FramingUid);
                Assert.Equal("M_WF Plate", item.MissingTypeFamilyName);
                Assert.Equal("45x195", item.MissingTypeName);
                // The message names the type as family and type name in quotes.
                Assert.Contains("'M_WF Plate: 45x195'", item.Message);
            }
        }
    }
}
