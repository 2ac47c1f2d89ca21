/*
 * Tests copying a wall's framing to other walls. Frame lays out members on the model's wall and
 * returns every instance of the model's stud symbol. The first test copies those members to a wall
 * of the same type 20 ft away and checks the stored frame records on both walls. The second picks
 * a wall of another type and expects the copy to be cancelled, with nothing added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class CopyFramingTests
    {
        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;

        /// <summary>
        /// Every member is placed with the model's stud symbol, so plates are included in the
        /// returned list.
        /// </summary>
        private static List<FamilyInstance> Frame(FramedWallModel model)
        {
            new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
            return model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
        }

        [Fact]
        public void TheFramingOfAWallIsCopiedToASimilarWallAndStoredOnIt()
        {
            using (var model = new FramedWallModel("Copy wall", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                var originals = Frame(model);
                // Same type, length and height as the framed wall, shifted 20 ft along Y.
                var similar = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                // A stud of the framed wall is selected.
                uiDoc.Selection.SetElementIds(new List<ElementId> { originals[0].Id });

                Assert.Equal(Result.Succeeded, CopyFramesToSimilar.PromptToCopyToSimilar(uiDoc, "Copy", CopyFrameOptions.GetDefaultOptions(uiDoc)));

                // Each member comes again, 20 ft over, and the similar wall's stored frame holds the copies.
                var copies = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Except(originals).ToList();
                // Start points are sorted and compared as strings, so they must match to the
                // printed precision.
                Assert.Equal(originals.Select(o => Axis(o).GetEndPoint(0) + new XYZ(0, 20, 0)).OrderBy(p => p.X).ThenBy(p => p.Z).Select(p => p.ToString()),
                    copies.Select(c => Axis(c).GetEndPoint(0)).OrderBy(p => p.X).ThenBy(p => p.Z).Select(p => p.ToString()));
                // The copy is recorded as a frame stored on the similar wall, not only as new
                // family instances.
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(similar)));
                Assert.Equal(similar.UniqueId, frame.CommonWallFrameInfo.WallUID);
                Assert.Equal(copies.Select(c => c.Id).OrderBy(i => i.IntegerValue), frame.GetAllFrameBeams(doc, true, true).Select(c => c.Id).OrderBy(i => i.IntegerValue));
                var source = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                // The source wall's stored frame still lists the original members and none of the
                // copies.
                Assert.Equal(originals.Select(c => c.Id).OrderBy(i => i.IntegerValue), source.GetAllFrameBeams(doc, true, true).Select(c => c.Id).OrderBy(i => i.IntegerValue));
            }
        }

        [Fact]
        public void AWallOfAnotherTypeTakesNoFraming()
        {
            using (var model = new FramedWallModel("Copy wall", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                var originals = Frame(model);
                // A new type with the same compound structure, so only the type itself differs.
                var otherType = new WallType(doc) { Name = "Other wall" };
                otherType.SetCompoundStructure(model.Wall.WallType.GetCompoundStructure());
                var other = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), otherType.Id, model.Level.Id, 8, 0, false, false);
                uiDoc.Selection.SetElementIds(new List<ElementId> { originals[0].Id });
                // The wall the copy prompt will be given when it asks the user to pick.
                uiDoc.Selection.Picks.Enqueue(new Reference(other));

                Assert.Equal(Result.Cancelled, new FrameCopier().PromptToCopyFrame(uiDoc));
                // The queued pick was consumed, so the prompt did ask before cancelling.
                Assert.Empty(uiDoc.Selection.Picks);
                Assert.Equal(originals.Count, doc.Elements.OfType<FamilyInstance>().Count(f => f.Symbol == model.Stud));
                Assert.Empty(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(other)));
            }
        }
    }
}
