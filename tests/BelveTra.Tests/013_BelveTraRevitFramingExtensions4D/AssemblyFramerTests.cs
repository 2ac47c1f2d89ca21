using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class AssemblyFramerTests
    {
        private const string UserFolderKey = "PelreLiaRevitBidExtentionsD47.SpecialFolderForUserSpecificFiles";

        [Fact]
        public void TheWallOfASelectedAssemblyIsFramedAndItsMembersJoinTheAssembly()
        {
            var userFolder = Path.Combine(Path.GetTempPath(), "f4d-asmframe-" + Guid.NewGuid().ToString("N"));
            var settingsFolder = Directory.CreateDirectory(Path.Combine(userFolder, "settings")).FullName;
            ConfigAppDomain.SetValue(UserFolderKey, userFolder);
            new ConfigurationPathConfig { Personal = true, PersonalPath = settingsFolder }.Persist(userFolder);
            GLOBAL_STATE.WPT = WallPlusType.Wood;
            try
            {
                var doc = new Document();
                var level = Level.Create(doc, 0);
                var wallType = new WallType(doc) { Name = "Framed wall" };
                wallType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[]
                    { new CompoundStructureLayer(145 / 304.8, MaterialFunctionAssignment.Structure, Material.Create(doc, "Timber")) }));
                var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), wallType.Id, level.Id, 8, 0, false, false);
                wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
                var family = new Family(doc, "M_WF Stud", BuiltInCategory.OST_StructuralFraming)
                    { FamilyPlacementType = FamilyPlacementType.CurveDrivenStructural, StructuralMaterialType = StructuralMaterialType.Wood };
                var stud = new FamilySymbol(family, "45x145");
                stud.AddParameter(new Parameter("b", StorageType.Double, 45 / 304.8));
                stud.AddParameter(new Parameter("h", StorageType.Double, 145 / 304.8));
                stud.AddParameter(new Parameter("Usage", StorageType.String, "Stud"));
                DefaultSettingsUtilities.ResetThenInitMaterialClassTypes(doc);

                var config = new FrameConfigurationInfo("Assembly wall");
                config.DefaultVerticalStudsInfo.SPLM = 2;
                foreach (var typeInfo in new CommonTypeInfoBase[] { config.DefaultCommonFramingSettings, config.DefaultCommonFramingSettings.HorizontalPlatesTypeInfo })
                {
                    typeInfo.TypeFamilyName = family.Name;
                    typeInfo.TypeName = stud.Name;
                    typeInfo.TypeUID = stud.UniqueId;
                }
                config.DefaultCommonFramingSettings.UseForAllFramingElementsStud = true;
                config.DefaultCommonFramingSettings.UseForAllFramingElementsPlate = true;
                foreach (var plate in new PlateSettings[] { config.BottomPlateSettings, config.TopPlateSettings, config.TopCoverSettings, config.BottomPadSettings })
                    plate.Block = new CustomConnectionBase();
                config.BottomPlateSettings.Block.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
                config.TopPlateSettings.Block.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
                foreach (var end in new[] { config.DefaultWallFrame.FConnectionConfig, config.DefaultWallFrame.FStartConnectionConfig })
                {
                    end.CustomConnection = new CustomConnectionBase();
                    end.CustomConnection.Definition.Items.Add(MigrateTJoinsToCustom.CreateStandard());
                }
                WallPlusConfigRepository.GetConfigurationsRepository().Persist(config, null, config.ConfigurationName);
                var link = new HostObjectAttrbutesAndLayerInfo(wallType);
                var layer = link.LayerInfo.Single();
                layer.FramingLayerType = FrameLayerType.Frame;
                layer.CreateWall = true;
                layer.ConfigurationGUID = config.GUID;
                layer.ConfigurationName = config.ConfigurationName;
                link.PersistOn(wallType);

                var uiDoc = new UIDocument(doc);
                Assert.Equal(Result.Succeeded, new FrameAssemblyCreator(new UIApplication(doc.Application), null)
                    .CreateAssemblyMock(new List<WallAndFrames> { new WallAndFrames(wall) }));
                var assembly = doc.Elements.OfType<AssemblyInstance>().Single();
                uiDoc.Selection.SetElementIds(new List<ElementId> { assembly.Id });
                var tr = new Transaction(doc, "Frame assemblies");
                tr.Start();

                Assert.Equal(Result.Succeeded, new AssemblyFramer(uiDoc, tr).FrameAssemlies());

                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == stud).ToList();
                Assert.NotEmpty(members);
                var inAssembly = doc.Elements.OfType<AssemblyInstance>().Single().GetMemberIds();
                Assert.All(members, m => Assert.Contains(m.Id, inAssembly));
                Assert.Contains(wall.Id, inAssembly);
            }
            finally
            {
                GLOBAL_STATE.WPT = WallPlusType.WoodAndSteel;
                ConfigAppDomain.SetValue(UserFolderKey, null);
                Directory.Delete(userFolder, true);
            }
        }
    }
}
