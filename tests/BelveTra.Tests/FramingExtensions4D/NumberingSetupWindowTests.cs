/*
 * Checks the numbering setup window's view model against the setup written by
 * NumberingSetupTests.SetUp. The view model lists the linked Sort Mark configuration, and setting
 * a slot to none and saving leaves the numbering command with nothing to apply to the frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The numbering setup window (cNumberFrameElements; WPF, not opened under Mono) through its view model and
    /// its Save button (the configuration's Persist), on the setup of NumberingSetupTests.
    /// </summary>
    public class NumberingSetupWindowTests
    {
        [Fact]
        public void TheWindowOffersTheLinkedSortMarkConfigurationsAndASlotSetToNoneLeavesTheFramesUnnumbered()
        {
            using (var model = new FramedWallModel("Numbering window wall", 1.5))
            {
                NumberingSetupTests.SetUp(model);
                new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);

                // The view model is built from the repository's default item, which is the setup
                // SetUp persisted.
                var window = new NumberingSetupTreeWindowVm(NumberingSetupRepository.GetRepository(model.Doc).GetDefaultConfigItem(), model.Doc);

                // The single tree node holds three tabs.
                Assert.Equal(3, window.TreeNodes.Single().TabsProvider.Count);
                var framing = window.SAS.SortStrFamings;
                // The combobox lists the -1 entry, matched by its id only, followed by Along X,
                // the configuration found in the linked folder.
                Assert.Equal(new[] { "-1", "Along X" }, framing.ComboboxSource.Select(x => x.Id == "-1" ? "-1" : x.Name));
                Assert.Equal("Along X", framing.Items[0].Item.Name);
                // An id of -1 selects no configuration; the slot then turns read-only and
                // unselected.
                framing.Items[0].Item.Id = "-1";
                Assert.True(framing.Items[0].IsReadOnly);
                Assert.False(framing.Items[0].IsSelected);
                // Saving persists the changed setup, so the numbering run that follows reads the
                // empty slot.
                Assert.True(window.SAS.Model.Persist());

                Assert.Equal(Result.Succeeded, new SortMarkAllFramesByNumberingSetup(model.Doc, Path.GetTempPath()).SortMark("Numbering"));
                var members = NumberingSetupTests.Members(model, model.Wall);
                Assert.NotEmpty(members);
                // With no configuration in the framing slot, the command still succeeds but writes
                // no mark.
                Assert.All(members, m => Assert.Null(NumberingSetupTests.Value(m, "FM SortMark")));
            }
        }
    }
}
