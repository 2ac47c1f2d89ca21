/*
 * Tests how sheathing reshapes the parts of a framed wall. FrameSheathedWall rebuilds the model's
 * wall type as OSB, timber core and gypsum, and saves a sheathing configuration. It links the
 * layers, with OSB as sheathing and the core kept on its framing configuration, then frames the
 * wall and returns the parts with the exterior one first. The tests change offsets and extensions,
 * run SheathingManager.ApllySheathing, and read each part's size through Box. Lengths are in feet,
 * so the layer thicknesses are millimetres divided by 304.8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class SheathingTests
    {
        private const double Osb = 15 / 304.8, Core = 145 / 304.8, Gypsum = 12.5 / 304.8;

        /// <summary>
        /// The framed wall of the shared model given an exterior OSB layer and an interior gypsum
        /// layer around its timber core: the core stays linked to the framing configuration, the
        /// OSB layer to a sheathing configuration that trims the board's bottom, lifts its top and
        /// lengthens its free ends; the wall is framed (which makes its parts, one per layer).
        /// </summary>
        private static List<Part> FrameSheathedWall(FramedWallModel model, SheathingConfigurationVM sheathing, bool sheatheInterior = false, bool allowSplit = true)
        {
            var wallType = model.Wall.WallType;
            // The existing core link is read before the structure is replaced, so its
            // configuration name and GUID can be copied onto the new core layer at index 1.
            var framing = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(wallType, null).LayerInfo.Single();
            // The layers are listed from exterior to interior, which fixes the LayerInfo indexes
            // used below: 0 is OSB, 1 is the core, 2 is gypsum.
            var structure = CompoundStructure.CreateSimpleCompoundStructure(new[]
            {
                new CompoundStructureLayer(Osb, MaterialFunctionAssignment.Substrate, Material.Create(model.Doc, "OSB")),
                new CompoundStructureLayer(Core, MaterialFunctionAssignment.Structure, model.Doc.Elements.OfType<Material>().Single(m => m.Name == "Timber").Id),
                new CompoundStructureLayer(Gypsum, MaterialFunctionAssignment.Finish2, Material.Create(model.Doc, "Gypsum")),
            });
            // One shell layer on each side keeps OSB and gypsum outside the core.
            structure.SetNumberOfShellLayers(ShellLayerType.Exterior, 1);
            structure.SetNumberOfShellLayers(ShellLayerType.Interior, 1);
            wallType.SetCompoundStructure(structure);

            sheathing.ConfigurationName = "OSB 15";
            // Both sheet orientations get 4 by 8, so the result does not depend on which
            // orientation is used.
            foreach (var sheet in new[] { sheathing.SheatingDimensionSettings.Vertical, sheathing.SheatingDimensionSettings.Horizontal })
            {
                sheet.Width = 4;
                sheet.Length = 8;
            }
            // The configuration is saved before the layer link below refers to it by name.
            sheathing.Persist();

            var link = new HostObjectAttrbutesAndLayerInfo(wallType);
            link.LayerInfo[0].FramingLayerType = FrameLayerType.Sheeting;
            link.LayerInfo[0].SheathingConfigurationName = sheathing.ConfigurationName;
            // With allowSplit false, the OSB layer is linked but left as it is by sheathing, which
            // the third test checks.
            link.LayerInfo[0].AllowToSplitParts = allowSplit;
            if (sheatheInterior)
            {
                // The gypsum layer at index 2 is made a sheathing layer only when an interior side
                // is wanted.
                link.LayerInfo[2].FramingLayerType = FrameLayerType.Sheeting;
                link.LayerInfo[2].SheathingConfigurationName = sheathing.ConfigurationName;
                link.LayerInfo[2].AllowToSplitParts = true;
            }
            link.LayerInfo[1].FramingLayerType = FrameLayerType.Frame;
            link.LayerInfo[1].CreateWall = true;
            link.LayerInfo[1].ConfigurationGUID = framing.ConfigurationGUID;
            link.LayerInfo[1].ConfigurationName = framing.ConfigurationName;
            link.PersistOn(wallType);

            // Framing creates one part per layer, so three parts, and the core is the only layer
            // framed.
            Assert.Equal(Result.Succeeded, new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame));
            // The exterior part first.
            return model.Doc.Elements.OfType<Part>().OrderByDescending(p => Centre(p).Y).ToList();
        }

        /// <summary>
        /// Takes the centroid of the part's first solid, used to sort parts by Y and to place a
        /// dividing plane.
        /// </summary>
        private static XYZ Centre(Part part) => part.get_Geometry(new Options()).OfType<Solid>().First().ComputeCentroid();

        /// <summary>
        /// Builds an axis-aligned box from the points of the part's first solid's edges. For these
        /// straight-edged boards the box matches the board's real extents.
        /// </summary>
        private static BoundingBoxXYZ Box(Part part)
        {
            var points = part.get_Geometry(new Options()).OfType<Solid>().First().Edges.Cast<Edge>().SelectMany(e => e.Tessellate()).ToList();
            return new BoundingBoxXYZ { Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)), Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)) };
        }

        [Fact]
        public void SheathingAFramedWallOffsetsTheSheathingPartsByTheirConfiguration()
        {
            using (var model = new FramedWallModel("Sheathed wall", 1.5))
            {
                var sheathing = SheathingConfigurationVM.GetConfig();
                // Only the first layer of the outer sheathing side is set, and that is the side
                // the OSB part belongs to.
                var layout = sheathing.SheatingLayoutSettings.OuterSheathing.FirstLayer;
                layout.TopOffset = 0.1;
                layout.BottomOffset = 0.25;
                // The free-end start and free-end end extensions are given different values, so
                // the assertions can tell which wall end got which one.
                sheathing.FreeEndConnectionSettings.FreeEndConnectionSheatingSettings.ButtConnectionFirstLayerSettings.PartExtension = 0.05;
                sheathing.FreeEndConnectionSettings.FreeEndEndConnectionSheatingSettings.ButtConnectionFirstLayerSettings.PartExtension = 0.2;
                var parts = FrameSheathedWall(model, sheathing);
                // Three parts, one per layer, already exist before sheathing is applied.
                Assert.Equal(3, parts.Count);

                var result = new SheathingManager(model.Doc).ApllySheathing(new WallAndFrames(model.Wall));

                Assert.Equal(Result.Succeeded, result);
                // The OSB board is trimmed 0.25 ft at the bottom, raised 0.1 ft at the top, and
                // lengthened 0.05 ft at the frame's start and 0.2 ft at its end; seen from the
                // exterior (+Y) the frame runs from x = 10 to x = 0.
                Assert.Equal(-1, new FramingHost(model.Wall).Fv.LeftToRight.X, 6);
                // parts[0] is the OSB board, because the parts are sorted with the highest
                // centroid Y, the exterior side, first.
                var osb = Box(parts[0]);
                Assert.Equal(0.25, osb.Min.Z, 6);
                Assert.Equal(8.1, osb.Max.Z, 6);
                Assert.Equal(10.05, osb.Max.X, 6);
                Assert.Equal(-0.2, osb.Min.X, 6);
                // The core and the gypsum layer, with no sheathing configuration, keep their shape.
                Assert.All(parts.Skip(1).Select(Box), b => { Assert.Equal(0, b.Min.Z, 6); Assert.Equal(8, b.Max.Z, 6); Assert.Equal(0, b.Min.X, 6); Assert.Equal(10, b.Max.X, 6); });
            }
        }

        [Fact]
        public void FramingWithPartExclusionHidesOnlyThePartOfTheFramedLayer()
        {
            using (var model = new FramedWallModel("Sheathed wall", 1.5))
            {
                // This global flag is shared, so the finally block sets it back to false.
                GLOBAL_SETTINGS.ExcludePartWithFrameWallCommand = true;
                try
                {
                    var parts = FrameSheathedWall(model, SheathingConfigurationVM.GetConfig());

                    // Parts are listed exterior to interior, so only the core, the framed layer,
                    // is excluded; OSB and gypsum stay visible.
                    Assert.Equal(new[] { false, true, false }, parts.Select(p => p.IsPartExcluded()));
                }
                finally
                {
                    GLOBAL_SETTINGS.ExcludePartWithFrameWallCommand = false;
                }
            }
        }

        [Fact]
        public void EachSheathingSideTakesItsOwnLayoutAndALayerNotToBeSplitIsLeftAsItIs()
        {
            using (var model = new FramedWallModel("Sheathed wall", 1.5))
            {
                var sheathing = SheathingConfigurationVM.GetConfig();
                sheathing.SheatingLayoutSettings.OuterSheathing.FirstLayer.TopOffset = 0.1;
                // A negative top offset lowers the interior board's top instead of raising it.
                sheathing.SheatingLayoutSettings.InnerSheathing.FirstLayer.TopOffset = -0.5;
                var parts = FrameSheathedWall(model, sheathing, sheatheInterior: true);

                new SheathingManager(model.Doc).ApllySheathing(new WallAndFrames(model.Wall));

                // Exterior 8 + 0.1 = 8.1, the core is unchanged at 8, and interior 8 − 0.5 = 7.5,
                // so each side used its own layout.
                Assert.Equal(new[] { 8.1, 8, 7.5 }, parts.Select(p => Math.Round(Box(p).Max.Z, 6)));
            }
            // A fresh model, so nothing from the first block carries over.
            using (var model = new FramedWallModel("Sheathed wall", 1.5))
            {
                var sheathing = SheathingConfigurationVM.GetConfig();
                sheathing.SheatingLayoutSettings.OuterSheathing.FirstLayer.TopOffset = 0.1;
                // The OSB layer may not be split here, so its 0.1 top offset is not applied and
                // its top stays at 8.
                var parts = FrameSheathedWall(model, sheathing, allowSplit: false);

                new SheathingManager(model.Doc).ApllySheathing(new WallAndFrames(model.Wall));

                Assert.Equal(8, Box(parts[0]).Max.Z, 6);
            }
        }

        [Fact]
        public void AtACornerTheBoardEndTakesTheCornerSettingsInsteadOfTheFreeEndOnes()
        {
            using (var model = new FramedWallModel("Sheathed wall", 1.5))
            {
                var sheathing = SheathingConfigurationVM.GetConfig();
                sheathing.FreeEndConnectionSettings.FreeEndConnectionSheatingSettings.ButtConnectionFirstLayerSettings.PartExtension = 0.05;
                sheathing.FreeEndConnectionSettings.FreeEndEndConnectionSheatingSettings.ButtConnectionFirstLayerSettings.PartExtension = 0.2;
                // A negative extension shortens the board at an outer corner instead of
                // lengthening it.
                sheathing.LConnectionSettings.OuterCornerOuterSheatingSettings.LConnectionFirstLayerSettings.PartExtension = -0.3;
                var parts = FrameSheathedWall(model, sheathing);
                // A second wall joined at x = 10 makes that end (the frame's start) a corner.
                Wall.Create(model.Doc, Line.CreateBound(new XYZ(10, 0, 0), new XYZ(10, -10, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);

                // Sheathing runs after the corner wall exists, so the joint at x = 10 is seen.
                new SheathingManager(model.Doc).ApllySheathing(new WallAndFrames(model.Wall));

                var osb = Box(parts[0]);
                // The frame's start at x = 10 takes the corner value: 10 − 0.3 = 9.7 instead of
                // the free-end 10.05; the end at x = 0 still uses the free-end 0.2, giving −0.2.
                Assert.Equal(9.7, osb.Max.X, 6);
                Assert.Equal(-0.2, osb.Min.X, 6);
            }
        }

        [Fact]
        public void SheathingResetsADividedSheathingPartToItsOriginalBeforeOffsettingIt()
        {
            using (var model = new FramedWallModel("Sheathed wall", 1.5))
            {
                var sheathing = SheathingConfigurationVM.GetConfig();
                sheathing.SheatingLayoutSettings.OuterSheathing.FirstLayer.TopOffset = 0.1;
                var osb = FrameSheathedWall(model, sheathing)[0];
                // The sketch plane goes through the OSB board's centroid and is normal to Y, so it
                // lies in the board's plane.
                var plane = SketchPlane.Create(model.Doc, Plane.CreateByNormalAndOrigin(XYZ.BasisY, Centre(osb)));
                // A vertical line at x = 5 running past the board's bottom and top divides it,
                // which raises the part count from 3 to 5.
                PartUtils.DivideParts(model.Doc, new[] { osb.Id }, new List<ElementId>(), new List<Curve> { Line.CreateBound(new XYZ(5, 0, -1), new XYZ(5, 0, 9)) }, plane.Id);
                Assert.Equal(5, model.Doc.Elements.OfType<Part>().Count());

                new SheathingManager(model.Doc).ApllySheathing(new WallAndFrames(model.Wall));

                // Sheathing undoes the division first, leaving one part per layer, and then
                // offsets the original OSB part, whose top becomes 8 + 0.1 = 8.1.
                Assert.Equal(3, model.Doc.Elements.OfType<Part>().Count());
                Assert.Equal(8.1, Box(osb).Max.Z, 6);
            }
        }
    }
}
