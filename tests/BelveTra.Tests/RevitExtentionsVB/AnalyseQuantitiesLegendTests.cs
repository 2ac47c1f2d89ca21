using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.VB;
using Xunit;

namespace BelveTra.Tests.RevitExtentionsVB
{
    /// <summary>
    /// The legend table of the quantity analysis: the header cell picked in the view (a legend text,
    /// a caption and a detail line giving the cell width) is arrayed to the right, one cell width a
    /// copy, and the captions of the copies take the names of the counted types.
    /// </summary>
    public class AnalyseQuantitiesLegendTests
    {
        [Fact]
        public void TheHeaderCellIsArrayedToTheRightWithTheTypeNames()
        {
            var doc = new Document("Flat");
            Level level = Level.Create(doc, 0);
            level.Name = "Level 1";
            // A family is no element of its category (the stand-in gives it one).
            var family = new Family(doc, "Single Door", BuiltInCategory.OST_Doors) { Category = null };
            foreach (string name in new[] { "800", "900" })
            {
                var type = new FamilySymbol(family, name);
                type.AddParameter(new Parameter(BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM, "Family and Type", StorageType.String, "Single Door: " + name));
                doc.Create.NewFamilyInstance(XYZ.Zero, type, level, StructuralType.NonStructural);
            }
            var view = ViewDrafting.Create(doc, new ViewFamilyType(doc, ViewFamily.Drafting).Id);
            // A metric document's legend text is an "M_" family.
            var textType = new AnnotationSymbolType(new Family(doc, "M_SM_Legend Parameter Text", BuiltInCategory.OST_GenericAnnotation), "M_SM_Legend Parameter Text");
            textType.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME, "Type Name", StorageType.String, textType.Name));
            var text = doc.Create.NewFamilyInstance(new XYZ(0.5, -0.5, 0), textType, view);
            text.AddParameter(new Parameter(BuiltInParameter.SYMBOL_ID_PARAM, "Type", StorageType.ElementId, textType.Id));
            text.AddParameter(new Parameter("Text", StorageType.String, ""));
            var caption = TextNote.Create(doc, view.Id, new XYZ(0.5, 0.5, 0), "Type", new TextNoteOptions());
            var cellLine = new DetailLine(doc, Line.CreateBound(XYZ.Zero, new XYZ(3, 0, 0)), view);
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) { ActiveView = view } };
            uiApp.ActiveUIDocument.Selection.SetElementIds(new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Doors).WhereElementIsNotElementType().ToElementIds());
            foreach (Element picked in new Element[] { text, caption, cellLine })
                uiApp.ActiveUIDocument.Selection.Picks.Enqueue(picked);

            // The analysis dialog asks for the array table once, then closes; the array dialog
            // arrays the header cell horizontally, then OK.
            var exits = new System.Collections.Generic.Queue<string>(new[] { "ArrayTable", "Horizontal", "OK", "" });
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name.StartsWith("Form")).ToList())
                {
                    form.GetType().GetField("ExitCode").SetValue(form, exits.Dequeue());
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                using (var transaction = new Transaction(doc, "Analyse quantities"))
                {
                    transaction.Start();
                    Assert.Equal(Result.Succeeded, new AnalyzeQuantities(uiApp, "Analyse quantities").InformationDetailing());
                    transaction.Commit();
                }
            }
            finally
            {
                timer.Stop();
            }

            var captions = new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>().Where(t => t.Id != caption.Id).ToList();
            Assert.Equal(new[] { "Doors : Single Door: 800" }, captions.Select(t => t.Text));
            var legendTexts = new FilteredElementCollector(doc).OfClass(typeof(AnnotationSymbol)).Cast<AnnotationSymbol>();
            Assert.Equal(new[] { 0.5, 3.5 }, legendTexts.Select(t => ((LocationPoint)t.Location).Point.X).OrderBy(x => x));
        }
    }
}
