/*
 * Checks that TextNoteManager places a note on the dimension's bound chosen by the position
 * strategy. The note is moved outward by the settings offset times the view scale, and each
 * created note is recorded. A second test shows that null settings still produce a note.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;
using Xunit;

namespace BelveTra.Tests.WorkshopDrawings
{
    public class TextNoteManagerTests
    {
        [Fact]
        public void NoteIsPlacedOnItsBoundShiftedByTheScaledOffset()
        {
            var doc = new Document();
            var view = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, Level.Create(doc, 0).Id);
            view.Scale = 50;
            var noteType = new TextNoteType(doc);
            // Text size is stored in feet, so 2.5 mm is given as 2.5 / 304.8.
            noteType.AddParameter(new Parameter(BuiltInParameter.TEXT_SIZE, "Text Size", StorageType.Double, 2.5 / 304.8));
            var bounds = FourBoundingPlanes.GetFourBoundingPlanes(XYZ.BasisY, XYZ.BasisX, new List<XYZ> { new XYZ(0, 0, 0), new XYZ(4, 2, 0) });
            var dimension = doc.Create.NewDimension(view, Line.CreateBound(new XYZ(1, 1, 0), new XYZ(3, 1, 0)), new ReferenceArray());
            var settings = new TextNoteGeneralSettingsBase { Offset = 0.01 };
            // The same bounds act as placement and element planes, so Top resolves to the right
            // bound at x 4.
            var manager = new TextNoteManager(noteType, view, settings, new ClockwiseStrategy(view, bounds, bounds));

            var note = manager.CreateTextNote(dimension, PositionType.Top, "2x");

            Assert.Equal("2x", note.Text);
            // An offset of 0.01 times a scale of 50 is 0.5 feet, which moves the note from x 4 to
            // x 4.5 along the Top direction.
            Assert.True(new XYZ(4.5, 1, 0).IsAlmostEqualTo(note.Coord));
            Assert.Equal(noteType.Id, note.GetTypeId());
            Assert.Equal(PositionType.Top, manager.CreatedTextNotes[0].SimplifiedPosition);
            // The recorded DimensionOrigin keeps the unshifted bound point (4,1), and
            // SimplifiedPosition keeps the requested position.
            Assert.True(new XYZ(4, 1, 0).IsAlmostEqualTo(manager.CreatedTextNotes[0].DimensionOrigin));
        }

        [Fact]
        public void NoteIsCreatedWithoutSettings()
        {
            var doc = new Document();
            var view = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, Level.Create(doc, 0).Id);
            var bounds = FourBoundingPlanes.GetFourBoundingPlanes(XYZ.BasisY, XYZ.BasisX, new List<XYZ> { new XYZ(0, 0, 0), new XYZ(4, 2, 0) });
            var dimension = doc.Create.NewDimension(view, Line.CreateBound(new XYZ(1, 1, 0), new XYZ(3, 1, 0)), new ReferenceArray());
            var noteType = new TextNoteType(doc);
            noteType.AddParameter(new Parameter(BuiltInParameter.TEXT_SIZE, "Text Size", StorageType.Double, 2.5 / 304.8));
            // Null settings are accepted, and the note is still created with the given text.
            var manager = new TextNoteManager(noteType, view, null, new ClockwiseStrategy(view, bounds, bounds));

            Assert.Equal("2x", manager.CreateTextNote(dimension, PositionType.Top, "2x").Text);
        }
    }
}
