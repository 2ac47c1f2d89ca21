using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;
using static BelveTra.Tests.FramingExtensions4D.FramingToolsTests;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The framing tools that need noggings, siding or a second frame in the configuration, each
    /// run as its command runs it on walls framed with the model's configuration saved again as
    /// the framing window saves it, with the user's picks queued.
    /// </summary>
    [Collection("Modal dialogs")]
    public class NoggingSidingToolsTests
    {
        /// <summary>
        /// The model's configuration saved again after the edit, of the given type (as a new one
        /// where a name is given), and, where a wall type is given, its layers linked in order to
        /// the layer kinds as the layer link window links them (a main frame layer to the model's
        /// configuration, the others to the one saved).
        /// </summary>
        private static void Save(string configuration, ConfigurationType type, Action<FrameConfigurationInfo> edit, string saveAs = null, WallType wallType = null, params FrameLayerType[] kinds)
        {
            var config = WallPlusConfigRepository.GetConfigurationByName(configuration);
            var main = WallPlusConfigRepository.GetConfigurationByName(configuration);
            config.DefaultCommonFramingSettings.ConfigType = type;
            if (saveAs != null) { config.ConfigurationName = saveAs; config.GUID = Guid.NewGuid().ToString(); }
            edit(config);
            WallPlusConfigRepository.GetConfigurationsRepository().Persist(config, null, config.ConfigurationName);
            if (wallType != null)
            {
                var link = new HostObjectAttrbutesAndLayerInfo(wallType);
                for (int i = 0; i < kinds.Length; i++)
                {
                    var layer = link.LayerInfo[i];
                    var linked = kinds[i] == FrameLayerType.Frame && saveAs != null ? main : config;
                    layer.FramingLayerType = kinds[i];
                    layer.CreateWall = true;
                    layer.ConfigurationGUID = linked.GUID;
                    layer.ConfigurationName = linked.ConfigurationName;
                }
                link.PersistOn(wallType);
            }
        }

        /// <summary>A row of members of the stud type (a nogging row of the configuration window).</summary>
        private static NoggingSettings Row(FramedWallModel model, StudType studsType, double offset, int number)
        {
            var info = new NoggingInfo { InsertNoggings = true, StudsType = studsType, TypeFamilyName = model.Stud.Family.Name, TypeName = model.Stud.Name, TypeUID = model.Stud.UniqueId };
            info.Array1.Offset = offset;
            info.Array1.Number = number;
            return new NoggingSettings(info);
        }

        private static List<FamilyInstance> Members(FramedWallModel model, Func<Curve, bool> where) => model.Doc.Elements.OfType<FamilyInstance>()
            .Where(f => f.Symbol == model.Stud && where(((LocationCurve)f.Location).Curve)).ToList();

        private static Func<Curve, bool> Upright(double y) => c => Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9 && Math.Abs(c.GetEndPoint(0).Y - y) < 1e-6;

        /// <summary>The noggings: the horizontal members in the wall between its plates.</summary>
        private static List<Curve> Noggings(FramedWallModel model) => Members(model, c => Math.Abs(c.GetEndPoint(0).Z - c.GetEndPoint(1).Z) < 1e-9 && c.GetEndPoint(0).Y == 0 && c.GetEndPoint(0).Z > 1 && c.GetEndPoint(0).Z < 7)
            .Select(f => ((LocationCurve)f.Location).Curve).ToList();

        private static FramedWallModel WithNoggingRow(string name)
        {
            var model = new FramedWallModel(name, 2);
            Save(name, ConfigurationType.Wood, c => c.NoggingsConfiguration.Noggings[0] = Row(model, StudType.NoggingStud, 3, 1));
            return model;
        }

        [Fact]
        public void TheNoggingRowIsMovedToTheHeightOfThePickedMember()
        {
            using (var model = WithNoggingRow("Align noggings wall"))
            {
                var uiDoc = Frame(model);
                var nogging = Assert.Single(Noggings(model));
                // A beam 4.5 ft up beside the wall, then the nogging.
                var beam = model.Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, -2, 4.5), new XYZ(3, -2, 4.5)), model.Stud, model.Level, StructuralType.Beam);
                uiDoc.Selection.Picks.Enqueue(new Reference(beam));
                uiDoc.Selection.Picks.Enqueue(new Reference(Members(model, c => c.GetEndPoint(0).Z == nogging.GetEndPoint(0).Z).Single()));

                Assert.Equal(Result.Succeeded, Answering(() => MultiHostAllignService.AllignNoggings(uiDoc)));

                // The row's offset grows by the height between them: the nogging now runs at 4.5 ft.
                Assert.Equal(4.5, Assert.Single(Noggings(model)).GetEndPoint(0).Z, 6);
            }
        }

        [Fact]
        public void APickedNoggingIsSplitAtThePickedStudAndStaysSplitWhenTheFrameIsUpdated()
        {
            using (var model = WithNoggingRow("Split nogging wall"))
            {
                var uiDoc = Frame(model);
                var nogging = Assert.Single(Noggings(model));
                // The nogging, the wall (refused by the nogging pick: no more noggings), the stud at 4 ft.
                uiDoc.Selection.Picks.Enqueue(new Reference(Members(model, c => c.GetEndPoint(0).Z == nogging.GetEndPoint(0).Z).Single()));
                uiDoc.Selection.Picks.Enqueue(new Reference(model.Wall));
                uiDoc.Selection.Picks.Enqueue(new Reference(StudAt(model, 4)));

                Assert.Equal(Result.Succeeded, Answering(() => NoggingSplitManager.PromptToSplitNogging(uiDoc, FrameActionUtils.FrameHostStructureChanged)));

                // Two pieces meet on the stud's line; an update keeps them.
                Func<List<double>> ends = () => Noggings(model).SelectMany(c => new[] { c.GetEndPoint(0).X, c.GetEndPoint(1).X }).Select(x => Math.Round(x, 6)).OrderBy(x => x).ToList();
                var split = new[] { nogging.GetEndPoint(1).X, 4, 4, nogging.GetEndPoint(0).X }.Select(x => Math.Round(x, 6)).OrderBy(x => x);
                Assert.Equal(split, ends());
                uiDoc.Selection.SetElementIds(new[] { model.Wall.Id });
                new MultiHostFrameUpdater(uiDoc).UpdateFrame();
                Assert.Equal(split, ends());
            }
        }

        [Fact]
        public void TheSecondWallsVerticalSidingIsMovedInLineWithThePickedSidingOfTheFirst()
        {
            using (var model = new FramedWallModel("Vertical siding wall", 2))
            {
                // The wall type's layer is vertical siding, its two sidings 2 ft apart from 1 ft off the frame end; a second wall 5 ft off, 0.5 ft further along.
                Save("Vertical siding wall", ConfigurationType.VerticalSiding, c => c.VerticalNoggingsConfiguration.Noggings[0] = Row(model, StudType.VerticalNoggingStud, 1, 2),
                    null, model.Wall.WallType, FrameLayerType.VerticalSiding);
                var other = Wall.Create(model.Doc, Line.CreateBound(new XYZ(0.5, 5, 0), new XYZ(10.5, 5, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new[] { model.Wall.Id, other.Id });
                new MultiHostFramingService(uiDoc).FrameLayers(FrameLayerType.VerticalSiding);
                Func<double, List<double>> siding = y => Members(model, Upright(y)).Where(new OnlyVerticalSidingSelectionFilter().AllowElement)
                    .Select(f => Math.Round(((LocationCurve)f.Location).Curve.GetEndPoint(0).X, 6)).OrderBy(x => x).ToList();
                var first = siding(0);
                Assert.Equal(first.Select(x => Math.Round(x + 0.5, 6)), siding(5));
                uiDoc.Selection.Picks.Enqueue(new Reference(Members(model, Upright(0)).First(f => Math.Round(((LocationCurve)f.Location).Curve.GetEndPoint(0).X, 6) == first.Last())));
                uiDoc.Selection.Picks.Enqueue(new Reference(Members(model, Upright(5)).First(f => Math.Round(((LocationCurve)f.Location).Curve.GetEndPoint(0).X, 6) == siding(5).Last())));

                Assert.Equal(Result.Succeeded, Answering(() => MultiHostAllignService.AllignVerticalSiding(uiDoc)));

                Assert.Equal(first, siding(5));
            }
        }

        /// <summary>
        /// A vertical siding type with a minimum spacing: the rows are fitted to the wall, and the
        /// frame keeps the row count its configuration gave.
        /// </summary>
        [Fact]
        public void FittingTheSidingRowsToTheWallKeepsTheConfiguredRowCount()
        {
            using (var model = new FramedWallModel("Min spacing siding wall", 2))
            {
                model.Stud.AddParameter(new Parameter("Min Spacing", StorageType.Double, 3.0));
                Save("Min spacing siding wall", ConfigurationType.VerticalSiding, c => c.VerticalNoggingsConfiguration.Noggings[0] = Row(model, StudType.VerticalNoggingStud, 1, 2),
                    null, model.Wall.WallType, FrameLayerType.VerticalSiding);
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new[] { model.Wall.Id });
                new MultiHostFramingService(uiDoc).FrameLayers(FrameLayerType.VerticalSiding);

                Assert.Equal(3, Members(model, Upright(0)).Count(new OnlyVerticalSidingSelectionFilter().AllowElement));
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                Assert.Equal(2, Assert.Single(frame.VerticalNoggingManagers.Managers).Settings.Settings.Array1.Number);
            }
        }

        [Fact]
        public void TheSecondaryFramesStudsAreSpacedAgainFromAStudOfTheWallsMainFrame()
        {
            using (var model = new FramedWallModel("Main frame wall", 2))
            {
                // A wall type of two timber layers: the outer a secondary frame with studs 1.5 ft
                // apart, the inner the main frame (the model's configuration, 2 ft).
                var wallType = new WallType(model.Doc) { Name = "Two frames" };
                wallType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[] { "Outer", "Inner" }
                    .Select(m => new CompoundStructureLayer(145 / 304.8, MaterialFunctionAssignment.Structure, Material.Create(model.Doc, m))).ToArray()));
                Save("Main frame wall", ConfigurationType.SecondaryFrame, c => c.DefaultVerticalStudsInfo.SPLM = 1.5, "Secondary frame", wallType, FrameLayerType.SecondaryFrame, FrameLayerType.Frame);
                var wall = Wall.Create(model.Doc, Line.CreateBound(new XYZ(0, 10, 0), new XYZ(10, 10, 0)), wallType.Id, model.Level.Id, 8, 0, false, false);
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new[] { wall.Id });
                new MultiHostFramingService(uiDoc).FrameLayers(FrameLayerType.SecondaryFrame, FrameLayerType.Frame);
                Func<ConfigurationType, List<double>> studs = type =>
                {
                    var frame = TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(wall)).Single(f => f.GetConfigurationType() == type);
                    return Members(model, c => Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9).Where(f => frame.FindAnySegmentByBeamUid(f.UniqueId) != null)
                        .Select(f => Math.Round(((LocationCurve)f.Location).Curve.GetEndPoint(0).X, 6)).OrderBy(x => x).ToList();
                };
                Assert.Equal(new[] { 2.0, 4, 6, 8 }, studs(ConfigurationType.Wood).Skip(1).Take(4));
                Assert.Equal(new[] { 0.5, 2, 3.5, 5, 6.5, 8 }, studs(ConfigurationType.SecondaryFrame).Skip(1).Take(6));
                uiDoc.Selection.Picks.Enqueue(new Reference(Members(model, c => Math.Abs(c.GetEndPoint(0).X - 3.5) < 1e-6).Single()));

                Assert.Equal(Result.Succeeded, Answering(() => FrameAllignUtils.AllignFrameByMainFrame(uiDoc)));

                // The secondary frame (laid from the wall's far end) is spaced again from the main
                // frame's second stud from that end, at 6 ft: its studs stay 1.5 ft apart and one
                // stands on that stud.
                var inner = studs(ConfigurationType.SecondaryFrame).Skip(1).ToList();
                inner.RemoveAt(inner.Count - 1);
                Assert.All(inner.Zip(inner.Skip(1), (s, t) => t - s), g => Assert.Equal(1.5, g, 6));
                Assert.Contains(inner, x => Math.Abs(x - 6) < 1e-6);
                Assert.Equal(new[] { 2.0, 4, 6, 8 }, studs(ConfigurationType.Wood).Skip(1).Take(4));
            }
        }
    }
}
