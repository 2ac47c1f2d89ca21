/*
 * Checks how TextNoteFormulaEvaluator builds a dimension's note from ordered formula items, each
 * with a prefix and a suffix. It also checks which dimensioned element supplies the parameter
 * value. The parameter reader and the group function are injected as lambdas.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.Model;
using BelveTra.ElementUtils;
using BelveTra.WorkshopDrawings.Features.TextNoteFormula;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNoteFormula;
using Xunit;
using Formula = BelveTra.WorkshopDrawings.TextNote.TextNoteFormula.TextNoteFormula;

namespace BelveTra.Tests.WorkshopDrawings
{
    public class TextNoteFormulaEvaluatorTests
    {
        [Fact]
        public void FormulaJoinsCountNameAndTheRuledElementsParameter()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var view = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, level.Id);
            var symbol = new FamilySymbol(new Family(doc, "Stud", BuiltInCategory.OST_StructuralFraming), "45x95");
            var references = new ReferenceArray();
            foreach (var name in new[] { "A", "B", "C" })
            {
                // Each stud's x comes from references.Size, which places A, B and C at 0, 1 and 2
                // in reference order.
                var stud = doc.Create.NewFamilyInstance(new XYZ(references.Size, 0, 0), symbol, level, StructuralType.NonStructural);
                stud.Name = name;
                references.Append(new Reference(stud));
            }
            var dimension = doc.Create.NewDimension(view, Line.CreateBound(new XYZ(0, 1, 0), new XYZ(2, 1, 0)), references);

            var formula = new Formula();
            formula.SelectedItems.Add(new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.Quantity, Prefix = "(", Suffix = "x) " });
            formula.SelectedItems.Add(new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.DimensionName });
            formula.SelectedItems.Add(new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.DimensionComment, Prefix = " - " });
            var text = new TextNoteText { Text = "Studs", Parameter = new DisplayModel("Mark", "Mark") };
            // The reader returns id + ":" + name, which makes the chosen element visible in the
            // output; only C has group 7.
            var evaluator = new TextNoteFormulaEvaluator((id, e) => id + ":" + e.Name, null, e => e.Name == "C" ? 7 : 0);

            // Quantity counts three references, DimensionName takes the text "Studs", and
            // DimensionComment reads Mark from C, the element whose group matches 7.
            Assert.Equal("(3x) Studs - Mark:C", evaluator.GetDimensionComment(dimension, formula, text, DimensionUtils.GetElements, -1, 7));
            // With a rule of -1, the first element, A, supplies the value.
            Assert.Equal("(3x) Studs - Mark:A", evaluator.GetDimensionComment(dimension, formula, text, DimensionUtils.GetElements, -1, -1));
            // When no element's group matches 6, the middle element, B, is expected.
            Assert.Equal("B", TextNoteFormulaEvaluator.GetElementToEvaluate(DimensionUtils.GetElements(dimension), 5, 6, e => 0).Name);
        }
    }
}
