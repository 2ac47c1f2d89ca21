/*
 * Places sprinklers on a virtual grid inside a 10 × 10 ft room and checks the result. The
 * sprinkler type chosen in the browser should land on every grid point, all placed sprinklers
 * should share one group, and no floor should be created. The VirtualGridGroupTests helpers build
 * the grid and answer the browser; they return the grid points, the UI application and the timer
 * that answers the dialog.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The sprinkler placement on a virtual grid of four sprinkler placeholders in a 10 × 10 ft room: the
    /// sprinkler type picked in the browser is placed on the grid's points and grouped.
    /// </summary>
    [Collection("Modal dialogs")]
    public class SprinklerGridPlacementTests
    {
        [Fact]
        public void SprinklersPickedInTheBrowserArePlacedOnTheGridAndGrouped()
        {
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var corners = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0) };
            // The room is tied to the level so the placement can find it there.
            var room = new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])), 0, 9) { LevelId = level.Id };
            FamilySymbol sprinkler = VirtualGridGroupTests.WithBody(new FamilySymbol(new Family(doc, "Sprinkler", BuiltInCategory.OST_Sprinklers), "K80"));
            FamilySymbol gridSymbol = VirtualGridGroupTests.WithBody(new FamilySymbol(new Family(doc, "Virtual Grid", BuiltInCategory.OST_GenericModel), "Sprinkler"));
            // The sub-component parameter, set to the sprinkler value, gives these grid
            // placeholders the sprinkler kind.
            gridSymbol.AddParameter(new Parameter(new InternalDefinition { Name = GlobalParametersVG.VirtualGridSubComponentParameter }, StorageType.String, GlobalParametersVG.VirtualGridSubComponentParameterValueSprinkler));
            var (points, _, uiApp, timer) = VirtualGridGroupTests.GridPickedInTheBrowser(doc, level, room, gridSymbol, "K80");

            new VGFamilyInstanceInsertionManager(uiApp).InsertToVirtualGridSprinkler(doc, true, "Sprinklers");
            // The answering timer is stopped once the insertion returns.
            timer.Stop();

            var placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Symbol.Id == sprinkler.Id).ToList();
            // Points are compared as sorted X,Y strings, so placements must match the grid points
            // in plan, whatever their order or elevation.
            Assert.Equal(points.Select(p => $"{p.X},{p.Y}").OrderBy(t => t), placed.Select(d => ((LocationPoint)d.Location).Point).Select(p => $"{p.X},{p.Y}").OrderBy(t => t));
            // All placed sprinklers resolve to one and the same group.
            Assert.Single(placed.Select(RvtGroup.GetGroup).Distinct());
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Floor)).ToElements());
        }
    }
}
