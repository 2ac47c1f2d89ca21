using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Xunit;
using static BelveTra.Tests.FramingExtensions4D.FramingToolsTests;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The cripple unalign tool on a frame whose cripples were never aligned with its studs: the
    /// cripples over the door are laid from the nearest stud on the frame's start side at the
    /// cripple spacing.
    /// </summary>
    public class CrippleUnalignTests
    {
        [Fact]
        public void TheCripplesOverADoorAreLaidFromTheNearestLeftStud()
        {
            using (var model = new FramedWallModel("Unaligned cripples wall", 2))
            {
                // The 3 ft door of the cripples test, between x = 3.5 and 6.5, with one centred cripple.
                DoorInWall.Add(model, 3, 7, 5);
                GLOBAL_SETTINGS.SetStaticDocument(model.Doc);
                try
                {
                    var uiDoc = Frame(model);
                    Assert.Equal(new[] { 5.0 }, Studs(model).Where(x => x > 3.5 && x < 6.5));
                    uiDoc.Selection.SetElementIds(new List<ElementId> { StudAt(model, 5).Id });

                    Assert.Equal(Result.Succeeded, MultiHostAllignService.AllignCripples(uiDoc, false));

                    // The frame runs from x = 10 to 0; the cripples' centres range from 6.5 - b/2
                    // to 3.5 + b/2. The nearest stud on the start side of 6.5 - b/2 is the one at 8
                    // (kings and trimmers are not studs), 1.5 + b/2 away, so the first cripple goes
                    // 2 - (1.5 + b/2) = 0.5 - b/2 into the zone, at 6, on that stud's 2 ft grid. The
                    // count is the whole spacings after that offset: (3 - b - 0.5 + b/2) / 2 -> 1.
                    Assert.Equal(new[] { 6.0 }, Studs(model).Where(x => x > 3.5 && x < 6.5));
                }
                finally
                {
                    GLOBAL_SETTINGS.SetStaticDocument(null);
                }
            }
        }
    }
}
