/*
 * Exercises the element utilities on in-memory documents. It covers extensible-storage fields and
 * the copying of entities between elements, XML info kept through a generic schema and the
 * DataStorage elements that carry a schema's entity, and schedule field and filter lookup. It also
 * covers writing and reading a shared-parameter file, finding a footprint roof's slope arrow,
 * choosing the solid fill pattern, and making assembly views and a sheet. Each test builds its own
 * Document, so the tests share no state. Storage writes that must be kept are made between a
 * Transaction's Start and Commit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using Xunit;

namespace BelveTra.Tests.ElementUtils
{
    public class StorageAndViewsTests
    {
        /// <summary>
        /// Serialized as XML by GeneralElementSchema in the second test; its single Name property
        /// is what the round trip compares.
        /// </summary>
        public class Info { public string Name { get; set; } }

        [Fact]
        public void SchemaFieldIsWrittenOnlyInATransactionAndEntitiesCopyToOtherElementsUnlessExcluded()
        {
            var doc = new Document();
            Element a = Level.Create(doc, 0), b = Level.Create(doc, 10), c = Level.Create(doc, 20);
            var guid = Guid.NewGuid().ToString();
            // A write made with no started transaction: the null read two lines down shows no
            // value was kept. The schema is still looked up by the same guid afterwards.
            SchemaUtils.SetSchemaEntity(a, "Field", "outside", "Data", guid);
            var schema = SchemaUtils.GetSchema(new Guid(guid));
            Assert.Null(SchemaUtils.GetEntityValueString(schema, a, "Field"));
            using (var t = new Transaction(doc, "write"))
            {
                t.Start();
                SchemaUtils.SetSchemaEntity(a, "Field", "value", "Data", guid);
                var entities = EntityUtils.GetAllEntities(a);
                // A null exclusion list copies every entity of a onto b, so b reads back "value".
                EntityUtils.SetEntities(b, entities, null);
                // The exclusion list holds the guid in upper case, while Guid.ToString gives lower
                // case, and c still receives nothing. So the exclusion match does not depend on
                // the letter case of the guid string.
                EntityUtils.SetEntities(c, entities, new List<string> { guid.ToUpper() });
                t.Commit();
            }
            Assert.Equal("value", SchemaUtils.GetEntityValueString(schema, a, "Field"));
            Assert.Equal("value", SchemaUtils.GetEntityValueString(schema, b, "Field"));
            Assert.Null(SchemaUtils.GetEntityValueString(schema, c, "Field"));
        }

        [Fact]
        public void ElementInfoIsSavedAsXmlInAMapAndDataStoragesOfASchemaAreFoundAndDeleted()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            // A fresh guid per run keeps this schema apart from any other schema in the document.
            var infoSchema = new GeneralElementSchema<Info>(Guid.NewGuid(), "Info", "doc", "InfoField");
            Assert.False(infoSchema.HasInfo(level));
            // Unlike the first test's SetSchemaEntity, this save runs without a transaction and
            // still reads back.
            infoSchema.SaveInfo(level, new Info { Name = "wall frame" });
            Assert.Equal("wall frame", infoSchema.GetInfo(level).Name);

            var schema = infoSchema.GetOrCreateSchema();
            var storage = DataStorage.Create(doc);
            // Copying the level's entity onto the new DataStorage makes that storage the one
            // GetDataStorage returns for the schema.
            storage.SetEntity(level.GetEntity(schema));
            Assert.Same(storage, DataStorageUtils.GetDataStorage(doc, schema));
            DataStorageUtils.DeleteDataStorageElementsForSchema(doc, schema);
            // After the schema's storages are deleted, no single entity is found, while
            // GetSchemaEntities still returns a non-null result.
            Assert.Null(DataStorageUtils.GetSchemaEntity(doc, schema));
            Assert.NotNull(DataStorageUtils.GetSchemaEntities(doc, schema));
        }

        [Fact]
        public void ScheduleFieldIsFoundByItsSchedulableFieldAndFiltersArePairedWithTheirFields()
        {
            var schedule = ViewSchedule.CreateSchedule(new Document(), new ElementId((int)BuiltInCategory.OST_Walls));
            schedule.Definition.AddField(new SchedulableField(ScheduleFieldType.Count));
            // The instance field's parameter id is -1001. The lookup below matches a newly built
            // SchedulableField with the same type and id, so fields are matched by value, not by
            // object identity.
            var width = schedule.Definition.AddField(new SchedulableField(ScheduleFieldType.Instance, new ElementId(-1001)));
            // The filter refers to its field only through FieldId; GetScheduleFiltersExtended
            // pairs it back with the ScheduleField object itself.
            schedule.Definition.AddFilter(new ScheduleFilter(width.FieldId));
            Assert.Same(width, ScheduleUtils.GetExistingScheduleField(schedule, new SchedulableField(ScheduleFieldType.Instance, new ElementId(-1001))));
            Assert.Same(width, ScheduleUtils.GetScheduleFiltersExtended(schedule).Single().Field);
        }

        [Fact]
        public void SharedParameterFileWrittenFromEntriesIsReadBackByGroupAndName()
        {
            var doc = new Document();
            var file = Path.GetTempFileName();
            var guid = Guid.NewGuid();
            // Group names are keyed by group id, and each entry points at its group through
            // GroupId, so GroupId 1 puts "Stud width" under "Framing". The generated text is
            // written to a temporary file and read back twice.
            File.WriteAllText(file, SharedParameterUtils.CreateSharedParametersFileContent(new Dictionary<int, string> { { 1, "Framing" } },
                new List<SharedParameterEntry> { new SharedParameterEntry { Guid = guid, Name = "Stud width", FormatOptionsName = "LENGTH", GroupId = 1 } }));
            Assert.Equal(new[] { "Framing" }, SharedParameterUtils.GetGroupsFromSharedParameterFile(file, doc));
            // Reading the file does not leave the application's shared-parameters path pointing at
            // the temporary file.
            Assert.Equal(string.Empty, doc.Application.SharedParametersFilename);
            // GetSharedParameterDefinition reads the file's definitions, and the lookup finds one
            // by its name. The cast shows the result is an ExternalDefinition carrying the guid
            // written into the file.
            var definition = SharedParameterUtils.LookUpForDefinitionInInformationFile(SharedParameterUtils.GetSharedParameterDefinition(file, doc), "Stud width");
            Assert.Equal(guid, ((ExternalDefinition)definition).GUID);
            File.Delete(file);
        }

        [Fact]
        public void SlopeArrowOfAFootprintRoofIsTheModelCurveSoNamedThatTouchesItsFootprint()
        {
            var doc = new Document();
            var footprint = new CurveArray();
            var corners = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0) };
            // (i + 1) % 4 closes the loop: for i = 3 the edge runs from (0,10,0) back to the
            // origin.
            for (int i = 0; i < 4; i++) footprint.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
            var roof = doc.Create.NewFootPrintRoof(footprint, Level.Create(doc, 0), new RoofType(doc), out _);
            var plane = SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
            // The arrow starts at (5,0,0), a point on the footprint's first edge. The second curve
            // lies at y 20 between x 20 and 25, outside the 10 by 10 square, so the shared name
            // alone cannot pick between them.
            var arrow = doc.Create.NewModelCurve(Line.CreateBound(new XYZ(5, 0, 0), new XYZ(5, 5, 0)), plane);
            var elsewhere = doc.Create.NewModelCurve(Line.CreateBound(new XYZ(20, 20, 0), new XYZ(25, 20, 0)), plane);
            arrow.Name = elsewhere.Name = "Slope Arrow";
            Assert.Same(arrow, RoofUtilities.FindSlopeArrowCurve(roof));
        }

        [Fact]
        public void SolidFillPatternFallsBackToTheFirstSolidPatternWhenNoneHasTheSolidFillName()
        {
            var doc = new Document();
            // Neither pattern carries the solid-fill name. Only the second is created with the
            // flag true, and that is the one returned, so the result comes from the fallback to
            // the first solid pattern.
            FillPatternElement.Create(doc, new FillPattern("Diagonal", FillPatternTarget.Drafting, false));
            var solid = FillPatternElement.Create(doc, new FillPattern("Filled", FillPatternTarget.Drafting, true));
            Assert.Same(solid, doc.GetSolidFillPatternElement());
        }

        [Fact]
        public void AssemblyViewsAndSheetAreMadeForAnAssemblyAndViewsArePlacedOnTheSheetOnce()
        {
            var doc = new Document();
            var assembly = new AssemblyInstance(doc);
            assembly.AddMemberIds(new List<ElementId> { Level.Create(doc, 0).Id });
            // The single assembly id yields a return of 1. The one sheet and the one View3D in the
            // document are taken from the views this call made.
            Assert.Equal(1, AssemblyUtils.CreateAllAssemblyViews(doc, new List<ElementId> { assembly.Id }));
            var sheet = AssemblyUtils.GetAssemblySheets(assembly).Single();
            var view3D = doc.Elements.OfType<View3D>().Single();
            Assert.True(ViewUtils.AddView(sheet, view3D, new UV(1, 1)));
            // A second placement of the same view, even at another point, returns false, and the
            // sheet still lists the view once.
            Assert.False(ViewUtils.AddView(sheet, view3D, new UV(2, 2)));
            Assert.Equal(new View[] { view3D }, ViewUtils.GetViewsOnSheet(sheet));
        }
    }
}
