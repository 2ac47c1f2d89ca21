using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Xunit;
using static BelveTra.Tests.FramingExtensions4D.FramingToolsTests;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The stud align tools that space a frame's studs from two picks, and the cripple unalign
    /// tool, each run as its command runs it on the framed wall of the model, the picks queued.
    /// </summary>
    [Collection("Modal dialogs")]
    public class AlignToolsTests
    {
        private static readonly double B = 45 / 304.8;

        private static Reference FaceOf(Element element, XYZ normal) => element.get_Geometry(new Options { ComputeReferences = true }).OfType<Solid>()
            .SelectMany(s => s.Faces.Cast<Face>()).OfType<PlanarFace>().Single(f => f.FaceNormal.IsAlmostEqualTo(normal)).Reference;

        [Fact]
        public void TheStudsBetweenTwoPickedFacesAreSpacedFromEachFaceToTheMiddle()
        {
            using (var model = new FramedWallModel("Two faces wall", 2))
            {
                var uiDoc = Frame(model);
                // A low wall across the framed one, its face (+X) 1.9 ft less half a stud from the
                // wall's end, then the face (-X) of the stud at 8 ft, then a stud of the frame.
                double t = 145 / 304.8;
                var low = Wall.Create(model.Doc, Line.CreateBound(new XYZ(1.9 - B / 2 - t / 2, -2, 0), new XYZ(1.9 - B / 2 - t / 2, -1, 0)), model.Wall.WallType.Id, model.Level.Id, 6, 0, false, false);
                uiDoc.Selection.Picks.Enqueue(FaceOf(low, XYZ.BasisX));
                uiDoc.Selection.Picks.Enqueue(FaceOf(StudAt(model, 8), XYZ.BasisX.Negate()));
                uiDoc.Selection.Picks.Enqueue(new Reference(StudAt(model, 6)));

                Assert.Equal(Result.Succeeded, Answering(() => MultiHostAllignService.AllignStudsByTwoFaces(uiDoc)));

                // A stud half a stud inside each face, and from each the studs 2 ft apart towards
                // the middle between the faces (4.88 ft).
                Assert.Equal(new[] { 1.9, 3.9, 6 - B, 8 - B }.Select(x => Math.Round(x, 6)), Studs(model).Where(x => x > 1 && x < 9));
            }
        }

        [Fact]
        public void TheStudsBetweenTwoPickedColumnsAreSpacedFromEachColumnToTheMiddle()
        {
            using (var model = new FramedWallModel("Two columns wall", 2))
            {
                var uiDoc = Frame(model);
                Func<double, FamilyInstance> column = x => model.Doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(x, 3, 0), new XYZ(x, 3, 8)), model.Stud, model.Level, StructuralType.Column);
                uiDoc.Selection.Picks.Enqueue(new Reference(column(1.7)));
                uiDoc.Selection.Picks.Enqueue(new Reference(column(7.5)));
                uiDoc.Selection.Picks.Enqueue(new Reference(StudAt(model, 6)));

                Assert.Equal(Result.Succeeded, Answering(() => MultiHostAllignService.AllignStudsByTwoExternalStuds(uiDoc)));

                // From each column the studs 2 ft apart towards the middle between them (4.6 ft);
                // the columns stand at 1.7 and 7.5 beside the studs.
                Assert.Equal(new[] { 1.7, 1.7, 3.7, 5.5, 7.5, 7.5 }, Studs(model).Where(x => x > 1 && x < 9));
            }
        }

        [Fact]
        public void UnaligningCripplesAlignedWithTheStudsIsRefusedAndTheyStayOnTheStuds()
        {
            using (var model = new FramedWallModel("Unalign cripples wall", 2))
            {
                DoorInWall.Add(model, 3, 7, 5);
                GLOBAL_SETTINGS.SetStaticDocument(model.Doc);
                try
                {
                    var uiDoc = Frame(model);
                    uiDoc.Selection.SetElementIds(new List<ElementId> { StudAt(model, 5).Id });
                    Assert.Equal(Result.Succeeded, MultiHostAllignService.AllignCripples(uiDoc, true));
                    uiDoc.Selection.SetElementIds(new List<ElementId> { StudAt(model, 4).Id });

                    // The refusal is a message box; the run must end once it is closed.
                    var unalign = Task.Run(() => Answering(() => MultiHostAllignService.AllignCripples(uiDoc, false)));
                    Assert.True(unalign.Wait(TimeSpan.FromMinutes(2)), "the unalign did not end");

                    Assert.Equal(Result.Succeeded, unalign.Result);
                    var settings = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall))).CommonWallFrameInfo.ToolsSettings;
                    Assert.True(settings.AutoAllignCripplesWithStuds);
                    Assert.False(settings.AutoAllignCriplesWithNearestLeftStud);
                    Assert.Equal(new[] { 4.0, 6 }, Studs(model).Where(x => x > 3.5 && x < 6.5));
                }
                finally
                {
                    GLOBAL_SETTINGS.SetStaticDocument(null);
                }
            }
        }
    }
}
