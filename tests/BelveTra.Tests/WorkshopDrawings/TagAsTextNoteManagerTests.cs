/*
 * Checks that TagAsTextNoteManager tags one element of a dimension, picked by a category and group
 * rule. Three studs are dimensioned in a plan view and all report group 6, and the tag is expected
 * on the middle stud.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.Tag.TagAsTextNote;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;
using Xunit;

namespace BelveTra.Tests.WorkshopDrawings
{
    public class TagAsTextNoteManagerTests
    {
        [Fact]
        public void AGroupRulesDimensionTagsTheMiddleOfItsThreeMembersOfTheGroup()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var view = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, level.Id);
            var type = new FamilySymbol(new Family(doc, "Stud", BuiltInCategory.OST_StructuralFraming), "45x145");
            // The studs stand at x 1, 2 and 3, so in reference order the middle stud sits at index
            // 1.
            var studs = new[] { 1.0, 2, 3 }.Select(x => doc.Create.NewFamilyInstance(new XYZ(x, 0, 0), type, level, Autodesk.Revit.DB.Structure.StructuralType.Column)).ToList();
            var references = new ReferenceArray();
            studs.ForEach(s => references.Append(new Reference(s)));
            var dimension = doc.Create.NewDimension(view, Line.CreateBound(new XYZ(1, 1, 0), new XYZ(3, 1, 0)), references);
            // The bounds span x 0..4 and y 0..2 and serve as both the placement planes and the
            // element planes of the strategy.
            var bounds = FourBoundingPlanes.GetFourBoundingPlanes(XYZ.BasisY, XYZ.BasisX, new List<XYZ> { new XYZ(0, 0, 0), new XYZ(4, 2, 0) });

            // A rule of no category and group 6; every stud is of group 6.
            var tag = new TagAsTextNoteManager(bounds, view, new TextNoteGeneralSettingsBase(), new ClockwiseStrategy(view, bounds, bounds), -1, 6, e => 6)
                .CreateTagAsTextNote(dimension, PositionType.Top, null);

            Assert.NotNull(tag);
            // TaggedReference must point at studs[1], not at the first or the last referenced
            // stud.
            Assert.Equal(studs[1].Id, tag.TaggedReference.ElementId);
        }
    }
}
