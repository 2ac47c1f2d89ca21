/*
 * Checks the editable TextNoteFormula, which keeps its Available and Selected item lists disjoint
 * and moves items between them with the Add, Remove, MoveUp and MoveDown commands. Also checks the
 * general settings, where text notes and tags exclude each other.
 */
using System.Linq;
using BelveTra.WorkshopDrawings.Features.TextNoteFormula;
using BelveTra.WorkshopDrawings.TextNote;
using Xunit;
using Formula = BelveTra.WorkshopDrawings.TextNote.TextNoteFormula.TextNoteFormula;

namespace BelveTra.Tests.WorkshopDrawings
{
    public class TextNoteFormulaTests
    {
        [Fact]
        public void EmptyFormulaFallsBackToTheNameAndKeepsListsDisjoint()
        {
            var formula = new Formula();
            // Synchronizing an empty selection falls back to DimensionName and leaves the other
            // two items available.
            formula.SynchronizeSelectedWithAvailabale();
            Assert.Equal(new[] { DimensionMarkMajorItemType.DimensionName }, formula.SelectedItems.Select(i => i.Parameter).ToArray());
            Assert.Equal(new[] { DimensionMarkMajorItemType.Quantity, DimensionMarkMajorItemType.DimensionComment },
                formula.AvailableItems.Select(i => i.Parameter).ToArray());

            formula.SelectedItems.Add(new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.DimensionName });
            // A duplicate DimensionName collapses to a single entry after synchronizing.
            formula.SynchronizeSelectedWithAvailabale();
            Assert.Single(formula.SelectedItems);
        }

        [Fact]
        public void CommandsMoveTheHighlightedPart()
        {
            var formula = new Formula();
            formula.AvailableItems[0].IsSelected = true;
            // Add moves the item flagged IsSelected from Available to the end of Selected:
            // Quantity goes first, then DimensionName, which has become Available[0].
            formula.Add.Execute(null);
            formula.AvailableItems[0].IsSelected = true;
            formula.Add.Execute(null);
            Assert.Equal(new[] { DimensionMarkMajorItemType.Quantity, DimensionMarkMajorItemType.DimensionName }, formula.SelectedItems.Select(i => i.Parameter).ToArray());

            // Items in the Selected list use IsSelectedSelected as their highlight, and the last
            // item cannot move down.
            formula.SelectedItems[1].IsSelectedSelected = true;
            Assert.False(formula.MoveDown.CanExecute(null));
            formula.MoveUp.Execute(null);
            Assert.Equal(DimensionMarkMajorItemType.DimensionName, formula.SelectedItems[0].Parameter);
            Assert.False(formula.MoveUp.CanExecute(null));

            // Remove returns the highlighted DimensionName to the end of Available, where it is
            // labelled "Text Note".
            formula.Remove.Execute(null);
            Assert.Equal(DimensionMarkMajorItemType.DimensionName, formula.AvailableItems.Last().Parameter);
            Assert.Equal("Text Note", formula.AvailableItems.Last().DisplayName);
        }

        [Fact]
        public void TextNotesAndTagsExcludeEachOther()
        {
            var settings = new TextNoteGeneralSettingsBase { CreateTags = true };
            Assert.False(settings.CreateTextNotes);
            settings.CreateTextNotes = true;
            Assert.False(settings.CreateTags);
            // Choosing the AboveLine position turns on underlining for the note.
            settings.TextNotePositionType = TextNotePosition.AboveLine;
            Assert.True(settings.IsTextNoteUnderlined);
        }
    }
}
