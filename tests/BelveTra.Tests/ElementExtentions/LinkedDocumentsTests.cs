/*
 * Checks how a point inside a linked model is mapped into the host model and back. The host holds
 * a link instance whose placement first turns the linked model a quarter turn about Z and then
 * moves it 10 ft along X. DocumentContainer is built from a UI application whose active document
 * is the host, and it lists both documents, links first.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using Xunit;

namespace BelveTra.Tests.ElementExtentions
{
    /// <summary>A host model with a model linked into it 10 ft along X and turned a quarter turn about Z.</summary>
    public class LinkedDocumentsTests
    {
        [Fact]
        public void PointOfAnElementInTheLinkIsCarriedIntoTheHostAndBack()
        {
            var host = new Document("House") { PathName = @"C:\Models\House.rvt" };
            var link = new Document("Structure") { PathName = @"C:\Models\Structure.rvt" };
            var symbol = new FamilySymbol(new Family(link, "Column", BuiltInCategory.OST_StructuralColumns), "C1");
            FamilyInstance column = link.Create.NewFamilyInstance(new XYZ(2, 0, 0), symbol, Level.Create(link, 0), StructuralType.Column);
            // The rightmost transform applies first. The column at (2,0,0) is turned to (0,2,0)
            // and then shifted to (10,2,0), which is the host point asserted below.
            var placement = Transform.CreateTranslation(new XYZ(10, 0, 0)) * Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 2);
            new RevitLinkInstance(host, link, placement);

            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(host) });

            Assert.Equal(new[] { "Structure", "House" }, docH.AllDocumentsInfo.Select(x => x.DocTitle));
            Assert.True(docH.IsElementLinked(column));
            XYZ inHost = DocumentInfo.GetLocationPointPoint(column, docH.LinkedDocumentsInfo);
            Assert.True(inHost.IsAlmostEqualTo(new XYZ(10, 2, 0)), inHost.ToString());
            XYZ back = inHost;
            // The point is passed by ref and replaced in place by its coordinates in the link, so
            // undoing the placement must return (2,0,0).
            DocumentInfo.TransformPointToLinkedDocument(host, link, ref back);
            Assert.True(back.IsAlmostEqualTo(new XYZ(2, 0, 0)), back.ToString());
        }
    }
}
