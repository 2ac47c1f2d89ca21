/*
 * Runs the sort-and-cope commands end to end on framing built in a fresh document, then checks the
 * copes, end extensions and coping distances they leave behind. Each test builds members, selects
 * elements or queues picks, and schedules an answer for the form the command will open. Only after
 * that does it run the command. Answers go through Application.Idle, so they must be registered
 * before the command shows its modal form. Lengths are in feet; the values typed into the forms
 * are millimetres, and Mm converts them for the checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.SortAndCope.Commands;
using BelveTra.Revit.SortAndCope.ExternalCommands;
using BelveTra.Revit.SortAndCope.Forms;
using Xunit;

namespace BelveTra.Tests.SortAndCope
{
    /// <summary>
    /// The commands that Core's switch starts once the licence check has passed, run on framing made
    /// with the Revit stand-in (lengths in feet, the form in millimetres); the user answers the forms.
    /// </summary>
    public class SortAndCopeTests
    {
        /// <summary>
        /// B is the beam width and H its height, both in feet, and ColumnB is the column width. Mm
        /// is one millimetre in feet, since a foot is 304.8 mm, so 25 mm becomes 25 * Mm ≈ 0.0820
        /// ft.
        /// </summary>
        private const double B = 0.15, H = 2 * B, ColumnB = 0.3, Mm = 1 / 304.8;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets an empty document of its
        /// own.
        /// </summary>
        private readonly Document _doc = new Document();
        private readonly Level _level;
        private readonly FamilySymbol _beamType, _columnType;
        private readonly UIApplication _uiApp;

        public SortAndCopeTests()
        {
            // All members are placed on this one level at elevation 0.
            _level = Level.Create(_doc, 0);
            // Beam and column types carry "b" and "h" parameters, with h twice b, so beams are
            // 0.15 ft wide and 0.3 ft high, and columns are 0.3 ft wide.
            _beamType = Type("Timber", "45x150", BuiltInCategory.OST_StructuralFraming, B);
            _columnType = Type("Column", "300x300", BuiltInCategory.OST_StructuralColumns, ColumnB);
            // The commands read the document and the selection through ActiveUIDocument, so this
            // ties them to _doc and to what Select sets.
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
        }

        private FamilySymbol Type(string family, string name, BuiltInCategory category, double b)
        {
            // For b = 0.15 this gives b = 0.15 and h = 0.3.
            var type = new FamilySymbol(new Family(_doc, family, category), name);
            type.AddParameter(new Parameter("b", StorageType.Double, b));
            type.AddParameter(new Parameter("h", StorageType.Double, 2 * b));
            return type;
        }

        /// <summary>A framing member with the end extensions and the coping distance Revit gives framing.</summary>
        private FamilyInstance Member(FamilySymbol type, XYZ start, XYZ end, StructuralType structuralType = StructuralType.Beam)
        {
            // The extension and coping-distance parameters all start at 0, so any non-zero value
            // afterwards was written by the command under test.
            var member = _doc.Create.NewFamilyInstance(Line.CreateBound(start, end), type, _level, structuralType);
            member.AddParameter(new Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION, "Start Extension", StorageType.Double, 0.0));
            member.AddParameter(new Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION, "End Extension", StorageType.Double, 0.0));
            member.AddParameter(new Parameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE, "Coping Distance", StorageType.Double, 0.0));
            return member;
        }

        /// <summary>
        /// Every beam lies at z = 3, so beams meet exactly where their plan lines meet.
        /// </summary>
        private FamilyInstance Beam(double x0, double y0, double x1, double y1) => Member(_beamType, new XYZ(x0, y0, 3), new XYZ(x1, y1, 3));

        /// <summary>
        /// The given elements replace the whole selection.
        /// </summary>
        private void Select(params Element[] elements) => _uiApp.ActiveUIDocument.Selection.SetElementIds(elements.Select(e => e.Id).ToList());

        private static double Get(Element e, BuiltInParameter p) => e.get_Parameter(p).AsDouble();

        /// <summary>
        /// Order does not matter in this check. Called with no "by" members, it is true only when
        /// the beam has no copes at all.
        /// </summary>
        private static bool Coped(FamilyInstance beam, params FamilyInstance[] by) =>
            beam.GetCopingIds().OrderBy(i => i.IntegerValue).SequenceEqual(by.Select(b => b.Id).OrderBy(i => i.IntegerValue));

        /// <summary>Plays the user: answers the next form that opens.</summary>
        private static void OnNextForm(Action<Form> answer)
        {
            // The handler is declared as null first so that the lambda can refer to itself when it
            // unsubscribes.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // Idle keeps firing while a modal form runs its own message loop. Until a visible
                // form owned by this thread appears, the handler just returns and waits.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !f.InvokeRequired);
                if (form == null) return;
                // The handler unsubscribes before answering, so the Idle events raised while the
                // form closes cannot answer a later form a second time.
                Application.Idle -= idle;
                answer(form);
            };
            Application.Idle += idle;
        }

        /// <summary>Fills the controls of the next form, named by their keys, and presses OK.</summary>
        private static void Answer(params (string control, object value)[] values) => OnNextForm(form =>
        {
            foreach (var (name, value) in values)
            {
                // Controls are found by Name anywhere in the form's tree. Single fails the test if
                // a name is missing or found twice.
                Control control = form.Controls.Find(name, true).Single();
                // Check boxes and radio buttons take a bool. Any other control gets the value's
                // text, so 25 is typed as "25".
                if (control is CheckBox box) box.Checked = (bool)value;
                else if (control is RadioButton radio) radio.Checked = (bool)value;
                else control.Text = value.ToString();
            }
            ((Button)form.AcceptButton).PerformClick();
        });

        [Fact]
        public void CommandStartedAsTheHostStartsItIsRefusedByTheLicenceCheckAndChangesNothing()
        {
            // The joist runs from (3,5) to (3,0), so its end touches the main beam's axis at y =
            // 0.
            FamilyInstance main = Beam(0, 0, 10, 0), joist = Beam(3, 5, 3, 0);
            Select(main);
            Form shown = null;
            // Whatever form opens first is recorded and closed without an answer.
            OnNextForm(form => { shown = form; form.Close(); });
            string message = null;

            new cCopingAlong().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet());

            Assert.NotNull(shown);
            // The form that appeared is not the distance form, so the command stopped before
            // asking for a distance.
            Assert.IsNotType<GetCopingDistanceForm>(shown);
            // The joist has no copes and its end extension is still 0.
            Assert.True(Coped(joist) && Get(joist, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION) == 0);
        }

        [Fact]
        public void CancellingTheDistanceLeavesTheBeamsAsTheyWere()
        {
            FamilyInstance main = Beam(0, 0, 10, 0), joist = Beam(3, 5, 3, 0);
            Select(main);
            // Pressing Cancel on the distance form still returns Succeeded, but no beam is
            // changed.
            OnNextForm(form => ((Button)form.CancelButton).PerformClick());

            Assert.Equal(Result.Succeeded, ExternalCommandCopingAlong.CopingAlong(_uiApp, false));

            Assert.True(Coped(joist) && Get(joist, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION) == 0);
        }

        [Fact]
        public void BeamsEndingOnTheMainBeamAreExtendedToItsFarSideAndCopedWithTheDistance()
        {
            var main = Beam(0, 0, 10, 0);
            // endsOn ends on the main beam and startsOn starts on it. crosses passes through the
            // main beam's middle, and away runs parallel at y = 2 and never touches it.
            FamilyInstance endsOn = Beam(3, 5, 3, 0), startsOn = Beam(7, 0, 7, -5), crosses = Beam(5, -2, 5, 2), away = Beam(0, 2, 10, 2);
            Select(main);
            Answer(("CopingDistanceTo", 25));

            Assert.Equal(Result.Succeeded, ExternalCommandCopingAlong.CopingAlong(_uiApp, false));

            Assert.True(Coped(endsOn, main) && Coped(startsOn, main));
            // The end on the main beam gets −B/2 = −0.075 ft, and the other end stays 0.
            Assert.Equal(-B / 2, Get(endsOn, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9);
            Assert.Equal(0, Get(endsOn, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION), 9);
            Assert.Equal(-B / 2, Get(startsOn, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION), 9);
            // The 25 typed into the form is stored as 25 * Mm ≈ 0.0820 ft, compared to six places.
            Assert.Equal(25 * Mm, Get(startsOn, BuiltInParameter.STRUCTURAL_COPING_DISTANCE), 6);
            // Beams that cross or miss the main beam stay uncoped, and the main beam itself gets
            // no cope.
            Assert.True(Coped(crosses) && Coped(away) && Coped(main));
        }

        [Fact]
        public void SelectedBeamsAreCopedWhereTheyEndOnEachOther()
        {
            // notSelected also ends on the main beam, but it is left out of the selection, so it
            // must stay uncoped.
            FamilyInstance main = Beam(0, 0, 10, 0), endsOn = Beam(3, 5, 3, 0), startsOn = Beam(7, 0, 7, -5), notSelected = Beam(5, 5, 5, 0);
            // This beam is 4 ft long and ends at (9,0) at 60° to the main beam. Its start is (9 −
            // 2, 3.464) = (7, 3.464).
            FamilyInstance skewed = Beam(9 - 4 * Math.Cos(Math.PI / 3), 4 * Math.Sin(Math.PI / 3), 9, 0);
            Select(main, endsOn, startsOn, skewed);
            Answer(("CopingDistanceTo", 12));

            Assert.Equal(Result.Succeeded, ExternalCommandCopingSelected.CopingSelected(_uiApp, false));

            Assert.True(Coped(endsOn, main) && Coped(startsOn, main) && Coped(main) && Coped(notSelected));
            Assert.Equal(-B / 2, Get(endsOn, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9);
            Assert.Equal(-B / 2, Get(startsOn, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION), 9);
            Assert.Equal(12 * Mm, Get(startsOn, BuiltInParameter.STRUCTURAL_COPING_DISTANCE), 6);
            // At 60°: half the main beam's width over sin 60° plus half its own over tan 60°.
            Assert.Equal(-(B / 2 / Math.Sin(Math.PI / 3) + B / 2 / Math.Tan(Math.PI / 3)), Get(skewed, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9);
        }

        [Fact]
        public void BeamBetweenTwoMainBeamsIsCopedAtBothEnds()
        {
            // The second main beam twice as wide as the first.
            var wide = Type("Timber", "90x300", BuiltInCategory.OST_StructuralFraming, 2 * B);
            // main1 at y = 0 is B wide and main2 at y = 5 is 2B wide, and between spans from one
            // to the other. outside only starts on main2, so it must stay uncoped.
            FamilyInstance main1 = Beam(0, 0, 10, 0), main2 = Member(wide, new XYZ(0, 5, 3), new XYZ(10, 5, 3)), between = Beam(4, 0, 4, 5), outside = Beam(6, 5, 6, 9);
            Select(main1, main2);
            Answer(("CopingDistanceTo", 10));

            Assert.Equal(Result.Succeeded, ExternalCommandCopingBetween.CopingBetween(_uiApp, false));

            Assert.True(Coped(between, main1, main2));
            // At each end half that main beam's width plus half its own (square joint).
            Assert.Equal(-B, Get(between, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION), 9);
            // At main2 the extension is 2B/2 + B/2 = 1.5B = −0.225 ft, and at main1 it is B/2 +
            // B/2 = B = −0.15 ft.
            Assert.Equal(-1.5 * B, Get(between, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9);
            Assert.Equal(10 * Mm, Get(between, BuiltInParameter.STRUCTURAL_COPING_DISTANCE), 6);
            Assert.True(Coped(outside) && Coped(main1) && Coped(main2));
        }

        [Fact]
        public void BeamBetweenTwoMainBeamsIsCopedAtBothEndsInTheBeamsOwnDocument()
        {
            var wide = Type("Timber", "90x300", BuiltInCategory.OST_StructuralFraming, 2 * B);
            FamilyInstance main1 = Beam(0, 0, 10, 0), main2 = Member(wide, new XYZ(0, 5, 3), new XYZ(10, 5, 3)), between = Beam(4, 0, 4, 5);

            // Called directly, with no form and no selection. The distance goes in as feet, 10 *
            // Mm.
            ExternalCommandCopingBetween.MakeCopingEPP(main1, main2, 10 * Mm);

            Assert.True(Coped(between, main1, main2));
            // The end at the wide main beam takes that beam's half width.
            Assert.Equal(-B, Get(between, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION), 9);
            Assert.Equal(-1.5 * B, Get(between, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9);
        }

        [Fact]
        public void FirstPickedBeamIsCopedWithTheSecondAndGetsTheDistance()
        {
            FamilyInstance main = Beam(0, 0, 10, 0), joist = Beam(4, 6, 4, 0);
            // The first pick is the beam that gets coped, and the second pick is the beam it is
            // coped against.
            _uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(joist));
            _uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(main));
            Answer(("CopingDistanceTo", 15));

            Assert.Equal(Result.Succeeded, ExternalCommandCope.CopeSelected(_uiApp));

            Assert.True(Coped(joist, main) && Coped(main));
            Assert.Equal(-B / 2, Get(joist, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9);
            Assert.Equal(15 * Mm, Get(joist, BuiltInParameter.STRUCTURAL_COPING_DISTANCE), 6);
        }

        [Fact]
        public void CancellingThePickEndsTheCopeCommand()
        {
            Beam(0, 0, 10, 0);

            // With no picks queued, the pick is cancelled and the command returns Cancelled
            // without a form.
            Assert.Equal(Result.Cancelled, ExternalCommandCope.CopeSelected(_uiApp));
        }

        [Fact]
        public void CopingDistanceFromOneValueChangesToAnotherInTheWholeProject()
        {
            // Two beams hold 25 mm and one holds 10 mm. Only a is selected, but the whole project
            // is searched.
            FamilyInstance a = Beam(0, 0, 10, 0), b = Beam(0, 2, 10, 2), c = Beam(0, 4, 10, 4);
            a.get_Parameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE).Set(25 * Mm);
            b.get_Parameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE).Set(25 * Mm);
            c.get_Parameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE).Set(10 * Mm);
            Select(a);
            // With From = 25, To = 40 and CopingDistanceAll off, only members holding 25 mm
            // change. b changes too even though it is not selected, while c at 10 mm keeps its
            // value.
            Answer(("CopingDistanceFrom", 25), ("CopingDistanceTo", 40), ("CopingDistanceAll", false), ("CopingInAllProject", true));

            // The command receives an empty dictionary.
            Assert.Equal(Result.Succeeded, new ExternalCommandChangeCopingDistance().ChangeCopingDistance(new Dictionary<string, object>(), _uiApp));

            Assert.Equal(40 * Mm, Get(a, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE), 6);
            Assert.Equal(40 * Mm, Get(b, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE), 6);
            Assert.Equal(10 * Mm, Get(c, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE), 6);
        }

        [Fact]
        public void CopingDistanceAlsoChangesOnTrussMembersWhenOnlyBeamsAreSelected()
        {
            // The truss runs along the x axis from the origin to (10,0,0).
            var truss = Truss.Create(_doc, new TrussType(_doc).Id, ElementId.InvalidElementId, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)));
            // This member is hosted by the truss and is not selected. Its 25 mm must still become
            // 40 mm.
            FamilyInstance beam = Beam(0, 2, 10, 2), member = _doc.Create.NewFamilyInstance(XYZ.Zero, _beamType, truss, _level, StructuralType.Beam);
            member.AddParameter(new Parameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE, "Coping Distance", StorageType.Double, 25 * Mm));
            beam.get_Parameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE).Set(25 * Mm);
            Select(beam);
            Answer(("CopingDistanceFrom", 25), ("CopingDistanceTo", 40), ("CopingDistanceAll", false), ("CopingInAllProject", true));

            Assert.Equal(Result.Succeeded, new ExternalCommandChangeCopingDistance().ChangeCopingDistance(new Dictionary<string, object>(), _uiApp));

            Assert.Equal(40 * Mm, Get(member, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE), 6);
        }

        [Fact]
        public void BeamsEndingAtASelectedColumnAreCopedAgainstIt()
        {
            // The column stands at the origin from z = 0 to z = 6, so the beams at z = 3 meet it
            // halfway up.
            var column = Member(_columnType, new XYZ(0, 0, 0), new XYZ(0, 0, 6), StructuralType.Column);
            // fromColumn starts on the column's axis and toColumn ends on it. passing runs at y =
            // 1, clear of the column's half width of 0.15 ft.
            FamilyInstance fromColumn = Beam(0, 0, 5, 0), toColumn = Beam(0, 6, 0, 0), passing = Beam(-3, 1, 3, 1);
            Select(column);
            Answer(("CopingDistanceTo", 20));

            Assert.Equal(Result.Succeeded, new ExternalCommandCopingColumns(_uiApp).MakeCoping());

            Assert.True(Coped(fromColumn, column) && Coped(toColumn, column) && Coped(passing));
            // The end against the column is set to −ColumnB / 2 = −0.15 ft.
            Assert.Equal(-ColumnB / 2, Get(fromColumn, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION), 9);
            Assert.Equal(-ColumnB / 2, Get(toColumn, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9);
            Assert.Equal(20 * Mm, Get(toColumn, BuiltInParameter.STRUCTURAL_COPING_DISTANCE), 6);
        }

        [Fact]
        public void TrussWebsAreCopedToTheChordsAndChordsKeepNoCopesBetweenThemselves()
        {
            var truss = Truss.Create(_doc, new TrussType(_doc).Id, ElementId.InvalidElementId, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)));
            FamilyInstance Add(XYZ start, XYZ end, TrussMemberType type)
            {
                var member = Member(_beamType, start, end);
                // Each member is marked as web or chord both by its structural usage and by the
                // role it is given in the truss.
                member.StructuralUsage = type == TrussMemberType.Web ? StructuralInstanceUsage.TrussWeb : StructuralInstanceUsage.TrussChord;
                truss.AddMember(member.Id, type);
                return member;
            }
            // The bottom chord lies along x, and the two top chords meet at the ridge at (5,0,2).
            // The post stands under the ridge, and the diagonal runs from (2.5,0,0) up to the
            // ridge.
            FamilyInstance bottom = Add(XYZ.Zero, new XYZ(10, 0, 0), TrussMemberType.BottomChord);
            FamilyInstance left = Add(XYZ.Zero, new XYZ(5, 0, 2), TrussMemberType.TopChord);
            FamilyInstance right = Add(new XYZ(5, 0, 2), new XYZ(10, 0, 0), TrussMemberType.TopChord);
            FamilyInstance post = Add(new XYZ(5, 0, 0), new XYZ(5, 0, 2), TrussMemberType.Web);
            FamilyInstance diagonal = Add(new XYZ(2.5, 0, 0), new XYZ(5, 0, 2), TrussMemberType.Web);
            // The truss itself is selected, not its members.
            Select(truss);
            Answer(("CopingDistanceTo", 5));

            Assert.Equal(Result.Succeeded, new ExternalCommandCopingTruss(_uiApp).CopingAlong());

            // The post touches the bottom chord at its foot and both top chords at the ridge, so
            // all three cope it. The chords keep no copes.
            Assert.True(Coped(post, bottom, left, right) && Coped(bottom) && Coped(left) && Coped(right));
            // The chords meeting each other get back the extensions they had.
            Assert.All(new[] { bottom, left, right }, c => Assert.Equal(0, Get(c, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION) + Get(c, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION), 9));
            // Truss members lie in the truss plane, where a chord's half width is half its height.
            Assert.Equal(-H / 2, Get(post, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION), 9);
            // The sloped web is also coped by the upright one it meets under the ridge.
            Assert.True(Coped(diagonal, bottom, left, right, post));
            // The 5 mm distance is read back as 5 * Mm ft.
            Assert.Equal(5 * Mm, Get(diagonal, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE), 6);
        }

        [Fact]
        public void ExtensionToTheFarSideGrowsWithTheSkewAndWithTheSlopeOfTheBeam()
        {
            // This section has b = 0.4 and h = 0.8.
            var type = Type("Steel", "400", BuiltInCategory.OST_StructuralFraming, 0.4);
            Line main = Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0));
            // The skewed member starts on the main line and meets it at 60° in plan, giving 0.5 /
            // 0.866 + 0.2 / 1.732 ≈ 0.6928. The sloped member is square in plan but rises at 30°,
            // giving 0.5 + 0.8 · 0.5774 ≈ 0.9619.
            var skewed = Member(type, new XYZ(5, 0, 0), new XYZ(5 + Math.Cos(Math.PI / 3), Math.Sin(Math.PI / 3), 0));
            var sloped = Member(type, new XYZ(5, 0, 0), new XYZ(5, Math.Cos(Math.PI / 6), Math.Sin(Math.PI / 6)));

            // 0.5 / sin 60° + (0.4 / 2) / tan 60°; square in plan, the slope adds h · tan 30°.
            Assert.Equal(0.5 / Math.Sin(Math.PI / 3) + 0.2 / Math.Tan(Math.PI / 3),
                BelveTra.Revit.SortAndCope.Core.Core.CalculateDelta(main, (Line)((LocationCurve)skewed.Location).Curve, 0.5, skewed), 9);
            Assert.Equal(0.5 + 0.8 * Math.Tan(Math.PI / 6),
                BelveTra.Revit.SortAndCope.Core.Core.CalculateDelta(main, (Line)((LocationCurve)sloped.Location).Curve, 0.5, sloped), 9);
        }

        [Fact]
        public void CopesAreRemovedFromTheSelectedBeamsOnly()
        {
            FamilyInstance main = Beam(0, 0, 10, 0), joist = Beam(3, 5, 3, 0), other = Beam(7, 5, 7, 0);
            // The copes are added directly, so both beams start out coped by the main beam, but
            // only the joist is selected.
            joist.AddCoping(main);
            other.AddCoping(main);
            Select(joist);

            // Only the selected joist loses its cope, and other keeps its cope by the main beam.
            Assert.Equal(Result.Succeeded, ExternalCommandRemoveCopings.RemoveCopings(_uiApp));

            Assert.True(Coped(joist) && Coped(other, main));
        }
    }
}
