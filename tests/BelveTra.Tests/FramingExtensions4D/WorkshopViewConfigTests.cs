/*
 * Covers how an assembly view configuration item sets up a view and is recognised from it again,
 * how a view template chosen in one project is matched in another, and whether a configuration
 * survives an XML round trip. The first test names, templates and locks a 3D view from its item,
 * then maps the view back to that item out of two. The second applies a template by name to a view
 * in a different document. The third serialises with XmlSerializer and reads the result back.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class WorkshopViewConfigTests
    {
        [Fact]
        public void AViewIsSetByItsConfigurationItemAndFoundByItAgain()
        {
            var doc = new Document();
            var template = View3D.CreateIsometric(doc, ElementId.InvalidElementId);
            template.IsTemplate = true;
            template.Name = "Assembly 3D";
            var view = View3D.CreateIsometric(doc, ElementId.InvalidElementId);

            var item = new AssemblyViewConfigItem(RevitAssemblyViewType.TreeDOrtho, true, "Iso frame", false) { LayerType = FrameLayerType.Frame };
            item.ViewTemplate = new ViewTemplateConfigItem(RevitAssemblyViewType.TreeDOrtho, template);
            // The item is tied to the document before it sets any view.
            item.SetDoc(doc);
            var sectionItem = new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionA, false, "Section", true) { LayerType = FrameLayerType.Frame };
            // The section item is added first, so GetViewParameters below must find the matching
            // item rather than return the first one.
            var config = new AssemblyViewConfig { Lock3DViews = true };
            config.AssemblyViewConfigItems.Add(sectionItem);
            config.AssemblyViewConfigItems.Add(item);

            // The view takes its name from the item, its template from ViewTemplate, and its lock
            // from the configuration's Lock3DViews.
            item.SetViewByConfig(view, config);

            Assert.Equal("Iso frame", view.Name);
            Assert.Equal(template.Id, view.ViewTemplateId);
            Assert.True(view.IsLocked);
            Assert.Same(item, config.GetViewParameters(view));
            Assert.Equal(RevitAssemblyViewType.TreeDOrtho, AssemblyViewConfigItem.GetViewType(view));
            // The assembly view of the section item is not made, its free section view is.
            Assert.False(sectionItem.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView));
            Assert.True(sectionItem.IsCreateViewOrCreateFreeView(WorkshopViewType.FreeSectionView));
        }

        [Fact]
        public void AViewTemplateChosenInOneProjectIsFoundByItsNameInAnother()
        {
            var template = View3D.CreateIsometric(new Document(), ElementId.InvalidElementId);
            template.IsTemplate = true;
            template.Name = "Assembly 3D";
            // The item is built from a template in a document that is not used again, so only its
            // type and the template's name can carry over.
            var item = new ViewTemplateConfigItem(RevitAssemblyViewType.TreeDOrtho, template);

            var other = new Document();
            var view = View3D.CreateIsometric(other, ElementId.InvalidElementId);
            var sameName = View3D.CreateIsometric(other, ElementId.InvalidElementId);
            sameName.IsTemplate = true;
            sameName.Name = "Assembly 3D";

            // The candidate list holds only the other project's template, whose id differs from
            // the stored one, so the match is by the name "Assembly 3D".
            item.ApplyTo(view, new List<ElementAndIdAndName> { new ElementAndIdAndName(sameName) });

            Assert.Equal(sameName.Id, view.ViewTemplateId);
        }

        [Fact]
        public void AConfigurationKeepsItsSheetItemAndRotationThroughXml()
        {
            var sheet = new AssemblyViewSheetConfigItem { SheetNumberPrefix = "A-", TitleBlockName = "A3" };
            var section = new AssemblyViewConfigItem(RevitAssemblyViewType.DetailSectionB, true, "B", true)
            {
                ViewSectionRotationType = ViewSectionRotation.Rotate180CounterClockwise
            };
            var config = new AssemblyViewConfig { ViewSectionRotationType = ViewSectionRotation.None };
            config.AssemblyViewConfigItems.Add(section);
            config.AssemblyViewConfigItems.Add(sheet);

            // One serializer for AssemblyViewConfig must also write and read the sheet item
            // subclass inside the item list.
            var serializer = new XmlSerializer(typeof(AssemblyViewConfig));
            var writer = new StringWriter();
            serializer.Serialize(writer, config);
            var read = (AssemblyViewConfig)serializer.Deserialize(new StringReader(writer.ToString()));

            // IsType requires the exact subclass, so a sheet item read back as a plain
            // AssemblyViewConfigItem fails here.
            var readSheet = Assert.IsType<AssemblyViewSheetConfigItem>(read.AssemblyViewConfigItems[1]);
            Assert.Equal("A-", readSheet.SheetNumberPrefix);
            // A counter-clockwise half turn is kept as a plain half turn.
            Assert.Equal(ViewSectionRotation.Rotate180, read.AssemblyViewConfigItems[0].ViewSectionRotationType);
            // None on the configuration comes back as NoRotation.
            Assert.Equal(ViewSectionRotation.NoRotation, read.ViewSectionRotationType);
        }
    }
}
