/*
 * Reads the framing manifest and cuts out the text between the numbering/CNC start marker and its
 * end marker. It collects the command names found in that section's Text elements. Every manifest
 * command is then run the way the host runs it, against a model whose wall is selected, and only
 * the runs of the section's commands are kept. Each of those must be refused by the licence check
 * and leave the model unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The numbering, CNC, sheathing and parts, roof and assembly commands of the framing manifest
    /// (Commands/ProductionToolCommands.cs), run as the host runs them.
    /// </summary>
    [Collection("Modal dialogs")]
    public class ProductionToolCommandsTests
    {
        [Fact]
        public void EachCommandOfTheSectionLoadsFromTheManifestAndIsRefusedByTheLicenceCheckLeavingTheModelAsItWas()
        {
            const string manifest = "BelveTra.Revit.FramingExtensions4D.addin";
            string text = File.ReadAllText(manifest);
            // The Substring length is the end marker's index minus the start marker's index; if
            // either marker is missing, IndexOf gives -1 and Substring throws.
            string section = text.Substring(text.IndexOf("<!-- Numbering, CNC"), text.IndexOf("<!-- end of numbering") - text.IndexOf("<!-- Numbering, CNC"));
            // Only names that start with a lowercase c followed by word characters are taken.
            var commands = Regex.Matches(section, "<Text>(c\\w+)</Text>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            using (var model = new FramedWallModel("Refused wall", 2))
            {
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(model.Doc) };
                uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                int count = model.Doc.Elements.Count();

                var runs = HostManifest.RunCommands(manifest, uiApp).Where(r => commands.Contains(r.Command)).ToList();

                Assert.Equal(29, commands.Count);
                // The runs must follow the same order as the commands in the manifest section, not
                // just contain the same names.
                Assert.Equal(commands, runs.Select(r => r.Command));
                Assert.All(runs, r => { Assert.Equal(Result.Failed, r.Result); Assert.NotNull(r.Shown); });
                // The element count is unchanged and no family instance exists, so no refused
                // command wrote anything to the model.
                Assert.Equal(count, model.Doc.Elements.Count());
                Assert.Empty(model.Doc.Elements.OfType<FamilyInstance>());
            }
        }
    }
}
