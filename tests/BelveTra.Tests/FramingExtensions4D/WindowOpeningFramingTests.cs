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
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class WindowOpeningFramingTests
    {
        [Fact]
        public void AWindowIsFramedWithAHeaderASillTrimmersKingStudsAndCripplesAboveAndBelow()
        {
            using (var model = new FramedWallModel("Window wall", 1.5))
            {
                var doc = model.Doc;
                var result = FrameWithAWindow(model, out var window);

                Assert.Equal(Result.Succeeded, result);
                double b = 45 / 304.8;
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                var vertical = members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).ToList();
                var horizontal = members.Except(vertical).ToList();
                Func<FamilyInstance, double> x = f => axis(f).GetEndPoint(0).X;
                Func<FamilyInstance, double> z = f => axis(f).GetEndPoint(0).Z;
                Func<FamilyInstance, double> low = f => Math.Min(axis(f).GetEndPoint(0).Z, axis(f).GetEndPoint(1).Z);
                Func<FamilyInstance, double> high = f => Math.Max(axis(f).GetEndPoint(0).Z, axis(f).GetEndPoint(1).Z);
                Func<FamilyInstance, double[]> span = f => new[] { axis(f).GetEndPoint(0).X, axis(f).GetEndPoint(1).X }.Select(v => Math.Round(v, 6)).OrderBy(v => v).ToArray();

                // The bottom plate runs on under the window (b/2, 0 ... 10); the header lies on the
                // window head and the sill under the window's bottom, each across its width: the
                // header's body 6 ... 6 + b (line 6 + b/2), the sill's 3 - b ... 3 (line 3 - b/2).
                Assert.Single(horizontal, f => Math.Abs(z(f) - b / 2) < 1e-6 && span(f).SequenceEqual(new[] { 0.0, 10.0 }));
                var header = Assert.Single(horizontal, f => Math.Abs(z(f) - (6 + b / 2)) < 1e-6);
                var sill = Assert.Single(horizontal, f => Math.Abs(z(f) - (3 - b / 2)) < 1e-6);
                Assert.Equal(new[] { 3.5, 6.5 }, span(header));
                Assert.Equal(new[] { 3.5, 6.5 }, span(sill));
                Assert.Equal(6 + b, header.get_BoundingBox(null).Max.Z, 6);
                Assert.Equal(3 - b, sill.get_BoundingBox(null).Min.Z, 6);
                // A trimmer at each window side carries the header (ends at its underside, 6); a
                // king stud stands beside it between the plates' centre lines (b/2 ... 8 - b/2).
                foreach (var side in new[] { 3.5 - b / 2, 6.5 + b / 2 })
                    Assert.Single(vertical, f => Math.Abs(x(f) - side) < 1e-6 && Math.Abs(high(f) - 6) < 1e-6);
                // The bottom plate runs under them: they stand on its centre line with its flange, so
                // their bodies start at its top face, b.
                Assert.Equal(2, vertical.Count(f => Math.Abs(high(f) - 6) < 1e-6 && Math.Abs(f.get_BoundingBox(null).Min.Z - b) < 1e-6));
                foreach (var side in new[] { 3.5 - 1.5 * b, 6.5 + 1.5 * b })
                    Assert.Single(vertical, f => Math.Abs(x(f) - side) < 1e-6 && Math.Abs(low(f) - b / 2) < 1e-6 && Math.Abs(high(f) - (8 - b / 2)) < 1e-6);
                // Over the window: a cripple in the middle and the studs over the trimmers, from the
                // header's centre line (6 + b/2) to the top plate's (8 - b/2); cut back by half of
                // each (Bottom/Top Flange b), their bodies fill 6 + b ... 8 - b.
                foreach (var at in new[] { 3.5 - b / 2, 5, 6.5 + b / 2 })
                {
                    var over = Assert.Single(vertical, f => Math.Abs(x(f) - at) < 1e-6 && low(f) > 6);
                    Assert.Equal(6 + b / 2, low(over), 6);
                    Assert.Equal(8 - b / 2, high(over), 6);
                    Assert.Equal(6 + b, over.get_BoundingBox(null).Min.Z, 6);
                    Assert.Equal(8 - b, over.get_BoundingBox(null).Max.Z, 6);
                }
                // Under the window: the bottom cripple under the middle, and a bottom trimmer on each
                // side (at FrameOpening.GetSideOffsetForBottomTrimmer*), from the bottom plate's centre
                // line (b/2) to the sill's (3 - b/2). Cut back by half of each (Bottom/Top Flange b),
                // their bodies fill b/2 + b/2 = b ... 3 - b/2 - b/2 = 3 - b, the gap between the
                // plate's top face and the sill's underside.
                var under = vertical.Where(f => high(f) < 6 - 1e-6).ToList();
                Assert.Equal(3, under.Count);
                Assert.Equal(5, x(Assert.Single(under, f => x(f) > 3.5 && x(f) < 6.5)), 6);
                foreach (var stud in under)
                {
                    Assert.Equal(b / 2, low(stud), 6);
                    Assert.Equal(3 - b / 2, high(stud), 6);
                    Assert.Equal(b, stud.get_BoundingBox(null).Min.Z, 6);
                    Assert.Equal(3 - b, stud.get_BoundingBox(null).Max.Z, 6);
                }
                // The frame holds the window opening.
                var frameOpening = Assert.Single(Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall))).FrameOpenings);
                Assert.Equal(window.UniqueId, frameOpening.OpeningInfo.OpeningUID);
                Assert.False(frameOpening.OpeningInfo.IsDoor);
            }
        }

        [Fact]
        public void StudsAlignedWithTheKingSidesAreSpacedFromTheKingStudsOuterFace()
        {
            using (var model = new FramedWallModel("Window wall", 1.5))
            {
                FrameWithAWindow(model, out _, config =>
                {
                    config.DefaultVerticalStudsInfo.Spacing = 1.5;
                    // The stand-in's members have no solid, so they count as zero volume.
                    config.DefaultWallFrame.ToolsSettings.StudsBetweenOpeningOptions.IncludeZeroVolumeElements = true;
                    config.DefaultWallFrame.ToolsSettings.StudsBetweenOpeningOptions.AlignmentType = BetweenOpeningsStudAlignmentType.AlignWithOpeningKingSides;
                });

                // The king stud at the window's low-x side stands at 3.5 - 1.5b, its outer face at
                // 3.5 - 2b; the next stud towards the wall end stands the first spacing from that face.
                double b = 45 / 304.8;
                var x = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Select(f => ((LocationCurve)f.Location).Curve)
                    .Where(c => Math.Abs(c.GetEndPoint(0).X - c.GetEndPoint(1).X) < 1e-9).Select(c => c.GetEndPoint(0).X).ToList();
                Assert.Equal(3.5 - 2 * b - 1.5, x.Where(v => v < 3.5 - 1.5 * b - 1e-6).Max(), 6);
            }
        }

        /// <summary>Frames the model's wall with a window in it; <paramref name="configure"/> sets up the framing configuration.</summary>
        private static Result FrameWithAWindow(FramedWallModel model, out FamilyInstance window, Action<FrameConfigurationInfo> configure = null)
        {
            var doc = model.Doc;
            // A 3 ft wide, 3 ft high window in the middle of the 10 ft wall, from 3 ft up to 6 ft,
            // and a window opening configuration (header, trimmers, king studs and sill of the stud
            // type) chosen for windows up to 4 ft wide, as DoorInWall does for doors.
            var windowType = new FamilySymbol(new Family(doc, "M_Fixed", BuiltInCategory.OST_Windows), "3x3");
            windowType.AddParameter(new Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM, "Width", StorageType.Double, 3.0));
            windowType.AddParameter(new Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM, "Height", StorageType.Double, 3.0));
            window = doc.Create.NewFamilyInstance(new XYZ(5, 0, 3), windowType, model.Wall, model.Level, StructuralType.NonStructural);
            var repository = WallPlusConfigRepository.GetConfigurationsRepository();
            var config = repository.Configurations.Single().Item;
            var opening = new FrameInfoOpeningConfig { ConfigurationName = "Window", OpeningType = WallOpeningType.Window };
            opening.HeaderTypeFamilyName = opening.KingTypeFamilyName = opening.TrimmerTypeFamilyName = opening.SillTypeFamilyName = model.Stud.Family.Name;
            opening.HeaderTypeName = opening.KingTypeName = opening.TrimmerTypeName = opening.SillTypeName = model.Stud.Name;
            opening.HeaderTypeUID = opening.KingStudTypeUID = opening.TrimmerStudTypeUID = opening.SillTypeUID = model.Stud.UniqueId;
            var bearing = model.Wall.GetBearingType();
            opening.Persist(new FrameConfigurationData { ConfigurationGUID = config.GUID, ConfigurationName = config.ConfigurationName, BearingTypeOf = bearing, OpeningType = WallOpeningType.Window });
            var range = (bearing == BearingType.NonBearing ? config.WindowOpeningsRanges.NonBearingWalls : config.WindowOpeningsRanges.BearingWalls).Ranges.Single();
            range.To = 4;
            range.ConfigurationGUID = new GuidAndName(opening.GUID, opening.ConfigurationName);
            configure?.Invoke(config);
            repository.Persist(config, null, config.ConfigurationName);

            // Framed as cFrameLayerFrame frames the selected wall.
            var uiDoc = new UIDocument(doc);
            uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
            GLOBAL_SETTINGS.SetStaticDocument(doc);
            var result = new MultiHostFramingService(uiDoc).FrameLayers(FrameLayerType.Frame);
            GLOBAL_SETTINGS.SetStaticDocument(null);
            return result;
        }
    }
}
