/*
 * Decides which rebar elements a rebar rule handles. Allowed combines a type choice (everything,
 * area or path reinforcement, single bars, rebar sets or fabric sheets) with a shape-style check,
 * and Apply streams only the elements Allowed accepts.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class RebarMeasureFilters
    {
        public bool All { get; set; } = false;

        public bool AreaReinforcement { get; set; }
        public bool PathReinforcement { get; set; }
        public bool SingleBars { get; set; }
        public bool RebarSets { get; set; }
        public bool FabricSheet { get; set; }
        public bool StyleStandard { get; set; }
        public bool StyleStirrupTie { get; set; }

        /// <summary>
        /// Lazy: no element is tested until the result is enumerated, and each new enumeration
        /// tests every element again.
        /// </summary>
        public IEnumerable<Element> Apply(IEnumerable<Element> elements)
        {
            foreach (Element element in elements)
            {
                if (Allowed(element))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Example: with All false and SingleBars and StyleStandard true, a single bar with a
        /// stirrup/tie shape returns false because the style check fails. A rebar-in-system never
        /// reaches the later checks, and a fabric sheet is accepted without any style check.
        /// </summary>
        public bool Allowed(Element element)
        {
            bool styleAllows = StyleFilterAllows(element);
            if (All)
            {
                return styleAllows;
            }
            // Rebar in an area or path system is judged only by the matching flag, and any other
            // system type returns false.
            if (element is RebarInSystem rbs)
            {
                RebarSystemType rebarSystem = RebarPredimensionInfo.GetRebarSystemType(rbs);
                if (rebarSystem == RebarSystemType.RebarInSystemArea && AreaReinforcement)
                {
                    return styleAllows;
                }
                if (rebarSystem == RebarSystemType.RebarInSystemPath && PathReinforcement)
                {
                    return styleAllows;
                }
                return false;
            }
            if (FabricSheet && element is Autodesk.Revit.DB.Structure.FabricSheet)
            {
                return true;
            }
            if (SingleBars && RebarUtils.IsSingleBar(element))
            {
                return styleAllows;
            }
            if (RebarSets && RebarUtils.IsRebarSet(element))
            {
                return styleAllows;
            }
            return false;
        }

        /// <summary>
        /// Each style flag that is set demands that style. With neither set, every element passes,
        /// even one without a shape. With both set, no element passes, because a shape has a single
        /// style.
        /// </summary>
        public bool StyleFilterAllows(Element element)
        {
            RebarShape shape = RebarUtils.GetShape(element);
            if (StyleStandard)
            {
                if (shape == null || shape.RebarStyle != RebarStyle.Standard)
                {
                    return false;
                }
            }
            if (StyleStirrupTie)
            {
                if (shape == null || shape.RebarStyle != RebarStyle.StirrupTie)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
