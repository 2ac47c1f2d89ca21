/*
 * Frames a wall holding one window with an opening configuration of its own and checks where the
 * sill, the cripple and the trimmers land. The opening configuration uses the model's stud type
 * for every member and sets a 0.1 ft bottom offset and 0.05 ft side offsets. It is saved and
 * linked to the wall configuration's single window range for the wall's bearing type, and the wall
 * configuration is saved again before framing. Members are then picked out by their type being the
 * model's stud.
 */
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
    public class WindowOffsetsTests
    {
        [Fact]
        public void AWindowsSillLiesOnItsOffsets()
        {
            using (var model = new FramedWallModel("Offset window wall", 1.5))
            {
                var doc = model.Doc;
                // A 3 x 3 ft window from 3 ft up to 6 ft; the framing keeps 0.1 ft below its bottom and
                // 0.05 ft beside each of its sides. Its configuration is chosen as the window test's.
                var windowType = new FamilySymbol(new Family(doc, "M_Fixed", BuiltInCategory.OST_Windows), "3x3");
                windowType.AddParameter(new Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM, "Width", StorageType.Double, 3.0));
                windowType.AddParameter(new Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM, "Height", StorageType.Double, 3.0));
                // The window is hosted on the model wall at x = 5 with its bottom at z = 3, so it
                // spans x = 3.5 to 6.5.
                doc.Create.NewFamilyInstance(new XYZ(5, 0, 3), windowType, model.Wall, model.Level, StructuralType.NonStructural);
                var repository = WallPlusConfigRepository.GetConfigurationsRepository();
                // Single throws unless the repository holds exactly one wall configuration.
                var config = repository.Configurations.Single().Item;
                var opening = new FrameInfoOpeningConfig { ConfigurationName = "Window", OpeningType = WallOpeningType.Window };
                opening.HeaderTypeFamilyName = opening.KingTypeFamilyName = opening.TrimmerTypeFamilyName = opening.SillTypeFamilyName = model.Stud.Family.Name;
                opening.HeaderTypeName = opening.KingTypeName = opening.TrimmerTypeName = opening.SillTypeName = model.Stud.Name;
                opening.HeaderTypeUID = opening.KingStudTypeUID = opening.TrimmerStudTypeUID = opening.SillTypeUID = model.Stud.UniqueId;
                opening.OffsetInfo.BottomOffset = 0.1;
                opening.OffsetInfo.LeftOffset = opening.OffsetInfo.RightOffset = 0.05;
                // The bearing type chooses both the data the opening is saved under and which
                // range list is edited, so the two always agree.
                var bearing = model.Wall.GetBearingType();
                opening.Persist(new FrameConfigurationData { ConfigurationGUID = config.GUID, ConfigurationName = config.ConfigurationName, BearingTypeOf = bearing, OpeningType = WallOpeningType.Window });
                // Single throws if that list holds anything other than one range.
                var range = (bearing == BearingType.NonBearing ? config.WindowOpeningsRanges.NonBearingWalls : config.WindowOpeningsRanges.BearingWalls).Ranges.Single();
                range.To = 4;
                // Pointing the range at the opening's GUID and name links this window to the
                // offsets set above.
                range.ConfigurationGUID = new GuidAndName(opening.GUID, opening.ConfigurationName);
                // The edited wall configuration is saved back under its own name before framing
                // runs.
                repository.Persist(config, null, config.ConfigurationName);
                // The static document is set only around the framing call and cleared right after,
                // so it does not carry into other tests.
                GLOBAL_SETTINGS.SetStaticDocument(doc);
                new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                GLOBAL_SETTINGS.SetStaticDocument(null);

                // b is 45 mm in feet, about 0.1476, the member depth used in the expected heights.
                double b = 45 / 304.8;
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                // The sill lies below the bottom offset (body 2.9 - b ... 2.9) over the side offsets, and
                // the bottom cripple and the two bottom trimmers end on its centre line, their bodies at its underside.
                var sill = Assert.Single(members, f => Math.Abs(axis(f).GetEndPoint(0).Z - axis(f).GetEndPoint(1).Z) < 1e-9 && axis(f).GetEndPoint(0).Z > 1 && axis(f).GetEndPoint(0).Z < 4);
                // Its centre line is at 2.9 - 0.0738, about 2.826, because the window bottom at 3
                // less the 0.1 offset marks the top of its body.
                Assert.Equal(2.9 - b / 2, axis(sill).GetEndPoint(0).Z, 6);
                // The side offsets turn 3.5 and 6.5 into 3.45 and 6.55; rounding to 6 places
                // absorbs float error, and OrderBy ignores the direction of the axis.
                Assert.Equal(new[] { 3.45, 6.55 }, new[] { axis(sill).GetEndPoint(0).X, axis(sill).GetEndPoint(1).X }.Select(v => Math.Round(v, 6)).OrderBy(v => v));
                // Three members other than the sill have their upper end on the sill's centre line
                // and the top of their box at 2.9 - 0.1476, about 2.752, the sill's underside.
                Assert.Equal(3, members.Count(f => f != sill && Math.Abs(Math.Max(axis(f).GetEndPoint(0).Z, axis(f).GetEndPoint(1).Z) - (2.9 - b / 2)) < 1e-6 && Math.Abs(f.get_BoundingBox(null).Max.Z - (2.9 - b)) < 1e-6));
            }
        }
    }
}
