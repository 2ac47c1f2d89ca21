/*
 * Tests resetting a framed wall to its default framing. After the wall is framed, its
 * configuration is edited in the repository and ChangeWallFramingToDefault reframes it. The studs
 * and the frame's recorded spacing then follow the edited value. Which configuration the reset
 * uses depends on the layer link. With a Variable link it uses the configuration the frame was
 * made with, recorded as InitialConfigurationName. With a Fixed link it uses the configuration
 * linked on the wall type's layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FrameResetTests
    {
        [Fact]
        public void ResettingAFrameToItsDefaultConfigurationReframesItWithTheConfigurationsSpacing()
        {
            using (var model = new FramedWallModel("Reset wall", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                // The first framing uses the configuration "Reset wall", with the model's own
                // spacing.
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // The configuration the wall's layer is linked to now asks for 2 ft stud spacing.
                var repository = WallPlusConfigRepository.GetConfigurationsRepository();
                var config = repository.GetConfiguration("Reset wall");
                config.DefaultVerticalStudsInfo.SPLM = 2;
                // The changed spacing is persisted, so the reset reads 2 ft from the repository.
                repository.Persist(config, null, config.ConfigurationName);

                // The callback collects hosts whose structure changed. Only the spacing changes
                // here, so it stays empty.
                var structureChanged = new List<FramingHost>();
                var result = FrameDefaultUtilities.ChangeWallFramingToDefault(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(model.Wall)) }, uiDoc, structureChanged.Add);

                Assert.Equal(Result.Succeeded, result);
                Assert.Empty(structureChanged);
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                // Vertical studs have start and end at the same X. Their X positions are sorted.
                var studs = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud)
                    .Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).Select(f => axis(f).GetEndPoint(0).X).OrderBy(v => v).ToList();
                // The first and last studs are dropped, leaving the inner ones at the new 2 ft
                // steps: 2, 4, 6 and 8.
                var inner = studs.Skip(1).Take(studs.Count - 2).ToList();
                Assert.Equal(new[] { 2.0, 4.0, 6.0, 8.0 }, inner.Select(v => Math.Round(v, 6)));
                // The frame info also records the new spacing of 2.
                Assert.Equal(2, Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall))).CommonWallFrameInfo.SPLM);
            }
        }

        [Fact]
        public void AVariableLinkResetsToTheConfigurationTheFrameWasMadeWithAFixedLinkToTheLayersConfiguration()
        {
            using (var model = new FramedWallModel("Made with", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // The frame's configuration now asks for 2.5 ft, and the layer is linked to another one asking for 2 ft.
                var repository = WallPlusConfigRepository.GetConfigurationsRepository();
                // The configuration the frame was made with now asks for 2.5 ft.
                var madeWith = repository.GetConfiguration("Made with");
                madeWith.DefaultVerticalStudsInfo.SPLM = 2.5;
                repository.Persist(madeWith, null, madeWith.ConfigurationName);
                // A copy renamed "Linked" with a new GUID, so it is stored as a separate
                // configuration asking for 2 ft.
                var linked = repository.GetConfiguration("Made with");
                linked.ConfigurationName = "Linked";
                linked.GUID = Guid.NewGuid().ToString();
                linked.DefaultVerticalStudsInfo.SPLM = 2;
                repository.Persist(linked, null, linked.ConfigurationName);

                // The frame records the configuration it was made with, which a Variable link
                // falls back to.
                Assert.Equal("Made with", Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall))).CommonWallFrameInfo.InitialConfigurationName);
                foreach (var link in new[] { FramingConfigurationLinkWithLayer.Variable, FramingConfigurationLinkWithLayer.Fixed })
                {
                    // Each pass points the wall type's single layer at "Linked" with the link kind
                    // under test, and persists it on the type before resetting.
                    var info = new HostObjectAttrbutesAndLayerInfo(model.Wall.WallType);
                    var layer = info.LayerInfo.Single();
                    layer.FramingLayerType = FrameLayerType.Frame;
                    layer.CreateWall = true;
                    layer.ConfigurationGUID = linked.GUID;
                    layer.ConfigurationName = linked.ConfigurationName;
                    layer.ConfigurationLinkWithLayer = link;
                    info.PersistOn(model.Wall.WallType);

                    // Resets the frame again in each pass; hosts with a changed structure are
                    // ignored here.
                    Assert.Equal(Result.Succeeded, FrameDefaultUtilities.ChangeWallFramingToDefault(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(model.Wall)) }, uiDoc, _ => { }));
                    var spacing = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall))).CommonWallFrameInfo.SPLM;
                    // A Variable link gives 2.5 from "Made with"; a Fixed link gives 2 from
                    // "Linked".
                    Assert.Equal(link == FramingConfigurationLinkWithLayer.Variable ? 2.5 : 2, spacing);
                }
            }
        }
    }
}
