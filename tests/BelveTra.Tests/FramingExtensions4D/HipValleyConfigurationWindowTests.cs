/*
 * Checks that a ridge joist type added to the project is the only ridge type the hip/valley
 * configuration view model offers, and that saving it as the chosen type makes it the ridge type
 * of the repository's default configuration item.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The hip/valley configuration window (cConfigureHipValley; WPF, not opened under Mono) through its view model,
    /// as its configuration manager builds it, and its Save button (the configuration's Persist).
    /// </summary>
    public class HipValleyConfigurationWindowTests
    {
        [Fact]
        public void TheWindowOffersTheProjectsRidgeJoistTypesAndTheSavedChoiceIsTheDefaultTheRoofToolsRead()
        {
            using (var model = new FramedWallModel("Hip valley window", 2))
            {
                var ridge = new FamilySymbol(model.Stud.Family, "45x245 ridge");
                // The test expects this type, tagged with this usage, to be the single offered
                // ridge type, while the fixture's plain stud type of the same family is not.
                ridge.AddParameter(new Parameter("Usage", StorageType.String, "Ridge Joist"));
                var window = new HipValleyVmTreeWindowVM(HipValleyConfigRepository.GetRepository(model.Doc, FrameLayerType.Frame).GetDefaultConfigItem(), HipValleyMarkRepository.GetRepository());

                var offered = Assert.Single(window.SAS.AvailableRidgeTypes);
                Assert.Equal(ridge.UniqueId, offered.TypeUID);
                window.SAS.RidgeType = offered;
                Assert.True(window.SAS.Persist());

                // Read back through a new GetRepository call, not through the view model's own
                // settings object.
                Assert.Equal(ridge.UniqueId, HipValleyConfigRepository.GetRepository(model.Doc, FrameLayerType.Frame).GetDefaultConfigItem().RidgeType.TypeUID);
            }
        }
    }
}
