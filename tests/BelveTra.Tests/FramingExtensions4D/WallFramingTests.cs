using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class WallFramingTests
    {
        [Fact]
        public void AWallWithAFramedLayerGetsStudsAtTheConfiguredSpacingBetweenItsPlates()
        {
            using (var model = new FramedWallModel("Test wall", 2))
            {
                var doc = model.Doc; var wall = model.Wall; var stud = model.Stud; var level = model.Level;
                var result = new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(wall) }, FrameLayerType.Frame);

                Assert.Equal(Result.Succeeded, result);
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == stud).ToList();
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                var studs = members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).OrderBy(f => axis(f).GetEndPoint(0).X).ToList();
                var plates = members.Except(studs).OrderBy(f => axis(f).GetEndPoint(0).Z).ToList();
                Assert.Equal(2, plates.Count);
                // Plates lie flat (45 mm high) on the floor and under the wall top; the studs stand
                // between them (their lines on the plates' centre lines, their bodies, cut back by
                // half a plate at each end, on the plates' faces), one at each wall end and the
                // others 2 ft apart; none stands outside the wall or on its neighbour (the end
                // studs included).
                double b = 45 / 304.8, bottom = axis(plates[0]).GetEndPoint(0).Z, top = axis(plates[1]).GetEndPoint(0).Z;
                Assert.Equal(b / 2, bottom, 6);
                Assert.Equal(8 - b / 2, top, 6);
                Assert.All(studs, s => Assert.InRange(axis(s).GetEndPoint(0).X, b / 2 - 1e-6, 10 - b / 2 + 1e-6));
                Assert.All(studs.Zip(studs.Skip(1), (s, t) => axis(t).GetEndPoint(0).X - axis(s).GetEndPoint(0).X), g => Assert.True(g >= b, "studs overlap"));
                Assert.Equal(6, studs.Count);
                Assert.All(studs, s =>
                {
                    Assert.Equal(level.Id, s.LevelId);
                    Assert.Equal(bottom, Math.Min(axis(s).GetEndPoint(0).Z, axis(s).GetEndPoint(1).Z), 6);
                    Assert.Equal(top, Math.Max(axis(s).GetEndPoint(0).Z, axis(s).GetEndPoint(1).Z), 6);
                    Assert.Equal(bottom + b / 2, s.get_BoundingBox(null).Min.Z, 6);
                    Assert.Equal(top - b / 2, s.get_BoundingBox(null).Max.Z, 6);
                });
                Assert.Equal(b / 2, axis(studs.First()).GetEndPoint(0).X, 6);
                Assert.Equal(10 - b / 2, axis(studs.Last()).GetEndPoint(0).X, 6);
                var inner = studs.Skip(1).Take(4).ToList();
                var gaps = inner.Zip(inner.Skip(1), (a, c) => axis(c).GetEndPoint(0).X - axis(a).GetEndPoint(0).X).ToList();
                Assert.All(gaps, g => Assert.Equal(2, g, 6));
                // The frame is stored on the wall with the spacing it was framed with.
                var stored = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(wall)));
                Assert.Equal(wall.UniqueId, stored.CommonWallFrameInfo.WallUID);
                Assert.Equal(2, stored.CommonWallFrameInfo.SPLM);
            }
        }

        [Fact]
        public void AnEndJoinedInLineWithTheNextWallKeepsItsPlainEndOffset()
        {
            using (var model = new FramedWallModel("In line wall", 2))
            {
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                // The end offset is recalculated by the connection angle; the next wall runs on in
                // line, its angle a hair under π as the angle between the wall lines comes out.
                var end = frame.GetRightEndFrameSegment();
                end.ConnectionConfig.RecalculateEndOffsetByConnectionAngle = true;
                end.ConnectionConfig.FrameHostEndOffset = 0.1;
                end.AngleBetweenConnectingWalls = Math.PI - 1e-9;

                Assert.Equal(0.1, frame.GetSideOffset(Revit.FramingExtensions4D.Frame.FrameSide.Right), 6);
            }
        }

        [Fact]
        public void TwoBottomPlatesAreEachListedOnceInTheFramesPlateRows()
        {
            using (var model = new FramedWallModel("Double plate wall", 2))
            {
                // A second bottom plate row in the configuration.
                var repository = WallPlusConfigRepository.GetConfigurationsRepository();
                var config = repository.Configurations.Single().Item;
                config.BottomPlateSettings.Block.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
                repository.Persist(config, null, config.ConfigurationName);
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));

                var listed = frame.GetBottomProfileBeamsInRows(model.Doc).SelectMany(row => row.Item2.SelectMany(beams => beams)).ToList();
                Assert.Equal(2, listed.Count);
                Assert.Equal(2, listed.Distinct().Count());
            }
        }

        [Fact]
        public void FourCentredBottomPlatesAreStackedOnePlateApart()
        {
            using (var model = new FramedWallModel("Centred plates wall", 2))
            {
                var repository = WallPlusConfigRepository.GetConfigurationsRepository();
                var config = repository.Configurations.Single().Item;
                var item = config.BottomPlateSettings.Block.Definition.Items.Single().JoinItemDefinition;
                item.Position = JoinItemPossition.Center;
                item.Count = 4;
                repository.Persist(config, null, config.ConfigurationName);
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));

                // One 45 mm plate above the other, none overlapping its neighbour.
                var at = frame.GetBottomProfileBeamsInRows(model.Doc).SelectMany(row => row.Item2.SelectMany(beams => beams))
                    .Select(f => ((LocationCurve)f.Location).Curve.GetEndPoint(0).Z).OrderBy(z => z).ToList();
                Assert.Equal(4, at.Count);
                Assert.All(at.Zip(at.Skip(1), (a, b) => b - a), gap => Assert.Equal(45 / 304.8, gap, 6));
            }
        }

        [Fact]
        public void AnObsoleteTopPlateOnlyOnLevelLimitClearsTheFramesSlopedTopPlateRows()
        {
            using (var model = new FramedWallModel("Level top plate wall", 2))
            {
                // A configuration from before the separate sloped and level plate rows: the top
                // plate only on level segments, and a sloped top plate row.
                var repository = WallPlusConfigRepository.GetConfigurationsRepository();
                var config = repository.Configurations.Single().Item;
                config.DefaultWallFrame.ToolsSettings.TopPlateAllowOnlyOnHorizontal = true;
                config.SlopedTopPlateSettings.Block = new CustomConnectionBase();
                config.SlopedTopPlateSettings.Block.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
                repository.Persist(config, null, config.ConfigurationName);
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));

                Assert.Equal(0, frame.DefaultFrameInfo.SlopedTopPlateSettings.Block.Definition.Items.Single().JoinItemDefinition.Count);
            }
        }

        [Fact]
        public void AStudOnALevelBottomPlateHasItsEarlierStartSlopeSetToZero()
        {
            using (var model = new FramedWallModel("Slope wall", 2))
            {
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                var stud = model.Doc.Elements.OfType<FamilyInstance>().First(f => Math.Abs(((LocationCurve)f.Location).Curve.GetEndPoint(0).X - 4) < 1e-9);
                // The start slope the stud kept from a sloped bottom plate before.
                stud.AddParameter(new Parameter(GLOBAL_PARAMETERS.SLOPE_START, StorageType.Double, 0.3));

                VerticalFrameSegmentUtils.SetTopAngleParameters(stud, frame.FindVerticalSegmentByBeamUid(stud.UniqueId), frame, false);

                Assert.Equal(0, stud.LookupParameter(GLOBAL_PARAMETERS.SLOPE_START).AsDouble(), 9);
            }
        }

        [Fact]
        public void TheFirstBottomPlateIsTaggedRowOneAsTheFirstTopPlateIs()
        {
            using (var model = new FramedWallModel("Row tag wall", 2))
            {
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));

                Assert.Equal("Row1", frame.GetTopPlateSegments().SelectMany(s => s.ProfileCurve.FramingBeamsMngr.FramingBeams).First().Tag);
                Assert.Equal("Row1", frame.GetBottomPlateSegments(true).SelectMany(s => s.ProfileCurve.FramingBeamsMngr.FramingBeams).First().Tag);
            }
        }
    }

    public class StudSpacingTests
    {
        /// <summary>
        /// At 6 ft spacing the 10 ft wall leaves 8 ft after its 2 ft first spacing: one spacing
        /// and 2 ft over, or, where the configuration allows a last spacing up to 1.5 spacings,
        /// one 8 ft spacing.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { 2.0, 8 })]
        [InlineData(true, new[] { 8.0 })]
        public void TheLastSpacingIsKeptWholeUpToOneAndAHalfSpacingsOnlyWhereTheConfigurationAllowsIt(bool allowBigger, double[] innerStudsAt)
        {
            using (var model = new FramedWallModel("Spacing " + allowBigger, 6, allowBigger))
            {
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);

                var studsAt = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Select(f => ((LocationCurve)f.Location).Curve)
                    .Where(c => Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9).Select(c => Math.Round(c.GetEndPoint(0).X, 6)).OrderBy(x => x).ToList();
                Assert.Equal(innerStudsAt, studsAt.Skip(1).Take(studsAt.Count - 2));
            }
        }
    }

    /// <summary>
    /// A 10 ft long, 8 ft high wall of one 145 mm timber layer, a wood stud type, and a framing
    /// configuration saved in a user folder of its own, with the wall type's layer linked to it.
    /// </summary>
    internal sealed class FramedWallModel : IDisposable
    {
        private const string UserFolderKey = "PelreLiaRevitBidExtentionsD47.SpecialFolderForUserSpecificFiles";
        private readonly string userFolder;
        public readonly Document Doc;
        public readonly Level Level;
        public readonly Wall Wall;
        public readonly FamilySymbol Stud;

        public FramedWallModel(string configurationName, double spacing, bool allowLastSpacingBiggerThanStudSpacing = false)
        {
            // The folder the user chose for the framing settings (ConfigurePaths), for the wood wall tool.
            userFolder = Path.Combine(Path.GetTempPath(), "f4d-framing-" + Guid.NewGuid().ToString("N"));
            var settingsFolder = Directory.CreateDirectory(Path.Combine(userFolder, "settings")).FullName;
            ConfigAppDomain.SetValue(UserFolderKey, userFolder);
            new ConfigurationPathConfig { Personal = true, PersonalPath = settingsFolder }.Persist(userFolder);
            GLOBAL_STATE.WPT = WallPlusType.Wood;
            // A new document: the parameter values the framing remembers by element id start afresh.
            GLOBAL_STATE.ResetParameterPersistor();
            // A 10 ft long, 8 ft high wall of one 145 mm timber layer, and a wood stud type.
            Doc = new Document(); var doc = Doc;
            Level = Level.Create(doc, 0);
            var wallType = new WallType(doc) { Name = "Framed wall" };
            wallType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[]
                { new CompoundStructureLayer(145 / 304.8, MaterialFunctionAssignment.Structure, Material.Create(doc, "Timber")) }));
            Wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), wallType.Id, Level.Id, 8, 0, false, false);
            var family = new Family(doc, "M_WF Stud", BuiltInCategory.OST_StructuralFraming)
                { FamilyPlacementType = FamilyPlacementType.CurveDrivenStructural, StructuralMaterialType = StructuralMaterialType.Wood };
            Stud = new FamilySymbol(family, "45x145");
            Stud.AddParameter(new Parameter("b", StorageType.Double, 45 / 304.8));
            Stud.AddParameter(new Parameter("h", StorageType.Double, 145 / 304.8));
            Stud.AddParameter(new Parameter("Usage", StorageType.String, "Stud"));
            // The family's end flanges, which the framing sets and by half of which it cuts a member back.
            var framing = new CategorySet();
            framing.Insert(family.FamilyCategory);
            foreach (var name in new[] { "Bottom Flange", "Top Flange" })
                doc.ParameterBindings.Insert(new ExternalDefinition { Name = name, DataType = SpecTypeId.Length }, new InstanceBinding(framing));
            DefaultSettingsUtilities.ResetThenInitMaterialClassTypes(doc);

            // A framing configuration with studs the given spacing apart, the stud type for every member.
            var config = new FrameConfigurationInfo(configurationName);
            config.DefaultVerticalStudsInfo.SPLM = spacing;
            config.DefaultWallFrame.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing = allowLastSpacingBiggerThanStudSpacing;
            foreach (var typeInfo in new CommonTypeInfoBase[] { config.DefaultCommonFramingSettings, config.DefaultCommonFramingSettings.HorizontalPlatesTypeInfo })
            {
                typeInfo.TypeFamilyName = family.Name;
                typeInfo.TypeName = Stud.Name;
                typeInfo.TypeUID = Stud.UniqueId;
            }
            config.DefaultCommonFramingSettings.UseForAllFramingElementsStud = true;
            config.DefaultCommonFramingSettings.UseForAllFramingElementsPlate = true;
            // One plate at the bottom and one at the top, no top cover or bottom pad (the plate
            // rows of the configuration window).
            foreach (var plate in new PlateSettings[] { config.BottomPlateSettings, config.TopPlateSettings, config.TopCoverSettings, config.BottomPadSettings })
                plate.Block = new CustomConnectionBase();
            config.BottomPlateSettings.Block.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
            config.TopPlateSettings.Block.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
            // One stud at each free wall end (the frame end rows).
            foreach (var end in new[] { config.DefaultWallFrame.FConnectionConfig, config.DefaultWallFrame.FStartConnectionConfig })
            {
                end.CustomConnection = new CustomConnectionBase();
                end.CustomConnection.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
            }
            WallPlusConfigRepository.GetConfigurationsRepository().Persist(config, null, config.ConfigurationName);

            // The wall type's layer is linked to it for framing (the layer link window).
            var link = new HostObjectAttrbutesAndLayerInfo(wallType);
            var layer = link.LayerInfo.Single();
            layer.FramingLayerType = FrameLayerType.Frame;
            layer.CreateWall = true;
            layer.ConfigurationGUID = config.GUID;
            layer.ConfigurationName = config.ConfigurationName;
            link.PersistOn(wallType);
        }

        /// <summary>The wall framed, then made a Smart Assembly with its frame, as the two tools do.</summary>
        public AssemblyInstance FrameAndAssemble(UIApplication uiApp = null)
        {
            uiApp = uiApp ?? new UIApplication { ActiveUIDocument = new UIDocument(Doc) };
            new MultiHostFramingService(uiApp.ActiveUIDocument).FrameHostObjects(new List<FramingHost> { new FramingHost(Wall) }, FrameLayerType.Frame);
            new FrameAssemblyCreator(uiApp, null).CreateAssemblyMock(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(Wall)) });
            return Doc.Elements.OfType<AssemblyInstance>().Single();
        }

        public void Dispose()
        {
            GLOBAL_STATE.WPT = WallPlusType.WoodAndSteel;
            ConfigAppDomain.SetValue(UserFolderKey, null);
            Directory.Delete(userFolder, true);
        }
    }
}
