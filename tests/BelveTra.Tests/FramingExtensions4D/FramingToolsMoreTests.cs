using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using Xunit;
using static BelveTra.Tests.FramingExtensions4D.FramingToolsTests;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// More framing tools of the framing add-in's commands, each run as its command runs it on the
    /// framed wall of the model, with the user's picks queued.
    /// </summary>
    [Collection("Modal dialogs")]
    public class FramingToolsMoreTests
    {
        /// <summary>The face of the element whose normal is the given direction.</summary>
        private static Reference FaceOf(Element element, XYZ normal) => element.get_Geometry(new Options { ComputeReferences = true }).OfType<Solid>()
            .SelectMany(s => s.Faces.Cast<Face>()).OfType<PlanarFace>().Single(f => f.FaceNormal.IsAlmostEqualTo(normal)).Reference;

        [Fact]
        public void TheStudsAreSpacedAgainFromThePickedStudFaceMovedOntoThePickedExternalFace()
        {
            using (var model = new FramedWallModel("Face and stud face wall", 2))
            {
                var uiDoc = Frame(model);
                // A low wall across the framed one, its face towards the stud at 6 ft picked first,
                // then the stud's face towards it.
                var low = Wall.Create(model.Doc, Line.CreateBound(new XYZ(4.5, -2, 0), new XYZ(4.5, -1, 0)), model.Wall.WallType.Id, model.Level.Id, 6, 0, false, false);
                uiDoc.Selection.Picks.Enqueue(FaceOf(low, XYZ.BasisX));
                uiDoc.Selection.Picks.Enqueue(FaceOf(StudAt(model, 6), XYZ.BasisX.Negate()));

                Assert.Equal(Result.Succeeded, Answering(() => MultiHostAllignService.AllignStudsByExternalFaceAndStudFace(uiDoc)));

                // The picked stud's centre line set half a stud off the low wall's face (x = 4.5 +
                // its half thickness), the inner studs 2 ft apart from there.
                double b = 45 / 304.8, face = 4.5 + 145 / 304.8 / 2;
                var inner = Studs(model).Skip(1).Take(Studs(model).Count - 2);
                Assert.Equal(new[] { -4, -2, 0, 2, 4 }.Select(d => Math.Round(face + b / 2 + d, 6)), inner);
            }
        }

        [Fact]
        public void TheDoorsOfTheSelectedWallNoFurtherApartThanTheConfiguredDistanceAreJoined()
        {
            using (var model = new FramedWallModel("Auto join wall", 2))
            {
                // Doors and windows at most 1 ft apart are joined (the opening join rows of the
                // configuration window).
                var config = WallPlusConfigRepository.GetConfigurationByName("Auto join wall");
                foreach (var ranges in new[] { config.DoorWindowJoinRanges.BearingWalls, config.DoorWindowJoinRanges.NonBearingWalls, config.WindowWindowJoinRanges.BearingWalls, config.WindowWindowJoinRanges.NonBearingWalls })
                    ranges.Ranges.Add(new CobnfigurationFromToItem(0, 1));
                WallPlusConfigRepository.GetConfigurationsRepository().Persist(config, null, config.ConfigurationName);
                // 1.5 ft wide doors 0.5 ft apart, and a third 2.5 ft further on.
                var doors = new[] { DoorInWall.Add(model, 1.5, 7, 2), DoorInWall.Add(model, 1.5, 7, 4), DoorInWall.Add(model, 1.5, 7, 8) };
                var uiDoc = Frame(model);
                uiDoc.Selection.SetElementIds(new[] { model.Wall.Id });

                Assert.Equal(Result.Succeeded, Answering(() => JoinedOpeningManager.PromtToAutoJoinOpenings(uiDoc)));

                var join = Assert.Single(JoinedOpeningManager.GetPersisted(new FramingHost(model.Wall)).OpeningJoins);
                Assert.Equal(new[] { doors[0].UniqueId, doors[1].UniqueId }.OrderBy(u => u), join.JoinedOpenings.OrderBy(u => u));
            }
        }
    }
}
