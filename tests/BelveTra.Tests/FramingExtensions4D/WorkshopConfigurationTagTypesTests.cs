/*
 * Checks that a workshop configuration offers each of a view's tag slots the document's tag types
 * of the matching category, saves the chosen one and finds it again. The saved choice holds both
 * the element id and the name. In the same document the id leads back to the same FamilySymbol. In
 * a second document, where the type has another id, it is found by its name. The XML file is
 * deleted in finally.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class WorkshopConfigurationTagTypesTests
    {
        [Fact]
        public void AConfigurationSavesTheTagTypeOfAViewAndFindsItAgainByIdOrInAnotherProjectByName()
        {
            var doc = new Document();
            var framingTag = new FamilySymbol(new Family(doc, "Framing Tag", BuiltInCategory.OST_StructuralFramingTags), "Mark");
            // A wall tag type is added so that the framing tag slot has a type of another category
            // to leave out.
            new FamilySymbol(new Family(doc, "Wall Tag", BuiltInCategory.OST_WallTags), "Type");
            var config = new DefaultWorkShopmanager(doc) { ConfigurationName = "A2 tag types" };
            var front = new AssemblyViewConfigItem(RevitAssemblyViewType.ElevationFront, true, "Front");
            config.AssemblyViewsConfig.AssemblyViewConfigItems.Add(front);
            string file = Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "A2 tag types.xml");
            try
            {
                // What the configuration window offers after its tagging or dimensioning is edited:
                // each tag slot the document's tag types of its category, dimensioning None first.
                config.AssemblyViewsConfig.SetAllDimensioningAndTaggingTemplates(doc);
                var choice = Assert.Single(front.TagTemplate.AllTemplates);
                Assert.Same(framingTag, choice.Elem);
                Assert.Empty(front.TagTemplateSecond.AllTemplates);
                Assert.Equal("-1", front.DimensioningTemplate.AllTemplates[0].GUID);
                // The choice is stored as an integer id plus a name, and the lookup in the other
                // document below relies on the name.
                front.TagTemplate.TagTemplateId = choice.ElementID.IntegerValue;
                front.TagTemplate.TagTemplateName = choice.Name;
                config.Persist("");

                var read = AssemblyViewConfigRepository.GetConfigByName(doc, "A2 tag types").AssemblyViewsConfig.AssemblyViewConfigItems.Single();
                Assert.Same(framingTag, read.TagTemplate.GetTemplate(doc));
                // A slot that was never given a choice resolves to null.
                Assert.Null(read.TagTemplateThird.GetTemplate(doc));

                // Another project holds the type under another id.
                var other = new Document();
                // The level is created first so that the tag type gets an id different from the
                // first document's, which the next assertion checks.
                Level.Create(other, 0);
                var otherTag = new FamilySymbol(new Family(other, "Framing Tag", BuiltInCategory.OST_StructuralFramingTags), "Mark");
                Assert.NotEqual(framingTag.Id.IntegerValue, otherTag.Id.IntegerValue);
                Assert.Same(otherTag, read.TagTemplate.GetTemplate(other));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
