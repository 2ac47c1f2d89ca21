using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using Xunit;
using Xunit.Abstractions;

namespace BelveTra.Tests.FramingDimensioning
{
    public class DebugTmp
    {
        private readonly ITestOutputHelper _out;
        public DebugTmp(ITestOutputHelper o) { _out = o; }
        [Fact]
        public void Dbg()
        {
            var m = new DimensionElementsTests.Model();
            foreach (var e in m.Elements)
            {
                var faces = InnerFacesParser.OutsideFaces(e, m.View);
                _out.WriteLine($"{e.GetType().Name} faces={faces.Count} refs={faces.Count(f => f.Face.Reference != null)} edges={faces.Sum(f => f.Face.EdgeLoops.Size)}");
                var h = new ElementMeasureFactoryHelper(new ElementOrLinkedElement(e, m.Doc), x => faces, m.View.RightDirection, m.View.UpDirection, m.Doc, m.View);
                var em = new ElementMeasureFactory().Create(h);
                _out.WriteLine($"  measure={(em == null ? "null" : em.GetAllReferences().Count + " L=" + em.LengthCurve?.Length + " W=" + em.WidthCurve?.Length + " H=" + em.HeightCurve?.Length)}");
                if (em != null) foreach (var r in em.GetAllReferences().Take(3)) _out.WriteLine($"   {r.Key} {r.Value}");
            }
            Assert.True(false);
        }
    }
}
