/*
 * Reads framing parameters from a Revit element into fields, then derives end-geometry values for
 * plates or studs and writes them back onto the element as "B", "Sh", "Lengthen" and "LB"
 * parameters for each end. CalculatePlate and CalculateStud each call FillPlate first. Every
 * formula method reads only those fields, so a formula gives meaningful numbers only after
 * FillPlate has run on the same element. The plate path chains LB_Start into Sh_Start,
 * Lengthen_Start and B_Start; Lengthen_Start calls CalculateEe_Start, which calls Sh_Start again.
 * The stud path uses its own Stud_* family of formulas. Both entry points swallow every exception.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using static BelveTra.Revit.FramingExtensions4D.Classes.Framing.AutoFormulaManagerBase;
using static BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingBeamUtils;
using static BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingParameterUtils;
using DoubleUtilities = BelveTra.Utilities.DoubleUtilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    /// <summary>
    /// Holds one element's parameter snapshot in mutable fields that persist between calls, so one
    /// instance can be reused; each FillPlate call overwrites almost all of them.
    /// </summary>
    public class AutoFormulaManager : AutoFormulaManagerBase
    {
        /// <summary>
        /// Private per-end slope, offset and flange-thickness inputs; only the formulas in this
        /// class read them.
        /// </summary>
        double Start_Slope = 0;
        double End_Slope = 0;
        double Start_Offset = 0;
        double End_Offset = 0;
        protected double Start_tf = 0;
        protected double End_tf = 0;
        /// <summary>
        /// Read from the "Fliped" parameter; it only flips the sign of the Side_Offset term in the
        /// stud shift formulas.
        /// </summary>
        bool Fliped = false;
        //--------------------------------------------
        protected bool TopAndBottomPlate = false;
        protected bool Left = false;
        protected bool Right = false;
        protected bool Butt_Connection = false;
        protected bool End_Extension = false;
        //--------------------------------------------
        protected double End__Extension = 0;
        protected double Start__Extension = 0;
        protected double Analytical_Start = 0;
        protected double Analytical_End = 0;
        protected double Slope = 0;
        protected double Start_Flange = 0;
        protected double End_Flange = 0;
        protected double Length_Extension_on_Slope = 0;
        /// <summary>
        /// Fallback only: FillPlate copies it into End_Gap_Start or End_Gap_End when that per-end
        /// parameter is absent.
        /// </summary>
        protected double End_Gap = 0;
        protected double End_Gap_Start = 0;
        protected double End_Gap_End = 0;

        /// <summary>
        /// Added to the per-end gap by GetEndGap.
        /// </summary>
        protected double Split_Gap_Start = 0;

        protected double Split_Gap_End = 0;
        //--------------------------------------------
        protected double Slope_Angle_Start = 0;
        protected double Slope_Angle_End = 0;
        protected double Length_Extension = 0;
        /// <summary>
        /// Cross-section width used as the half-depth term (dhq / 2) in the shift and lengthen
        /// formulas; FillPlate swaps it for the height when the element is "Rotated".
        /// </summary>
        protected double dhq = 0;
        protected double Side_Offset = 0;
        protected double tf = 0;
        protected double H_D = 0;
        /// <summary>
        /// FM_End and FM_Start are combined into a sign by FM().
        /// </summary>
        protected bool FM_End = false;
        protected bool FM_Start = false;
        protected double Start_Cut_Offset = 0;
        protected double End_Cut_Offset = 0;
        protected double LengthenStart = 0;
        protected double LengthenEnd = 0;


        public AutoFormulaManager() { }

        public double A_Start()
        {
            // Zero Start_Slope with zero Slope gives 0. Zero Start_Slope alone gives _90 -
            // |Slope|. Start_Slope equal to _90 gives _90 - |Slope|. Any other Start_Slope gives
            // |Slope|.
            return Iif(IsZero(Start_Slope), Iif(IsZero(Slope), 0, _90 - abs(Slope)), Iif(Is90(Start_Slope), _90 - abs(Slope), abs(Slope)));
        }
        /// <summary>
        /// Same selection as A_Start, but driven by End_Slope.
        /// </summary>
        public double A_End()
        {
            return Iif(IsZero(End_Slope), Iif(IsZero(Slope), 0, _90 - abs(Slope)), Iif(Is90(End_Slope), _90 - abs(Slope), abs(Slope)));
        }
        /// <summary>
        /// Returns a negated extra shift for the start. It is zero for butt connections, for Left,
        /// and for anything that is not a top and bottom plate. Above _45 the first formula
        /// applies. Otherwise the value is nonzero only when the FM sign is opposite to the sign of
        /// the start angle. Example: dhq 4, tf 0.5, FM 1, a negative start angle whose tangent is 1
        /// gives -(1 * (2 - 0.5)) = -1.5.
        /// </summary>
        public double CalculateAdd_Sh_Start()
        {
            var FM_Value = FM();

            var result =
                -Iif(
                Butt_Connection || Left || !TopAndBottomPlate,
                0,
                Iif(
                abs(Slope_Angle_Start) > _45,
                (dhq / 2 - tf) * tan(abs(_90 + 2 * Slope_Angle_Start)) + tf,
                Iif((FM_Value > 0 && Slope_Angle_Start < 0) || (FM_Value < 0 && Slope_Angle_Start > 0),
                Iif(FM_Value > 0, 1, 1) * tan(abs(Slope_Angle_Start)) * (dhq / 2 - tf),
                0)));
            return result;
        }
        /// <summary>
        /// Mirror of CalculateAdd_Sh_Start, except that here FM and the end angle must have the
        /// same sign, and Right (not Left) suppresses the value.
        /// </summary>
        public double CalculateAdd_Sh_End()
        {
            var FM_Value = FM();
            var result =
                -Iif(
                Butt_Connection || Right || !TopAndBottomPlate,
                0,
                Iif(
                abs(Slope_Angle_End) > _45,
                (dhq / 2 - tf) * tan(abs(_90 + 2 * Slope_Angle_End)) + tf,
                Iif((FM_Value > 0 && Slope_Angle_End > 0) || (FM_Value < 0 && Slope_Angle_End < 0),
                Iif(FM_Value > 0, 1, 1) * tan(abs(Slope_Angle_End)) * (dhq / 2 - tf),
                0)));
            return result;
        }

        /// <summary>
        /// Negated slope correction for the start. It is zero for a flat angle, for End_Extension,
        /// and for a top and bottom plate that is not Left. Otherwise the extension (or the negated
        /// cut offset when butt-connected) is scaled by 1/sin or 1/cos, a half-depth term is
        /// subtracted, and non-plates add a gap term. Example: Slope 0, not a plate, extension 0,
        /// gap 0, dhq 4, angle with tangent 1 gives -(0 - 2 + 0) = 2.
        /// </summary>
        public double Add_Sloped_Start()
        {
            // Iif is a method call, so both branches are evaluated; a 1/sin of a zero angle gives
            // an infinite double rather than throwing, and that value is discarded when the other
            // branch is chosen.
            var result =
                -Iif(
                IsZero(Slope_Angle_Start) || (TopAndBottomPlate && !Left) || End_Extension,
                0,
                (Iif(Butt_Connection, -Start_Cut_Offset, Start__Extension) * Iif(IsZero(Slope), 1 / sin(abs(Slope_Angle_Start)), 1 / cos(Slope_Angle_Start))
                - Iif(IsZero(Slope) && !TopAndBottomPlate, dhq / 2 / tan(abs(Slope_Angle_Start)), Iif(TopAndBottomPlate, dhq / 2 / tan(abs(_90 - abs(Slope_Angle_Start))), 0))) +
                Iif(!TopAndBottomPlate, GetEndGap(true) - GetEndGap(true) / sin(abs(Slope_Angle_Start)), 0));
            return result;
        }

        /// <summary>
        /// End counterpart of Add_Sloped_Start; it uses Right, End__Extension, End_Cut_Offset and
        /// the end gap.
        /// </summary>
        public double Add_Sloped_End()
        {
            var result =
                -Iif(
                IsZero(Slope_Angle_End) || (TopAndBottomPlate && !Right) || End_Extension,
                0,
                (Iif(Butt_Connection, -End_Cut_Offset, End__Extension) * Iif(IsZero(Slope), 1 / sin(abs(Slope_Angle_End)), 1 / cos(Slope_Angle_End))
                - Iif(IsZero(Slope) && !TopAndBottomPlate, dhq / 2 / tan(abs(Slope_Angle_End)), Iif(TopAndBottomPlate, dhq / 2 / tan(abs(_90 - abs(Slope_Angle_End))), 0))) +
                Iif(!TopAndBottomPlate, GetEndGap(false) - GetEndGap(false) / sin(abs(Slope_Angle_End)), 0));
            return result;
        }

        /// <summary>
        /// Base offset for a stud start: zero with End_Extension, otherwise (cut offset, or the
        /// negated extension, plus the gap) divided by cos(Stud_A_Start). Example: not butt,
        /// Start__Extension 1, gap 0.25, Stud_A_Start 0 gives (-1 + 0.25) / 1 = -0.75.
        /// </summary>
        public double Stud_B_Start()
        {
            var A_Start = Stud_A_Start();
            var result =
                Iif(End_Extension,0,
                (Iif(Butt_Connection, Start_Cut_Offset, -Start__Extension) + GetEndGap(true)) / cos(A_Start))
                - Iif(((Left && Start_Slope < 0) || (Right && Start_Slope > 0)) ,
                Iif(Butt_Connection,Start_Flange, Start_tf) * tan(abs(Start_Slope)) *0* sin(abs(Start_Slope)),0);
            return result;
        }

        /// <summary>
        /// Total gap at one end: the end gap plus the split gap for that end.
        /// </summary>
        private double GetEndGap(bool isStart)
        {
            if (isStart)
            {
                return End_Gap_Start + Split_Gap_Start;
            }
            return End_Gap_End + Split_Gap_End;
        }

        /// <summary>
        /// End counterpart of Stud_B_Start, divided by cos(Stud_A_End).
        /// </summary>
        public double Stud_B_End()
        {
            var A_End = Stud_A_End();
            return Iif(End_Extension,0,
                (Iif(Butt_Connection, End_Cut_Offset , -End__Extension) + GetEndGap(false)) / cos(A_End))
                -
                Iif(
                ((Left && End_Slope > 0) || (Right && End_Slope < 0)) ,
                Iif(Butt_Connection, End_Flange, End_tf) * tan(abs(End_Slope)) * 0 * sin(abs(End_Slope)),0);
        }
        /// <summary>
        /// Stud start shift: when there is no end extension, or when butt-connected, it is the
        /// half-depth times tan|A| plus Side_Offset times tan(A), with the sign reversed when
        /// Fliped; otherwise 0.
        /// </summary>
        public double Stud_Sh_Start()
        {
            var Stud_B_Start_Value = Stud_B_Start();
            var Stud_A_Start_Value = Stud_A_Start();

            var result = Iif(!End_Extension || Butt_Connection, (dhq / 2) * tan(abs(Stud_A_Start_Value)) +
                Iif(Fliped, -1, 1) * Side_Offset *
                tan(Stud_A_Start_Value), 0);

            return result;
        }
        /// <summary>
        /// Same as Stud_Sh_Start, but the Side_Offset term is subtracted, so the two ends shift in
        /// opposite senses for the same angle.
        /// </summary>
        public double Stud_Sh_End()
        {
            var Stud_B_End_Value = Stud_B_End();
            var Stud_A_End_Value = Stud_A_End();

            var result = Iif(!End_Extension || Butt_Connection, (dhq / 2) * tan(abs(Stud_A_End_Value)) -
                Iif(Fliped, -1, 1) * Side_Offset *
                tan(Stud_A_End_Value), 0);

            return result;
        }
        /// <summary>
        /// Nonzero only with End_Extension and no butt connection. It picks
        /// Length_Extension_on_Slope when Slope is neither 0 nor _90, or when Start_Slope is
        /// nonzero; otherwise it picks Length_Extension. The comparisons are the tolerance-based
        /// IsDoublesEqual.
        /// </summary>
        public double Stud_Lengthen_Start()
        {
            return Iif(
             !End_Extension || Butt_Connection, 0, Iif(((!DoubleUtilities.IsDoublesEqual(Slope, 0))
             && !DoubleUtilities.IsDoublesEqual(Slope, _90)) || !DoubleUtilities.IsDoublesEqual(Start_Slope, 0), Length_Extension_on_Slope, Length_Extension));
        }
        public double Stud_Lengthen_End()
        {
            return Iif(
              !End_Extension || Butt_Connection, 0, Iif(((!DoubleUtilities.IsDoublesEqual(Slope, 0))
              && !DoubleUtilities.IsDoublesEqual(Slope, _90)) || !DoubleUtilities.IsDoublesEqual(End_Slope, 0), Length_Extension_on_Slope, Length_Extension));
        }
        /// <summary>
        /// Same shape as LB_Start, built from the stud formulas. Example: H_D 10, Sh 2, Lengthen 0,
        /// B -0.75 gives 10 - 2 + 0 + 0.75 = 8.75.
        /// </summary>
        public double Stud_LB_Start()
        {
            var result =
                H_D - Stud_Sh_Start() + Stud_Lengthen_Start() - Stud_B_Start();
            return result;
        }

        public double Stud_LB_End()
        {
            var result =
                H_D - Stud_Sh_End() + Stud_Lengthen_End() - Stud_B_End();
            return result;
        }
        /// <summary>
        /// Stud start angle. The sign factor is +1 only for a positive Slope, so a zero Slope takes
        /// -1. Example: Slope 0, Start_Slope 0 gives 0 - 0 + (-1 * 0) = 0. When Start_Slope equals
        /// _90, the result is _180 minus the absolute value of that same expression, with a base of
        /// _90 or -_90.
        /// </summary>
        public double Stud_A_Start()
        {
            return Iif(DoubleUtilities.IsDoublesEqual(Start_Slope, _90),
                _180 - abs(Iif(!DoubleUtilities.IsDoublesEqual(Slope, 0), _90, -_90) - abs(Slope) + Iif((Slope > 0), 1, -1) * Start_Slope),
                Iif(!DoubleUtilities.IsDoublesEqual(Slope, 0), _90, 0) - abs(Slope) + Iif((Slope > 0), 1, -1) * Start_Slope);
        }
        public double Stud_A_End()
        {
            var result =
                Iif(DoubleUtilities.IsDoublesEqual(End_Slope, _90),
                _180 - abs(Iif(!DoubleUtilities.IsDoublesEqual(Slope, 0), _90, -_90) - abs(Slope) + Iif((Slope > 0), 1, -1) * End_Slope),
                Iif(!DoubleUtilities.IsDoublesEqual(Slope, 0), _90, 0) - abs(Slope) + Iif((Slope > 0), 1, -1) * End_Slope);
            return result;
        }
        /// <summary>
        /// Three regimes, each plus CalculateEe_Start. For a top and bottom plate, the value is
        /// nonzero only when the start angle equals Slope: Left uses the half flange (when it
        /// exceeds 10 * dhq) or Start_Offset less any header or sill gap, plus LengthenStart, all
        /// over cos(Slope). A non-Left plate uses the extension or the negated cut offset. For
        /// other elements, End_Extension picks an extension length; otherwise the formula is
        /// (extension minus gap) / sin|A| minus the half-depth / tan|A|. Example: extension 1, gap
        /// 0.25, zero angles gives 0.75.
        /// </summary>
        public virtual double Lengthen_Start()
        {
            var B_Start_Value = CalculateEe_Start();
            var A_Start_Value = A_Start();
            return Iif(TopAndBottomPlate, Iif(Left, Iif(IsEqual(Slope_Angle_Start , Slope), Iif(Start_Flange > 10 * dhq  ,Start_Flange / 2, Start_Offset - Iif(Header || Sill , GetEndGap(true),0)) / cos(Slope) + LengthenStart / cos(Slope), 0),
                Iif(IsEqual(Slope_Angle_Start, Slope), Iif(Butt_Connection, -Start_Cut_Offset, Start__Extension) / cos(Slope), 0)), Iif(End_Extension, Iif(!IsZero(Slope) || !IsZero(Slope_Angle_Start), Length_Extension_on_Slope, Length_Extension),
                (Iif(Butt_Connection, Iif(IsZero(Slope_Angle_Start), -Start_Cut_Offset, 0), Iif(IsZero(Slope_Angle_Start), Start__Extension, 0)) - GetEndGap(true)) / Iif(IsZero(A_Start_Value), 1,
                sin(abs(A_Start_Value))) - Iif(IsZero(A_Start_Value), 0, dhq / 2 / tan(abs(A_Start_Value))))) + B_Start_Value;
        }
        /// <summary>
        /// End counterpart of Lengthen_Start, keyed on Right, End_Offset, End_Flange and
        /// LengthenEnd.
        /// </summary>
        public virtual double Lengthen_End()
        {
            var B_End_Value = CalculateEe_End();
            var A_End_Value = A_End();
            return Iif(TopAndBottomPlate, Iif(Right, Iif(IsEqual(Slope_Angle_End, Slope), Iif(End_Flange > 10 * dhq, End_Flange / 2, End_Offset - Iif(Header || Sill, GetEndGap(false), 0)) / cos(Slope) + LengthenEnd / cos(Slope), 0),
                Iif(IsEqual(Slope_Angle_End, Slope), Iif(Butt_Connection, -End_Cut_Offset, End__Extension) / cos(Slope), 0)), Iif(End_Extension, Iif(!IsZero(Slope) || !IsZero(Slope_Angle_End), Length_Extension_on_Slope, Length_Extension),
                (Iif(Butt_Connection, Iif(IsZero(Slope_Angle_End), -End_Cut_Offset, 0), Iif(IsZero(Slope_Angle_End), End__Extension, 0)) - GetEndGap(false)) / Iif(IsZero(A_End_Value), 1,
                sin(abs(A_End_Value))) - Iif(IsZero(A_End_Value), 0, dhq / 2 / tan(abs(A_End_Value))))) + B_End_Value;
        }
        /// <summary>
        /// Extra lengthening, used only for a top and bottom plate that is not butt-connected, not
        /// Left, and has End_Extension: Sh_Start plus Length_Extension_on_Slope. Sh_Start is
        /// computed even when the result is 0.
        /// </summary>
        public double CalculateEe_Start()
        {
            var Sh_Start_Value = Sh_Start();
            return Iif(TopAndBottomPlate && !Butt_Connection && !Left, Iif(End_Extension, 1, 0) * (Sh_Start_Value + Length_Extension_on_Slope), 0);
        }
        public double CalculateEe_End()
        {
            var Sh_End_Value = Sh_End();
            return Iif(TopAndBottomPlate && !Butt_Connection && !Right, Iif(End_Extension, 1, 0) * (Sh_End_Value + Length_Extension_on_Slope), 0);
        }
        /// <summary>
        /// Analytical start offset projected along the slope: divided by sin(_90 - Slope) unless
        /// Slope is zero or |Slope| is _90. Butt-connected headers, sills and top headers add (cut
        /// offset + offset) / cos(Slope). Example: Slope 0, Analytical_Start 2, no butt connection
        /// gives 2.
        /// </summary>
        public virtual double B_Start()
        {
            return Analytical_Start / Iif(!IsZero(Slope) && !Is90(abs(Slope)), sin(_90 - Slope), 1) +
                Iif(Butt_Connection && (Header || Sill || Top_Header), (Start_Cut_Offset + Start_Offset) / cos(Slope), 0);
        }
        public virtual double B_End()
        {
            return Analytical_End / Iif(!IsZero(Slope) && !Is90(abs(Slope)), sin(_90 - Slope), 1) +
                 Iif(Butt_Connection && (Header || Sill || Top_Header), (End_Cut_Offset + End_Offset) / cos(Slope), 0);
        }
        /// <summary>
        /// A Left element whose start angle equals Slope uses (half-depth + Side_Offset) *
        /// tan|angle|. Any other element uses Add_Sloped_Start plus a Side_Offset term whose sign
        /// is FM for a positive angle and -FM otherwise. CalculateAdd_Sh_Start is added in both
        /// cases.
        /// </summary>
        public virtual double Sh_Start()
        {
            var CalculateAdd_Sh_Start_Value = CalculateAdd_Sh_Start();
            var FM_Value = FM();
            var Add_Sloped_Start_Value = Add_Sloped_Start();
            return Iif(Left && IsEqual(Slope, Slope_Angle_Start), (dhq / 2 + Iif(Slope > 0, 1, 1) * Side_Offset) * tan(abs(Slope_Angle_Start)) , Add_Sloped_Start_Value + Iif(Slope_Angle_Start > 0, FM_Value * 1, FM_Value * -1) * Side_Offset * tan(abs(Slope_Angle_Start))) + 1 * CalculateAdd_Sh_Start_Value;
        }
        /// <summary>
        /// Mirror of Sh_Start with Right, and with the FM sign reversed for the Side_Offset term.
        /// </summary>
        public virtual double Sh_End()
        {
            var CalculateAdd_Sh_End_Value = CalculateAdd_Sh_End();
            var FM_Value = FM();
            var Add_Sloped_End_Value = Add_Sloped_End();
            return Iif(Right && IsEqual(Slope, Slope_Angle_End), (dhq / 2 + Iif(Slope > 0, 1, 1) * Side_Offset) * tan(abs(Slope_Angle_End)) , Add_Sloped_End_Value + Iif(Slope_Angle_End > 0, FM_Value * -1, FM_Value * 1) * Side_Offset * tan(abs(Slope_Angle_End))) + 1 * CalculateAdd_Sh_End_Value;
        }
        /// <summary>
        /// Element-kind flags read by B_Start, B_End, Lengthen_Start and Lengthen_End.
        /// </summary>
        protected bool Header = false;
        protected bool Sill = false;
        protected bool Top_Header = false;


        /// <summary>
        /// Gives 1 when FM_End is set, else -1 when FM_Start is set, else 0; FM_End wins when both
        /// are set.
        /// </summary>
        public double FM()
        {
            return Iif(FM_End, 1, Iif(FM_Start, -1, 0));
        }

        /// <summary>
        /// Final start length parameter: H_D minus the shift, plus the lengthening, minus the base
        /// offset. Every term reads only fields, so the call order does not matter.
        /// </summary>
        public double LB_Start()
        {
            var Sh_Start_Value = Sh_Start();
            var Lengthen_Start_Value = Lengthen_Start();
            var B_Start_Value = B_Start();
            return H_D - Sh_Start_Value + Lengthen_Start_Value - B_Start_Value;
        }

        public double LB_End()
        {
            var Sh_End_Value = Sh_End();
            var Lengthen_End_Value = Lengthen_End();
            var B_End_Value = B_End();

            var result = H_D - Sh_End_Value + Lengthen_End_Value - B_End_Value;

            return result;
        }

        /// <summary>
        /// Assigned only when its parameter read succeeds; otherwise it keeps its value from an
        /// earlier FillPlate (0 on a fresh instance).
        /// </summary>
        int FM_Number;
        private bool Even_Number()
        {
            // FM_Number is an int, so both divisions truncate before rounddown. Examples: 4 gives
            // 2 - 1 = 1, so true; 3 gives 1 - 1 = 0, so false; 0 gives 0 - 0, so false.
            return rounddown(FM_Number / 2) - rounddown((FM_Number - 1) / 2) > 0;
        }

        /// <summary>
        /// Loads the fields, then writes the four plate values for each end that calculateEnds
        /// allows. The empty catch stops the remaining writes on the first exception, and values
        /// already written stay on the element.
        /// </summary>
        internal void CalculatePlate(Element beam, CalculateFormulasForEnds calculateEnds = CalculateFormulasForEnds.Both)
        {

            try
            {
                FillPlate(beam);
                if (calculateEnds.IsStartCalculatable())
                {
                    SetParameterValue(beam, "B_Start", B_Start());
                    SetParameterValue(beam, "Sh_Start", Sh_Start());
                    SetParameterValue(beam, "Lengthen_Start", Lengthen_Start());
                    SetParameterValue(beam, "LB_Start", LB_Start());

                }
                if (calculateEnds.IsEndCalculatable())
                {
                    SetParameterValue(beam, "B_End", B_End());
                    SetParameterValue(beam, "Sh_End", Sh_End());
                    SetParameterValue(beam, "Lengthen_End", Lengthen_End());
                    SetParameterValue(beam, "LB_End", LB_End());

                }


                // With the cache setting on, an element lacking the "LB_Start"/"LB_End" parameter
                // receives the computed LB value in the built-in end elevation parameter instead.
                if (GLOBAL_SETTINGS.ENABLE_PARAMETER_CACHE)
                {

                    if (calculateEnds.IsStartCalculatable())
                    {
                        if (!ParameterUtilsAc.HasParameter(beam, "LB_Start"))
                        {
                            SetParameterValue(beam, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION, LB_Start());

                        }

                    }
                    if (calculateEnds.IsEndCalculatable())
                    {
                        if (!ParameterUtilsAc.HasParameter(beam, "LB_End"))
                        {
                            SetParameterValue(beam, BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION, LB_End());
                        }

                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// True only in the steel tool when the element has no writable "B_Start" parameter
        /// (missing or read-only); outside the steel tool it is always false.
        /// </summary>
        public static bool UseFlangeForSplitGap(Element beam)
        {
            if(GLOBAL_STATE.IsSteelTool())
            {
                Parameter beam_B_Start_Prm = ParameterUtilsAc.GetParameter(beam, "B_Start");

                if(beam_B_Start_Prm!=null && !beam_B_Start_Prm.IsReadOnly )
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stud counterpart of CalculatePlate; it also writes "Even Number" whatever calculateEnds
        /// selects.
        /// </summary>
        internal void CalculateStud(Element beam, CalculateFormulasForEnds calculateEnds = CalculateFormulasForEnds.Both)
        {

            try
            {

                FillPlate(beam);
                if (calculateEnds.IsStartCalculatable())
                {
                    SetParameterValue(beam, "B_Start", Stud_B_Start());
                    SetParameterValue(beam, "Sh_Start", Stud_Sh_Start());
                    SetParameterValue(beam, "Lengthen_Start", Stud_Lengthen_Start());
                    SetParameterValue(beam, "LB_Start", Stud_LB_Start());
                }
                if (calculateEnds.IsEndCalculatable())
                {
                    SetParameterValue(beam, "B_End", Stud_B_End());
                    SetParameterValue(beam, "Sh_End", Stud_Sh_End());
                    SetParameterValue(beam, "Lengthen_End", Stud_Lengthen_End());
                    SetParameterValue(beam, "LB_End", Stud_LB_End());
                }


                SetParameterValue(beam, "Even Number", Even_Number());

                if (GLOBAL_SETTINGS.ENABLE_PARAMETER_CACHE)
                {
                    if (calculateEnds.IsStartCalculatable())
                    {
                        if (!ParameterUtilsAc.HasParameter(beam, "LB_Start"))
                        {
                            SetParameterValue(beam, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION, Stud_LB_Start());
                        }
                    }
                    if (calculateEnds.IsEndCalculatable())
                    {
                        if (!ParameterUtilsAc.HasParameter(beam, "LB_End"))
                        {
                            SetParameterValue(beam, BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION, Stud_LB_End());
                        }
                    }
                }
            }
            catch { }

        }
        /// <summary>
        /// The cached parameter provider is installed for the reads and cleared in finally, so it
        /// is already null when the Calculate* methods write values.
        /// </summary>
        public virtual void FillPlate(Element beam)
        {
            try
            {
                SetCachedParametersProvider(new ElementPersistedParameterPlusMemoryCacheProvider(beam));
                TopAndBottomPlate = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Top&Bottom Plate");
                Left = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Left");
                Right = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Right");
                Butt_Connection = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Butt Connection");
                End_Extension = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "End_Extension");
                Analytical_Start = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Analytical_Start");
                Analytical_End = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Analytical_End");
                Slope = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Slope");
                Start_Flange = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Start Flange");
                End_Flange = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Flange");
                Length_Extension_on_Slope = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Length Extension on Slope");
                End_Gap = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Gap");

                End_Gap_Start = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Gap Start");
                End_Gap_End = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Gap End");

                // An explicit zero per-end gap is kept; the shared End_Gap is used only when the
                // element lacks the per-end parameter.
                if (DoubleUtilities.IsDoublesEqual(End_Gap_Start, 0) && !beam.HasParameterInstanceOrType("End Gap Start"))
                {
                    End_Gap_Start = End_Gap;
                }

                if (DoubleUtilities.IsDoublesEqual(End_Gap_End, 0) && !beam.HasParameterInstanceOrType("End Gap End"))
                {
                    End_Gap_End = End_Gap;
                }


      
                Split_Gap_Start = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SPLIT_GAP_START);
                
                Split_Gap_End = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SPLIT_GAP_END);

                Slope_Angle_Start = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Slope_Angle_Start");
                Slope_Angle_End = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Slope_Angle_End");
                Length_Extension = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Length Extension");
                dhq = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "b_True");
                // A zero "b_True" falls back to the element's B dimension.
                if (dhq.IsZero())
                    dhq = beam.GetB();

                // A rotated element uses the height ("h_True", or GetH when zero) in place of the
                // width.
                if (GetParameterValueAsBooleanNotNullable(beam, "Rotated"))
                {
                    dhq = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "h_True");
                    if (dhq.IsZero())
                        dhq = beam.GetH();

                }
                Side_Offset = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Side Offset");
                tf = BelveTra.ElementUtils.BeamUtils.GetTF(beam);
                H_D = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "H_D");
                Start_Slope = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Start Slope");
                End_Slope = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Slope");
                Start_Offset = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Start Offset");
                End_Offset = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Offset");
                FM_End = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.FM_END);
                FM_Start = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.FM_START);
                Start_tf = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Start tf");
                End_tf = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End tf");
                Fliped = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Fliped");
                // The inner catch lets the remaining parameters load even when reading "FM Number"
                // throws.
                try
                {
                    FM_Number = GetParameterValueInstaceOrTypeIntNotNulable(beam, "FM Number");

                }
                catch
                {
                }

                // A zero "Start tf" replaces both per-end thicknesses with tf, overwriting any
                // nonzero End_tf.
                if (DoubleUtilities.IsDoublesEqual(Start_tf, 0))
                {
                    Start_tf = tf;
                    End_tf = tf;
                }

                End__Extension = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Extension");
                Start__Extension = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Start Extension");
                Start_Cut_Offset = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Start Cut Offset");
                End_Cut_Offset = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Cut Offset");
                LengthenStart = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "LengthenStart");
                LengthenEnd = GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "LengthenEnd");
                Header = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Header");
                Sill = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.IsSill);
                Top_Header = GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.IsTopSupportHeader);

            }
            finally
            {
                SetCachedParametersProvider(null);
            }

        }


    }

}
