using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.Transfer;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// Wall, floor and roof types chosen in the template project copied into the project
    /// (TransferWallFloorRoofTypes hands the types picked in its dialog, a WPF window that Mono
    /// cannot open, to WallFloorRoofTypesCopier).
    /// </summary>
    public class TemplateProjectTypesTransferTests
    {
        [Fact]
        public void TheChosenWallTypesOfTheTemplateProjectAreCopiedIntoTheProjectWithTheirLayers()
        {
            var template = new Document();
            var project = new Document();
            var chosen = new WallType(template) { Name = "Timber 145" };
            chosen.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[]
                { new CompoundStructureLayer(145 / 304.8, MaterialFunctionAssignment.Structure, Material.Create(template, "Timber")) }));
            new WallType(template) { Name = "Not chosen" };

            IElementTransfer<WallType> transfer = new WallFloorRoofTypesCopier<WallType>();
            transfer.Transfer(template, project, new List<WallType> { chosen });

            var copied = Assert.Single(project.Elements.OfType<WallType>());
            Assert.Equal("Timber 145", copied.Name);
            Assert.Equal(145 / 304.8, copied.GetCompoundStructure().GetLayers().Single().Width, 9);
            Assert.Equal(2, template.Elements.OfType<WallType>().Count());
        }
    }
}
