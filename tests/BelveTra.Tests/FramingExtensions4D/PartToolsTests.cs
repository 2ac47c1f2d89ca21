/*
 * Runs the part tools on the sheathed wall of PartSplitTests. ResetAndSplitSelectedPart splits one
 * part by its layer's configuration, or, in a ModifyPartSplit subclass, by a configuration handed
 * to it. SheathingManager.ResetParts then removes the pieces of the selected wall again.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The part tools of the framing manifest on the sheathed wall of PartSplitTests: splitting a
    /// picked part (what the split window's pick runs, cSplitSelectedPart) and resetting the parts
    /// of the selected wall (cResetSheathing), and modifying a part's split (cModifyPartSplit).
    /// </summary>
    public class PartToolsTests
    {
        /// <summary>The part split modifier once its window hands over the configuration the user picked.</summary>
        private class PickedSplit : ModifyPartSplit
        {
            /// <summary>
            /// Swaps the repository for a DummyPartOrSheathingRepository that holds the picked
            /// configuration, so the modifier reads that configuration.
            /// </summary>
            public PickedSplit(UIDocument uiDoc, PartOrSheathingConfiguration picked) : base(uiDoc) => SheathingConfigRepository = new DummyPartOrSheathingRepository(picked);
        }

        [Fact]
        public void AModifiedSplitCutsTheSplitPartAgainByTheConfigurationPickedInsteadOfItsLayers()
        {
            using (var model = PartSplitTests.SheathedWall())
            {
                var part = PartSplitTests.SheathingPart(model);
                // The part is first split by its layer's configuration, giving 3.0, 3.5, 3.5 as in
                // PartSplitTests.
                new PartSplitter(model.Doc).ResetAndSplitSelectedPart(part, model.Doc);
                Assert.Equal(new[] { 3.0, 3.5, 3.5 }, PartSplitTests.Pieces(part));
                var picked = new SheathingConfigurationVM { ConfigurationName = "OSB 2.5 ft" };
                // 2.5 ft sheets in both orientations, laid along the studs but not aligned with
                // them, so the cuts fall every 2.5 ft.
                foreach (var sheet in new[] { picked.SheatingDimensionSettings.Vertical, picked.SheatingDimensionSettings.Horizontal })
                {
                    sheet.Width = 2.5;
                    sheet.Length = 10;
                }
                picked.SheatingLayoutSettings.OuterSheathing.FirstLayer.ParallelToStudJoist = true;
                picked.SheatingLayoutSettings.OuterSheathing.FirstLayer.AllignWithStuds = false;

                Assert.Equal(Result.Succeeded, new PickedSplit(new UIDocument(model.Doc), new PartOrSheathingConfiguration(picked, null, FrameLayerType.Sheeting)).ResetAndSplitSelectedPart(part, model.Doc));

                // The 10 ft part in 2.5 ft steps gives four equal pieces, which replace the
                // earlier three.
                Assert.Equal(new[] { 2.5, 2.5, 2.5, 2.5 }, PartSplitTests.Pieces(part));
            }
        }

        [Fact]
        public void APickedSheathingPartIsSplitByItsLayersConfigurationAndResettingTheWallJoinsItAgain()
        {
            using (var model = PartSplitTests.SheathedWall())
            {
                var part = PartSplitTests.SheathingPart(model);

                Assert.Equal(Result.Succeeded, new PartSplitter(model.Doc).ResetAndSplitSelectedPart(part, model.Doc));
                Assert.Equal(new[] { 3.0, 3.5, 3.5 }, PartSplitTests.Pieces(part));

                // ResetParts takes the UI document, so the wall is selected and an isometric 3D
                // view is made active beforehand.
                var uiDoc = new UIDocument(model.Doc) { ActiveView = View3D.CreateIsometric(model.Doc, ElementId.InvalidElementId) };
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                Assert.Equal(Result.Succeeded, new SheathingManager(model.Doc).ResetParts(uiDoc));
                // No pieces are left on the part, and the wall keeps its two parts.
                Assert.Empty(PartSplitTests.Pieces(part));
                Assert.Equal(2, PartUtils.GetAssociatedParts(model.Doc, model.Wall.Id, true, false).Count);
            }
        }
    }
}
