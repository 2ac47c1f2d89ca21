/*
 * Tests the two assembly name validators, which answer a bad name by showing a modal message box.
 * Before each Validate call that should show a box, a handler is hooked to Application.Idle. The
 * handler fires while the box pumps messages, takes the topmost visible form, and clicks a button
 * or closes the form. A valid name shows no box, so no hook is set before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The names of new assemblies: a name with characters Revit refuses, or a blank mark, is
    /// refused with a question to the user (skip this host or cancel); the user answers the box.
    /// </summary>
    public class AssemblyNameValidationTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// document and wall.
        /// </summary>
        private readonly Wall _wall;

        public AssemblyNameValidationTests()
        {
            var doc = new Document();
            // Only the host is needed here: the validators take this wall, either directly or
            // wrapped in FramingHost.
            _wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc) { Width = 0.5 }.Id, Level.Create(doc, 0).Id, 8, 0, false, false);
        }

        /// <summary>Presses, in the next box shown, the button whose caption contains the text; gives the captions shown.</summary>
        private static List<string> Press(string caption)
        {
            // The handler fills this list when it runs, so the caller sees the captions only after
            // the next Validate call has shown and dismissed a box.
            var shown = new List<string>();
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // The last visible open form is taken as the box just shown; until one exists, the
                // handler returns at each idle and stays attached.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form == null) return;
                // The handler detaches itself before clicking, so it acts on one box only.
                Application.Idle -= idle;
                var buttons = Descendants(form).OfType<Button>().ToList();
                shown.AddRange(buttons.Select(b => b.Text));
                // Matching is by substring, so "Cancel" finds "&Cancel", whose ampersand marks the
                // access key; First throws if no caption matches.
                buttons.First(b => b.Text.Contains(caption)).PerformClick();
            };
            Application.Idle += idle;
            return shown;
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each child before its own descendants, so
        /// buttons nested in panels are found too.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

        [Fact]
        public void AFrameAssemblyNameIsValidUnlessItIsBlankOrHoldsCharactersRevitRefuses()
        {
            var validator = new FrameAssemblyNameValidator(new FramingHost(_wall), true);

            Assert.Equal(ValidationResult.Valid, validator.Validate("W-1.2"));
            // "W:1" is expected to be refused, and pressing Cancel makes Validate return
            // InvalidAndCancelOperation.
            Press("Cancel");
            Assert.Equal(ValidationResult.InvalidAndCancelOperation, validator.Validate("W:1"));
            Press("Skip");
            // A name made only of spaces counts as blank, and pressing Skip gives
            // InvalidSkipAndContinueOperation.
            Assert.Equal(ValidationResult.InvalidSkipAndContinueOperation, validator.Validate("  "));
        }

        [Fact]
        public void ABlankMarkIsOfferedTheSkipButtonOnlyWhenAskedAndClosingTheBoxSkips()
        {
            // With its second argument false, the truss validator's box offers only "&Cancel", so
            // exactly one caption is recorded.
            var shown = Press("Cancel");
            Assert.Equal(ValidationResult.InvalidAndCancelOperation, new TrussAssemblyNameValidator(_wall, false).Validate(""));
            Assert.Equal(new[] { "&Cancel" }, shown);

            shown = Press("Cancel");
            // With the second argument true, two buttons are shown, and pressing Cancel still
            // cancels.
            Assert.Equal(ValidationResult.InvalidAndCancelOperation, new TrussAssemblyNameValidator(_wall, true).Validate(" "));
            Assert.Equal(2, shown.Count);

            // This hook closes the box without pressing any button; for the frame validator with
            // false, closing gives InvalidSkipAndContinueOperation, and a null name is treated as
            // blank.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= idle;
                form.Close();
            };
            Application.Idle += idle;
            Assert.Equal(ValidationResult.InvalidSkipAndContinueOperation, new FrameAssemblyNameValidator(new FramingHost(_wall), false).Validate(null));
        }
    }
}
