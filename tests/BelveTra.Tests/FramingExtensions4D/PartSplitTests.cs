/*
 * Tests that split a framed wall's sheathing part into sheet-sized pieces, and tests that call the
 * profile merger directly. SheathedWall builds a wall type with a 15 mm exterior layer linked to a
 * sheathing configuration, persists the configuration and the layer link, then frames the wall so
 * studs exist. Split runs the part splitter on that wall. SheathingPart and Pieces then read the
 * sizes of the child parts cut from the exterior part, rounded to 3 decimals and sorted. The last
 * two tests build profiles in the XZ plane by hand and pass them to ProfileMerger.Merge without a
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.Merge;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class PartSplitTests
    {
        /// <summary>
        /// The framed wall (studs 1.5 ft apart) gets a 15 mm sheathing layer on its exterior side,
        /// linked to a sheathing configuration of 4 ft wide sheets laid along the studs and attached to them.
        /// </summary>
        internal static FramedWallModel SheathedWall(Action<SheathingConfigurationVM> configure = null)
        {
            // The second argument gives the stud spacing, which puts the studs where the split
            // tests expect them.
            var model = new FramedWallModel("Sheathed wall", 1.5);
            var doc = model.Doc;
            var wallType = model.Wall.WallType;
            // Read before the structure changes, because the wall type has exactly one linked
            // layer now; its configuration is reused for the framed layer once that layer moves to
            // index 1.
            var frameLink = HostObjectAttrbutesAndLayerInfo.GetLinkInfo(wallType).LayerInfo.Single();
            var layers = wallType.GetCompoundStructure().GetLayers().ToList();
            // 15 / 304.8 converts 15 mm to Revit's internal feet (about 0.049 ft). Inserting at
            // index 0 makes it the exterior layer and shifts the original layer to index 1.
            layers.Insert(0, new CompoundStructureLayer(15 / 304.8, MaterialFunctionAssignment.Substrate, Material.Create(doc, "OSB")));
            wallType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(layers));

            var sheathing = new SheathingConfigurationVM { ConfigurationName = "OSB 4 ft" };
            // Both orientations get 4 ft by 10 ft sheets; the height test shortens only the
            // vertical length, to 5 ft.
            sheathing.SheatingDimensionSettings.Vertical.Width = 4;
            sheathing.SheatingDimensionSettings.Vertical.Length = 10;
            sheathing.SheatingDimensionSettings.Horizontal.Width = 4;
            sheathing.SheatingDimensionSettings.Horizontal.Length = 10;
            var layout = sheathing.SheatingLayoutSettings.OuterSheathing.FirstLayer;
            layout.ParallelToStudJoist = true;
            layout.AllignWithStuds = true;
            // The caller's changes run after the defaults and before Persist, so the overrides are
            // what gets stored.
            configure?.Invoke(sheathing);
            // Persisted before the layer link below copies its GUID and name.
            sheathing.Persist(sheathing.ConfigurationName);

            // Read from the rebuilt structure, so index 0 is the sheathing layer and index 1 the
            // framed layer.
            var link = new HostObjectAttrbutesAndLayerInfo(wallType);
            link.LayerInfo[0].FramingLayerType = FrameLayerType.Sheeting;
            link.LayerInfo[0].SheathingConfigurationGUID = sheathing.GUID;
            link.LayerInfo[0].SheathingConfigurationName = sheathing.ConfigurationName;
            link.LayerInfo[1].FramingLayerType = FrameLayerType.Frame;
            link.LayerInfo[1].CreateWall = true;
            link.LayerInfo[1].ConfigurationGUID = frameLink.ConfigurationGUID;
            link.LayerInfo[1].ConfigurationName = frameLink.ConfigurationName;
            link.PersistOn(wallType);

            // Only Frame layers are framed here; the studs this creates are what the splitter cuts
            // at.
            new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
            return model;
        }

        /// <summary>The part of the wall's exterior (first) layer.</summary>
        internal static Part SheathingPart(FramedWallModel model) =>
            (Part)model.Doc.GetElement(PartUtils.GetAssociatedParts(model.Doc, model.Wall.Id, true, false).OrderBy(id => id.IntegerValue).First());

        /// <summary>The widths (or heights) of the pieces the part was divided into, smallest first.</summary>
        internal static List<double> Pieces(Part part, bool heights = false) =>
            PartUtils.GetAssociatedParts(part.Document, part.Id, false, true).Select(id => part.Document.GetElement(id))
                .Select(p => p.get_Geometry(new Options()).OfType<Solid>().Single().GetBoundingBox())
                .Select(b => Math.Round(heights ? b.Max.Z - b.Min.Z : b.Max.X - b.Min.X, 3)).OrderBy(w => w).ToList();

        /// <summary>
        /// Runs the part splitter over this one wall; tests read the returned Result and then the
        /// child parts of the sheathing part.
        /// </summary>
        private static Result Split(FramedWallModel model) =>
            new PartSplitter(model.Doc).SplitParts("", new List<WallAndFrames> { new WallAndFrames(model.Wall) });

        [Fact]
        public void SheathingPartsOfAFramedWallAreSplitAtTheLastStudWithinASheetWidth()
        {
            using (var model = SheathedWall())
            {
                // The splitter's Result is checked only here; the other tests judge it by the
                // pieces alone.
                Assert.Equal(Result.Succeeded, Split(model));
                // Studs at 0.5 + 1.5 k ft: the 4 ft sheets end on the last studs within them, at 3.5 and 6.5 ft;
                // the last 3.5 ft are one sheet.
                Assert.Equal(new[] { 3.0, 3.5, 3.5 }, Pieces(SheathingPart(model)));
            }
        }

        [Fact]
        public void SheetsLaidFreelyAreCutEverySheetWidthWhereverTheStudsAre()
        {
            // Without stud alignment the 10 ft wall is cut at 4 and 8 ft, leaving 4, 4 and a 2 ft
            // remainder, sorted to 2, 4, 4.
            using (var model = SheathedWall(c => c.SheatingLayoutSettings.OuterSheathing.FirstLayer.AllignWithStuds = false))
            {
                Split(model);
                Assert.Equal(new[] { 2.0, 4.0, 4.0 }, Pieces(SheathingPart(model)));
            }
        }

        [Fact]
        public void AWallHigherThanASheetGetsAHorizontalJointOneSheetLengthUp()
        {
            // With 5 ft vertical sheets on the 8 ft high wall, a joint at 5 ft leaves a 3 ft top
            // row.
            using (var model = SheathedWall(c => c.SheatingDimensionSettings.Vertical.Length = 5))
            {
                Split(model);
                // Two rows (5 ft and 3 ft) of three sheets each.
                Assert.Equal(new[] { 3.0, 3.0, 3.0, 5.0, 5.0, 5.0 }, Pieces(SheathingPart(model), true));
            }
        }

        [Fact]
        public void SplittingInOneRoundCutsOnlyAtTheMembersMarkedToSplitParts()
        {
            using (var model = SheathedWall(c => c.SheatingLayoutSettings.OuterSheathing.FirstLayer.SplitInSingleRound = true))
            {
                // Picks members whose location line has both ends at X = 5 ft, within 1e-6, which
                // is the vertical stud at 5 ft.
                foreach (var stud in model.Doc.Elements.OfType<FamilyInstance>()
                    .Where(f => f.Location is LocationCurve lc && Math.Abs(lc.Curve.GetEndPoint(0).X - 5) < 1e-6 && Math.Abs(lc.Curve.GetEndPoint(1).X - 5) < 1e-6))
                    stud.AddParameter(new Parameter("Split Part", StorageType.Integer, 1));
                Split(model);
                // The sheet dimensions play no part: one cut, on the stud at 5 ft.
                Assert.Equal(new[] { 5.0, 5.0 }, Pieces(SheathingPart(model)));
            }
        }

        [Fact]
        public void OnlyTheSheathingLayerIsSplitTheFramedLayerKeepsOnePart()
        {
            using (var model = SheathedWall())
            {
                Split(model);
                // Ordered by id, index 0 is the sheathing part and index 1 the framed layer's
                // part, matching SheathingPart's choice of the first id.
                var parts = PartUtils.GetAssociatedParts(model.Doc, model.Wall.Id, true, false).OrderBy(id => id.IntegerValue).ToList();
                Assert.Equal(2, parts.Count);
                // No child parts means the framed layer's part was left whole.
                Assert.Empty(PartUtils.GetAssociatedParts(model.Doc, parts[1], false, true));
            }
        }

        /// <summary>
        /// A 4 ft square piece and, on its right, one reaching back over its top (2 ... 8 by 0 ... 6
        /// with a notch), which the stand-in's union cannot join: merging them side by side ends.
        /// </summary>
        [Fact]
        public void MergingEndsWhenTwoPiecesCannotBeUnited()
        {
            // Profiles lie in the XZ plane at y = 0, seen from -Y, with X left to right and Z
            // bottom to top.
            var fv = new FrameVectors { LeftToRight = XYZ.BasisX, BottomToTop = XYZ.BasisZ, Normal = XYZ.BasisY.Negate() };
            // Takes x and z only; y is always 0.
            Func<double, double, double, double, Line> line = (x0, z0, x1, z1) => Line.CreateBound(new XYZ(x0, 0, z0), new XYZ(x1, 0, z1));
            // The curve lists hold the bottom, left, right and top edges of a 4 by 4 square at the
            // origin.
            var square = new ProfileCurveModel(new List<Curve> { line(0, 0, 4, 0) }, new List<Curve> { line(0, 0, 0, 4) }, new List<Curve> { line(4, 0, 4, 4) }, new List<Curve> { line(0, 4, 4, 4) });
            // The top steps left from (4,4) to x = 2, up to z = 6, then right to x = 8, so it
            // reaches over the square's top right corner.
            var notched = new ProfileCurveModel(new List<Curve> { line(4, 0, 8, 0) }, new List<Curve> { line(4, 0, 4, 4) }, new List<Curve> { line(8, 0, 8, 6) },
                new List<Curve> { line(4, 4, 2, 4), line(2, 4, 2, 6), line(2, 6, 8, 6) });
            var pieces = new List<ProfileInfo> { new ProfileInfo(square, 4, 4, 1, fv), new ProfileInfo(notched, 6, 6, 2, fv) };
            // A 10 ft sheet holds both pieces, so sheet size does not stop the merge.
            var sheet = new SheetDimensions { Width = 10, Length = 10 };

            // Run on a separate task so that a merge which never returns makes Wait time out
            // instead of hanging the test run.
            var merging = Task.Run(() => new ProfileMerger().Merge(null, pieces, sheet, fv, PartMergeType.HorizontallyOnly, new List<SplittingCurve>(), false));

            // Only returning within 10 seconds is asserted; the merged result is not checked.
            Assert.True(merging.Wait(10000));
        }

        /// <summary>
        /// A 4 ft square piece in the corner of an 8 ft square board of 4 ft sheets, split off by a line down
        /// from the corner it shares with the rest and a line across to that corner: both lines come back.
        /// </summary>
        [Fact]
        public void TwoSplitLinesMeetingAtTheStartOfOneBothComeBack()
        {
            var fv = new FrameVectors { LeftToRight = XYZ.BasisX, BottomToTop = XYZ.BasisZ, Normal = XYZ.BasisY.Negate() };
            Func<double, double, double, double, Line> line = (x0, z0, x1, z1) => Line.CreateBound(new XYZ(x0, 0, z0), new XYZ(x1, 0, z1));
            // Runs from (4,4) down to (4,0); across ends at (4,4), the start point of this line.
            var down = new SplittingCurve(line(4, 4, 4, 0), "Down");
            var across = new SplittingCurve(line(0, 4, 4, 4), "Across");

            var square = new ProfileCurveModel(new List<Curve> { line(0, 0, 4, 0) }, new List<Curve> { line(0, 0, 0, 4) }, new List<Curve> { line(4, 0, 4, 4) }, new List<Curve> { line(0, 4, 4, 4) });
            // The L-shaped rest around the square lists two curves on its bottom and left sides,
            // one of each on the shared edges with the square.
            var rest = new ProfileCurveModel(new List<Curve> { line(4, 0, 8, 0), line(0, 4, 4, 4) }, new List<Curve> { line(4, 0, 4, 4), line(0, 4, 0, 8) }, new List<Curve> { line(8, 0, 8, 8) }, new List<Curve> { line(0, 8, 8, 8) });
            var pieces = new List<ProfileInfo> { new ProfileInfo(square, 4, 4, 1, fv), new ProfileInfo(rest, 8, 8, 2, fv) };

            // The 4 by 4 sheet is the square's own size.
            var lines = new ProfileMerger().Merge(null, pieces, new SheetDimensions { Width = 4, Length = 4 }, fv, PartMergeType.HorizontallyOnly,
                new List<SplittingCurve> { down, across }, false);

            // Endpoints are rounded to 6 decimals and sorted as strings, so a curve compares the
            // same whichever way it runs.
            Func<Curve, string> ends = c => string.Join(" ", new[] { c.GetEndPoint(0), c.GetEndPoint(1) }.Select(p => $"{Math.Round(p.X, 6)},{Math.Round(p.Z, 6)}").OrderBy(p => p));
            // Sorting both sides makes the check independent of the order in which Merge returns
            // the lines.
            Assert.Equal(new[] { "0,4 4,4", "4,0 4,4" }, lines.Select(x => ends(x.SplitCurve)).OrderBy(x => x));
        }
    }
}
