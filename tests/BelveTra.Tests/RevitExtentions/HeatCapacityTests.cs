/*
 * Checks the heat capacity of a three-layer wall type, counted from each face inward as specific
 * heat times density times counted thickness. The search stops at insulation or after 0.10 m.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.KValue;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    public class HeatCapacityTests
    {
        private readonly Document _doc = new Document();

        /// <summary>
        /// Creates a material holding the specific heat in Csph and the unit weight under the
        /// built-in unit weight parameter; the expected values treat 24 kN/m³ as a density of 2400.
        /// </summary>
        private ElementId Material(double specificHeat, double unitWeightKnPerM3)
        {
            var material = new Material(_doc);
            material.AddParameter(new Parameter("Csph", StorageType.Double, specificHeat));
            // The unit weight is kept in internal units, as the API stores it.
            material.AddParameter(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT, "Unit Weight", StorageType.Double,
                UnitUtils.ConvertToInternalUnits(unitWeightKnPerM3, UnitTypeId.KilonewtonsPerCubicMeter)));
            return material.Id;
        }

        /// <summary>
        /// Layer widths are given in internal units, so metres are converted before the structure
        /// is built.
        /// </summary>
        private static double Feet(double metres) => UnitUtils.ConvertToInternalUnits(metres, UnitTypeId.Meters);

        [Fact]
        public void EachFaceCountsTheMassUpToTheInsulationOrTenCentimetres()
        {
            ElementId concrete = Material(1000, 24);
            ElementId wool = Material(800, 0.5);
            var type = new WallType(_doc) { Name = "Sandwich" };
            type.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[]
            {
                new CompoundStructureLayer(Feet(0.05), MaterialFunctionAssignment.Finish1, concrete),
                new CompoundStructureLayer(Feet(0.10), MaterialFunctionAssignment.Insulation, wool),
                new CompoundStructureLayer(Feet(0.15), MaterialFunctionAssignment.Structure, concrete),
            }));

            // Returns true and gives both faces as out values: 1000 × 2400 × 0.05 = 120000 for the
            // exterior and 1000 × 2400 × 0.10 = 240000 for the interior.
            Assert.True(Calculator.CalculateType(type, out double external, out double internalC, _doc));

            // Exterior: 0.05 m of concrete, then the insulation stops the search.
            Assert.Equal(1000 * 2400 * 0.05, external, 3);
            // Interior: the 0.15 m layer counts only the first 0.10 m.
            Assert.Equal(1000 * 2400 * 0.10, internalC, 3);
        }
    }
}
