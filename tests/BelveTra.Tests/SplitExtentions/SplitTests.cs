/*
 * Exercises the split pipeline on geometry built in memory: a sloped extruded roof, a floor with a
 * shaft and a straight wall with parts. Hosts are wrapped in a DocumentContainer and modelled by
 * HostSplitM. They are then split by the settings RoofSplitSettingFactory provides, and the
 * panels, layout profiles and applied settings are read back from HostInfoPersistance or from the
 * schema stored on the document. The lower-level pieces are checked directly with worked lengths:
 * the spacing splitters, the short-segment fixer, the insert-aware segment providers, the part
 * divider and the split-point helpers.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.SplitExtentions.Persistance.Providers;
using BelveTra.SplitExtentions.Persistance.Providers.RoofHost;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.SplitExtentions.SplitBusinessLogic;
using BelveTra.SplitExtentions.Utilities;
using Xunit;

namespace BelveTra.Tests.SplitExtentions
{
    public class SplitTests
    {
        /// <summary>
        /// Each point joins the next, and the modulo links the last point back to the first, so
        /// four points give a closed loop of four edges.
        /// </summary>
        private static List<Curve> Loop(params XYZ[] p) => p.Select((a, i) => (Curve)Line.CreateBound(a, p[(i + 1) % p.Length])).ToList();

        /// <summary>
        /// Each list becomes one CurveLoop. The first is the outer boundary and any later ones are
        /// holes, which is how the floor test cuts its shaft. The profile is then swept length
        /// units along direction.
        /// </summary>
        private static Solid Prism(XYZ direction, double length, params List<Curve>[] loops) =>
            GeometryCreationUtilities.CreateExtrusionGeometry(loops.Select(CurveLoop.Create).ToList(), direction, length);

        /// <summary>A roof 20 long (along X) rising 2 over 6 (along Y), 0.5 thick.</summary>
        private static FootPrintRoof SlopedRoof(Document doc)
        {
            var roof = new FootPrintRoof(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Roofs) };
            // The profile lies in the YZ plane at x 0. The bottom edge runs from (0,0,3) to
            // (0,6,5), rising 2 over 6, and the top edge sits 0.5 higher. Extruding along X for 20
            // gives the roof length the spacing tests measure against.
            roof.GeometryObjects.Add(Prism(XYZ.BasisX, 20, Loop(new XYZ(0, 0, 3), new XYZ(0, 6, 5), new XYZ(0, 6, 5.5), new XYZ(0, 0, 3.5))));
            return roof;
        }

        /// <summary>
        /// The split code reaches the document through the container's active UIDocument; no
        /// selection is set here.
        /// </summary>
        private static DocumentContainer Container(Document doc) => new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });

        /// <summary>Roof defaults: segments by 8 from the end, no ridge splits, windows and system openings split 1 away.</summary>
        [Fact]
        public void RoofHostDefaultSettings()
        {
            // A new document with no hosts is enough, since only the values the factory provides
            // are asserted.
            var settings = new RoofSplitSettingFactory(Container(new Document())).Provide();

            // End spacing of 8 is what yields the widths in the spacing test below: stepping 8
            // back from 20 gives joints at 12 and 4, leaving 0 to 4 as the short first segment.
            Assert.Equal(SpacingType.End, settings.PanelSplit.StudSpacingType);
            Assert.Equal(8, settings.PanelSplit.StudSpacing);
            Assert.True(settings.MainSplit.UseFamilyForLayoutCurves);
            Assert.False(settings.MainSplit.SplitByTopRidges);
            Assert.Equal(2, settings.OffsetSplit.Offset);
            var elements = settings.MainSplit.SplitByElementsConfig;
            // Windows count as proper openings for splitting while doors do not; System inserts
            // get an offset of 1.
            Assert.True(elements.IsOpeningPropperForCategory(global::BelveTra.GeometryAnalyzer.DataClasses.InsertCategory.Window));
            Assert.False(elements.IsOpeningPropperForCategory(global::BelveTra.GeometryAnalyzer.DataClasses.InsertCategory.Door));
            Assert.Equal(1, elements.GetOpeningOffsetForCategory(global::BelveTra.GeometryAnalyzer.DataClasses.InsertCategory.System));
        }

        /// <summary>A roof picked in a link moved 100 along X is modelled with the link's placement (its ridges go where it is seen).</summary>
        [Fact]
        public void ARoofPickedInALinkKeepsTheLinksPlacement()
        {
            var host = new Document();
            var link = new Document();
            var roof = SlopedRoof(link);
            // The link is shifted 100 along X, and the selection data carries the same transform
            // so the extracted model can place the linked roof where it is seen in the host.
            var placement = Transform.CreateTranslation(new XYZ(100, 0, 0));
            new RevitLinkInstance(host, link, placement);
            var picked = new HostSplitMSelectionData { Host = roof, Transform = placement, SelectedFace = HostObjectUtilities.GetPlanarFaces(roof, LayerType.Top).Single() };

            // With an empty list of existing host infos, the model is built from the picked face
            // alone; only its link transform is asserted.
            var model = HostSplitMUtils.ExtractOriginalHost(Container(host), picked, LayerType.Top, new List<HostInfo>(), HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema(), null, false);

            // The transform is a pure translation, so comparing its origin is enough to show the
            // placement was kept.
            Assert.True(model.HostModel.TLinked.Origin.IsAlmostEqualTo(new XYZ(100, 0, 0)));
        }

        /// <summary>A roof's top face split into segments: 20 long by 8 from the end gives 4, 8, 8.</summary>
        [Fact]
        public void RoofFaceSplitIntoPanelsBySpacing()
        {
            var doc = new Document();
            var roof = SlopedRoof(doc);
            var docH = Container(doc);
            var settings = new RoofSplitSettingFactory(docH).Provide();

            // Create takes the roof with no link transform; the result is checked for null before
            // SplitSides is called on it.
            var model = HostSplitM.Create(docH, roof, null, HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema(), null);
            Assert.NotNull(model);
            // Panels splits the single top side by the PanelSplit settings, storing the pieces
            // under one main panel.
            model.SplitSides(settings, SplitType.Panels);

            var side = Assert.Single(model.HostInfoPersistance.HostSides);
            var main = Assert.Single(side.MainPanels);
            // Each panel's width is the X extent of its layout profile endpoints, rounded to 6
            // places to absorb floating error. The widths are sorted so the order the panels are
            // stored in does not matter: extents 0–4, 4–12 and 12–20 give 4, 8, 8.
            var widths = main.SidePanels.Select(p => p.LayoutProfileCurves.SelectMany(c => new[] { c.GetEndPoint(0).X, c.GetEndPoint(1).X }).ToList())
                .Select(xs => System.Math.Round(xs.Max() - xs.Min(), 6)).OrderBy(w => w).ToList();
            Assert.Equal(new List<double> { 4, 8, 8 }, widths);
        }

        /// <summary>The same roof split across its slope by 2.5 from the end: the edge distances are stored measured square to the split (1 and 2.5).</summary>
        [Fact]
        public void RoofFaceSplitAcrossSlopeStoresSquareEdgeDistances()
        {
            var doc = new Document();
            var roof = SlopedRoof(doc);
            var docH = Container(doc);
            var settings = new RoofSplitSettingFactory(docH).Provide();
            // Horizontal orientation cuts across the slope instead of along the roof length.
            settings.PanelSplit.SplitOrientation = SplitDirection.Horizontal;
            // StudSpacing and Spacing are both set, so whichever the splitter reads, the step is
            // 2.5.
            settings.PanelSplit.StudSpacing = settings.PanelSplit.Spacing = 2.5;

            var model = HostSplitM.Create(docH, roof, null, HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema(), null);
            model.SplitSides(settings, SplitType.Panels);

            // The expected distances are read from the settings stored on the main panel after the
            // split, not from the settings object passed in.
            var applied = Assert.Single(Assert.Single(model.HostInfoPersistance.HostSides).MainPanels).AppliedSettings.PanelSplit;
            Assert.Equal(1, applied.DGL1, 6);
            Assert.Equal(2.5, applied.DGR1, 6);
        }

        /// <summary>Segments one spacing (8) long: from the middle the curve stays whole, from the start with a first step of 3 it gives 3 and 5; two middle segments 10 and 2 with a minimum of 5 become 7 and 5.</summary>
        [Fact]
        public void SegmentsOfOneSpacingAndShortLastSegment()
        {
            // The curve is exactly one spacing long. From the middle it stays a single piece; from
            // the start, a first step of 3 cuts it at 3, and the remaining 5 is shorter than 8 so
            // it is left whole.
            var line = Line.CreateBound(XYZ.Zero, new XYZ(8, 0, 0));
            Assert.Single(SplitUtilities.GetSplitedCurveBySpacingFromMiddle(line, 8));
            Assert.Equal(new List<double> { 3, 5 }, SplitUtilities.GetSplitedCurveBySpacingFromStart(line, 8, 3).Select(c => System.Math.Round(c.Length, 6)).ToList());

            var curves = new List<Curve> { Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), Line.CreateBound(new XYZ(10, 0, 0), new XYZ(12, 0, 0)) };
            // Provide changes the list in place. The 2 long segment is below the minimum of 5, so
            // the pair's total of 12 is redistributed as 7 and 5, and the overall length is
            // unchanged.
            new SplitSegmentsByMinimalLengthFixer(SpacingType.InMiddle, 5, 0).Provide(curves);
            Assert.Equal(new List<double> { 7, 5 }, curves.Select(c => System.Math.Round(c.Length, 6)).ToList());
        }

        /// <summary>Spacing 4 from the start over 20 and a window from 5 to 9 kept 1 clear: its widened start (4) lies on a joint, so the segment from 4 runs to its widened end (10) and the rest is spaced on from there.</summary>
        [Fact]
        public void InsertWhoseWidenedStartLiesOnAJointFillsTheSegmentAfterIt()
        {
            var profile = Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0));
            // Both profile fields get the same line, so the provider sees a host spanning 0 to 20.
            var info = new ElementInfo { ProfileCurve = profile, ProfileCurveByLocationLineParam = profile, Spacing = 4 };
            // Without the insert, spacing 4 from 0 would put joints at 4, 8, 12 and 16, and the
            // one at 8 would fall inside the window. With the window widened to 4–10, the segment
            // from 4 is stretched to 10, and spacing resumes at 14 and 18.
            info.Inserts.Add(new HostInsert("w", null, global::BelveTra.GeometryAnalyzer.DataClasses.InsertCategory.Window, 1) { LocationCurveOnHostLC = Line.CreateBound(new XYZ(5, 0, 0), new XYZ(9, 0, 0)) });
            // Args is a local function, so each provider gets freshly split segments rather than
            // sharing one list.
            InsertsFitInFullSegmentProviderArgs Args() => new InsertsFitInFullSegmentProviderArgs(SplitUtilities.SplitBySpacing(profile, 4, 0), SpacingType.Start, info);

            var starts = new List<double> { 0, 4, 10, 14, 18 };
            Assert.Equal(starts, new InsertsFitInFullSegmentProvider(null).Provide(Args()).Select(c => System.Math.Round(c.GetEndPoint(0).X, 6)).ToList());
            // The spacing-aware provider must give the same segment starts as the plain one on
            // this layout.
            Assert.Equal(starts, new InsertsFitInFullSpacingSegmentProvider(null, null).Provide(Args()).Select(c => System.Math.Round(c.GetEndPoint(0).X, 6)).ToList());
        }
    
        /// <summary>A floor with a shaft: the top face gets the opening, its profile the hole as an inner loop.</summary>
        [Fact]
        public void FloorWithOpeningHostSplitModel()
        {
            var doc = new Document();
            var floor = new Floor(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Floors) };
            // The hole spans x 4–6 and y 2–4 on the bottom plane z -1, inside the 10 by 6 outer
            // loop. Extruding up 1 makes a shaft through the floor, whose top is at z 0.
            var hole = Loop(new XYZ(4, 2, -1), new XYZ(4, 4, -1), new XYZ(6, 4, -1), new XYZ(6, 2, -1));
            floor.GeometryObjects.Add(Prism(XYZ.BasisZ, 1, Loop(new XYZ(0, 0, -1), new XYZ(10, 0, -1), new XYZ(10, 6, -1), new XYZ(0, 6, -1)), hole));
            var opening = new Opening(doc, floor) { Category = Category.GetCategory(doc, BuiltInCategory.OST_FloorOpening) };
            // The opening's boundary is the hole lifted by 1 to z 0, the level of the floor's top
            // face.
            hole.ForEach(c => opening.BoundaryCurves.Append(c.CreateTransformed(Transform.CreateTranslation(XYZ.BasisZ))));

            var model = HostSplitM.Create(Container(doc), floor, null, HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema(), null);

            // Only one top face exists. Its single opening must be the very Opening instance
            // created above, and the face profile carries the hole as its only inner loop.
            var top = Assert.Single(model.HostModel.TopFaces);
            var found = Assert.Single(top.Openings);
            Assert.Same(opening, found.Opening);
            Assert.Single(top.HostFaceProfileByVectors.InnerLoops);
        }

        /// <summary>The split of a roof saved on the model (one record per host) and read back with its panels and settings.</summary>
        [Fact]
        public void SplitDataSavedAndReadBack()
        {
            var doc = new Document();
            var roof = SlopedRoof(doc);
            var docH = Container(doc);
            var schema = HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema();
            var model = HostSplitM.Create(docH, roof, null, schema, null);
            model.SplitSides(new RoofSplitSettingFactory(docH).Provide(), SplitType.Panels);

            // SaveInfo is called twice with the same roof UniqueId and layer, and only one record
            // is expected back, so a second save for a host replaces its record rather than adding
            // one.
            model.HostInfoPersistance.SaveInfo(doc, roof.UniqueId, LayerType.Top);
            model.HostInfoPersistance.SaveInfo(doc, roof.UniqueId, LayerType.Top);

            var read = Assert.Single(schema.GetAll(doc));
            Assert.Equal(roof.UniqueId, read.HostGuid);
            var main = Assert.Single(Assert.Single(read.HostSides).MainPanels);
            // Three side panels are expected, matching the 4, 8, 8 split of the default settings.
            Assert.Equal(3, main.SidePanels.Count);
            Assert.Equal(SpacingType.End, main.AppliedSettings.PanelSplit.StudSpacingType);
            // The side's Guid must survive the save and read, not be regenerated.
            Assert.Equal(model.HostInfoPersistance.HostSides[0].Guid, read.HostSides[0].Guid);
        }
    
        /// <summary>A wall's part divided by all grids: one split line where each grid crosses the wall, none for a grid beside it.</summary>
        [Fact]
        public void PartSplitPointsByGrids()
        {
            var doc = new Document();
            var type = new WallType(doc) { Name = "W", Width = 0.5 };
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), type.Id, Level.Create(doc, 0).Id, 10, 0, false, false);
            // The wall runs 0 to 20 along X, 0.5 thick about its centre line; the extruded solid
            // is the geometry its part is made from.
            wall.GeometryObjects.Add(Prism(XYZ.BasisZ, 10, Loop(new XYZ(0, -0.25, 0), new XYZ(20, -0.25, 0), new XYZ(20, 0.25, 0), new XYZ(0, 0.25, 0))));
            PartUtils.CreateParts(doc, new List<ElementId> { wall.Id });
            var part = doc.Elements.OfType<Part>().Single();
            // Grids at 12 and 5 cross the wall, while the one at 30 lies beyond its end. They are
            // created in the order 12, 5, 30, yet the lines are expected in the order 5, 12.
            foreach (var x in new[] { 12.0, 5.0, 30.0 })
                new Grid(doc, Line.CreateBound(new XYZ(x, -5, 0), new XYZ(x, 5, 0)));
            var uidoc = new UIDocument(doc);
            uidoc.Selection.SetElementIds(new List<ElementId> { part.Id });
            // Counting the existing model curves lets Skip take only the curves the divide adds.
            var before = doc.Elements.OfType<ModelCurve>().Count();

            // Divide works on the part currently selected in uidoc, set just above.
            new DivideProvider(uidoc).Divide(uidoc, null, true);

            // Only curves whose two endpoints share an X are kept, that is the split lines running
            // across the wall; other added curves are ignored.
            var vertical = doc.Elements.OfType<ModelCurve>().Skip(before).Select(m => m.GeometryCurve)
                .Where(c => System.Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9).Select(c => c.GetEndPoint(0).X).ToList();
            Assert.Equal(new List<double> { 5, 12 }, vertical.Select(x => System.Math.Round(x, 6)).ToList());
        }
    
        /// <summary>A wall's part divided from the start by the settings passed in (spacing 5), not the saved ones: a line at each piece's start, 0, 5, 10, 15.</summary>
        [Fact]
        public void PartSplitPointsByPassedSettings()
        {
            var doc = new Document();
            var wall = PlainWall(doc);
            PartUtils.CreateParts(doc, new List<ElementId> { wall.Id });
            var uidoc = new UIDocument(doc);
            uidoc.Selection.SetElementIds(new List<ElementId> { doc.Elements.OfType<Part>().Single().Id });
            var before = doc.Elements.OfType<ModelCurve>().Count();

            // Both StudSpacing and MaxStudSpacing are 5, so stepping from the start over 20 gives
            // pieces starting at 0, 5, 10 and 15, with no line at the far end.
            new DivideProvider(uidoc).Divide(uidoc, SpacingType.Start, null, new SplitSettings { StudSpacing = 5, MaxStudSpacing = 5 });

            var vertical = doc.Elements.OfType<ModelCurve>().Skip(before).Select(m => m.GeometryCurve)
                .Where(c => System.Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9).Select(c => System.Math.Round(c.GetEndPoint(0).X, 6)).ToList();
            Assert.Equal(new List<double> { 0, 5, 10, 15 }, vertical);
        }

        /// <summary>A wall's info without a part spans the wall (0 to 20), and split points at one place count once.</summary>
        [Fact]
        public void HostInfoWithoutPartAndDistinctSplitPoints()
        {
            var doc = new Document();
            var info = new ElementSplitPointsProvider(doc).GetElementInfo(PlainWall(doc), SpacingType.Start);

            // The endpoints are sorted before comparing, so the direction the info runs in does
            // not matter.
            Assert.Equal(new List<double> { 0, 20 }, new[] { info.FirstPoint.X, info.LastPoint.X }.Select(x => System.Math.Round(x, 6)).OrderBy(x => x).ToList());
            var points = new[] { new LayoutSplitPoint { P = new XYZ(5, 0, 0) }, new LayoutSplitPoint { P = new XYZ(5, 0, 0) } };
            // The comparer treats split points at the same position as equal, so Distinct keeps
            // just one.
            Assert.Single(points.Distinct(new LayoutSplitPointEqyalityComparer()));
        }

        /// <summary>
        /// This builds the same 20 long wall as the grid test but creates no parts; callers create
        /// them when needed.
        /// </summary>
        private static Wall PlainWall(Document doc)
        {
            var type = new WallType(doc) { Name = "W", Width = 0.5 };
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), type.Id, Level.Create(doc, 0).Id, 10, 0, false, false);
            wall.GeometryObjects.Add(Prism(XYZ.BasisZ, 10, Loop(new XYZ(0, -0.25, 0), new XYZ(20, -0.25, 0), new XYZ(20, 0.25, 0), new XYZ(0, 0.25, 0))));
            return wall;
        }
    
        /// <summary>The roof-to-panels tool on a picked top face: a footprint roof whose top lies on the face (slope 1/3 from the eave), recorded on the host.</summary>
        [Fact]
        public void RoofToPanelsToolMakesPanelRoofOnPickedFace()
        {
            var doc = new Document();
            var roof = SlopedRoof(doc);
            // The roof gets a level and a type before the tool runs, since the tool creates a new
            // footprint roof for the panel.
            roof.LevelId = Level.Create(doc, 0).Id;
            roof.TypeId = new RoofType(doc) { Name = "R" }.Id;
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            // The tool takes its face from the selection queue, so the top face reference must be
            // enqueued before Split is called.
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(HostObjectUtils.GetTopFaces(roof)[0]);

            Assert.Equal(Result.Succeeded, RoofToPanelsSplit.Split(new DocumentContainer(uiApp), LayerType.Top));

            var panel = doc.Elements.OfType<FootPrintRoof>().Single(r => r != roof);
            // The panel's steepest profile slope must equal the host's rise over run, 2 / 6 = 1/3,
            // to 9 places.
            Assert.Equal(1.0 / 3, panel.GetProfiles().ToList().Max(m => panel.get_SlopeAngle(m)), 9);
            var top = HostObjectUtilities.GetPlanarFaces(panel, LayerType.Top).Single();
            Assert.True(HostObjectUtilities.GetPlanarFaces(roof, LayerType.Top).Single().IsFacesEqual(top));
            var side = Assert.Single(Assert.Single(HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema().GetAll(doc)).HostSides);
            // The stored side holds one main panel with one side panel whose CreatedElementGUID
            // names the new roof.
            Assert.Equal(panel.UniqueId, Assert.Single(Assert.Single(side.MainPanels).SidePanels).CreatedElementGUID);
        }
    }
}
