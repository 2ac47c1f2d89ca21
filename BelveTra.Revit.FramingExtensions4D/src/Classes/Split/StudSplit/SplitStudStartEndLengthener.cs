/*
 * Reads a stud's lengthening-related parameters once and turns them into start and end lengthening
 * amounts. The constructor can first run the automatic formula filler for both ends, and then Init
 * caches every value in fields. GetStartLengthen and GetEndLengthen use only those cached fields
 * plus the global tool mode, so parameter changes made after construction are not seen unless a
 * new instance is built. In wood-roof mode the results come from geometry (section height, end
 * slope, Line_Start, HD). Otherwise they add instance and type lengthening, subtract B and Sh, and
 * subtract the end gap unless the steel tool is active.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
    using BelveTra.ElementUtils;
    using BelveTra.Geometry;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;

    public class SplitStudStartEndLengthener : AutoFormulaManagerBase
    {
        #region Vars
        protected readonly Element _element;
        protected double Lengthen_Start;
        protected double Lengthen_End;
        protected bool Butt_Connection;
        protected bool Butt_Connection_End;
        protected bool Butt_Connection_Start;
        protected double Length;
        protected double Start_Flange;
        protected double End_Flange;
        protected bool End_Extension;
        protected bool End_Extension_Start;
        protected bool End_Extension_End;
        protected double End_Gap;
        /// <summary>
        /// The resolved per-end gaps are public so callers can read them after Init. Each falls
        /// back to the shared End Gap when the stud lacks its own per-end parameter.
        /// </summary>
        public double End_Gap_Start;
        public double End_Gap_End;
        protected double Slope_Angle_Start_T;
        protected double Slope_Angle_End_T;
        protected double Minimal_HEB_Width;
        protected double Cutback_S;
        protected double Cutback_E;
        protected double B_End;
        protected double B_Start;
        protected double Sh_Start;
        protected double Sh_End;
        /// <summary>
        /// These come from the stud's type element under names with spaces, while Lengthen_Start
        /// and Lengthen_End come from an instance-or-type lookup under underscore names; both pairs
        /// are added together.
        /// </summary>
        protected double LengthenStartType;
        protected double LengthenEndType;
        protected double HD;
        protected double LineStart;
        protected double SlopeAngleEnd;
        protected double H;
        #endregion



        #region Construct

        /// <summary>
        /// frame is passed only to the formula filler, so it matters only when calculateFormula is
        /// true.
        /// </summary>
        public SplitStudStartEndLengthener(Element stud, TotalFrame frame = null, bool calculateFormula = false)
        {
            _element = stud;
            // Formulas are recalculated before Init so that the cached fields hold the
            // recalculated parameter values.
            if (calculateFormula)
                BeamAutoParameterFiller.AutoCalculateFormulas(stud, frame, CalculateFormulasForEnds.Both, true);
            Init(stud);
        }

        private void Init(Element stud)
        {
            // Any exception silently stops the remaining reads. Fields assigned before the failure
            // keep their values, and later fields stay at zero or false, which then feed straight
            // into the lengthening sums.
            try
            {
                LengthenStartType = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud.GetObjectTypeAsElement(), "Lengthen Start");
                LengthenEndType = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud.GetObjectTypeAsElement(), "Lengthen End");
                HD = FramingParameterUtils.GetParameterValueAsDoubleNotNullable(stud, "HD");
                LineStart = FramingParameterUtils.GetParameterValueAsDoubleNotNullable(stud, "Line_Start");
                H = FramingBeamUtils.GetH(stud);
                SlopeAngleEnd = FramingParameterUtils.GetParameterValueAsDoubleNotNullable(stud, "Slope Angle End");
                Lengthen_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Lengthen_Start");
                Lengthen_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Lengthen_End");
                Butt_Connection = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(stud, "Butt Connection");
                Butt_Connection_End = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(stud, "Butt Connection End");
                Butt_Connection_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(stud, "Butt Connection Start");
                // Length is the location curve's length in Revit internal units (feet).
                Length = stud.GetLocationCurveCurve().Length;
                Start_Flange = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Start Flange");
                End_Flange = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "End Flange");
                End_Extension = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(stud, "End_Extension");
                End_Extension_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(stud, "End_Extension Start");
                End_Extension_End = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(stud, "End_Extension End");
                End_Gap = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "End Gap");
                Slope_Angle_Start_T = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Slope_Angle_Start_T");
                Slope_Angle_End_T = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Slope_Angle_End_T");
                Minimal_HEB_Width = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Minimal HEB Width");
                Cutback_S = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Cutback_S");
                Cutback_E = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Cutback_E");
                B_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "B_Start");
                B_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "B_End");
                Sh_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Sh_Start");
                Sh_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "Sh_End");
                End_Gap_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "End Gap Start");
                End_Gap_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(stud, "End Gap End");

                // A zero value together with an absent parameter means no per-end gap is defined,
                // so the shared gap applies. A parameter that is present and set to zero stays
                // zero. Example: End Gap 0.05 and no "End Gap Start" parameter gives End_Gap_Start
                // = 0.05.
                if (DoubleUtilities.IsDoublesEqual(End_Gap_Start, 0) && !stud.HasParameterInstanceOrType("End Gap Start"))
                    End_Gap_Start = End_Gap;

                if (DoubleUtilities.IsDoublesEqual(End_Gap_End, 0) && !stud.HasParameterInstanceOrType("End Gap End"))
                    End_Gap_End = End_Gap;
            }
            catch
            {
            }
        }

        #endregion

        #region Get Lengthening methods
        /// <summary>
        /// In wood-roof mode this returns half the section height times the tangent of the end
        /// slope; for example, H 0.4 with a slope whose tangent is 0.5 gives 0.1. Otherwise it
        /// returns Lengthen_End + LengthenEndType − B_End − Sh_End, less End_Gap_End outside
        /// steel-tool mode: 0.2 + 0.1 − 0.05 − 0.05 − 0.02 = 0.18.
        /// </summary>
        public virtual double GetEndLengthen()
        {
            if (GLOBAL_STATE.IsWoodRoof())
            {
                return (H / 2) * Utilities.DoubleUtilities.SafeTan(SlopeAngleEnd);
            }
            else
            {
                return Lengthen_End + LengthenEndType - B_End - Sh_End + GetEndGap(false);
            }
        }

        /// <summary>
        /// In wood-roof mode a zero Line_Start gives 0, and any other value gives Line_Start − HD;
        /// for example, 1.5 − 1.2 = 0.3, or a negative result when HD exceeds Line_Start. Other
        /// modes mirror GetEndLengthen using the start-side fields and End_Gap_Start.
        /// </summary>
        public virtual double GetStartLengthen()
        {
            if (GLOBAL_STATE.IsWoodRoof())
            {
                if (DoubleUtilities.IsZero(LineStart))
                    return 0;
                else
                {
                    return LineStart - HD;
                }
            }
            else
            {
                return Lengthen_Start + LengthenStartType - B_Start - Sh_Start + GetEndGap(true);
            }
        }

        /// <summary>
        /// The gap is returned negated so that adding it shortens the lengthening. When the steel
        /// tool is active the gap contributes 0.
        /// </summary>
        private double GetEndGap(bool isStart)
        {
            if (!GLOBAL_STATE.IsSteelTool())
            {
                if(isStart)
                    return -End_Gap_Start;
                else return -End_Gap_End;
            }
            else return 0;
        }
        #endregion
    }
}
