/*
 * Computes truss-member end adjustments (start and end lengthening, plus the Sh and B offsets) by
 * overriding formulas of AutoFormulaManager. FillPlate must run first. It reads the cut flags,
 * true section sizes and cut angles that every override uses, then sets the per-end extension and
 * cut-offset fields from the flange widths and tf. Each override nests Iif calls from the base
 * helpers, so all branches are evaluated even when unused. Start and end methods mirror each
 * other, swapping Left/Right, the flange and the sign applied to Side_Offset.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public class AutoFormulaManagerTruss : AutoFormulaManager
    {
        /// <summary>
        /// These defaults hold until FillPlate assigns them. With every flag false, B_Start and
        /// B_End return 0.
        /// </summary>
        protected bool Cut_Start = false;
        protected bool Cut_End = false;
        protected bool End_Connection = false;
        protected double d_True = 0;
        protected double b_True = 0;
        protected double Cut_Angle_ST = 0;
        protected double Cut_Angle_ET = 0;

        public AutoFormulaManagerTruss()
        {
        }

        /// <summary>
        /// A zero Start_Flange gives 0. Otherwise a half-width term is chosen and multiplied by
        /// tan(|Slope_Angle_Start|), then CalculateAdd_Sh_Start is added. For example, with Left
        /// set, Slope equal to Slope_Angle_Start = π/4, b_True 0.2 and Side_Offset 0, the result is
        /// 0.1 × 1 + CalculateAdd_Sh_Start.
        /// </summary>
        public override double Sh_Start()
        {
            var CalculateAdd_Sh_Start = this.CalculateAdd_Sh_Start();

            var SH_Start = Iif(Start_Flange.IsDoublesEqual(0), 0, Iif(and(Left, Slope.IsDoublesEqual(Slope_Angle_Start)), 1 * (b_True / 2 + Iif((Slope > 0), 1, 1) * Side_Offset), Iif(not(Butt_Connection), -1, 1) * b_True / 2 + Iif((Slope_Angle_Start > 0), FM() * 1, FM() * -1) * Side_Offset) * tan(abs(Slope_Angle_Start)) + 1 * CalculateAdd_Sh_Start);
            return SH_Start;
        }

        /// <summary>
        /// Mirror of Sh_Start using Right, End_Flange and Slope_Angle_End. The FM() sign on
        /// Side_Offset is the reverse of the start end.
        /// </summary>
        public override double Sh_End()
        {
            var CalculateAdd_Sh_End = this.CalculateAdd_Sh_End();

            var SH_End = Iif(End_Flange.IsDoublesEqual(0), 0, Iif(and(Right, Slope.IsDoublesEqual(Slope_Angle_End)), 1 * (b_True / 2 + Iif((Slope > 0), 1, 1) * Side_Offset), Iif(not(Butt_Connection), -1, 1) * b_True / 2 + Iif((Slope_Angle_End > 0), FM() * -1, FM() * 1) * Side_Offset) * tan(abs(Slope_Angle_End)) + 1 * CalculateAdd_Sh_End);
            return SH_End;
        }

        /// <summary>
        /// A cut start on the Left without End_Connection gives 0, and CalculateEe_Start is not
        /// added in that case. Otherwise, for example, a flat butt connection without top and
        /// bottom plate, with Start_Flange 0.2 and End_Gap 0.01, gives -0.1 - 0.01 = -0.11 plus
        /// CalculateEe_Start.
        /// </summary>
        public override double Lengthen_Start()
        {

            var CalculateEe_Start = this.CalculateEe_Start();

            var CL_Start = Iif(and(Cut_Start, Left, not(End_Connection)), 0, Iif(TopAndBottomPlate, Iif(Left, Start_Flange / 2 / cos(Slope), 0), Iif(not(Slope == 0), Length_Extension_on_Slope, Iif(Butt_Connection, -1, 1) * Start_Flange / 2) - Iif(Butt_Connection, End_Gap, 0)) + CalculateEe_Start);
            return CL_Start;
        }

        public override double Lengthen_End()
        {

            var CalculateEe_End = this.CalculateEe_End();

            var CL_End = Iif(and(Cut_End, Right, not(End_Connection)), 0, Iif(TopAndBottomPlate, Iif(Right, End_Flange / 2 / cos(Slope), 0), Iif(not(Slope == 0), Length_Extension_on_Slope, Iif(Butt_Connection, -1, 1) * End_Flange / 2) - Iif(Butt_Connection, End_Gap, 0)) + CalculateEe_End);
            return CL_End;
        }

        /// <summary>
        /// Nonzero only when Cut_Start and Left are both set. For example, with Slope 0 and
        /// Cut_Angle_ST 0 and d_True 0.3, the result is 0.15, because the tan terms vanish.
        /// </summary>
        public override double B_Start()
        {
            var SH_Start = Iif(and(Cut_Start, Left), d_True / 2 / abs(cos(Slope)) / abs(cos(Cut_Angle_ST)) + d_True / 2 * tan(Cut_Angle_ST) / abs(cos(Slope)) + (b_True / 2 + Iif((Slope > 0), -1, 1) * Side_Offset) * abs(tan(Slope)), 0);
            return SH_Start;
        }

        public override double B_End()
        {
            var SH_End = Iif(and(Cut_End, Right), d_True / 2 / abs(cos(Slope)) / abs(cos(Cut_Angle_ET)) + d_True / 2 * tan(Cut_Angle_ET) / abs(cos(Slope)) + (b_True / 2 + Iif((Slope > 0), -1, 1) * Side_Offset) * abs(tan(Slope)), 0);
            return SH_End;
        }

        /// <summary>
        /// base.FillPlate runs first and the assignments below run after it, so these fields end
        /// with the values set here.
        /// </summary>
        public override void FillPlate(Element beam)
        {
            base.FillPlate(beam);

            Cut_Start = beam.GetParameterValueInstaceOrTypeBooleanNotNulable("Cut Start");
            Cut_End = beam.GetParameterValueInstaceOrTypeBooleanNotNulable("Cut End");
            End_Connection = beam.GetParameterValueInstaceOrTypeBooleanNotNulable("End Connection");
            d_True = beam.GetParameterValueInstaceOrTypeDoubleNotNulable("d_True");
            b_True = beam.GetParameterValueInstaceOrTypeDoubleNotNulable("b_True");
            // A zero b_True or d_True falls back to the beam's GetB or GetH value.
            if (b_True.IsZero())
                b_True = beam.GetB();
            if (d_True.IsZero())
                d_True = beam.GetH();
            Cut_Angle_ST = beam.GetParameterValueInstaceOrTypeDoubleNotNulable("Cut Angle_ST");
            Cut_Angle_ET = beam.GetParameterValueInstaceOrTypeDoubleNotNulable("Cut Angle_ET");

            // For example, Start_Flange 0.3 and tf 0.05 give Start__Extension 0.1 and
            // Start_Cut_Offset 0.15.
            Start__Extension = Start_Flange / 2 - tf;
            Start_Cut_Offset = Start_Flange / 2;
            End__Extension = End_Flange / 2 - tf;
            End_Cut_Offset = End_Flange / 2;
            Start_tf = tf;
            End_tf = tf;
        }
    }
}
