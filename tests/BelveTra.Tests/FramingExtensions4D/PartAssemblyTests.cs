/*
 * Tests that a framed part's assembly collects the core part and the sheathing part over it, and
 * that an update brings back a member removed from it. AddOsbLayerOutsideTheCore rebuilds the wall
 * type with an OSB shell layer and persists a layer link before framing, so framing produces two
 * parts. A workshop configuration is persisted to a file before the assembly is created, and that
 * file is deleted in the finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// Assemblies of a framed wall's part (PartAssmeblyCreator) and their update (PartAssemblyUpdater).
    /// </summary>
    public class PartAssemblyTests
    {
        /// <summary>
        /// Gives the model's wall type a 15 mm OSB sheathing layer outside its timber core, the core framed with the
        /// type's framing configuration; <paramref name="allowToSplitSheathing"/> lets the OSB layer be split into parts.
        /// </summary>
        internal static void AddOsbLayerOutsideTheCore(FramedWallModel model, bool allowToSplitSheathing)
        {
            var doc = model.Doc;
            var wallType = model.Wall.WallType;
            // The existing single layer link is read first so the new core layer can keep its
            // framing configuration GUID and name.
            var framing = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(wallType, null).LayerInfo.Single();
            // Thicknesses are in feet: 15 / 304.8 ≈ 0.049 ft and 145 / 304.8 ≈ 0.476 ft. The core
            // reuses the model's Timber material, and Single throws unless exactly one material
            // has that name.
            var structure = CompoundStructure.CreateSimpleCompoundStructure(new[]
            {
                new CompoundStructureLayer(15 / 304.8, MaterialFunctionAssignment.Substrate, Material.Create(doc, "OSB")),
                new CompoundStructureLayer(145 / 304.8, MaterialFunctionAssignment.Structure, doc.Elements.OfType<Material>().Single(m => m.Name == "Timber").Id),
            });
            // One exterior shell layer places the OSB outside the core.
            structure.SetNumberOfShellLayers(ShellLayerType.Exterior, 1);
            wallType.SetCompoundStructure(structure);
            // A new link is built on the new structure and indexed like its layers: 0 is the OSB
            // and 1 is the timber core.
            var link = new HostObjectAttrbutesAndLayerInfo(wallType);
            link.LayerInfo[0].FramingLayerType = FrameLayerType.Sheeting;
            if (allowToSplitSheathing)
                link.LayerInfo[0].AllowToSplitParts = true;
            link.LayerInfo[1].FramingLayerType = FrameLayerType.Frame;
            link.LayerInfo[1].CreateWall = true;
            link.LayerInfo[1].ConfigurationGUID = framing.ConfigurationGUID;
            link.LayerInfo[1].ConfigurationName = framing.ConfigurationName;
            // The link is stored on the wall type, where framing reads it.
            link.PersistOn(wallType);
        }

        [Fact]
        public void APartAssemblyHoldsTheFramedPartItsFramesAndTheOverlappingSheathingPartAndIsKeptSoOnUpdate()
        {
            using (var model = new FramedWallModel("Part assembly wall", 2))
            {
                var doc = model.Doc;
                // An OSB layer outside the timber core; the layer may be split into parts.
                AddOsbLayerOutsideTheCore(model, true);
                // The creator and the updater take a UIApplication, so one is built around the
                // document.
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                Assert.Equal(Result.Succeeded, new MultiHostFramingService(uiApp.ActiveUIDocument).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame));
                var parts = doc.Elements.OfType<Part>().ToList();
                // Framing leaves exactly two parts, the core and the OSB.
                Assert.Equal(2, parts.Count);
                // The core is the part the non-framed main layer filter accepts; the remaining
                // part is the OSB.
                var corePart = parts.Single(p => new NonFramedMainLayerPartSelectionFilter().AllowElement(p));
                var osbPart = parts.Single(p => p.Id != corePart.Id);

                // The workshop configuration the assemblies are made by (the default one).
                var workshop = new DefaultWorkShopmanager(doc) { ConfigurationName = "Part assembly workshop" };
                // Cleared so the persisted workshop configuration holds no assembly view items.
                workshop.AssemblyViewsConfig.AssemblyViewConfigItems.Clear();
                // The path of the file Persist writes is kept so the finally block can delete it.
                string file = Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "Part assembly workshop.xml");
                workshop.Persist("");
                try
                {
                // The assembly is created with the core part as its host; the cast on null picks
                // the constructor overload.
                var result = new PartAssmeblyCreator(uiApp, (ISmartDimensionsAvailableParameterFilters)null).CreateAssembly(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(corePart)) });

                Assert.Equal(Result.Succeeded, result);
                var assembly = doc.Elements.OfType<AssemblyInstance>().Single();
                // Get reads the tool's data stored on the assembly.
                Assert.Equal(FrameAssemblyType.FramedPart, assembly.Get().FrameAssemblyType);
                var members = assembly.GetMemberIds();
                Assert.Contains(corePart.Id, members);
                Assert.Contains(osbPart.Id, members);

                // The sheathing part taken out of the assembly comes back with its update.
                assembly.RemoveMemberIds(new List<ElementId> { osbPart.Id });
                var info = new MultiHostAssemblyInstanceInfo(assembly, new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(corePart)) });
                // The updater works from instance info that pairs the assembly with the same core
                // part host.
                new PartAssemblyUpdater(info, uiApp, new FrameAssemblyConfigurationSystem(doc), null).Update();

                members = assembly.GetMemberIds();
                Assert.Contains(osbPart.Id, members);
                Assert.Contains(corePart.Id, members);
                // The update also keeps the assembly type FramedPart.
                Assert.Equal(FrameAssemblyType.FramedPart, assembly.Get().FrameAssemblyType);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }
    }
}
