using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.SmartAssemblies.SmartDimensions;
using BelveTra.Revit.SmartAssemblies.TMP;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Tests.FramingExtensions4D;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.WorkshopDrawings.TextNote;
using Xunit;

namespace BelveTra.Tests.SmartAssemblies
{
    /// <summary>
    /// Smart Assemblies' dimensioning of an assembly's section view (TMP.AssemblyDimensionManager):
    /// a 1 ft thick, 8 ft high concrete wall with members inside it, made an assembly, cut by its
    /// detail section A (right = -Y, up = Z).
    /// </summary>
    public class SectionViewDimensioningTests
    {
        private sealed class WallWithMembers
        {
            public readonly Document Doc = new Document();
            public readonly Wall Wall;
            public readonly List<Element> Members = new List<Element>();
            public readonly ViewSection Section;
            public readonly SmartAssembliesSettingsVM Settings = new SmartAssembliesSettingsVM { ConfigurationName = "Precast wall" };

            /// <param name="members">Each member: material, its centre's Y and Z, and its size (square).</param>
            public WallWithMembers(params (StructuralMaterialType material, double y, double z, double size)[] members)
            {
                var level = Level.Create(Doc, 0);
                var wallType = new WallType(Doc) { Name = "Concrete 300" };
                wallType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[]
                    { new CompoundStructureLayer(1, MaterialFunctionAssignment.Structure, Material.Create(Doc, "Concrete")) }));
                Wall = Wall.Create(Doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), wallType.Id, level.Id, 8, 0, false, true);
                Members.Add(Wall);
                var family = new Family(Doc, "Embedded profile", BuiltInCategory.OST_StructuralFraming) { FamilyPlacementType = FamilyPlacementType.CurveDrivenStructural };
                foreach (var m in members)
                {
                    var symbol = new FamilySymbol(family, m.material + " " + m.size);
                    symbol.AddParameter(new Parameter("b", StorageType.Double, m.size));
                    symbol.AddParameter(new Parameter("h", StorageType.Double, m.size));
                    var member = Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, m.y, m.z), new XYZ(10, m.y, m.z)), symbol, level, StructuralType.Beam);
                    member.StructuralMaterialType = m.material;
                    Members.Add(member);
                }

                // A dimension type snapping 1/4" apart on paper: 0.5 ft at the section's 1:24, three of them apart by default.
                var dimensionType = new DimensionType(Doc) { Name = "Linear 1/4\"" };
                dimensionType.AddParameter(new Parameter(BuiltInParameter.DIM_SNAP_DISTANCE, "Dimension Line Snap Distance", StorageType.Double, 0.25 / 12));
                Settings.CommonDimensionType = new DimensionTypeConfigItem { UID = dimensionType.UniqueId };
                new TextNoteType(Doc) { Name = "2.5 mm" }.AddParameter(new Parameter(BuiltInParameter.TEXT_SIZE, "Text Size", StorageType.Double, 2.5 / 304.8));

                var assembly = AssemblyInstance.Create(Doc, Members.Select(x => x.Id).ToList(), Wall.Category.Id);
                Section = AssemblyViewUtils.CreateDetailSection(Doc, assembly.Id, AssemblyDetailViewOrientation.DetailSectionA);
                Section.Scale = 24;
            }

            public List<Dimension> Dimension() =>
                new AssemblyDimensionManager(new MainConfig(Settings), SmartDimensionsAvailableParametersProvider.Create(Doc))
                    .CreateDetailSectionDimension(Section, Members, Wall, null, new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionA, true, "A"));

            public static double[] Values(Dimension d) => d.NumberOfSegments > 0 ? d.Segments.Cast<DimensionSegment>().Select(s => Math.Round(s.Value.Value, 6)).ToArray() : new[] { Math.Round(d.Value.Value, 6) };
        }

        private static bool Along(Dimension d, XYZ direction) => ((Line)d.Curve).Direction.CrossProduct(direction).IsZeroLength();

        /// <summary>A top row whose smart dimensions slot comes first and which gets no smart dimension: the slot is
        /// taken out and the wall's width dimension after it stays.</summary>
        [Fact]
        public void ASlotFirstInItsRowIsTakenOutWhenItsDimensionsGoIn()
        {
            var slot = new DimensionInfo(null, DimensioningType.SmartDimensions, new List<Element>(), PositionType.None);
            var width = new DimensionInfo(null, DimensioningType.MainElement, new List<Element>(), PositionType.Top);
            var top = new List<DimensionInfo> { slot, width };

            Assert.True(SmartAssembliesToSmartDimensionsHellper.ReplacePlaceHolderWithDimensions(top, x => x.Dimension == null && x.Position == PositionType.None,
                new List<Tuple<Dimension, DimensionMeasure>>(), DimensioningType.SmartDimensions, PositionType.Top, null, null));

            Assert.Equal(new[] { width }, top);
        }

        [Fact]
        public void TheSectionOfAWallWithASteelMemberIsDimensionedAroundIt()
        {
            var model = new WallWithMembers((StructuralMaterialType.Steel, 0, 6.5, 0.5));

            var dimensions = model.Dimension();

            Assert.Equal(4, dimensions.Count);
            Assert.All(dimensions, d => Assert.Equal(model.Section.Id, d.OwnerViewId));
            var horizontal = dimensions.Where(d => Along(d, XYZ.BasisY)).OrderByDescending(d => ((Line)d.Curve).Origin.Z).ToList();
            var vertical = dimensions.Where(d => Along(d, XYZ.BasisZ)).OrderByDescending(d => ((Line)d.Curve).Origin.Y).ToList();
            // Above the wall its thickness; below it the member's place across it.
            Assert.Equal(new[] { 1.0 }, WallWithMembers.Values(horizontal[0]));
            Assert.True(((Line)horizontal[0].Curve).Origin.Z > 8);
            Assert.Equal(new[] { 0.25, 0.5, 0.25 }, WallWithMembers.Values(horizontal[1]));
            Assert.True(((Line)horizontal[1].Curve).Origin.Z < 0);
            // On the left of the view (+Y) the wall's height; on the right (-Y) the member's height in it.
            Assert.Equal(new[] { 8.0 }, WallWithMembers.Values(vertical[0]));
            Assert.True(((Line)vertical[0].Curve).Origin.Y > 0.5);
            Assert.Equal(new[] { 6.25, 0.5, 1.25 }, WallWithMembers.Values(vertical[1]));
            Assert.True(((Line)vertical[1].Curve).Origin.Y < -0.5);

            // The member's dimensions are named by notes; everything is stored with the view under the configuration.
            var notes = model.Doc.Elements.OfType<TextNote>().Where(n => n.OwnerViewId == model.Section.Id).ToList();
            Assert.Equal(2, notes.Count);
            Assert.All(notes, n => Assert.Contains("Steel 0.5", n.Text));
            Assert.Equal(2, model.Doc.Elements.OfType<DetailLine>().Count(l => l.OwnerViewId == model.Section.Id));
            var stored = new DimensionGroupEntityRepository(new QuickProvider<Element>(model.Section), new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), (DimensionGroup dg) => dg.ID).Get();
            var group = Assert.Single(stored);
            Assert.Equal("Precast wall", group.ConfigName);
            Assert.Equal(dimensions.Select(d => d.Id.IntegerValue).OrderBy(x => x), group.Dimensions.OrderBy(x => x));
        }

        [Fact]
        public void ConcreteAndSteelMembersGetARowEachStackedAwayFromTheWall()
        {
            var model = new WallWithMembers((StructuralMaterialType.Concrete, 0.2, 2, 0.4), (StructuralMaterialType.Steel, -0.2, 6, 0.2));

            var below = model.Dimension().Where(d => Along(d, XYZ.BasisY) && ((Line)d.Curve).Origin.Z < 0).OrderByDescending(d => ((Line)d.Curve).Origin.Z).ToList();

            // Concrete first, then steel, each chained between the wall's faces (+Y on the left of the view).
            Assert.Equal(new[] { 0.1, 0.4, 0.5 }, WallWithMembers.Values(below[0]));
            Assert.Equal(new[] { 0.6, 0.2, 0.2 }, WallWithMembers.Values(below[1]));
            // 1/4" snap x 24 x factor 3 = 1.5 ft below the wall, and as much again between the rows.
            Assert.Equal(-1.5, ((Line)below[0].Curve).Origin.Z, 6);
            Assert.Equal(-3.0, ((Line)below[1].Curve).Origin.Z, 6);
        }
        [Fact]
        public void TheSectionOfAWallWithAStirrupIsDimensionedAcrossTheStirrupsLegs()
        {
            var model = new WallWithMembers();
            // A U stirrup in the section's plane, its legs 0.1 ft inside the wall's faces.
            var stirrup = new Rebar(model.Doc, model.Wall, new Curve[] { Line.CreateBound(new XYZ(5, 0.4, 7.5), new XYZ(5, 0.4, 0.5)),
                Line.CreateBound(new XYZ(5, 0.4, 0.5), new XYZ(5, -0.4, 0.5)), Line.CreateBound(new XYZ(5, -0.4, 0.5), new XYZ(5, -0.4, 7.5)) }) { RebarShapeId = new RebarShape(model.Doc).Id };
            ((AssemblyInstance)model.Doc.GetElement(model.Section.AssociatedAssemblyInstanceId)).AddMemberIds(new[] { stirrup.Id });
            model.Members.Add(stirrup);

            var dimensions = model.Dimension();

            // Beside the wall's thickness and height, the stirrup's legs 0.8 ft apart, in the row below the wall.
            Assert.Equal(3, dimensions.Count);
            var bar = Assert.Single(dimensions, d => d.References.Cast<Reference>().All(r => r.ElementId == stirrup.Id));
            Assert.True(Along(bar, XYZ.BasisY));
            Assert.Equal(new[] { 0.8 }, WallWithMembers.Values(bar));
            Assert.True(((Line)bar.Curve).Origin.Z < 0);
        }

        [Fact]
        public void TheSectionOfAWallWithABarSetSeenEndOnIsDimensionedAcrossItsBars()
        {
            var model = new WallWithMembers();
            // Two straight bars along the wall near its foot, seen end-on in the section, laid 0.6 ft apart across the wall.
            var set = new Rebar(model.Doc, model.Wall, new Curve[] { Line.CreateBound(new XYZ(0.5, 0.3, 0.15), new XYZ(9.5, 0.3, 0.15)) })
            {
                RebarShapeId = new RebarShape(model.Doc).Id, LayoutRule = RebarLayoutRule.FixedNumber, Quantity = 2,
                DistributionPath = Line.CreateBound(new XYZ(0.5, 0.3, 0.15), new XYZ(0.5, -0.3, 0.15))
            };
            ((AssemblyInstance)model.Doc.GetElement(model.Section.AssociatedAssemblyInstanceId)).AddMemberIds(new[] { set.Id });
            model.Members.Add(set);

            var dimensions = model.Dimension();

            // The set's plane is the one through its bars (they lie in no plane of their own), so they are chained below the wall.
            var bars = Assert.Single(dimensions, d => d.References.Cast<Reference>().All(r => r.ElementId == set.Id));
            Assert.True(Along(bars, XYZ.BasisY));
            Assert.Equal(new[] { 0.6 }, WallWithMembers.Values(bars));
            Assert.True(((Line)bars.Curve).Origin.Z < 0);
        }

        [Fact]
        public void TheWorkshopDrawingsUpdateDimensionsTheSectionViewWhoseConfigurationNamesADimensioningConfiguration()
        {
            using (var model = new FramedWallModel("T17 wall", 2))
            {
                var doc = model.Doc;
                var assembly = model.FrameAndAssemble();
                var settings = new SmartAssembliesSettingsVM { ConfigurationName = "Section dimensions" };
                var workshop = new DefaultWorkShopmanager(doc) { ConfigurationName = "T17 workshop" };
                var items = workshop.AssemblyViewsConfig.AssemblyViewConfigItems;
                items.Clear();
                // A second section A of the frame, listed first, names no configuration.
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionA, true, "A2") { LayerType = FrameLayerType.Frame, ViewNumber = AssemblyViewViewNumberId.Two });
                var section = new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionA, true, "A") { LayerType = FrameLayerType.Frame };
                section.DimensioningTemplate = new DimensioningConfigItem { DimensioningGUID = new GuidAndName(settings.GUID, settings.ConfigurationName) };
                items.Add(section);
                items.Add(new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front") { LayerType = FrameLayerType.Frame });

                new SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager(new UIDocument(doc), assembly, workshop,
                    AssemblyDimensionManager.GenerateCreateDimensionsCallBack(new List<SmartAssembliesSettingsVM> { settings }, null, doc)).Update();

                var views = assembly.GetAllAssemblyViews();
                var sectionView = views.Single(v => workshop.AssemblyViewsConfig.GetViewParameters(v) == section);
                var otherSection = views.Single(v => AssemblyViewConfigItem.GetViewType(v) == RevitAssemblyViewType.DetailSectionA && v != sectionView);
                var front = views.Single(v => AssemblyViewConfigItem.GetViewType(v) == RevitAssemblyViewType.ElevationFront);
                var dimensions = doc.Elements.OfType<Dimension>().Where(d => d.OwnerViewId == sectionView.Id).ToList();
                // The wall's 145 mm thickness above it and its 8 ft height beside it; the front view and the other section name no configuration.
                Assert.Contains(dimensions, d => d.NumberOfSegments == 0 && Math.Abs(d.Value.Value - 145 / 304.8) < 1e-6);
                Assert.Contains(dimensions, d => d.NumberOfSegments == 0 && Math.Abs(d.Value.Value - 8) < 1e-6);
                Assert.Empty(doc.Elements.OfType<Dimension>().Where(d => d.OwnerViewId == front.Id || d.OwnerViewId == otherSection.Id));
                // Each view is drawn at fine detail.
                Assert.All(views, v => Assert.Equal(ViewDetailLevel.Fine, v.DetailLevel));
            }
        }
    }
}
