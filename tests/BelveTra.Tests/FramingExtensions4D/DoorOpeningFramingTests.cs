using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class DoorOpeningFramingTests
    {
        [Fact]
        public void ADoorIsFramedWithAHeaderTrimmersKingStudsAndACripple()
        {
            using (var model = new FramedWallModel("Door wall", 1.5))
            {
                var doc = model.Doc;
                // A 3 ft wide, 7 ft high door in the middle of the 10 ft wall.
                var door = DoorInWall.Add(model, 3, 7, 5);
                // The document the engine reads plate sizes from, as the framing start sets it.
                GLOBAL_SETTINGS.SetStaticDocument(doc);
                var result = new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                GLOBAL_SETTINGS.SetStaticDocument(null);

                Assert.Equal(Result.Succeeded, result);
                double b = 45 / 304.8;
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                var vertical = members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).ToList();
                Func<FamilyInstance, double> x = f => axis(f).GetEndPoint(0).X;
                Func<FamilyInstance, double> low = f => Math.Min(axis(f).GetEndPoint(0).Z, axis(f).GetEndPoint(1).Z);
                Func<FamilyInstance, double> high = f => Math.Max(axis(f).GetEndPoint(0).Z, axis(f).GetEndPoint(1).Z);

                // The header lies on the door head, across the door's width.
                var header = Assert.Single(members.Except(vertical), f => axis(f).GetEndPoint(0).Z > 1 && axis(f).GetEndPoint(0).Z < 8 - b);
                Assert.Equal(7 + b / 2, axis(header).GetEndPoint(0).Z, 6);
                Assert.Equal(3.5, Math.Min(axis(header).GetEndPoint(0).X, axis(header).GetEndPoint(1).X), 6);
                Assert.Equal(6.5, Math.Max(axis(header).GetEndPoint(0).X, axis(header).GetEndPoint(1).X), 6);
                // A trimmer at each door side carries the header; a full-height king stud stands
                // beside it, between the plates' centre lines.
                foreach (var side in new[] { 3.5 - b / 2, 6.5 + b / 2 })
                    Assert.Single(vertical, f => Math.Abs(x(f) - side) < 1e-6 && Math.Abs(high(f) - 7) < 1e-6);
                foreach (var side in new[] { 3.5 - 1.5 * b, 6.5 + 1.5 * b })
                    Assert.Single(vertical, f => Math.Abs(x(f) - side) < 1e-6 && Math.Abs(low(f) - b / 2) < 1e-6 && Math.Abs(high(f) - (8 - b / 2)) < 1e-6);
                // No stud stands in the door; a cripple in its middle and the studs over the
                // trimmers run from the header's centre line up to the top plate's. Cut back by
                // half of each (their Bottom/Top Flange), their bodies fill the gap from the
                // header's top face to the underside of the top plate.
                Assert.DoesNotContain(vertical, f => x(f) > 3.5 && x(f) < 6.5 && low(f) < 7);
                foreach (var at in new[] { 3.5 - b / 2, 5, 6.5 + b / 2 })
                {
                    var over = Assert.Single(vertical, f => Math.Abs(x(f) - at) < 1e-6 && Math.Abs(low(f) - (7 + b / 2)) < 1e-6 && Math.Abs(high(f) - (8 - b / 2)) < 1e-6);
                    Assert.Equal(7 + b, over.get_BoundingBox(null).Min.Z, 6);
                    Assert.Equal(8 - b, over.get_BoundingBox(null).Max.Z, 6);
                }
                // The bottom plate is cut at the door: a piece on each side, none across it, each
                // ending on the trimmer's centre line (the family cuts it back by half the trimmer).
                var bottom = members.Except(vertical).Where(f => Math.Abs(axis(f).GetEndPoint(0).Z - b / 2) < 1e-6)
                    .Select(f => Tuple.Create(Math.Min(axis(f).GetEndPoint(0).X, axis(f).GetEndPoint(1).X), Math.Max(axis(f).GetEndPoint(0).X, axis(f).GetEndPoint(1).X))).OrderBy(p => p.Item1).ToList();
                Assert.Equal(2, bottom.Count);
                Assert.Equal(3.5 - b / 2, bottom[0].Item2, 6);
                Assert.Equal(6.5 + b / 2, bottom[1].Item1, 6);
                // The studs outside the door keep the spacing; the frame holds the door opening.
                Assert.Contains(vertical, f => Math.Abs(x(f) - 2) < 1e-6);
                Assert.Contains(vertical, f => Math.Abs(x(f) - 8) < 1e-6);
                var opening = Assert.Single(Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall))).FrameOpenings);
                Assert.Equal(door.UniqueId, opening.OpeningInfo.OpeningUID);
                Assert.True(opening.OpeningInfo.IsDoor);
            }
        }

        [Fact]
        public void ADoorsHeaderLiesOnItsOffsets()
        {
            using (var model = new FramedWallModel("Offset door wall", 1.5))
            {
                var doc = model.Doc;
                // The framing keeps 0.1 ft above the 7 ft door head and 0.05 ft beside each of its sides.
                DoorInWall.Add(model, 3, 7, 5, o => { o.OffsetInfo.TopOffset = 0.1; o.OffsetInfo.LeftOffset = o.OffsetInfo.RightOffset = 0.05; });
                GLOBAL_SETTINGS.SetStaticDocument(doc);
                new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                GLOBAL_SETTINGS.SetStaticDocument(null);

                double b = 45 / 304.8;
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                // The header sits on the trimmers, which stop at the top offset beside the side offsets, and carries the cripples.
                var header = Assert.Single(members, f => Math.Abs(axis(f).GetEndPoint(0).Z - axis(f).GetEndPoint(1).Z) < 1e-9 && axis(f).GetEndPoint(0).Z > 1 && axis(f).GetEndPoint(0).Z < 7.5);
                Assert.Equal(7.1 + b / 2, axis(header).GetEndPoint(0).Z, 6);
                Assert.Equal(new[] { 3.45, 6.55 }, new[] { axis(header).GetEndPoint(0).X, axis(header).GetEndPoint(1).X }.Select(v => Math.Round(v, 6)).OrderBy(v => v));
                Assert.Equal(2, members.Count(f => Math.Abs(axis(f).GetEndPoint(1).Z - 7.1) < 1e-6));
                Assert.Equal(3, members.Count(f => f != header && Math.Abs(axis(f).GetEndPoint(0).Z - (7.1 + b / 2)) < 1e-6 && Math.Abs(f.get_BoundingBox(null).Min.Z - (7.1 + b)) < 1e-6));
            }
        }
    }

    /// <summary>
    /// A door of the given size hosted in the fixture's wall at x along it, and a door opening
    /// configuration (header, trimmers, king studs and sill of the stud type) chosen for doors up
    /// to 4 ft wide in the wall's framing configuration, as the opening ranges of the
    /// configuration window do.
    /// </summary>
    internal static class DoorInWall
    {
        public static FamilyInstance Add(FramedWallModel model, double width, double height, double x, Action<FrameInfoOpeningConfig> configure = null)
        {
            var doc = model.Doc;
            var doorType = new FamilySymbol(new Family(doc, "M_Single-Flush", BuiltInCategory.OST_Doors), width + "x" + height);
            doorType.AddParameter(new Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM, "Width", StorageType.Double, width));
            doorType.AddParameter(new Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM, "Height", StorageType.Double, height));
            var door = doc.Create.NewFamilyInstance(new XYZ(x, 0, 0), doorType, model.Wall, model.Level, StructuralType.NonStructural);

            var repository = WallPlusConfigRepository.GetConfigurationsRepository();
            var config = repository.Configurations.Single().Item;
            var opening = new FrameInfoOpeningConfig { ConfigurationName = "Door", OpeningType = WallOpeningType.Door };
            opening.HeaderTypeFamilyName = opening.KingTypeFamilyName = opening.TrimmerTypeFamilyName = opening.SillTypeFamilyName = model.Stud.Family.Name;
            opening.HeaderTypeName = opening.KingTypeName = opening.TrimmerTypeName = opening.SillTypeName = model.Stud.Name;
            opening.HeaderTypeUID = opening.KingStudTypeUID = opening.TrimmerStudTypeUID = opening.SillTypeUID = model.Stud.UniqueId;
            configure?.Invoke(opening);
            var bearing = model.Wall.GetBearingType();
            opening.Persist(new FrameConfigurationData { ConfigurationGUID = config.GUID, ConfigurationName = config.ConfigurationName, BearingTypeOf = bearing, OpeningType = WallOpeningType.Door });
            var range = (bearing == BearingType.NonBearing ? config.DoorOpeningsRanges.NonBearingWalls : config.DoorOpeningsRanges.BearingWalls).Ranges.Single();
            range.To = 4;
            range.ConfigurationGUID = new GuidAndName(opening.GUID, opening.ConfigurationName);
            repository.Persist(config, null, config.ConfigurationName);
            return door;
        }
    }
}
