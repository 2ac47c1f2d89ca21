/*
 * For a wall-like type with a compound structure, estimates the heat stored in the layers nearest
 * each face as a sum of specific heat times density times thickness. Each sum stops at the search
 * depth or at the first insulation layer. CalculateType picks the depth from the total width, runs
 * the internal pass over the layers from the last one backwards and the external pass from the
 * first one forwards, and appends a trace of every term to the Type Comments parameter.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.UnitUtilities;
using System;

namespace BelveTra.Revit.Extentions.Calculate.KValue
{
    /// <summary>
    /// Wall K-value calculator.
    /// </summary>
    public class Calculator
    {
        /// <summary>
        /// Calculate wall K-value.
        /// </summary>
        /// <param name="elementType"></param>
        /// <param name="Cexternal"></param>
        /// <param name="Cinternal"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public static bool CalculateType(
            ElementType elementType, 
            out double Cexternal, out double Cinternal, Document document)
        {
            // Outputs start at 0, so every false return leaves both at 0.
            Cinternal = 0;
            Cexternal = 0;
            bool resultInt = true; bool resultExt = true;
            string debug = "";

            if (!(elementType is HostObjAttributes))
            {
                return false;
            }
            HostObjAttributes oWall = elementType as HostObjAttributes;
            if (oWall == null)
            {
                return false;
            }

            CompoundStructure oStructure = oWall.GetCompoundStructure();
            if (oStructure == null)
            {
                return false;
            }

            // The width is converted to meters so it can be compared with the meter thresholds in
            // Constants.
            double structureDepth = oStructure.GetWidth();
            structureDepth = structureDepth.DUT_METERS_FromApi();

            double searchDepth = Constants.element_max_width_to_search;

            // Walls wider than 0.2 m are searched 0.1 m from each side, and thinner ones half
            // their width, so the two depths together never exceed the width. Example: a 0.30 m
            // wall uses 0.1 m per side, and a 0.16 m wall uses 0.08 m.
            if (structureDepth > Constants.element_width_for_both_side_counting)
            {
                resultInt = GetInternalKValue(oStructure, searchDepth, document, ref debug, out Cinternal);
                debug = debug + " = " + Cinternal.ToString();
                resultExt = GetExternalKValue(oStructure, searchDepth, document, ref debug, out Cexternal);
                debug = debug + " = " + Cexternal.ToString();
            }
            else
            {
                double dep = structureDepth / 2d;

                resultInt = GetInternalKValue(oStructure, dep, document, ref debug, out Cinternal);
                debug = debug + " = " + Cinternal.ToString();
                resultExt = GetExternalKValue(oStructure, dep, document, ref debug, out Cexternal);
                debug = debug + " = " + Cexternal.ToString();
            }

            // The trace is appended to any existing Type Comments text. A failed Set, for example
            // outside an open transaction, is swallowed, and the method still returns true.
            Parameter oTypeComments = ParameterUtilsAc.GetParameter(elementType, Constants.Type_Comments_ParameterName);
            if (oTypeComments != null)
            {
                try
                {

                    string typeComments = oTypeComments.AsString();
                    oTypeComments.Set(typeComments + debug);
                }
                catch (Exception) { }
            }

            return true;
        }

        /// <summary>
        /// Walks the layers from the last in the list to the first, adding Csph × density ×
        /// thickness until searchDepth is used up. It returns true when the depth is reached, an
        /// insulation layer is met or the layers run out. It returns false, with C holding the sum
        /// so far, when a material or one of its two parameters is missing.
        /// </summary>
        private static bool GetInternalKValue(CompoundStructure oStructure, double searchDepth, Document document, ref string debug, out double C)
        {
            debug = debug + "\n Search Depth = " + debugDouble(searchDepth) + " ki = ( ";

            double structureDepth = 0;
            C = 0;
            if (oStructure == null)
            {
                debug = debug + " [no compound structure - exit]; ";
                return false;
            }
            System.Collections.Generic.IList<CompoundStructureLayer> layers = oStructure.GetLayers();
            for (int ind = layers.Count - 1; ind >= 0; ind--)
            {
                CompoundStructureLayer oLayer = layers[ind];
                if (oLayer.MaterialId == null)
                {
                    debug = debug + " [no material - exit]; ";
                    return false;
                }

                // The insulation layer itself is not counted.
                if (oLayer.Function == MaterialFunctionAssignment.Insulation)
                {
                    debug = debug + " )";
                    return true;
                }

                double thk = oLayer.Width;
                thk = thk.DUT_METERS_FromApi();

                double density = 0;
                double Csph = 0;

                Material material = CollectorUtils.GetElement(document, oLayer.MaterialId) as Material;
                if (material == null)
                {
                    debug = debug + " [no such material - exit]; ";
                    return false;
                }

                Parameter oCsph = ParameterUtilsAc.GetParameter(material, Constants.SpecificHeat_ParameterName);
                if (oCsph == null)
                {
                    debug = debug + " [no Csph - exit]; ";
                    return false;
                }

                Parameter oDensity = ParameterUtilsAc.GetParameter(material, BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT);
                if (oDensity == null)
                {
                    debug = debug + " [no density - exit]; ";
                    return false;
                }
                // Dividing by 0.01 multiplies by 100, so 18 kN/m³ becomes 1800. A parameter that
                // is not a double or has no value leaves density at 0, so the layer adds nothing
                // but still uses up depth.
                if (oDensity != null && oDensity.StorageType == StorageType.Double && oDensity.HasValue)
                {
                    density = oDensity.AsDouble();
                    density = density.DUT_KILONEWTONS_PER_CUBIC_METER_FromApi();

                    density = density / 0.01;
                }

                if (oCsph != null && oCsph.StorageType == StorageType.Double && oCsph.HasValue)
                {
                    // Csph is used as stored, without unit conversion.
                    Csph = oCsph.AsDouble();
                }

                // A whole layer counts while it fits, and the first layer that overflows counts
                // only the remaining depth and ends the pass. Example: depth 0.1 with layers of
                // 0.06 and 0.08 m counts 0.06, then 0.04. With Csph 1000 and density 1800, the
                // 0.06 m layer adds 108000.
                if (thk + structureDepth <= searchDepth)
                {
                    structureDepth += thk;
                    C = C + (Csph * density * thk);

                    debug = debug + "(" + debugDouble(Csph) + " * " + debugDouble(density) + "*" + debugDouble(thk) + ") + ";
                }
                else
                {
                    double todoThk = searchDepth - structureDepth;
                    C = C + Csph * density * todoThk;

                    debug = debug + "(" + debugDouble(Csph) + " * " + debugDouble(density) + "*" + debugDouble(todoThk) + ") )";
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rules as GetInternalKValue, but walking the layers from the first in the list
        /// forwards, so the two passes start from opposite ends of the layer list.
        /// </summary>
        private static bool GetExternalKValue(CompoundStructure oStructure, double searchDepth, Document document, ref string debug, out double C)
        {
            debug = debug + "\n Search Depth = " + debugDouble(searchDepth) + " ke = ( ";


            double structureDepth = 0;
            C = 0;

            if (oStructure == null)
            {
                debug = debug + " [no compound structure - exit]; ";
                return false;
            }

            System.Collections.Generic.IList<CompoundStructureLayer> layers = oStructure.GetLayers();
            for (int ind = 0; ind < layers.Count; ind++)
            {
                CompoundStructureLayer oLayer = layers[ind];
                if (oLayer.MaterialId == null)
                {
                    debug = debug + " [no material - exit]; ";
                    return false;
                }

                if (oLayer.Function == MaterialFunctionAssignment.Insulation)
                {
                    debug = debug + " )";
                    return true;
                }

                double thk = oLayer.Width;
                thk = thk.DUT_METERS_FromApi();

                double density = 0;
                double Csph = 0;

                Material material = CollectorUtils.GetElement(document, oLayer.MaterialId) as Material;
                if (material == null)
                {
                    debug = debug + " [no such material - exit]; ";
                    return false;
                }
                Parameter oCsph = ParameterUtilsAc.GetParameter(material, Constants.SpecificHeat_ParameterName);
                if (oCsph == null)
                {
                    debug = debug + " [no Csph - exit]; ";
                    return false;
                }
                Parameter oDensity = ParameterUtilsAc.GetParameter(material, BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT);
                if (oDensity == null)
                {
                    debug = debug + " [no density - exit]; ";
                    return false;
                }
                if (oDensity != null && oDensity.StorageType == StorageType.Double && oDensity.HasValue)
                {
                    density = oDensity.AsDouble();
                    density = density.DUT_KILONEWTONS_PER_CUBIC_METER_FromApi();

                    density = density / 0.01;
                }

                if (oCsph != null && oCsph.StorageType == StorageType.Double && oCsph.HasValue)
                {
                    Csph = oCsph.AsDouble();
                }

                if (thk + structureDepth <= searchDepth)
                {
                    structureDepth += thk;
                    C = C + (Csph * density * thk);

                    debug = debug + "(" + debugDouble(Csph) + " * " + debugDouble(density) + "*" + debugDouble(thk) + ") + ";
                }
                else
                {
                    double todoThk = searchDepth - structureDepth;
                    C = C + Csph * density * todoThk;

                    debug = debug + "(" + debugDouble(Csph) + " * " + debugDouble(density) + "*" + debugDouble(todoThk) + ") )";
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Rounds to 10 decimals and prints through decimal, whose text never uses exponent
        /// notation. A NaN or a value beyond decimal's range makes the cast throw
        /// OverflowException.
        /// </summary>
        public static string debugDouble(double dbl)
        {
            return ((decimal)Math.Round(dbl, 10)).ToString();
        }
    }
}
