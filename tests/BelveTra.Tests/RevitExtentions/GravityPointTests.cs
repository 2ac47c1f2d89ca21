/*
 * Checks two GravityPointManager services. Mass calculation is traced through its missing-data
 * cases: first no structural material, then a material without a structural asset, then a density.
 * After that, the mass parameter holds volume times density and the list of missing items is
 * empty. The list from the first call is also turned into an assembly warning table. Gravity point
 * lookup is checked against elements that match only by family name or only by category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.Extentions.GravityPoint;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    public class GravityPointTests
    {
        /// <summary>
        /// Every instance gets a 1 × 1 ft square extruded 2 ft, so its solid volume is 2 cubic
        /// feet.
        /// </summary>
        private static FamilyInstance Instance(Document doc, Level level, string family, BuiltInCategory category, XYZ at)
        {
            var symbol = new FamilySymbol(new Family(doc, family, category), "Type");
            var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 0, 0)), Line.CreateBound(new XYZ(1, 0, 0), new XYZ(1, 1, 0)),
                Line.CreateBound(new XYZ(1, 1, 0), new XYZ(0, 1, 0)), Line.CreateBound(new XYZ(0, 1, 0), new XYZ(0, 0, 0)) });
            symbol.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 2));
            return doc.Create.NewFamilyInstance(at, symbol, level, StructuralType.NonStructural);
        }

        [Fact]
        public void MassIsSolidVolumeTimesDensityAndWhatIsMissingIsReported()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var stud = Instance(doc, level, "Timber", BuiltInCategory.OST_StructuralFraming, XYZ.Zero);
            var massParameter = stud.AddParameter(new Parameter("Framing Member Mass", StorageType.Double, 0.0));

            var missing = GravityPointManager.CalculateAndSetElementMass(stud, null, "Framing Member Mass");
            // Item3 of each returned tuple names the missing component.
            Assert.Equal(GravityPointManager.GravityPointMissinCommponent.Material, missing.Single().Item3);

            var timber = (Material)doc.GetElement(Material.Create(doc, "C24"));
            stud.StructuralMaterialId = timber.Id;
            Assert.Equal(GravityPointManager.GravityPointMissinCommponent.Density, GravityPointManager.CalculateAndSetElementMass(stud, null, "Framing Member Mass").Single().Item3);

            // With density 12.5 and volume 2, the expected mass is 25.
            timber.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset("C24", StructuralAssetClass.Wood) { Density = 12.5 }).Id;
            Assert.Empty(GravityPointManager.CalculateAndSetElementMass(stud, null, "Framing Member Mass"));
            Assert.Equal(2 * 12.5, massParameter.AsDouble(), 6);

            var table = GravityPointManager.CreateDataTableAssmblies(new List<Tuple<AssemblyInstance, List<Tuple<ElementId, Element, GravityPointManager.GravityPointMissinCommponent, GravityPointManager.GravityPointErroLogItemTextData>>>>
                { Tuple.Create(AssemblyInstance.Create(doc, new List<ElementId> { stud.Id }, stud.Category.Id), missing) }, "Warning Message");
            Assert.Equal("No material: " + stud.Name, table.Rows[0]["Warning Message"]);
        }

        [Fact]
        public void GravityPointsAreTheGenericModelsOfAGravityFamily()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var point = Instance(doc, level, "Gravity Point", BuiltInCategory.OST_GenericModel, new XYZ(0, 0, 1));
            var box = Instance(doc, level, "Box", BuiltInCategory.OST_GenericModel, XYZ.Zero);
            var stud = Instance(doc, level, "Gravity Timber", BuiltInCategory.OST_StructuralFraming, XYZ.Zero);

            // The box is a generic model of another family, and the stud is in a gravity family of
            // another category, so only the point is returned.
            Assert.Equal(new Element[] { point }, GravityPointManager.FindGravityPoints(new List<Element> { box, point, stud }));
        }
    }
}
