using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using Xunit;
using static BelveTra.Tests.FramingExtensions4D.FramingToolsTests;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The corner brace tools of the framing add-in's commands, run as their commands run them on
    /// the framed wall of the model, with the user's picks queued.
    /// </summary>
    [Collection("Modal dialogs")]
    public class BraceToolsTests
    {
        private static Curve Axis(Element f) => ((LocationCurve)f.Location).Curve;

        private static TotalFrame Stored(FramedWallModel model) => Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));

        /// <summary>
        /// The wall framed with the stud type as the configuration's corner brace type, and a corner
        /// brace added as cAddCornerBraceToExternalSide adds it: the bottom plate picked 2.5 ft
        /// along, then the stud at 4 ft picked 7 ft up.
        /// </summary>
        private static (UIDocument uiDoc, Result result) AddCornerBrace(FramedWallModel model)
        {
            var config = WallPlusConfigRepository.GetConfigurationByName("Brace wall");
            config.DefaultCornerBracingInfo.TypeFamilyName = model.Stud.Family.Name;
            config.DefaultCornerBracingInfo.TypeName = model.Stud.Name;
            config.DefaultCornerBracingInfo.TypeUID = model.Stud.UniqueId;
            WallPlusConfigRepository.GetConfigurationsRepository().Persist(config, null, config.ConfigurationName);
            var uiDoc = Frame(model);
            double b = 45 / 304.8;
            var bottomPlate = model.Doc.Elements.OfType<FamilyInstance>().Single(f => f.Symbol == model.Stud && Math.Abs(Axis(f).GetEndPoint(0).Z - b / 2) < 1e-9 && Math.Abs(Axis(f).GetEndPoint(1).Z - b / 2) < 1e-9);
            uiDoc.Selection.Picks.Enqueue(new Reference(bottomPlate) { GlobalPoint = new XYZ(2.5, 0, b / 2) });
            uiDoc.Selection.Picks.Enqueue(new Reference(StudAt(model, 4)) { GlobalPoint = new XYZ(4, 0, 7) });
            return (uiDoc, Answering(() => MultiHostBracingService.PromptToAddCornerBrace(uiDoc, BraceAddPossiton.ToExternalSide)));
        }

        [Fact]
        public void ACornerBraceRunsFromTheStudNearestThePickOnThePlateToThePickedStudsOtherPlate()
        {
            using (var model = new FramedWallModel("Brace wall", 2))
            {
                var (_, result) = AddCornerBrace(model);

                Assert.Equal(Result.Succeeded, result);
                // The one slanting member: the brace, from where the stud at 2 ft (the nearest to the pick)
                // meets the bottom plate, to where the picked stud meets the top plate, both on
                // their centre lines.
                double b = 45 / 304.8;
                var brace = model.Doc.Elements.OfType<FamilyInstance>().Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - Axis(f).GetEndPoint(1).X) > 1e-9 && Math.Abs(Axis(f).GetEndPoint(0).Z - Axis(f).GetEndPoint(1).Z) > 1e-9);
                Assert.True(Axis(brace).GetEndPoint(0).IsAlmostEqualTo(new XYZ(2, 0, b / 2)));
                Assert.True(Axis(brace).GetEndPoint(1).IsAlmostEqualTo(new XYZ(4, 0, 8 - b / 2)));
                // It is stored with the frame as a corner brace.
                var stored = Assert.Single(Stored(model).BracingManager.Braces);
                Assert.True(stored.ProfileCurve.IsBeamPresent(brace.UniqueId));
                Assert.True(stored.BracingSettings.IsCornerBrace);
            }
        }

        [Fact]
        public void ADeletedBraceIsGoneFromTheModelAndItsFrameAndAFrameUpdateDoesNotBringItBack()
        {
            using (var model = new FramedWallModel("Brace wall", 2))
            {
                var (uiDoc, added) = AddCornerBrace(model);
                Assert.Equal(Result.Succeeded, added);
                var brace = Stored(model).BracingManager.GetAllBeams(model.Doc).Single();
                var members = model.Doc.Elements.OfType<FamilyInstance>().Count();
                uiDoc.Selection.Picks.Enqueue(new Reference(brace));

                Assert.Equal(Result.Succeeded, Answering(() => MultiHostBracingService.PromptToDeleteBrace(uiDoc)));

                Assert.Null(model.Doc.GetElement(brace.UniqueId));
                Assert.Empty(Stored(model).BracingManager.Braces);
                uiDoc.Selection.SetElementIds(new[] { model.Wall.Id });
                new MultiHostFrameUpdater(uiDoc).UpdateFrame();
                Assert.Equal(members - 1, model.Doc.Elements.OfType<FamilyInstance>().Count());
                Assert.Empty(Stored(model).BracingManager.Braces);
            }
        }
    }
}
