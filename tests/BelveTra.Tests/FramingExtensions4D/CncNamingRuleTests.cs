/*
 * Tests how a naming rule builds a part's name from the part's parameters. Each test frames and
 * sheathes a wall, takes the exterior OSB part, and gives it a Mark and a Material. It then
 * collects the part's parameter infos, which supply the ids a saved rule refers to. A rule is
 * built in one of three ways: from saved naming parts, from a list of preferred parameter names,
 * or from the marking window's frame node. AssignNamingPartParamInfo then binds the rule to those
 * infos before GenerateName runs, and the third argument of GenerateName is the name returned when
 * nothing usable is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Services.Parameters;
using BelveTra.CommonControls.DTO;
using BelveTra.ElementExtentions;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class CncNamingRuleTests
    {
        /// <summary>The exterior OSB part of a framed, sheathed wall, given a mark and its material.</summary>
        private static Part MarkedOsbPart(FramedWallModel model, string mark)
        {
            // The sheathing configuration creates the Part elements and the OSB material this
            // helper looks up next.
            CncNailingTests.FrameSheathedWall(model, SheathingConfigurationVM.GetConfig());
            var osb = model.Doc.Elements.OfType<Material>().Single(m => m.Name == "OSB");
            // Takes the part whose first solid has its centroid furthest along Y.
            var part = model.Doc.Elements.OfType<Part>().OrderByDescending(p => p.get_Geometry(new Options()).OfType<Solid>().First().ComputeCentroid().Y).First();
            part.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, mark));
            // The Material parameter stores an element id, while the expected names use the
            // material's name, "OSB".
            part.AddParameter(new Parameter("Material", StorageType.ElementId, osb.Id));
            return part;
        }

        [Fact]
        public void ASavedNamingRuleNamesAPartByItsParametersWithTheirPrefixesAndSuffixes()
        {
            using (var model = new FramedWallModel("Named wall", 1.5))
            {
                var part = MarkedOsbPart(model, "S-12");
                var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(model.Doc) });
                // These infos carry the Guids the naming parts point to, and the same list is what
                // AssignNamingPartParamInfo binds against.
                var infos = new ParamInfosByElementsProvider(docH).Provide(new[] { new ElementAndDocInstance { E = part } }).ToList();
                // The rule as the marking configuration saves it: its parts name the parameters by id.
                var rule = new NamingRuleByParameter();
                // Each naming part refers to its parameter only by Guid, so the Guid must come
                // from the infos of this document.
                rule.Parts.Add(new NamingPart { Guid = infos.Single(i => i.Name == "Mark").Guid, Prefix = "P", Suffix = "/" });
                rule.Parts.Add(new NamingPart { Guid = infos.Single(i => i.Name == "Material").Guid, Suffix = " " });

                // Without this binding step the parts hold only Guids, with no parameter to read.
                rule = NamingRuleByParameter.AssignNamingPartParamInfo(rule, infos, null, null, false);

                // Traced: "P" + "S-12" + "/" followed by "OSB" + " " gives "PS-12/OSB ", and the
                // expected name has no trailing blank.
                Assert.Equal("PS-12/OSB", rule.GenerateName(part, docH, "none"));
            }
        }

        [Fact]
        public void WithoutSavedPartsTheRuleTakesTheNamedParameterElseTheMaterialAndABlankNameGivesTheDefault()
        {
            using (var model = new FramedWallModel("Named wall", 1.5))
            {
                var part = MarkedOsbPart(model, "S-12");
                var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(model.Doc) });
                var infos = new ParamInfosByElementsProvider(docH).Provide(new[] { new ElementAndDocInstance { E = part } }).ToList();

                // The lower-case "mark" still finds the "Mark" parameter.
                Assert.Equal("S-12", NamingRuleByParameter.AssignNamingPartParamInfo(null, infos, null, new List<string> { "mark" }, true).GenerateName(part, docH, "none"));
                // No parameter is named "grade", so the name falls back to the material, "OSB".
                Assert.Equal("OSB", NamingRuleByParameter.AssignNamingPartParamInfo(null, infos, null, new List<string> { "grade" }, true).GenerateName(part, docH, "none"));
                part.LookupParameter("Mark").Set("  ");
                // Once Mark holds only blanks, the result is the default passed to GenerateName,
                // "none".
                Assert.Equal("none", NamingRuleByParameter.AssignNamingPartParamInfo(null, infos, null, new List<string> { "mark" }, true).GenerateName(part, docH, "none"));
            }
        }

        [Fact]
        public void TheMarkingWindowsFrameNamingPreselectsTheMarkAndItsRuleThenNamesThePart()
        {
            using (var model = new FramedWallModel("Named wall", 1.5))
            {
                var part = MarkedOsbPart(model, "S-12");
                var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(model.Doc) });
                var infos = new ParamInfosByElementsProvider(docH).Provide(new[] { new ElementAndDocInstance { E = part } }).ToList();
                // Only the frame naming node is switched on, and the HostFrame tab needs its own
                // settings entry.
                var ui = new MarkingConfigUISettings { AddFrameNamingNode = true, AddPlatesMarkingNode = false, AddStudsMarkingNode = false, AddCltPanelsMarkingNode = false, AddFiltersNode = false, AddDetailsNode = false };
                ui.TabsUiSettings[MarkingUiCategory.HostFrame] = new MarkingTabUISettings();
                var sas = new MarkingConfigVM();

                // Parameter infos are supplied per category, and only HostFrame gets any here.
                var tree = new MarkingConfigTreeWindowVM(sas, ui, null, new Dictionary<MarkingUiCategory, List<ParamInfo>> { { MarkingUiCategory.HostFrame, infos } });

                // One frame node with the job, bundle and component name tabs; a configuration
                // without frame rules gets the default ones, each with the mark chosen.
                var node = Assert.Single(tree.TreeNodes);
                Assert.Equal(3, node.TabsProvider.Count);
                var rules = sas.FrameMarkingRules;
                // The node edits the very rules object inside the configuration, not a copy of it.
                Assert.Same(rules, node.Data);
                // The configuration had no frame rules, so the defaults were created with Mark
                // selected.
                Assert.Equal("Mark", Assert.Single(rules.FrameNamingRuleVM.SelectedItems).Value.P.Name);
                // Turns the window's selection into naming parts of the frame rule, which are then
                // bound to the infos like a saved rule.
                var rule = NamingRuleByParameter.FillNamingPartsFromSelectedVm(rules.FrameNamingRuleVM, rules.FrameNamingRule);
                rule = NamingRuleByParameter.AssignNamingPartParamInfo(rule, infos, null, null, false);
                Assert.Equal("S-12", rule.GenerateName(part, docH, "none"));
            }
        }
    }
}
