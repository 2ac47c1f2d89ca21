using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class CncNailingTests
    {
        private const double Osb = 15 / 304.8, Core = 145 / 304.8;

        /// <summary>The shared framed wall given an exterior OSB sheathing layer (its own sheathing configuration) and framed.</summary>
        internal static void FrameSheathedWall(FramedWallModel model, SheathingConfigurationVM sheathing)
        {
            var wallType = model.Wall.WallType;
            var framing = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(wallType, null).LayerInfo.Single();
            var structure = CompoundStructure.CreateSimpleCompoundStructure(new[]
            {
                new CompoundStructureLayer(Osb, MaterialFunctionAssignment.Substrate, Material.Create(model.Doc, "OSB")),
                new CompoundStructureLayer(Core, MaterialFunctionAssignment.Structure, model.Doc.Elements.OfType<Material>().Single(m => m.Name == "Timber").Id),
            });
            structure.SetNumberOfShellLayers(ShellLayerType.Exterior, 1);
            wallType.SetCompoundStructure(structure);
            sheathing.ConfigurationName = "OSB 15";
            sheathing.Persist();
            var link = new HostObjectAttrbutesAndLayerInfo(wallType);
            link.LayerInfo[0].FramingLayerType = FrameLayerType.Sheeting;
            link.LayerInfo[0].SheathingConfigurationName = sheathing.ConfigurationName;
            link.LayerInfo[1].FramingLayerType = FrameLayerType.Frame;
            link.LayerInfo[1].CreateWall = true;
            link.LayerInfo[1].ConfigurationGUID = framing.ConfigurationGUID;
            link.LayerInfo[1].ConfigurationName = framing.ConfigurationName;
            link.PersistOn(wallType);
            Assert.Equal(Result.Succeeded, new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame));
        }

        private static string Describe(Line l) =>
            $"{Math.Round(l.GetEndPoint(0).X, 4)},{Math.Round(l.GetEndPoint(0).Z, 4)}>{Math.Round(l.GetEndPoint(1).X, 4)},{Math.Round(l.GetEndPoint(1).Z, 4)}";

        [Fact]
        public void NailingLinesAreDrawnOverTheFramingAtTheOffsetsOfTheSheathingsNailingSettings()
        {
            using (var model = new FramedWallModel("Nailed wall", 1.5))
            {
                // Lines 0.05 ft in from the board's top and bottom edges, 0.04 ft in from its side
                // edges, and 0.02 ft off the axis of a member under the board's inside.
                var sheathing = SheathingConfigurationVM.GetConfig();
                var items = sheathing.CncNailingSettings.ConfigItems;
                var fromEdge = items.Single(x => x.NailingOffsetType == NailingLineOffsetType.FromSideEdge_Nr1);
                fromEdge.FirstLayer = 0.05;
                fromEdge.FirstLayerLayout = NailingLinePosition.Calculated;
                items.Add(new CncNailingConfigItem(NailingLineOffsetType.FromSideEdge_Nr1_Vertical, 0.04, 0, 0) { FirstLayerLayout = NailingLinePosition.Calculated });
                items.Single(x => x.NailingOffsetType == NailingLineOffsetType.FromSelf_Nr3).FirstLayer = 0.02;
                FrameSheathedWall(model, sheathing);
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });

                Assert.Equal(Result.Succeeded, CncNailingCalculator.PromptToDrawNailingLines(uiDoc));

                // One line per member on the board's outer face (y = 0.2625), the plates' lines
                // first, each run left to right as seen from outside (towards -x), then the studs'
                // bottom to top. The board covers the whole 10 x 8 ft wall; plates and studs are
                // 45 mm (0.1476 ft) wide, the end studs flush with the wall ends.
                var drawn = model.Doc.Elements.OfType<ModelCurve>().Select(c => (Line)c.GeometryCurve).ToList();
                Assert.All(drawn, l => Assert.Equal((Osb + Core) / 2, l.GetEndPoint(0).Y, 6));
                double b = 45 / 304.8, low = Math.Round(b, 4), high = Math.Round(8 - b, 4);
                var expected = new[] { "10,0.05>0,0.05", "10,7.95>0,7.95" }
                    .Concat(new[] { 9.96, 7.98, 6.48, 4.98, 3.48, 1.98, 0.48, 0.04 }.Select(x => $"{x},{low}>{x},{high}"));
                Assert.Equal(expected, drawn.Select(Describe));
            }
        }

        [Fact]
        public void WhereTheBoardStopsShortOfTheStudsEachEndOfTheirLinesStopsTheEdgeOffsetShortOfItsFreeEdge()
        {
            using (var model = new FramedWallModel("Nailed wall", 1.5))
            {
                // The board trimmed 0.5 ft at the bottom and 0.25 ft at the top, so that every stud
                // runs out past both of its free edges; lines 0.05 ft in from those edges, or, where
                // a stud runs out a width or more past the edge, 0.02 ft as from a joint.
                var sheathing = SheathingConfigurationVM.GetConfig();
                var layout = sheathing.SheatingLayoutSettings.OuterSheathing.FirstLayer;
                layout.BottomOffset = 0.5;
                layout.TopOffset = -0.25;
                sheathing.CncNailingSettings.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.FromSplitingEdgeVertical_Nr5, 0.02, 0, 0));
                foreach (var sheet in new[] { sheathing.SheatingDimensionSettings.Vertical, sheathing.SheatingDimensionSettings.Horizontal })
                {
                    sheet.Width = 4;
                    sheet.Length = 8;
                }
                var fromEdge = sheathing.CncNailingSettings.ConfigItems.Single(x => x.NailingOffsetType == NailingLineOffsetType.FromSideEdge_Nr1);
                fromEdge.FirstLayer = 0.05;
                fromEdge.FirstLayerLayout = NailingLinePosition.Calculated;
                FrameSheathedWall(model, sheathing);
                Assert.Equal(Result.Succeeded, new SheathingManager(model.Doc).ApllySheathing(new WallAndFrames(model.Wall)));
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });

                Assert.Equal(Result.Succeeded, CncNailingCalculator.PromptToDrawNailingLines(uiDoc));

                // Only the eight studs lie under the board (0.5 to 7.75), the plates out of it.
                var drawn = model.Doc.Elements.OfType<ModelCurve>().Select(c => (Line)c.GeometryCurve).ToList();
                Assert.Equal(8, drawn.Count);
                Assert.All(drawn, l => { Assert.Equal(0.52, l.GetEndPoint(0).Z, 6); Assert.Equal(7.7, l.GetEndPoint(1).Z, 6); });
            }
        }

        [Fact]
        public void OfTwoOuterSheathingLayersTheOneOnTheFramingIsNailedAsTheFirstLayer()
        {
            using (var model = new FramedWallModel("Nailed wall", 1.5))
            {
                // Cladding boards over OSB over the framing, both sheathing layers.
                var wallType = model.Wall.WallType;
                var structure = CompoundStructure.CreateSimpleCompoundStructure(new[]
                {
                    new CompoundStructureLayer(Osb, MaterialFunctionAssignment.Finish1, Material.Create(model.Doc, "Cladding")),
                    new CompoundStructureLayer(Osb, MaterialFunctionAssignment.Substrate, Material.Create(model.Doc, "OSB")),
                    new CompoundStructureLayer(Core, MaterialFunctionAssignment.Structure, model.Doc.Elements.OfType<Material>().Single(m => m.Name == "Timber").Id),
                });
                structure.SetNumberOfShellLayers(ShellLayerType.Exterior, 2);
                wallType.SetCompoundStructure(structure);
                var link = new HostObjectAttrbutesAndLayerInfo(wallType);
                link.LayerInfo[0].FramingLayerType = link.LayerInfo[1].FramingLayerType = FrameLayerType.Sheeting;
                link.PersistOn(wallType);
                var host = new FramingHost(model.Wall);
                var layers = FrameAssemblyUtilities.GetSheathingLayers(host);
                var all = HostObjectProfileUtilities.GetAllLayers(model.Wall);

                var numbers = layers.Select(l => { CncNailingCalculator.Export(l.FindInType(all, model.Doc), host, layers, out var settings); return settings.SheathingLayerNumber; });

                // As the sheathing's first outer layer: layers count from the core outward.
                Assert.Equal(new[] { 2, 1 }, numbers);
            }
        }

        [Fact]
        public void WhereTwoBoardsMeetOverAStudEachIsNailedToItsHalfAndThePlateLinesStopShortOfTheJoint()
        {
            using (var model = new FramedWallModel("Nailed wall", 1.5))
            {
                FrameSheathedWall(model, SheathingConfigurationVM.GetConfig());
                // The OSB board divided at x = 5, over the middle of a stud.
                var osb = model.Doc.Elements.OfType<Part>().OrderByDescending(p => p.get_Geometry(new Options()).OfType<Solid>().First().ComputeCentroid().Y).First();
                var plane = SketchPlane.Create(model.Doc, Plane.CreateByNormalAndOrigin(XYZ.BasisY, XYZ.Zero));
                PartUtils.DivideParts(model.Doc, new[] { osb.Id }, new List<ElementId>(), new List<Curve> { Line.CreateBound(new XYZ(5, 0, -1), new XYZ(5, 0, 9)) }, plane.Id);
                var host = new FramingHost(model.Wall);
                var layers = FrameAssemblyUtilities.GetSheathingLayers(host);
                var layer = layers[0].FindInType(HostObjectProfileUtilities.GetAllLayers(model.Wall), model.Doc);

                // No nailing settings given and none saved: the predefined ones (plates' lines
                // 15 mm short of a joint; a line over a joint placed by the stud's width).
                var lines = CncNailingCalculator.Export(layer, host, layers, out var settings);

                Assert.Equal(15 / 304.8, settings.GetOffset(NailingLineOffsetType.FromSplitingEdge_Nr5), 6);
                // Each board from its bottom left (seen from outside, +x): plates first, then
                // studs. The joint stud (4.926 to 5.074) gets a line on each board, halfway across
                // the half of the stud under it; the edge lines are nailed at the exterior spacing.
                double b = 45 / 304.8, low = Math.Round(b, 4), high = Math.Round(8 - b, 4), p0 = Math.Round(b / 2, 4), p1 = Math.Round(8 - b / 2, 4);
                Func<double, string> stud = x => $"{Math.Round(x, 4)},{low}>{Math.Round(x, 4)},{high}";
                var expected = new[]
                {
                    $"E 10,{p0}>5.0492,{p0}", $"E 10,{p1}>5.0492,{p1}", "E " + stud(10 - b / 2), "I " + stud(8), "I " + stud(6.5), "E " + stud(5 + b / 4),
                    $"E 4.9508,{p0}>0,{p0}", $"E 4.9508,{p1}>0,{p1}", "E " + stud(5 - b / 4), "I " + stud(3.5), "I " + stud(2), "I " + stud(0.5), "E " + stud(b / 2),
                };
                Assert.Equal(expected, lines.Select(l => (l.NailingSpacingType == NailingLineOffsetType.NailingSpacingExterior ? "E " : "I ") + Describe((Line)l.C)));
            }
        }
    }
}
