/*
 * Tests the smart-assembly forms. The first test checks the selection filters: create accepts any
 * assembly, update accepts smart assemblies and their members, and the third filter accepts only
 * plain assemblies. The second test checks dimensioning priority items: which ones allow short
 * dimensions, that an item's suffix parameter survives XML serialization and GetCopy, and which
 * parameters the converter offers for an item. The third checks that switching off the horizontal
 * direction of straight bar dimensions also switches off the options that depend on it.
 * DocumentStatic is changed for the second test and restored in its finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.BIM;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.CompositionRoot;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Converters;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.ExternalAssemblyToSmartAssembly.Filter;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Priority;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsSmartAssembliesTests
    {
        [Fact]
        public void CreatePicksSmartAndPlainAssembliesUpdatePicksSmartAssembliesAndTheirMembers()
        {
            using (var model = new FramedWallModel("Smart pick", 2))
            {
                var doc = model.Doc;
                var smart = AssemblyInstance.Create(doc, new List<ElementId> { model.Wall.Id }, model.Wall.Category.Id);
                // The persisted assembly info marks this assembly as smart.
                new AssemblyInfo(System.DateTime.Now, System.DateTime.Now, "Shop", "g1").Persist(smart);
                var otherWall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), model.Level.Id, false);
                // An assembly with no such info, used as the plain one.
                var plain = AssemblyInstance.Create(doc, new List<ElementId> { otherWall.Id }, otherWall.Category.Id);

                var create = SmartAssembliesServiceLocator.GetCreateAssembliesSelectionFilter();
                var update = SmartAssembliesServiceLocator.GetUpdateAssembliesSelectionFilter();
                var notOurs = new NotZaltezaAssemblySelectionFilter();

                Assert.True(create.AllowElement(smart));
                Assert.True(create.AllowElement(plain));
                Assert.False(create.AllowElement(otherWall));
                Assert.True(update.AllowElement(smart));
                // The model's wall is a member of the smart assembly, so update accepts it too.
                Assert.True(update.AllowElement(model.Wall));
                Assert.False(update.AllowElement(plain));
                Assert.False(update.AllowElement(otherWall));
                Assert.True(notOurs.AllowElement(plain));
                Assert.False(notOurs.AllowElement(smart));
            }
        }

        [Fact]
        public void DimensioningPrioritiesKeepTheirSuffixThroughXmlAndOfferWidthAndHeightOnlyWhereAllowed()
        {
            var doc = new Document();
            doc.ParameterBindings.Insert(new ExternalDefinition { Name = "Weight" }, new InstanceBinding());
            // DocumentStatic is shared, so the old value is kept and restored in the finally
            // block.
            var before = GLOBAL_SETTINGS.DocumentStatic;
            GLOBAL_SETTINGS.DocumentStatic = doc;
            try
            {
                var parameters = A.Items;
                Assert.Contains(parameters, p => p.DisplayName == "Weight");
                // The list is compared with itself sorted by display name, so any entry out of
                // order fails.
                Assert.Equal(parameters.OrderBy(p => p.DisplayName).Select(p => p.DisplayName), parameters.Select(p => p.DisplayName));

                var openings = new PriorityItemOnOff<DimensionableItemType>(1, DimensionableItemType.Openings, true)
                { Suffix = parameters.First(p => p.DisplayName == "Weight") };
                var items = new List<PriorityItemOnOff<DimensionableItemType>>
                {
                    openings,
                    new PriorityItemOnOff<DimensionableItemType>(2, DimensionableItemType.HostedElements, true)
                };

                // Short dimensions: openings and holes only, and only while switched on.
                Assert.True(items[0].IsShortDimensionEnabled);
                Assert.False(items[1].IsShortDimensionEnabled);
                openings.OnOff = false;
                // The short dimension also needs the item to be switched on.
                Assert.False(openings.IsShortDimensionEnabled);

                var serializer = new XmlSerializer(typeof(List<PriorityItemOnOff<DimensionableItemType>>));
                var writer = new StringWriter();
                serializer.Serialize(writer, items);
                // A round trip through XML text, as a saved configuration would go.
                var read = (List<PriorityItemOnOff<DimensionableItemType>>)serializer.Deserialize(new StringReader(writer.ToString()));
                Assert.Equal("Weight", read[0].Suffix.DisplayName);
                Assert.Equal(DimensionableItemType.HostedElements, read[1].Item);
                // An item saved without a suffix reads back with a suffix of none, not null.
                Assert.True(read[1].Suffix.IsNone());

                var copy = openings.GetCopy();
                copy.Suffix.SharedParameterName = "Length";
                // The copy has its own suffix, so changing it leaves the original alone.
                Assert.Equal("Weight", openings.Suffix.DisplayName);

                // The parameters offered for an item: never the custom width and height here.
                var converter = new DimensionableItemAvailableParametersConverter();
                // The first value is the full parameter list and the second is the item.
                var offered = (List<CustomBuiltinParameterItem>)converter.Convert(new object[] { parameters, openings }, null, null, null);
                Assert.DoesNotContain(offered, p => p.CustomBuiltinParameter == CustomBuiltInParameters.CustomWidthAndHeight);
                Assert.Contains(parameters, p => p.CustomBuiltinParameter == CustomBuiltInParameters.CustomWidthAndHeight);
                // Two entries of the full list are left out, the custom width and height one among
                // them.
                Assert.Equal(parameters.Count - 2, offered.Count);
                // For a value that isn't an item, the same list comes back unchanged.
                Assert.Same(parameters, converter.Convert(new object[] { parameters, "not an item" }, null, null, null));
            }
            finally
            {
                GLOBAL_SETTINGS.DocumentStatic = before;
            }
        }

        [Fact]
        public void StraightBarDimensionsFollowTheChosenDirections()
        {
            var settings = new RebarsStraightBarDimensioningSettings();
            settings.Horizontal = true;
            // Dimensioning straight bars is allowed only while a direction is on.
            Assert.True(settings.PutDimensionOnStraigthBarEnabled);
            settings.PutDimensionOnStraigthBarOutsideHostFaces = true;
            settings.IncludeHostElementFaces = true;

            // Switching the only direction off must clear the options that depend on it.
            settings.Horizontal = false;

            Assert.False(settings.PutDimensionOnStraigthBarEnabled);
            Assert.False(settings.PutDimensionOnStraigthBarOutsideHostFaces);
            Assert.False(settings.IncludeHostElementFaces);
            Assert.False(settings.IncludeHostElementFacesEnabled);
        }
    }
}
