using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Commands;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The element tools' manifest run as the host runs it, with a wall selected: each command class has its
    /// entry, and every gated tool is refused by the licence check and leaves the model as it was.
    /// </summary>
    [Collection("Modal dialogs")]
    public class ElementToolsStartsTests
    {
        [Fact]
        public void EveryElementToolIsRefusedByTheLicenceCheckAndTheModelIsUnchanged()
        {
            string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N")));
            try
            {
                var doc = new Document();
                Level level = Level.Create(doc, 0);
                Wall wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc) { Name = "Wall", Width = 1 }.Id, level.Id, 10, 0, false, false);
                wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { wall.Id });
                List<ElementId> before = doc.Elements.Select(e => e.Id).ToList();

                List<HostManifest.Run> runs = HostManifest.RunCommands("BelveTra.Revit.Extentions.addin", uiApp);

                // The two network licence dialogs are not gated, so they are left out here (NetworkLicenceDialogsTests).
                string[] ungated = { nameof(cNetworkLicenceConfiguration), nameof(cNetworkLicenceCheckOut) };
                // Every command class of the part has its entry.
                string[] listed = runs.Select(r => r.Command).ToArray();
                Assert.All(typeof(StartCommand).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(StartCommand))).Select(t => t.Name).Concat(ungated), c => Assert.Contains(c, listed));
                foreach (HostManifest.Run run in runs.Where(r => !ungated.Contains(r.Command)))
                {
                    Assert.True(run.Result == Result.Failed && run.Error == null && run.Shown != null, run.Command + ": " + run.Result + " " + run.Error);
                }
                Assert.Equal(before, doc.Elements.Select(e => e.Id));
                Assert.Equal("W1", wall.LookupParameter("Mark").AsString());
                Assert.Equal(new[] { wall.Id }, uiApp.ActiveUIDocument.Selection.GetElementIds());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
            }
        }
    }
}
