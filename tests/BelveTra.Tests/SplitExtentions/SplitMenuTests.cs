using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Commands;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.SplitExtentions.Persistance.Providers.RoofHost;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.SplitExtentions
{
    /// <summary>
    /// The split tools as the split menu holds them (013's cSplitTools shows it), run on a roof 20
    /// long (along X) rising 2 over 6 (along Y), 0.5 thick.
    /// </summary>
    [Collection("Modal dialogs")]
    public class SplitMenuTests
    {
        private readonly Document _doc = new Document();
        private readonly UIDocument _uiDoc;
        private readonly FootPrintRoof _roof;

        public SplitMenuTests()
        {
            _uiDoc = new UIDocument(_doc);
            _roof = new FootPrintRoof(_doc) { Category = Category.GetCategory(_doc, BuiltInCategory.OST_Roofs) };
            var profile = new[] { new XYZ(0, 0, 3), new XYZ(0, 6, 5), new XYZ(0, 6, 5.5), new XYZ(0, 0, 3.5) };
            var loop = CurveLoop.Create(profile.Select((p, i) => (Curve)Line.CreateBound(p, profile[(i + 1) % 4])).ToList());
            _roof.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisX, 20));
            _roof.LevelId = Level.Create(_doc, 0).Id;
            _roof.TypeId = new RoofType(_doc) { Name = "R" }.Id;
        }

        private void Run(string tool, params Element[] picks)
        {
            foreach (var e in picks)
                _uiDoc.Selection.Picks.Enqueue(e is HostObject host ? HostObjectUtils.GetTopFaces(host)[0] : new Reference(e));
            SplitTools.CreateMenu().Commands.Single(c => c.Name == tool).CommandActionCallback(_uiDoc);
        }

        /// <summary>The layout lines in the model across the roof (along Y) at x, with the panels they bound.</summary>
        private List<LayoutCurve> LinesAt(double x) => _doc.Elements.OfType<ModelCurve>()
            .Where(m => new[] { 0, 1 }.All(i => System.Math.Abs(m.GeometryCurve.GetEndPoint(i).X - x) < 1e-9))
            .Select(m => (Line: m, Data: LayoutCurve.GetLayoutCurveInfoFromElement(m, LayoutCurvePersistanceSchema.CreatePanelingLayoutCurveDataSchema())))
            .Where(c => c.Data != null).Select(c => { c.Data.ModelCurve = c.Line; return c.Data; }).ToList();

        private List<SidePanel> Panels() => Assert.Single(Assert.Single(HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema().GetAll(_doc)).HostSides).SidePanels;

        [Fact]
        public void SplitToolsCommandLoadsFromTheManifestAndIsRefusedByTheLicenceCheck()
        {
            int elements = _doc.Elements.Count();

            var run = HostManifest.RunCommands("BelveTra.Revit.FramingExtensions4D.addin", new UIApplication { ActiveUIDocument = _uiDoc })
                .Single(r => r.Command == "cSplitTools");

            Assert.Equal(Result.Failed, run.Result);
            Assert.False(string.IsNullOrEmpty(run.Shown));
            Assert.Equal(elements, _doc.Elements.Count());
        }

        /// <summary>The menu's top layer item on a picked top face: a panel roof whose top lies on the face, recorded on the roof.</summary>
        [Fact]
        public void RoofToPanelsItemMakesPanelRoofOnPickedTopFace()
        {
            Run("cRoofToPanelsTop", _roof);

            var panel = _doc.Elements.OfType<FootPrintRoof>().Single(r => r != _roof);
            Assert.True(HostObjectUtilities.GetPlanarFaces(_roof, LayerType.Top).Single().IsFacesEqual(HostObjectUtilities.GetPlanarFaces(panel, LayerType.Top).Single()));
            Assert.Equal(panel.UniqueId, Assert.Single(Panels()).CreatedElementGUID);
        }

        /// <summary>
        /// The roof split into its region; the region's panel split by the panel spacing (8 from the
        /// end: 4, 8, 8) through the panel split item, then joined back into one through the join item.
        /// </summary>
        [Fact]
        public void PanelSplitAndJoinedBackThroughTheirItems()
        {
            _uiDoc.Selection.SetElementIds(new List<ElementId> { _roof.Id });
            Run("cSplitRoof");
            _uiDoc.Selection.SetElementIds(new List<ElementId>());
            var region = Assert.Single(Panels());

            Run("cSplitPanelToPanels", (Element)LinesAt(0).Single().ModelCurve, LinesAt(20).Single().ModelCurve);

            Assert.Equal(3, Panels().Count);
            Assert.DoesNotContain(Panels(), p => p.GUID == region.GUID);
            foreach (var x in new[] { 4.0, 12.0 })
                Assert.Equal(2, Assert.Single(LinesAt(x)).SidePanelGuids.Count);

            Run("cJoinPanels", (Element)LinesAt(12).Single().ModelCurve);
            Run("cJoinPanels", (Element)LinesAt(4).Single().ModelCurve);

            Assert.Single(Panels());
            Assert.Empty(LinesAt(4).Concat(LinesAt(12)));
            Assert.Equal(Panels()[0].GUID, Assert.Single(LinesAt(20)).SidePanelGuids.Single());
        }

        /// <summary>
        /// Settings saved as the split settings window saves them, splitting by neither ridges nor
        /// openings: the split item splits the roof straight into panels by the panel spacing.
        /// </summary>
        [Fact]
        public void SplitItemSplitsIntoPanelsBySavedSettings()
        {
            var settings = new RoofSplitSettingFactory(new DocumentContainer(new UIApplication { ActiveUIDocument = _uiDoc })).Provide().MainSplit;
            settings.SplitByBottomRidges = false;
            settings.SplitByElementsConfig.SplitByOpenings = false;
            try
            {
                settings.Save();
                _uiDoc.Selection.SetElementIds(new List<ElementId> { _roof.Id });
                Run("cSplitRoof");
            }
            finally
            {
                ApplicationData.DeleteFile(MainLayoutSplitSettings.GetFileName(settings.DisplayUnitSystem));
            }

            Assert.Equal(3, Panels().Count);
            Assert.Single(LinesAt(4));
            Assert.Single(LinesAt(12));
        }

        /// <summary>The delete item on a picked face of a split roof: its layout lines and its saved split are gone.</summary>
        [Fact]
        public void DeleteLayoutItemClearsTheSplitOfThePickedRoof()
        {
            _uiDoc.Selection.SetElementIds(new List<ElementId> { _roof.Id });
            Run("cSplitRoof");
            Assert.Single(Panels());

            Run("cDeleteRoofLayout", _roof);

            Assert.Empty(_doc.Elements.OfType<ModelCurve>());
            Assert.Empty(HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema().GetAll(_doc));
        }
    }
}
