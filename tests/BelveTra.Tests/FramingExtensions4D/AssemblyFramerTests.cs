/*
 * Runs the assembly framing command end to end on a mock Revit model. FrameAssemblyCreator first
 * turns the marked wall into an assembly, and the assembly is then selected in a UIDocument.
 * AssemblyFramer runs inside a transaction that the test starts and never commits. Afterwards the
 * test expects every new stud-symbol instance to sit in that same assembly beside the wall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class AssemblyFramerTests
    {
        [Fact]
        public void TheWallOfASelectedAssemblyIsFramedAndItsMembersJoinTheAssembly()
        {
            using (var model = new FramedWallModel("Assembly wall", 2))
            {
                var doc = model.Doc; var wall = model.Wall; var stud = model.Stud;
                // The wall is marked "W1" before the assembly is made; the update tests expect
                // this mark as the assembly type name, and the name validator refuses a blank one.
                wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
                var uiDoc = new UIDocument(doc);
                Assert.Equal(Result.Succeeded, new FrameAssemblyCreator(new UIApplication(doc.Application), null)
                    .CreateAssemblyMock(new List<WallAndFrames> { new WallAndFrames(wall) }));
                // Single() also asserts that the creator made exactly one assembly.
                var assembly = doc.Elements.OfType<AssemblyInstance>().Single();
                // The framer is given only the UIDocument, so the assembly to frame reaches it
                // through this selection.
                uiDoc.Selection.SetElementIds(new List<ElementId> { assembly.Id });
                var tr = new Transaction(doc, "Frame assemblies");
                // The started transaction is handed to the framer, which makes its changes within
                // it.
                tr.Start();

                Assert.Equal(Result.Succeeded, new AssemblyFramer(uiDoc, tr).FrameAssemlies());

                // Frame members are told apart by family symbol: only instances of the model's
                // stud type count.
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == stud).ToList();
                Assert.NotEmpty(members);
                // The assembly is looked up again after framing; its member ids must hold every
                // stud and still the wall.
                var inAssembly = doc.Elements.OfType<AssemblyInstance>().Single().GetMemberIds();
                Assert.All(members, m => Assert.Contains(m.Id, inAssembly));
                Assert.Contains(wall.Id, inAssembly);
            }
        }
    }
}
