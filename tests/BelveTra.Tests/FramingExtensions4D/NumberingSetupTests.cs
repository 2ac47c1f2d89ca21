/*
 * Tests how a persisted numbering setup numbers framing members and connection details. SetUp
 * binds the mark parameters, adds a second wall with its own Mark, and writes a Sort Mark
 * configuration file together with a setup that links to its folder. Each test then frames the
 * walls through MultiHostFramingService and either runs SortMarkAllFramesByNumberingSetup or
 * relies on the framing configuration's own numbering flag. Members picks a wall's studs by
 * bounding box, and Value reads a text parameter, so the assertions compare marks directly. SetUp
 * runs before framing in each test, so the parameters and the setup exist when members are created
 * and numbered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.Model;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class NumberingSetupTests
    {
        /// <summary>
        /// The tool's sort mark parameters bound to structural framing, a second wall (W2, at the
        /// start) beside the model's (W1), and a numbering setup whose first framing slot names a
        /// Sort Mark configuration of structural framing (each member numbered S-01, S-02... along X
        /// into "FM SortMark") kept in a folder of its own.
        /// </summary>
        internal static Wall SetUp(FramedWallModel model)
        {
            var doc = model.Doc;
            var framing = new CategorySet();
            framing.Insert(Category.GetCategory(doc, BuiltInCategory.OST_StructuralFraming));
            // All three parameters are bound as text instance parameters to structural framing
            // only, so members created later carry them, and they read null until something
            // numbers them.
            foreach (var name in new[] { "FM HostMemberSortMark", "FM SortMark", SMConfig.ElementDataParameterName })
                doc.ParameterBindings.Insert(new ExternalDefinition { Name = name, DataType = SpecTypeId.String.Text }, new InstanceBinding(framing));
            // Members tells the walls apart by the X extent of their bounding boxes, so the two
            // walls must not overlap in X; this one spans x = -12 to -2, is 8 high, and uses the
            // model's wall type and level.
            var second = Wall.Create(doc, Line.CreateBound(new XYZ(-12, 0, 0), new XYZ(-2, 0, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
            // Each wall gets a distinct Mark, and the numbering is expected to copy it into the FM
            // HostMemberSortMark of every member on that wall.
            model.Wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
            second.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W2"));

            // SortStrFamings picks the framing group of the setup, whose first slot Setup
            // replaces.
            Setup(doc, BuiltInCategory.OST_StructuralFraming, "S-", x => x.SortStrFamings);
            return second;
        }

        /// <summary>
        /// A numbering setup whose first slot of the given group names a Sort Mark configuration of
        /// the category (its elements numbered prefix-01, -02... along X into "FM SortMark").
        /// </summary>
        private static void Setup(Document doc, BuiltInCategory bic, string prefix, Func<NumberingSetupConfiguration, SortElementsBySortMarkConfiguration> group)
        {
            // A fresh GUID folder under the temp path keeps each test's configuration file apart
            // from the files of other tests.
            var folder = Path.Combine(Path.GetTempPath(), "f4d-sortmark-" + Guid.NewGuid().ToString("N"));
            // The configuration writes into FM SortMark for elements of the given category and is
            // named Along X, the name the window test later finds in its combobox.
            var sortMark = new SMConfig(Category.GetCategory(doc, bic), "FM SortMark") { ConfigurationName = "Along X" };
            sortMark.ConfigurationParameter = sortMark.PredefinedParameters.ParameterSortMark;
            // Numbering by element id gives every element its own number, and sorting by X
            // position orders those numbers; in the connection test this gives C-01 to the detail
            // at x = 2 and C-02 to the one at x = 6.
            sortMark.ParamsNumberBy.Add(sortMark.PredefinedParameters.ParameterElementId);
            sortMark.ParamsSortBy.Add(sortMark.PredefinedParameters.ParameterPositionX);
            // The mark part joins the prefix to the sort number, and the tests expect two-digit
            // numbers from 01, such as S-01 or C-01.
            sortMark.Mark.Add(new SMMarkPart(sortMark.PredefinedParameters.ParameterSortMarkNumber, 2, 1, prefix, "", false, "", 0, 0, 0));
            // The file is saved as Along X.xml in a subfolder named after the category enum value,
            // inside the folder the setup links to.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, bic.ToString())).FullName, "Along X.xml"), sortMark.Serialize());

            var setup = NumberingSetupConfiguration.ConstructDefault();
            // A Custom location whose only item is the temp folder points the setup at the
            // configuration just written.
            setup.LinkToSortMark = new SortMarkLink { ConfigurationLocationType = SortMarkConfigurationsLocation.Custom };
            setup.LinkToSortMark.Items.Add(new MultiSelectItemWithBrowseCommandModel { Item = folder });
            // Only the first slot of the chosen group is set, by the configuration's GUID and
            // name; the other slots keep what ConstructDefault gave them.
            group(setup).Items[0] = new PersistableConfigurationSelectItemModel(new DisplayModel(sortMark.ConfigurationGUID, sortMark.ConfigurationName), true);
            // Persisting stores this setup as the one that the numbering command and the window
            // later read through the document's repository.
            setup.Persist();
        }

        /// <summary>
        /// Keeps instances of the model's stud symbol whose bounding box lies inside the wall's X
        /// extent, with a 1e-6 tolerance on each side; the other wall's members fall outside
        /// because the walls do not overlap in X.
        /// </summary>
        internal static List<FamilyInstance> Members(FramedWallModel model, Wall wall) =>
            model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud && wall.get_BoundingBox(null).Min.X - 1e-6 <= f.get_BoundingBox(null).Min.X
                && f.get_BoundingBox(null).Max.X <= wall.get_BoundingBox(null).Max.X + 1e-6).ToList();

        /// <summary>
        /// An unset text parameter reads null here, which the tests take to mean "not numbered".
        /// </summary>
        internal static string Value(Element e, string name) => e.LookupParameter(name).AsString();

        [Fact]
        public void NumberingAllFramesBySetupMarksEveryMemberWithItsWallMarkAndOneSequenceAlongX()
        {
            using (var model = new FramedWallModel("Numbered wall", 1.5))
            {
                var second = SetUp(model);
                // Both walls are framed in one call; this configuration does not number on
                // framing, so every member starts unnumbered.
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall), new FramingHost(second) }, FrameLayerType.Frame);
                var first = Members(model, model.Wall);
                var other = Members(model, second);
                // Each wall yields 10 members.
                Assert.Equal(new[] { 10, 10 }, new[] { first.Count, other.Count });
                Assert.All(first.Concat(other), m => Assert.Null(Value(m, "FM SortMark")));

                // Numbers every framed element in the document by the persisted setup.
                var result = new SortMarkAllFramesByNumberingSetup(model.Doc, Path.GetTempPath()).SortMark("Numbering");

                Assert.Equal(Result.Succeeded, result);
                Assert.All(first, m => Assert.Equal("W1", Value(m, "FM HostMemberSortMark")));
                Assert.All(other, m => Assert.Equal("W2", Value(m, "FM HostMemberSortMark")));
                var all = first.Concat(other).ToList();
                // Sorting the marks compares them as a set: all 20 members share one sequence,
                // S-01 to S-20, across both walls rather than one sequence per wall.
                Assert.Equal(Enumerable.Range(1, all.Count).Select(i => "S-" + i.ToString("00")), all.Select(m => Value(m, "FM SortMark")).OrderBy(x => x));
            }
        }

        /// <summary>
        /// A setup's connections slot numbers the project's connection details of the wall tool
        /// (their "Framing" names it), along X; a floor tool's detail keeps no number.
        /// </summary>
        [Fact]
        public void NumberingAllFramesBySetupNumbersTheToolsConnectionDetails()
        {
            using (var model = new FramedWallModel("Numbered wall", 1.5))
            {
                var doc = model.Doc;
                // A bracket family in the structural connections category stands for the
                // connection details, the same category the setup is made for.
                var type = new FamilySymbol(new Family(doc, "Bracket", BuiltInCategory.OST_StructConnections), "B1");
                // Each detail carries the three mark parameters unset and a Framing value that
                // names its tool.
                Func<double, string, FamilyInstance> detail = (x, tool) =>
                {
                    var d = doc.Create.NewFamilyInstance(new XYZ(x, 0, 1), type, model.Level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    foreach (var name in new[] { "FM HostMemberSortMark", "FM SortMark", SMConfig.ElementDataParameterName })
                        d.AddParameter(new Parameter(name, StorageType.String));
                    d.AddParameter(new Parameter("Framing", StorageType.String, tool));
                    return d;
                };
                // The details are created at x = 6, 2 and 4. By X, the wall details get C-01 at x
                // = 2 and C-02 at x = 6, while the floor detail at x = 4 is skipped and stays
                // null.
                var details = new[] { detail(6, "Wall"), detail(2, "Wall"), detail(4, "Floor") };
                // SortStrConnections is the connections group of the setup.
                Setup(doc, BuiltInCategory.OST_StructConnections, "C-", x => x.SortStrConnections);

                new SortMarkAllFramesByNumberingSetup(doc, Path.GetTempPath()).SortMark("Numbering");

                Assert.Equal(new[] { "C-02", "C-01", null }, details.Select(d => Value(d, "FM SortMark")));
            }
        }

        [Fact]
        public void FramingWithNumberingOnNumbersEachFramedWallByItself()
        {
            using (var model = new FramedWallModel("Numbered wall", 1.5))
            {
                var second = SetUp(model);
                // Setting SortNumberElementsWithFrameCommand on the wall's framing configuration
                // and persisting it makes framing number the members it creates.
                var config = WallPlusConfigRepository.GetConfigurationByName("Numbered wall");
                config.DefaultWallFrame.ToolsSettings.SortNumberElementsWithFrameCommand = true;
                WallPlusConfigRepository.GetConfigurationsRepository().Persist(config, null, config.ConfigurationName);

                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall), new FramingHost(second) }, FrameLayerType.Frame);

                // Each wall restarts at S-01, unlike the separate numbering command in the first
                // test, which runs one sequence over both walls.
                foreach (var (wall, mark) in new[] { (model.Wall, "W1"), (second, "W2") })
                {
                    var members = Members(model, wall);
                    Assert.Equal(10, members.Count);
                    Assert.All(members, m => Assert.Equal(mark, Value(m, "FM HostMemberSortMark")));
                    Assert.Equal(Enumerable.Range(1, members.Count).Select(i => "S-" + i.ToString("00")), members.Select(m => Value(m, "FM SortMark")).OrderBy(x => x));
                }
            }
        }

        [Fact]
        public void FramingWithNumberingOffLeavesTheMembersUnnumbered()
        {
            using (var model = new FramedWallModel("Numbered wall", 1.5))
            {
                // The setup exists but the configuration's numbering flag stays off, so framing
                // alone writes no marks.
                SetUp(model);

                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);

                var members = Members(model, model.Wall);
                // NotEmpty keeps the null check below from passing on zero members.
                Assert.NotEmpty(members);
                Assert.All(members, m => Assert.Null(Value(m, "FM SortMark")));
            }
        }
    }
}
