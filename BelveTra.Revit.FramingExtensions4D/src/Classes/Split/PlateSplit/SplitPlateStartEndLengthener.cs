/*
 * Works out how far a plate's ends extend beyond its location curve, which the plate splitter adds
 * to the curve's start and end before measuring split distances. Both overrides reuse values read
 * by the stud lengthener base class and choose a formula by the active tool mode in GLOBAL_STATE.
 * The mode checks are separate ifs, so a later matching mode replaces an earlier result, and no
 * match gives 0.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplit
{
    public class SplitPlateStartEndLengthener : SplitStudStartEndLengthener
    {
        
        /// <summary>
        /// The base receives true as its third argument only when a frame is supplied.
        /// </summary>
        public SplitPlateStartEndLengthener(Element plate, TotalFrame frame = null) :
            base(plate, frame, frame != null)
        {
        }
        
        public override double GetEndLengthen()
        {
            double result = 0;
            if (GLOBAL_STATE.IsWoodWall())
            {
                // Wood wall: subtracts half the end flange (positive for butt connections when the
                // plate is longer than the flange, negative for end extensions) plus the gap,
                // divided by cos of the end slope. Example: Lengthen_End 0, butt connection,
                // flange 0.2, gap 0.01 and slope 0 give -(0.1 + 0.01) = -0.11.
                result = Lengthen_End -
                    (AutoFormulaManagerBase.Iif(AutoFormulaManagerBase.and(AutoFormulaManagerBase.or(Butt_Connection, Butt_Connection_End), (Length > End_Flange)), 1,
                    AutoFormulaManagerBase.Iif(AutoFormulaManagerBase.or(End_Extension, End_Extension_End), -1,
                    0)) * End_Flange / 2 + End_Gap) / AutoFormulaManagerBase.cos(Slope_Angle_End_T);
            }
            if (GLOBAL_STATE.IsWoodFloor())
            {
                // Wood floor: when the end flange is at least a positive Minimal_HEB_Width, only
                // Cutback_E is subtracted. Otherwise the half-flange term (butt positive,
                // extension negative) plus the gap is subtracted. Either way the amount is divided
                // by cos of the end slope.
                result = Lengthen_End -
                    AutoFormulaManagerBase.Iif(AutoFormulaManagerBase.and(AutoFormulaManagerBase.not((End_Flange < Minimal_HEB_Width)), (Minimal_HEB_Width > 0)), Cutback_E,
                    AutoFormulaManagerBase.Iif(Butt_Connection, 1,
                    AutoFormulaManagerBase.Iif(End_Extension, -1,
                    0)) * End_Flange / 2 + End_Gap) / AutoFormulaManagerBase.cos(Slope_Angle_End_T);
            }
            if (GLOBAL_STATE.IsWoodRoof())
            {
                // Wood roof uses the same half-flange plus gap term with no slope correction.
                result = Lengthen_End - (AutoFormulaManagerBase.Iif(End_Extension, -1, AutoFormulaManagerBase.Iif(Butt_Connection, 1, 0)) * End_Flange / 2 + End_Gap);
            }
            if (GLOBAL_STATE.IsSteelTool())
            {
               // Steel: subtracts B_End and Sh_End and adds the gap. When the element has no
               // Lengthen_End parameter, the built-in plate lengthen-end parameter is read
               // instead.
               result = Lengthen_End - B_End - Sh_End + End_Gap ;
                if (!_element.HasParameterInstanceOrType("Lengthen_End"))
                {
                    result = _element.GetParameterValueAsDoubleNotNullable(BuiltInParameterEx.VELTERO_PLATE_LENGTHEN_END);
                }
            }
            return result; 
        }

        /// <summary>
        /// Mirrors GetEndLengthen for the start, using the start flange, start slope and Cutback_S.
        /// The End_Gap value and the End_Extension flag are shared with the end formula.
        /// </summary>
        public override double GetStartLengthen()
        {
            double result = 0;
            if (GLOBAL_STATE.IsWoodWall())
            {
                result = Lengthen_Start - (AutoFormulaManagerBase.Iif(AutoFormulaManagerBase.and(AutoFormulaManagerBase.or(Butt_Connection, Butt_Connection_Start), (Length > Start_Flange)), 1,
                    AutoFormulaManagerBase.Iif(AutoFormulaManagerBase.or(End_Extension, End_Extension_Start), -1,
                    0)) * Start_Flange / 2 + End_Gap) / AutoFormulaManagerBase.cos(Slope_Angle_Start_T);
            }
            if (GLOBAL_STATE.IsWoodFloor())
            {
                result = Lengthen_Start - AutoFormulaManagerBase.Iif(AutoFormulaManagerBase.and(AutoFormulaManagerBase.not((Start_Flange < Minimal_HEB_Width)), (Minimal_HEB_Width > 0)), Cutback_S,
                    AutoFormulaManagerBase.Iif(Butt_Connection, 1,
                    AutoFormulaManagerBase.Iif(End_Extension, -1,
                    0)) * Start_Flange / 2 + End_Gap) / AutoFormulaManagerBase.cos(Slope_Angle_Start_T);
            }

            if (GLOBAL_STATE.IsWoodRoof())
            {
                result = Lengthen_Start - (AutoFormulaManagerBase.Iif(End_Extension, -1, AutoFormulaManagerBase.Iif(Butt_Connection, 1, 0)) * Start_Flange / 2 + End_Gap);
            }
            if (GLOBAL_STATE.IsSteelTool())
            {
                result = Lengthen_Start - B_Start - Sh_Start  + End_Gap;
                if (!_element.HasParameterInstanceOrType("Lengthen_Start"))
                {
                    result = _element.GetParameterValueAsDoubleNotNullable(BuiltInParameterEx.VELTERO_PLATE_LENGTHEN_START);
                }
            }

            return result; 
        }
    }
}
