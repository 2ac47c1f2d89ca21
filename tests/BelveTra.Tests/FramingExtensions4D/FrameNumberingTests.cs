/*
 * Numbering and sorting tests for framed walls and their parts. The frame numbering manager writes
 * "FM Number" values 1 to 10 in the frame's left-to-right order. The parts sorter follows a
 * persisted numbering setup. It writes each part's host Mark, and a sort mark from the Sort Mark
 * configuration named in the setup's parts slot. It finds that configuration in a custom folder by
 * id, or by name when the id is unknown. The last test sums nested member volumes and writes each
 * member its own volume.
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
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.Number;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FrameNumberingTests
    {
        [Fact]
        public void NumberingAFrameFromStartToEndGivesItsMembersFmNumbersAlongTheWall()
        {
            using (var model = new FramedWallModel("Numbered wall", 1.5))
            {
                // Frames the wall on the Frame layer so stud members exist to number.
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                var members = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                // The members get an integer "FM Number" parameter for the manager to write into.
                members.ForEach(m => m.AddParameter(new Parameter("FM Number", StorageType.Integer)));
                var frames = TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall));

                var result = new SortNumberElementsInFrameManager(model.Doc, "Numbering").SortNumberElementsFromStartToEnd(frames);

                Assert.Equal(Result.Succeeded, result);
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                Func<FamilyInstance, int> number = f => f.LookupParameter("FM Number").AsInteger();
                // Ten members get exactly the numbers 1 to 10, each once.
                Assert.Equal(Enumerable.Range(1, 10), members.Select(number).OrderBy(x => x));
                // From the frame's left to its right; the bottom plate before the top plate, both of
                // whose middles lie at the wall's middle.
                var leftToRight = frames.Single().CommonWallFrameInfo.FrameV.LeftToRight;
                // Position along the frame is the curve's midpoint projected on LeftToRight. It is
                // rounded to 6 places so the two plates, whose middles coincide, compare equal.
                Func<FamilyInstance, double> along = f => Math.Round(axis(f).Evaluate(0.5, true).DotProduct(leftToRight), 6);
                var order = members.OrderBy(number).ToList();
                // Numbers increase with position. The plates tie and keep their relative order
                // through the stable OrderBy.
                Assert.Equal(order.Select(along).OrderBy(x => x), order.Select(along));
                // Plates are the horizontal members, with both ends at the same Z.
                var plates = order.Where(f => Math.Abs(axis(f).GetEndPoint(0).Z - axis(f).GetEndPoint(1).Z) < 1e-9).ToList();
                // The lower plate carries the smaller number.
                Assert.True(axis(plates[0]).GetEndPoint(0).Z < axis(plates[1]).GetEndPoint(0).Z);
            }
        }

        /// <summary>
        /// The parts of two walls marked W2 (at the start) and W1 (further on), with the tool's sort
        /// mark parameters, and a numbering setup whose parts slot names a Sort Mark configuration of
        /// parts (each part numbered P-01, P-02... along X into "FM SortMark") kept in a folder of its own.
        /// </summary>
        private static List<Part> PartsAndSetUp(FramedWallModel model, Func<SMConfig, DisplayModel> slot)
        {
            var doc = model.Doc;
            // A second wall from x = -12 to -2, so its parts lie before the model wall's parts
            // when sorted by X.
            var second = Wall.Create(doc, Line.CreateBound(new XYZ(-12, 0, 0), new XYZ(-2, 0, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
            model.Wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
            second.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W2"));
            // Parts are made for both walls, so each part has a host whose Mark can be copied.
            PartUtils.CreateParts(doc, new List<ElementId> { model.Wall.Id, second.Id });
            var parts = doc.Elements.OfType<Part>().ToList();
            // The sorter writes into these three string parameters, so every part needs them.
            foreach (var part in parts)
                foreach (var name in new[] { "FM HostMemberSortMark", "FM SortMark", SMConfig.ElementDataParameterName })
                    part.AddParameter(new Parameter(name, StorageType.String));

            var folder = Path.Combine(Path.GetTempPath(), "f4d-sortmark-" + Guid.NewGuid().ToString("N"));
            // The configuration writes into "FM SortMark", numbers parts by element id, and sorts
            // them by X position. Its mark is "P-" followed by the sort number, giving P-01 and
            // P-02.
            var sortMark = new SMConfig(Category.GetCategory(doc, BuiltInCategory.OST_Parts), "FM SortMark") { ConfigurationName = "Along X" };
            sortMark.ConfigurationParameter = sortMark.PredefinedParameters.ParameterSortMark;
            sortMark.ParamsNumberBy.Add(sortMark.PredefinedParameters.ParameterElementId);
            sortMark.ParamsSortBy.Add(sortMark.PredefinedParameters.ParameterPositionX);
            sortMark.Mark.Add(new SMMarkPart(sortMark.PredefinedParameters.ParameterSortMarkNumber, 2, 1, "P-", "", false, "", 0, 0, 0));
            // The configuration is saved as "Along X.xml" in a subfolder named after the parts
            // category, inside the temporary folder.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, BuiltInCategory.OST_Parts.ToString())).FullName, "Along X.xml"), sortMark.Serialize());

            // Default setup with a custom sort-mark location pointing at the folder. The parts
            // slot is replaced by the one the test chooses, and the setup is persisted for the
            // sorter to read.
            var setup = NumberingSetupConfiguration.ConstructDefault();
            setup.LinkToSortMark = new SortMarkLink { ConfigurationLocationType = SortMarkConfigurationsLocation.Custom };
            setup.LinkToSortMark.Items.Add(new MultiSelectItemWithBrowseCommandModel { Item = folder });
            setup.SortParts.Items[0] = new PersistableConfigurationSelectItemModel(slot(sortMark), true);
            setup.Persist();
            return parts;
        }

        [Fact]
        public void SortingPartsByTheNumberingSetupGivesThemTheirHostMarkAndTheChosenSortMark()
        {
            using (var model = new FramedWallModel("Numbered wall", 1.5))
            {
                // The slot names the configuration by its real id and name.
                var parts = PartsAndSetUp(model, sm => new DisplayModel(sm.ConfigurationGUID, sm.ConfigurationName));

                var result = new PartsSorter(model.Doc).Process(parts.Cast<Element>().ToList());

                Assert.Equal(Result.Succeeded, result);
                // Ordered by bounding-box minimum X, the part of W2 (x from -12) comes before that
                // of W1.
                var byX = parts.OrderBy(p => p.get_BoundingBox(null).Min.X).ToList();
                Assert.Equal(new[] { "W2", "W1" }, byX.Select(p => p.LookupParameter("FM HostMemberSortMark").AsString()));
                // The sort marks are sorted before comparing, so only the set P-01, P-02 is
                // checked, not which part got which.
                Assert.Equal(new[] { "P-01", "P-02" }, parts.Select(p => p.LookupParameter("FM SortMark").AsString()).OrderBy(x => x));
            }
        }

        [Fact]
        public void APartsSlotWhoseConfigurationIdIsUnknownFindsTheConfigurationByName()
        {
            using (var model = new FramedWallModel("Numbered wall", 1.5))
            {
                // A new random id matches no saved configuration, so only the name "Along X" can
                // lead to it.
                var parts = PartsAndSetUp(model, sm => new DisplayModel(Guid.NewGuid().ToString(), sm.ConfigurationName));

                new PartsSorter(model.Doc).Process(parts.Cast<Element>().ToList());

                Assert.All(parts, p => Assert.StartsWith("P-", p.LookupParameter("FM SortMark").AsString()));
            }
        }

        [Fact]
        public void EachNestedMemberGetsOnlyItsOwnVolume()
        {
            var doc = new Document();
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195");
            var level = Level.Create(doc, 0);
            // Two members of 2.0 and 3.0 in computed volume, each with its own volume parameter
            // starting at 0.
            var set = new ElementSet();
            foreach (var volume in new[] { 2.0, 3.0 })
            {
                var member = doc.Create.NewFamilyInstance(Line.CreateBound(XYZ.Zero, new XYZ(4, 0, 0)), type, level, Autodesk.Revit.DB.Structure.StructuralType.Beam);
                member.AddParameter(new Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED, "Volume", StorageType.Double, volume));
                member.AddParameter(new Parameter("Framing Member Volume", StorageType.Double, 0.0));
                set.Insert(member);
            }

            // The returned total is 2.0 + 3.0 = 5.0, compared to 9 places.
            Assert.Equal(5.0, FrameMarker.CalculateStudVolumeSubComponents(set), 9);
            // Each member is given its own volume, not the total.
            Assert.Equal(new[] { 2.0, 3.0 }, set.Cast<FamilyInstance>().Select(m => m.LookupParameter("Framing Member Volume").AsDouble()));
        }
    }
}
