using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// cAddDetails: the add details window (which Mono cannot show) lists the saved details
    /// configurations; on OK the chosen one is applied to the selected framed wall as
    /// AddDetailsShow.ShowAddDetails applies it.
    /// </summary>
    [Collection("Modal dialogs")]
    public class AddDetailsTests
    {
        [Fact]
        public void TheChosenConfigurationsBracketsArePlacedWhereTheStudsMeetTheBottomPlate()
        {
            using (var model = new FramedWallModel("Details wall", 2))
            {
                var doc = model.Doc;
                Func<string, FamilySymbol> bracketType = name => new FamilySymbol(new Family(doc, name, BuiltInCategory.OST_StructConnections) { FamilyPlacementType = FamilyPlacementType.WorkPlaneBased }, "B1");
                FamilySymbol plateBracket = bracketType("Plate bracket"), studBracket = bracketType("Stud bracket");
                var uiDoc = FramingToolsTests.Frame(model, model.Wall);

                // A configuration as the details configuration window saves it: a bracket on the
                // bottom plate's top face beside each stud the plate runs through, and one on each
                // stud's side face where the plate meets its end, both from the frame's right.
                var configuration = new FrameDetailsConfiguration { ConfigurationName = "Brackets" };
                foreach (var settings in new[] { configuration.DetailsOnPlates, configuration.DetailsOnStud })
                {
                    var type = settings == configuration.DetailsOnPlates ? plateBracket : studBracket;
                    settings.TypeFamilyName = type.Family.Name;
                    settings.TypeName = type.Name;
                    settings.TypeUID = type.UniqueId;
                    settings.CutBottom = true;
                    settings.BottomInsertLocation = InsertLocation.Top;
                    settings.OffsetFrom = OffsetFromType.FromRight;
                }
                configuration.DetailsOnPlates.UseOnlyThenSupportIsCrossedTotalyByHost = true;
                configuration.DetailsOnStud.UseOnlyThenJoistIsCrossingHost = true;
                configuration.Persist("");

                // The window's list, with the saved configuration chosen, closed with OK.
                var repository = FrameDetailsConfigurationRepository.GetRepository();
                var window = new AddDetailsViewModel(repository, () => { }, FrameDetailsConfigurationRepository.SetLastUsedConfigurationName,
                    new FuncProvider<string>(FrameDetailsConfigurationRepository.GetLastUsedConfigurationName));
                bool? closedWith = null;
                window.Close += ok => closedWith = ok;
                Assert.Equal("Brackets", window.SelectedConfiguration);
                window.OkCommand.Execute(null);
                Assert.True(closedWith);

                var hostsAndFrames = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(doc, uiDoc);
                GLOBAL_SETTINGS.SetStaticDocument(doc);
                var result = new AddDetailsInFrame(doc, hostsAndFrames, repository.GetConfiguration(window.SelectedConfiguration)).AddUpdateDetails(false);
                GLOBAL_SETTINGS.SetStaticDocument(null);

                Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, result);
                double b = 45 / 304.8;
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                Func<FamilyInstance, XYZ> at = f => ((LocationPoint)f.Location).Point;
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                var bottomPlate = Assert.Single(members, f => Math.Abs(axis(f).GetEndPoint(0).Z - b / 2) < 1e-6 && Math.Abs(axis(f).GetEndPoint(1).Z - b / 2) < 1e-6);
                var studs = members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).ToList();
                // On the plate's top face, against the right face of each inner stud (the end
                // studs stand on the plate's ends, which it does not run through).
                var onPlate = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == plateBracket).ToList();
                Assert.All(onPlate, d => Assert.Equal(bottomPlate.Id, d.Host.Id));
                Assert.All(onPlate, d => Assert.Equal(b, at(d).Z, 6));
                Assert.Equal(new[] { 2, 4, 6, 8 }.Select(x => Math.Round(x - b / 2, 6)), onPlate.Select(d => Math.Round(at(d).X, 6)).OrderBy(x => x));
                // On each stud's right face, at the plate's top face.
                var onStuds = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == studBracket).ToList();
                Assert.Equal(studs.Count, onStuds.Count);
                Assert.All(studs, s => Assert.Single(onStuds, d => d.Host.Id == s.Id && Math.Abs(at(d).X - (axis(s).GetEndPoint(0).X - b / 2)) < 1e-6 && Math.Abs(at(d).Z - b) < 1e-6));
                // The frame keeps the details it was given.
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                Assert.Equal(4, frame.DetailsOnHorizontalManager.InsertedDetails.Count);
                Assert.Equal(studs.Count, frame.DetailsOnStudsJoistsManager.InsertedDetails.Count);
            }
        }
    }
}
