/*
 * Tests for smart detail insertion on an in-memory Revit model. Each test builds walls, beams,
 * parts or pipes in a new Document, sets up a layout rule (alone, inside a configuration, or read
 * back from a saved configuration) and passes host elements to
 * SmartDetailsInsertion.InsertDetails. It then checks where the inserted details landed, which
 * element hosts them, how they face and what type they are. The static Detail, Wall and Beam
 * builders are internal so other test classes can reuse them. The last tests call the lower-level
 * pieces directly on an ElementHost: point layout, the side validator and the element searcher.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions;
using BelveTra.Revit.InsertExtensions.Insertion;
using BelveTra.Revit.InsertExtensions.Insertion.Validators;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Searching.ElementSearchers;
using Xunit;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Tests.InsertExtensions
{
    public class InsertionTests
    {
        /// <summary>
        /// Makes a new family and type on every call, so each caller gets its own symbol id to put
        /// into a rule; the family is marked work-plane based.
        /// </summary>
        internal static FamilySymbol Detail(Document doc) =>
            new FamilySymbol(new Family(doc, "Bracket", BuiltInCategory.OST_StructConnections) { FamilyPlacementType = FamilyPlacementType.WorkPlaneBased }, "B1");

        /// <summary>
        /// Wall.Create takes height 8, base offset 0, no flip and not structural. The location line
        /// runs through the middle of the 0.5 width, so the side faces lie 0.25 either side of it;
        /// the -0.25 Y values asserted below come from this.
        /// </summary>
        internal static Wall Wall(Document doc, XYZ start, XYZ end) =>
            Autodesk.Revit.DB.Wall.Create(doc, Line.CreateBound(start, end), new WallType(doc) { Width = 0.5 }.Id, Level.Create(doc, 0).Id, 8, 0, false, false);

        /// <summary>Side details on a 10 long wall, every 2 from 1 from the start: 5, on the wall's left face.</summary>
        [Fact]
        public void PointDetailsOnWallSideByLayoutRule()
        {
            var doc = new Document();
            var wall = Wall(doc, XYZ.Zero, new XYZ(10, 0, 0));
            var rule = new PointSideFaces();
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = Detail(doc).Id;
            rule.XAxis.LayoutDirection = LayoutDirection.Start;
            rule.XAxis.LayoutRule = LayoutRule.FixedSpacing;
            rule.XAxis.FixedMaximalDistance = 2;
            rule.XAxis.StartOffset = 1;

            // With StartOffset 1 and FixedSpacing 2 on a 10 long wall, points fall at 1, 3, 5, 7
            // and 9; the next one, 11, would be past the wall's end.
            var inserted = SmartDetailsInsertion.InsertDetails(new[] { wall }, rule);

            var points = inserted.Select(i => ((LocationPoint)i.Detail.Location).Point).OrderBy(p => p.X).ToList();
            Assert.Equal(new[] { 1.0, 3, 5, 7, 9 }, points.Select(p => System.Math.Round(p.X, 6)));
            // Every detail sits on the face at y = -0.25, half the wall's width from its location
            // line; none is placed on the +0.25 face.
            Assert.All(points, p => Assert.Equal(-0.25, p.Y, 6));
        }

        /// <summary>A configuration for walls runs its active rules on the wall only: the 5 side details of the first test, none on the beam.</summary>
        [Fact]
        public void ConfigurationRunsItsRulesOnElementsOfItsCategory()
        {
            var doc = new Document();
            var wall = Wall(doc, XYZ.Zero, new XYZ(10, 0, 0));
            // The category is stored by name, converted from the built-in category. The
            // configuration's own PointSideFaces rule is edited in place below instead of a new
            // rule being made.
            var configuration = new SmartDetailsConfiguration { ElementCategory = SmartDetailSupportedCategories.GetCategoryNameFromBuiltInCategory(BuiltInCategory.OST_Walls) };
            var rule = configuration.PointSideFaces;
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = Detail(doc).Id;
            rule.XAxis.LayoutDirection = LayoutDirection.Start;
            rule.XAxis.LayoutRule = LayoutRule.FixedSpacing;
            rule.XAxis.FixedMaximalDistance = 2;
            rule.XAxis.StartOffset = 1;

            // The beam is passed along with the wall. Exactly 5 inserts, all at the wall face,
            // show that the beam, whose category differs, received none.
            var inserted = SmartDetailsInsertion.InsertDetails(new Element[] { wall, Beam(doc) }, configuration);

            Assert.Equal(5, inserted.Count);
            Assert.All(inserted, i => Assert.Equal(-0.25, ((LocationPoint)i.Detail.Location).Point.Y, 6));
        }

        /// <summary>A configuration for parts runs on the part of a one-layer wall, not on the wall: the 5 side details
        /// of the first test, hosted by the part.</summary>
        [Fact]
        public void ConfigurationForPartsInsertsDetailsOnWallPart()
        {
            var doc = new Document();
            var type = new WallType(doc);
            // A single 0.5 structure layer, so CreateParts yields exactly one part; the Single()
            // call two lines down throws if there are more or none.
            type.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[] { new CompoundStructureLayer(0.5, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId) }));
            var wall = Autodesk.Revit.DB.Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, Level.Create(doc, 0).Id, 8, 0, false, false);
            PartUtils.CreateParts(doc, new[] { wall.Id });
            var part = new FilteredElementCollector(doc).OfClass(typeof(Part)).Single();
            var configuration = new SmartDetailsConfiguration { ElementCategory = SmartDetailSupportedCategories.GetCategoryNameFromBuiltInCategory(BuiltInCategory.OST_Parts) };
            var rule = configuration.PointSideFaces;
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = Detail(doc).Id;
            rule.XAxis.LayoutDirection = LayoutDirection.Start;
            rule.XAxis.LayoutRule = LayoutRule.FixedSpacing;
            rule.XAxis.FixedMaximalDistance = 2;
            rule.XAxis.StartOffset = 1;

            // Both the wall and its part are passed. Getting 5 points rather than 10, all hosted
            // by the part, shows the wall itself was skipped.
            var inserted = SmartDetailsInsertion.InsertDetails(new[] { wall, part }, configuration);

            Assert.Equal(new[] { 1.0, 3, 5, 7, 9 }, inserted.Select(i => System.Math.Round(((LocationPoint)i.Detail.Location).Point.X, 6)).OrderBy(x => x));
            Assert.All(inserted, i => Assert.Equal(-0.25, ((LocationPoint)i.Detail.Location).Point.Y, 6));
            Assert.All(inserted, i => Assert.Equal(part.Id, ((FamilyInstance)i.Detail).Host.Id));
        }

        /// <summary>
        /// Started from the insert details dialog: the configuration saved in the folder and last
        /// chosen there runs on the wall, its detail type found in the model by its unique id.
        /// </summary>
        [Fact]
        public void InsertionStartedFromInsertDetailsDialog()
        {
            var doc = new Document();
            var wall = Wall(doc, XYZ.Zero, new XYZ(10, 0, 0));
            // A fresh random folder, so StartInsertingVm finds only the configuration saved below.
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(folder);
            var configuration = new SmartDetailsConfiguration
            {
                ConfigurationName = "Wall brackets",
                ElementCategory = SmartDetailSupportedCategories.GetCategoryNameFromBuiltInCategory(BuiltInCategory.OST_Walls)
            };
            var rule = configuration.PointSideFaces;
            rule.DetailSettings.InsertDetails = true;
            // Only the symbol's unique id is set, not FamilySymbolId, so the insertion has to
            // resolve the detail type through the model by that id.
            rule.DetailSettings.FamilySymboUID = Detail(doc).UniqueId;
            rule.XAxis.LayoutDirection = LayoutDirection.Start;
            rule.XAxis.LayoutRule = LayoutRule.FixedSpacing;
            rule.XAxis.FixedMaximalDistance = 2;
            rule.XAxis.StartOffset = 1;
            // The file is named after the configuration, and the persisted default name on the
            // next line selects it when the dialog model loads the folder.
            BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXmlWithPath(configuration, System.IO.Path.Combine(folder, "Wall brackets.xml"));
            new BelveTra.Repository.Configuration.DefaultConfigurationNameProvider(folder) { ConfigurationName = "Wall brackets" }.Persist();

            var start = new StartInsertingVm(true, doc, folder);
            var inserted = SmartDetailsInsertion.InsertDetails(new[] { wall }, start);

            // Confirms that the persisted default name was picked up before the 5 details are
            // counted.
            Assert.Equal("Wall brackets", start.GroupsAndConfigurations.SelectedConfigurationName);
            Assert.Equal(5, inserted.Count);
        }

        /// <summary>A beam 10 long along X (or Y), 0.2 wide, 0.4 high, its location line through its middle at height 3.</summary>
        internal static FamilyInstance Beam(Document doc, bool alongY = false)
        {
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "200x400");
            // The across direction is perpendicular to the beam axis in the horizontal plane, so
            // the same profile code serves beams along X and along Y.
            XYZ along = alongY ? XYZ.BasisY : XYZ.BasisX, across = alongY ? -XYZ.BasisX : XYZ.BasisY;
            var beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 3), new XYZ(0, 0, 3) + along * 10), type, Level.Create(doc, 0), Autodesk.Revit.DB.Structure.StructuralType.Beam);
            // The rectangle spans ±0.1 across and z 2.8 to 3.2, centred on the location line at
            // height 3, which puts the top face at 3.2.
            var profile = new[] { across * -0.1 + new XYZ(0, 0, 2.8), across * 0.1 + new XYZ(0, 0, 2.8), across * 0.1 + new XYZ(0, 0, 3.2), across * -0.1 + new XYZ(0, 0, 3.2) };
            var loop = CurveLoop.Create(profile.Select((p, k) => (Curve)Line.CreateBound(p, profile[(k + 1) % 4])).ToList());
            // The profile is extruded 10 along the axis, matching the location line's length.
            beam.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new[] { loop }.ToList(), along, 10));
            return beam;
        }

        /// <summary>Details on a beam's top, from 0.5 to 9.5 at most 3 apart: 4 of them, 3 apart, on the top face.</summary>
        [Fact]
        public void DetailsLaidOutAlongBeamTop()
        {
            var doc = new Document();
            var beam = Beam(doc);
            var rule = new PointBased();
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = Detail(doc).Id;
            rule.XAxis.Location = Location.Top;
            rule.XAxis.LayoutDirection = LayoutDirection.StartEnd;
            rule.XAxis.LayoutRule = LayoutRule.MaximalDistance;
            rule.XAxis.FixedMaximalDistance = 3;
            rule.XAxis.StartOffset = 0.5;
            rule.XAxis.EndOffset = 0.5;

            var inserted = SmartDetailsInsertion.InsertDetails(new[] { beam }, rule);

            var points = inserted.Select(i => ((LocationPoint)i.Detail.Location).Point).OrderBy(p => p.X).ToList();
            // MaximalDistance between offsets 0.5 and 9.5 spans 9; at most 3 apart needs 9 / 3 = 3
            // gaps, which gives 4 points exactly 3 apart.
            Assert.Equal(new[] { 0.5, 3.5, 6.5, 9.5 }, points.Select(p => System.Math.Round(p.X, 6)));
            // Every detail sits on the top face, at z = 3 + 0.2.
            Assert.All(points, p => Assert.Equal(3.2, p.Z, 6));
        }

        /// <summary>Details on the top of a beam running along Y lie along the beam, as on one along X.</summary>
        [Fact]
        public void DetailsOnATurnedBeamRunAlongIt()
        {
            var doc = new Document();
            var beam = Beam(doc, alongY: true);
            var rule = new PointBased();
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = Detail(doc).Id;
            rule.XAxis.Location = Location.Top;
            // Middle is set without a count here, and the Single assertion below expects exactly
            // one detail.
            rule.XAxis.LayoutDirection = LayoutDirection.Middle;

            var detail = (FamilyInstance)Assert.Single(SmartDetailsInsertion.InsertDetails(new[] { beam }, rule)).Detail;

            // The hand may point either way along the beam, so both +Y and -Y are accepted; the
            // message shows the actual vector on failure.
            Assert.True(detail.HandOrientation.IsAlmostEqualTo(XYZ.BasisY) || detail.HandOrientation.IsAlmostEqualTo(-XYZ.BasisY), detail.HandOrientation.ToString());
        }

        /// <summary>A wall joined to another at its end (L) or in its middle (T): one connector in the middle
        /// height of the joint, where the other wall meets it.</summary>
        [Theory]
        [InlineData(10, ConnectionDirection.LConnection, 9.875, 0.25)]
        [InlineData(5, ConnectionDirection.TConnection, 5, -0.25)]
        public void ConnectorPlacedAtWallConnection(double otherWallX, ConnectionDirection connection, double x, double y)
        {
            var doc = new Document();
            var wall = Wall(doc, XYZ.Zero, new XYZ(10, 0, 0));
            // The second wall starts at the given X and runs +Y. At x = 10 it meets the host's
            // end, forming an L; at x = 5 it meets the host's middle, forming a T.
            Wall(doc, new XYZ(otherWallX, 0, 0), new XYZ(otherWallX, 8, 0));
            var rule = new PointSideFaces();
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = Detail(doc).Id;
            rule.ConnTypeSettings.ConnectionType = ConnectionType.WallJoins;
            rule.ConnTypeSettings.ConnectionDirection = connection;
            rule.ConnTypeSettings.CategoryId = new ElementId(BuiltInCategory.OST_Walls);
            rule.ConnTypeSettings.MaximalSearchingDistance = 1;
            rule.XAxis.LayoutDirection = LayoutDirection.Middle;
            rule.XAxis.FixedNumberInteger = 1;
            // Middle on the Y axis puts the connector at half the wall's 8 height, which is the z
            // = 4 in the expected point.
            rule.YAxis.YLayoutDirection = LayoutDirection.Middle;

            var inserted = SmartDetailsInsertion.InsertDetails(new[] { wall }, rule);

            var point = ((LocationPoint)Assert.Single(inserted).Detail.Location).Point;
            // The expected Y switches face between the cases: +0.25 for the L, -0.25 for the T.
            Assert.True(point.IsAlmostEqualTo(new XYZ(x, y, 4)), point.ToString());
        }

        /// <summary>A detail whose rule asks to flip its facing is placed flipped.</summary>
        [Fact]
        public void InsertedDetailFlippedByRule()
        {
            var doc = new Document();
            var wall = Wall(doc, XYZ.Zero, new XYZ(10, 0, 0));
            var rule = new PointSideFaces();
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = Detail(doc).Id;
            // FlipFacing is the only setting that differs from a plain middle placement, so
            // FacingFlipped is checked on its own.
            rule.DetailSettings.FlipFacing = true;
            rule.XAxis.LayoutDirection = LayoutDirection.Middle;
            rule.XAxis.FixedNumberInteger = 1;

            var detail = (FamilyInstance)Assert.Single(SmartDetailsInsertion.InsertDetails(new[] { wall }, rule)).Detail;

            Assert.True(detail.FacingFlipped);
        }

        /// <summary>A split rule on a pipe 10 long, every 3 from 2: cut at 2, 5 and 8, a union of the rule's type in each cut.</summary>
        [Fact]
        public void PipeSplitWithUnionFittingsBetweenPoints()
        {
            var doc = new Document();
            var union = new FamilySymbol(new Family(doc, "Union", BuiltInCategory.OST_PipeFitting), "Standard");
            var pipeType = new PipeType(doc);
            // Registers the union type as the pipe type's union routing preference, the same type
            // the rule names as its detail.
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Unions, new RoutingPreferenceRule(union.Id, ""));
            var pipe = Pipe.Create(doc, ElementId.InvalidElementId, pipeType.Id, ElementId.InvalidElementId, XYZ.Zero, new XYZ(10, 0, 0));
            pipe.Diameter = 0.2;
            var rule = new PointSideFaces { IsSplitRule = true };
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = union.Id;
            rule.XAxis.LayoutDirection = LayoutDirection.Start;
            rule.XAxis.LayoutRule = LayoutRule.FixedSpacing;
            rule.XAxis.FixedMaximalDistance = 3;
            // Start offset 2 with spacing 3 on a 10 long pipe gives cuts at 2, 5 and 8; 11 is past
            // the end.
            rule.XAxis.StartOffset = 2;
            rule.YAxis.YLayoutDirection = LayoutDirection.Middle;

            var inserted = SmartDetailsInsertion.InsertDetails(new[] { pipe }, rule);

            Assert.Equal(new[] { 2.0, 5, 8 }, inserted.Select(i => System.Math.Round(((LocationPoint)i.Detail.Location).Point.X, 6)).OrderBy(x => x));
            Assert.All(inserted, i => Assert.Equal(union.Id, i.Detail.GetTypeId()));
            // The three cuts split the one pipe into 4 pipes, and each gap holds a union of the
            // rule's type.
            Assert.Equal(4, new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Count());
        }

        /// <summary>Three points on a 10 long wall, laid out by the rule: at its ends and in its middle.</summary>
        [Fact]
        public void PointsOnLineLaidOutByTheRule()
        {
            var host = ElementHost.GetObjectHost(Wall(new Document(), XYZ.Zero, new XYZ(10, 0, 0)));
            var locations = new List<string>();

            // Three points with StartEnd layout include both ends and space the rest evenly: 0, 5
            // and 10 on the 10 long line.
            var points = Points.GetPointsOnLine(host, new PointSideFaces(), true, 3, 0, 0, 0, LayoutDirection.StartEnd, null, ref locations);

            Assert.Equal(new[] { 0.0, 5, 10 }, points.Select(p => System.Math.Round(p.X, 6)).OrderBy(x => x));
        }

        /// <summary>No candidates left for a side of a 10 long wall: the side validator keeps none.</summary>
        [Fact]
        public void SideValidatorKeepsNoneOfNoCandidates()
        {
            var host = ElementHost.GetObjectHost(Wall(new Document(), XYZ.Zero, new XYZ(10, 0, 0)));

            // The candidate list is empty, so the validator has nothing to keep regardless of the
            // host's facing orientation.
            var valid = new OnSideValidator().GetValidInsertions(host, new PointSideFaces(), host.GetFacingOrientation(), new List<InsertInfo>());

            Assert.Empty(valid);
        }

        /// <summary>Elements of the searched category whose boxes come within the search distance of the host:
        /// the crossing wall, not the far wall nor the beam over the host.</summary>
        [Fact]
        public void SearchFindsElementsMeetingTheHost()
        {
            var doc = new Document();
            var wall = Wall(doc, XYZ.Zero, new XYZ(10, 0, 0));
            // The crossing wall runs through x = 5 from y -3 to 3 and so crosses the host. The
            // wall at y = 20 lies far outside the 0.5 search distance.
            var crossing = Wall(doc, new XYZ(5, -3, 0), new XYZ(5, 3, 0));
            Wall(doc, new XYZ(0, 20, 0), new XYZ(10, 20, 0));
            // The beam lies inside the host wall's box (along X at height 3) but is excluded
            // because the search is limited to the walls category.
            Beam(doc);
            var host = ElementHost.GetObjectHost(wall);
            var settings = new PointSideFaces().ConnTypeSettings;
            settings.CategoryId = new ElementId(BuiltInCategory.OST_Walls);
            settings.MaximalSearchingDistance = 0.5;

            // The selector returns each found element unchanged, ignoring the second argument.
            var found = new ElementSearcherWithLinkedDocs(host, doc, settings).GetIntersectingElements((e, t) => e).ToList();

            Assert.Equal(new[] { crossing.Id }, found.Select(e => e.Id));
        }
    }
}
