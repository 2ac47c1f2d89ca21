using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FormulaManager
{
    /// <summary>
    /// Works out the start and end extension of one framing member from parameters read off the
    /// element, and writes them back. The B_* terms are subtracted from the lengthen terms, so a
    /// positive B cuts the member back and a negative one extends it.
    /// </summary>
    public class WoodPlateAutoFormulaManager : AutoFormulaManagerBase, IBeamFormulaCalculator
    {
        protected double Slope_Angle_Start = 0, Slope_Angle_End = 0;
        protected double Roof_Slope = 0;
        protected bool Left = false;
        protected bool Right = false;
        protected double Slope = 0;
        protected double d, b, d_True, _d, HP;
        protected bool Insert_Right, Insert_Left, Rotated, Header, Butt_End_Join;
        protected double Length;
        protected double Split_Lengthen_Start;
        protected double Split_Lengthen_End;
        protected double Lengthen_End;
        protected double Lengthen_Start;
        double SAFE_TAN_COS_sin;
        protected bool TopAndBottomPlate;
        protected double Join_Angle_Start = 0;
        protected double Join_Angle_End = 0;
        protected double Start_Flange;
        protected double End_Flange;
        protected double End_Gap;
        double LengthenStartType;
        double LengthenEndType;
        bool FM_Start;
        bool FM_End;
        int FM_Start_Number;
        int FM_End_Number;
        /// <summary>
        /// When set, this replaces the "#d" parameter as the layer width.
        /// </summary>
        protected double? _currentLayerWidth;
        bool _recalculateV;
        readonly TotalFrame _frame;
        double User_End_Formula;
        double User_Start_Formula;
        double Cutback_S;
        double Cutback_E;
        bool Sill;
        bool Top_Header;
        bool Extend_Start_Configuration;
        bool Extend_End_Configuration;
        bool Rotated_180;
        bool TopDirection;
        bool _isCornerBrace;
        bool _isBrace;
        bool _isBraceGroup;
        bool Start_TB;
        bool End_TB;
        double HH;
        double Slope_Angle;
        double Slope_Angle_Start_SF;
        double Slope_Angle_End_SF;
        double Slope_Angle_Start_Spaces;
        double Slope_Angle_End_Spaces;
        bool RotatedBySlope;
        public WoodPlateAutoFormulaManager(double? currentLayerWidth, bool recalculateV, TotalFrame frame)
        {
            _frame = frame;
            _currentLayerWidth = currentLayerWidth;
            _recalculateV = recalculateV;
        }
        protected double ProfileHorizontalOffset()
        {
            // Shifts HP by half the width difference only when exactly one insert side is set and
            // the member is not rotated. For example, _d = 140 and d = 90 with Insert_Right gives
            // HP + 25, and with Insert_Left gives HP - 25.
            var HPH = HP +
                      Iif(@and(Insert_Right, @not(Insert_Left), @not(Rotated)),
                          _d / 2 - d / 2,
                          Iif(@and(Insert_Left, @not(Insert_Right), @not(Rotated)),
                              -(_d / 2 - d / 2), 0));
            return HPH;
        }
        protected double Get_d_True()
        {
            return Iif(_d > 0, _d, d);
        }
        protected double ProfileVerticalOffset()
        {
            // Unlike the horizontal offset, this also applies when Rotated. The sign flip on _d >
            // d makes Insert_Right alone always give +|_d - d|/2 and Insert_Left alone always give
            // -|_d - d|/2. For example, _d = 90 and d = 140 with Insert_Right gives HP + 25.
            var HPV = HP +
                      Iif(@and(Insert_Right, @not(Insert_Left)),
                          Iif(_d > d, 1, -1) * (_d / 2 - d / 2),
                          Iif(@and(Insert_Left, @not(Insert_Right)),
                              Iif(_d > d, -1, 1) * (_d / 2 - d / 2), 0));
            return HPV;
        }
        protected double Slope_Angle_Start_T()
        {
            if (_isCornerBrace)
            {
                // A zero end angle always gives 0. Otherwise TopDirection and Rotated_180 choose
                // between the raw angle and its complement, each with its own sign.
                return Iif(IsZero(abs(Slope_Angle_Start)), 0, Iif(TopDirection, Iif(Rotated_180, Slope_Angle_Start, -(_90 - Slope_Angle_Start)), Iif(Rotated_180, -Slope_Angle_Start, _90 - Slope_Angle_Start)));
            }
            else if (_isBrace)
            {
                return Iif(IsZero(abs(Slope_Angle_Start)), 0, Iif(FM_Start, -(_90 - Slope_Angle_Start), _90 - Slope_Angle_Start));
            }
            else if (_isBraceGroup)
            {
                // Brace-group members ignore the end angle and take the member slope, negated
                // unless Rotated.
                return Iif(Rotated, Slope, -Slope);
            }
            else
            {
                // The checks run in order, so a 90-degree end gives 0 even on a plate, and a plate
                // keeps its raw angle before the complement rule is tried. When |Slope| + |angle|
                // is 90, the member slope is used. Otherwise the angle becomes its complement with
                // the same sign: 30 gives 60, and -30 gives -60.
                var Slope_Angle_Start_T =
                Iif(Is90(abs(Slope_Angle_Start)), 0,
                    Iif(@or(IsEqual(Slope, Slope_Angle_Start), TopAndBottomPlate), Slope_Angle_Start,
                        Iif(Is90(abs(Slope) + abs(Slope_Angle_Start)), Slope,
                            Iif(Slope_Angle_Start > 0, _90 - Slope_Angle_Start,
                                Iif(Slope_Angle_Start < 0, -(_90 - abs(Slope_Angle_Start)), 0)))));
                return Slope_Angle_Start_T;
            }
        }
        protected double Slope_Angle_End_T()
        {
            if (_isCornerBrace)
            {
                return Iif(IsZero(abs(Slope_Angle_End)), 0, Iif(TopDirection, Iif(Rotated_180, -Slope_Angle_End, _90 - Slope_Angle_End), Iif(Rotated_180, Slope_Angle_End, -(_90 - Slope_Angle_End))));
            }
            else if (_isBrace)
            {
                return Iif(IsZero(abs(Slope_Angle_End)), 0, Iif(FM_End, -(_90 - Slope_Angle_End), _90 - Slope_Angle_End));
            }
            else if (_isBraceGroup)
            {
                return Iif(Rotated, Slope, -Slope);
            }
            else
            {
                var Slope_Angle_End_T =
                Iif(Is90(abs(Slope_Angle_End)), 0,
                    Iif(@or(IsEqual(Slope, Slope_Angle_End), TopAndBottomPlate), Slope_Angle_End,
                        Iif(Is90(abs(Slope) + abs(Slope_Angle_End)), Slope,
                            Iif(Slope_Angle_End > 0, _90 - Slope_Angle_End,
                                Iif(Slope_Angle_End < 0, -(_90 - abs(Slope_Angle_End)), 0)))));
                return Slope_Angle_End_T;
            }
        }
        protected double Sh_Start()
        {
            // The join term is skipped at 0 and 90 degrees. At 0, tan(180 - 0) is zero and the
            // division would fail. At 90, tan is undefined.
            var Sh_Start = Iif(Rotated, 0, -b / 2 * tan(Slope_Angle_Start_T())
                                            - Iif(@and(@not(Is90(abs(Join_Angle_Start))), @not(IsZero(abs(Join_Angle_Start)))),
                                                d / 2 / tan(_180 - Join_Angle_Start) / cos(Slope_Angle_Start_T()), 0));
            return Sh_Start;
        }
        protected double Sh_End()
        {
            var Sh_End = Iif(Rotated, 0, b / 2 * tan(Slope_Angle_End_T())
                                          - Iif(@and(@not(Is90(abs(Join_Angle_End))), @not(IsZero(abs(Join_Angle_End)))),
                                            d / 2 / tan(_180 - Join_Angle_End) / cos(Slope_Angle_End_T()), 0));
            return Sh_End;
        }
        protected double B_Start()
        {
            var B_Start =
                    Iif(@and(TopAndBottomPlate, IsZero(Join_Angle_Start), Left,
                            @not(Header), @not(Top_Header), @not(Sill), @or(FM_Start, FM_End)),
                        Iif(Butt_End_Join, 1, -1) * Start_Flange / 2 / cos(Slope_Angle_Start),
                        0)
                        + B_Start_Add()
                        + B_Start_Sill()
                        + B_Start_Top_Header()
                        + B_Start_Header()
                        + B_Start_Other()
                        + B_Start_TB()
                        + B_Start_90()
                        + B_Start_Top_Plate()
                ;

            return B_Start;
        }
        protected double B_End()
        {
            var B_End =
                    Iif(@and(TopAndBottomPlate, IsZero(Join_Angle_End), Right,
                            @not(Header), @not(Top_Header), @not(Sill), @or(FM_Start, FM_End)),
                        Iif(Butt_End_Join, 1, -1) * End_Flange / 2 / cos(Slope_Angle_End),
                        0)
                        + B_End_Add()
                        + B_End_Sill()
                        + B_End_Top_Header()
                        + B_End_Header()
                        + B_End_Other()
                        + B_End_TB()
                        + B_End_90()
                        + B_End_Top_Plate()
                ;
            return B_End;
        }
        double B_Start_Add()
        {
            // Only applies when there is a join angle and the layer width differs from the profile
            // height. The magnitude is (d_True - d)/2 * tan(|90 - J|). For example, d_True = 140,
            // d = 90 and J = 60 give 25 * tan 30, about 14.4. At J = 90 the term is 0.
            var B_Start_Add = Iif(@and(@not(IsZero(Join_Angle_Start)), @not(IsEqual(d_True, d))),
                                Iif(Join_Angle_Start < _90, 1, -1) *
                                Iif(@and(Insert_Right, @not(Insert_Left)), 1,
                                    Iif(@and(@not(Insert_Right), Insert_Left), -1, 0)) *
                                (d_True - d) / 2 * tan(abs(_90 - Join_Angle_Start))
                                , 0);
            return B_Start_Add;
        }
        protected double B_End_Add()
        {
            // Mirror of B_Start_Add. Here an obtuse join and Insert_Left give the positive sign.
            var B_End_Add = Iif(@and(@not(IsZero(Join_Angle_End)), @not(IsEqual(d_True, d))),
                    Iif((Join_Angle_End > _90), 1, -1) *
                    Iif(@and(Insert_Right, @not(Insert_Left)), -1,
                        Iif(@and(@not(Insert_Right), Insert_Left), 1, 0)) *
                    (d_True - d) / 2 * tan(abs(_90 - Join_Angle_End))
                    , 0);
            return B_End_Add;
        }
        double B_Start_TB()
        {
            // T-connection plate end that is not on the Left side. It requires a square joint, no
            // split lengthen, and an end angle equal to the slope. A positive Cutback_S replaces
            // the half flange.
            return Iif(@and(TopAndBottomPlate, IsZero(Join_Angle_Start), @not(Left),
                    @not(Header), @not(Top_Header), @not(Sill), IsZero(Split_Lengthen_Start), IsEqual(Slope, Slope_Angle_Start), Start_TB),
                Iif(Cutback_S > 0, Cutback_S, Start_Flange / 2) / cos(Slope_Angle_Start), 0);
        }
        double B_End_TB()
        {
            return Iif(@and(TopAndBottomPlate, IsZero(Join_Angle_End), @not(Right),
                    @not(Header), @not(Top_Header), @not(Sill), IsZero(Split_Lengthen_End), IsEqual(Slope, Slope_Angle_End), End_TB),
                Iif(Cutback_E > 0, Cutback_E, End_Flange / 2) / cos(Slope_Angle_End), 0);
        }
        double B_Start_Top_Plate()
        {
            // Roof top/bottom plates never take this term.
            if (GLOBAL_STATE.IsRoof() && TopAndBottomPlate)
            {
                return 0;
            }
            return Iif(@and(FM_End, Slope_Angle_Start_T() < 0, @not(IsEqual(Slope_Angle_Start_T(), Slope)), Left), FM_Start_Number * Start_Flange / cos(Slope_Angle_Start_T()), 0);
        }
        double B_End_Top_Plate()
        {
            if (GLOBAL_STATE.IsRoof() && TopAndBottomPlate)
            {
                return 0;
            }
            return Iif(@and(FM_End, Slope_Angle_End_T() > 0, @not(IsEqual(Slope_Angle_End_T(), Slope)), Right), FM_End_Number * End_Flange / cos(Slope_Angle_End_T()), 0);
        }
        double B_Start_90()
        {
            // Off without a frame or unless the wall-tool mitre setting is enabled. It then only
            // acts on members with |Slope| = 90 and a square end.
            if (_frame?.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates != true)
            {
                return 0;
            }
            return Iif(@and(Is90(abs(Slope)), IsZero(Slope_Angle_Start)),
                Iif(FM_Start, -1, 1) * Iif(Slope < 0, 1, -1) * Start_Flange / 2, 0);
        }
        double B_End_90()
        {
            if (_frame?.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates != true)
            {
                return 0;
            }
            return Iif(@and(Is90(abs(Slope)), IsZero(Slope_Angle_End)),
                Iif(FM_Start, -1, 1) * Iif(Slope < 0, -1, 1) * End_Flange / 2, 0);
        }
        double B_Start_Sill()
        {
            // The Length > Start_Flange guard keeps a member no longer than the flange from being
            // cut back. For example, a flange of 90, End_Gap of 5 and angle 0 give 50 when not
            // extending. With Extend_Start_Configuration the result is -40, which lengthens the
            // member.
            return Iif(@and(Sill, Length > Start_Flange, IsZero(Join_Angle_Start), or(IsZero(Slope), IsEqual(Slope, Slope_Angle_Start_T()))),
                (Iif(Extend_Start_Configuration, -1, 1) * Start_Flange / 2 + End_Gap) / cos(Slope_Angle_Start_T()), 0);
        }
        double B_End_Sill()
        {
            return Iif(@and(Sill, Length > End_Flange, IsZero(Join_Angle_End), or(IsZero(Slope), IsEqual(Slope, Slope_Angle_End_T()))),
               (Iif(Extend_End_Configuration, -1, 1) * End_Flange / 2 + End_Gap) / cos(Slope_Angle_End_T()), 0);
        }
        double B_Start_Header()
        {
            return Iif(@and(Header, Length > Start_Flange, IsZero(Join_Angle_Start), or(IsZero(Slope), IsEqual(Slope, Slope_Angle_Start_T()))),
                (Iif(Extend_Start_Configuration, -1, 1) * Start_Flange / 2 + End_Gap) / cos(Slope_Angle_Start_T()), 0);
        }
        double B_End_Header()
        {
            return Iif(@and(Header, Length > End_Flange, IsZero(Join_Angle_End), or(IsZero(Slope), IsEqual(Slope, Slope_Angle_End_T()))),
                (Iif(Extend_End_Configuration, -1, 1) * End_Flange / 2 + End_Gap) / cos(Slope_Angle_End_T()), 0);
        }

        double B_Start_Top_Header()
        {
            return Iif(@and(Top_Header, Length > Start_Flange, IsZero(Join_Angle_Start)),
                (Iif(Extend_Start_Configuration, -1, 1) * Start_Flange / 2 + End_Gap) / cos(Slope_Angle_Start_T()), 0);
        }

        double B_End_Top_Header()
        {
            return Iif(@and(Top_Header, Length > End_Flange, IsZero(Join_Angle_End)),
                (Iif(Extend_End_Configuration, -1, 1) * End_Flange / 2 + End_Gap) / cos(Slope_Angle_End_T()), 0);
        }
        double B_Start_Other()
        {
            // Covers every member that is not a plate, header, top header or sill. A positive
            // Cutback_S replaces the half flange, and End_Gap is always added.
            return Iif(@and(@not(TopAndBottomPlate), @not(Top_Header), @not(Header), @not(Sill), Length > Start_Flange, IsZero(Join_Angle_Start)),
                (
                    Iif(Extend_Start_Configuration, -1, 1) * Iif(Cutback_S > 0, Cutback_S, Start_Flange / 2)
                    + End_Gap
                ) / cos(Slope_Angle_Start_T()), 0);
        }
        double B_End_Other()
        {
            return Iif(@and(@not(TopAndBottomPlate), @not(Top_Header), @not(Header), @not(Sill), Length > End_Flange, IsZero(Join_Angle_End)),
                (
                    Iif(Extend_End_Configuration, -1, 1) * Iif(Cutback_E > 0, Cutback_E, End_Flange / 2)
                    + End_Gap
                ) / cos(Slope_Angle_End_T()), 0);
        }

        double LengthenEnd_T()
        {
            var LengthenEnd_T = LengthenEndType * Iif(@or(IsEqual(abs(Slope), abs(Slope_Angle_End_T())), IsZero(Slope_Angle_End_T())), 1 / cos(Slope), 1 / cos(Slope_Angle_End_T()));
            return LengthenEnd_T;
        }
        double LengthenStart_T()
        {
            // Projects the type lengthen along the cut. It divides by cos(Slope) when the end
            // angle is zero or matches the slope magnitude, and by cos of the end angle otherwise.
            // For example, 100 at 60 degrees becomes 200.
            var LengthenStart_T = LengthenStartType * Iif(@or(IsEqual(abs(Slope), abs(Slope_Angle_Start_T())), IsZero(Slope_Angle_Start_T())), 1 / cos(Slope), 1 / cos(Slope_Angle_Start_T()));
            return LengthenStart_T;
        }
        double Lengthen_End_T()
        {
            var Lengthen_End_T = Lengthen_End * Iif(@or(IsEqual(abs(Slope), abs(Slope_Angle_End_T())), IsZero(Slope_Angle_End_T())), 1 / cos(Slope), 1 / cos(Slope_Angle_End_T()));
            return Lengthen_End_T;
        }
        double Lengthen_Start_T()
        {
            var Lengthen_Start_T = Lengthen_Start * Iif(@or(IsEqual(abs(Slope), abs(Slope_Angle_Start_T())), IsZero(Slope_Angle_Start_T())), 1 / cos(Slope), 1 / cos(Slope_Angle_Start_T()));
            return Lengthen_Start_T;
        }
        double B_Start_Slope()
        {
            var B_Start_Slope =
                Iif(IsZero(Slope_Angle_Start_Spaces), 0,
                     Iif(TopAndBottomPlate, 0,
                         (Start_Flange / 2 + LengthenStartType - End_Gap) / cos(Slope_Angle_Start_SF) - (Start_Flange / 2 + LengthenStartType - End_Gap) / cos(Slope_Angle_Start_T())
                         )
                     )
                / cos(Slope_Angle);
            return B_Start_Slope;
        }
        double B_End_Slope()
        {
            var B_End_Slope =
                Iif(IsZero(Slope_Angle_End_Spaces), 0,
                     Iif(TopAndBottomPlate, 0,
                         (End_Flange / 2 + LengthenEndType - End_Gap) / cos(Slope_Angle_End_SF) - (End_Flange / 2 + LengthenEndType - End_Gap) / cos(Slope_Angle_End_T())
                         )
                     )
                / cos(Slope_Angle);
            return B_End_Slope;
        }

        double B_Start_Extension()
        {
            var B_Start_Extension =
                Iif(@or(@not(TopAndBottomPlate), @and(TopAndBottomPlate, IsZero(Calculated_Start_Extension_Base()))), 0,
                    (Start_Flange / 2 - LengthenStartType) / cos(Slope_Angle_Start_SF) / cos(Slope_Angle) - (Start_Flange / 2 - LengthenStartType) / cos(Slope_Angle_Start_T())
                );
            return B_Start_Extension;
        }

        double B_End_Extension()
        {
            var B_End_Extension =
                Iif(@or(@not(TopAndBottomPlate), @and(TopAndBottomPlate, IsZero(Calculated_End_Extension_Base()))), 0,
                    (End_Flange / 2 - LengthenEndType) / cos(Slope_Angle_End_SF) / cos(Slope_Angle) - (End_Flange / 2 - LengthenEndType) / cos(Slope_Angle_End_T())
                );
            return B_End_Extension;
        }

        public virtual double Caclulated_End_Extension()
        {
            var Calculated_End_Extension = Calculated_End_Extension_Base();
            if (GLOBAL_STATE.IsRoof() && _frame?.CommonWallFrameInfo?.ToolsSettings?.UseAdditionalFormulasRoof == true)
            {                
                if (TopAndBottomPlate)
                {
                    if (!DoubleUtilities.IsZero(Slope_Angle_End_Spaces) && !RotatedBySlope)
                    {                        
                        if (DoubleUtilities.IsMoreAndNotEqual(Calculated_End_Extension, 0))
                        {
                            Calculated_End_Extension = Calculated_End_Extension + B_End_Slope() + B_End_Extension();
                        }
                        else
                        {
                            Calculated_End_Extension = Calculated_End_Extension + B_End_Slope() - B_End_Extension();
                        }
                    }                    
                }
                else
                {
                    Calculated_End_Extension = Calculated_End_Extension + B_End_Slope() - B_End_Extension();
                }
            }
            return Calculated_End_Extension;
        }

        double Calculated_End_Extension_Base()
        {
            return Lengthen_End_T() + LengthenEnd_T() - B_End() + Split_Lengthen_End / cos(Slope) + User_End_Formula;
        }

        public virtual double Caclulated_Start_Extension()
        {
            var Calculated_Start_Extension = Calculated_Start_Extension_Base();
            // Roof adjustments run only when the roof setting is on. The null-conditional chain
            // treats a missing frame or settings as off.
            if (GLOBAL_STATE.IsRoof() && _frame?.CommonWallFrameInfo?.ToolsSettings?.UseAdditionalFormulasRoof == true)
            {                
                if (TopAndBottomPlate)
                {
                    // For plates B_Start_Slope is always zero, so only the extension term changes
                    // the result. Its sign follows the sign of the base: added when the base is
                    // above zero, subtracted otherwise.
                    if (!DoubleUtilities.IsZero(Slope_Angle_Start_Spaces) && !RotatedBySlope)
                    {
                        
                        if (DoubleUtilities.IsMoreAndNotEqual(Calculated_Start_Extension, 0))
                        {
                            Calculated_Start_Extension = Calculated_Start_Extension + B_Start_Slope() + B_Start_Extension();
                        }
                        else
                        {
                            Calculated_Start_Extension = Calculated_Start_Extension + B_Start_Slope() - B_Start_Extension();
                        }
                    }
                    
                }
                else
                {                    
                    // For non-plates B_Start_Extension is always zero, so only the slope term is
                    // applied.
                    Calculated_Start_Extension = Calculated_Start_Extension + B_Start_Slope() - B_Start_Extension();
                }
            }
            return Calculated_Start_Extension;
        }
        double Calculated_Start_Extension_Base()
        {
            // Split lengthen is projected by the member slope alone, whatever the end angles are.
            return Lengthen_Start_T() + LengthenStart_T() - B_Start() + Split_Lengthen_Start / cos(Slope) + User_Start_Formula;
        }

        public void Calculate(Element beam, CalculateFormulasForEnds calculateEnds = CalculateFormulasForEnds.Both)
        {
            // Any exception ends the call silently. Parameters written before it keep their new
            // values.
            try
            {
                // Every formula reads fields set here, so it must run first.
                FillParameters(beam);
                // Nothing is written unless the parameter cache setting is enabled.
                if (GLOBAL_SETTINGS.ENABLE_PARAMETER_CACHE)
                {
                    if (calculateEnds.IsStartCalculatable())
                    {
                        // The built-in extension gets the full value, including roof adjustments.
                        // The named parameter below keeps the base without them.
                        beam.SetParameterValue(BuiltInParameter.START_EXTENSION, (object)Caclulated_Start_Extension());
                        beam.SetParameterValue("Calculated_Start_Extension", Calculated_Start_Extension_Base());
                    }
                    if (calculateEnds.IsEndCalculatable())
                    {
                        beam.SetParameterValue(BuiltInParameter.END_EXTENSION, (object)Caclulated_End_Extension());
                        beam.SetParameterValue("Calculated_End_Extension", Calculated_End_Extension_Base());
                    }
                    if (_recalculateV)
                    {
                        beam.SetParameterValue("Slope_Angle_Start_T", Slope_Angle_Start_T_RecalculatedV(beam));
                        beam.SetParameterValue("Slope_Angle_End_T", Slope_Angle_End_T_RecalculatedV(beam));
                        beam.SetParameterValue("Rotated", (object)Rotated_Recalculated());
                    }
                    else
                    {
                        // Without recalculation the angles are reset to 0, and Rotated is left
                        // unchanged.
                        beam.SetParameterValue("Slope_Angle_Start_T", 0);
                        beam.SetParameterValue("Slope_Angle_End_T", 0);
                    }
                }
            }
            catch
            {
            }
        }

        double Slope_Angle_End_T_RecalculatedV(Element beam)
        {
            // With a join angle the stored end angle is 90 - J, so 120 gives -30. The start side
            // uses J - 90.
            return Iif(@not(IsZero(Join_Angle_End)),
                    Iif(Join_Angle_End > _90,
                        _90 - Join_Angle_End,
                        _90 - Join_Angle_End),
                Slope_Angle_End_T());
        }
        double Slope_Angle_Start_T_RecalculatedV(Element beam)
        {
            return Iif(@not(IsZero(Join_Angle_Start)),
                    Iif(Join_Angle_Start > _90,
                        Join_Angle_Start - _90,
                        Join_Angle_Start - _90),
                Slope_Angle_Start_T());
        }
        bool Rotated_Recalculated()
        {
            // A join angle at either end marks the member as rotated.
            return @or(
                Rotated,
                @not(IsZero(Join_Angle_End)),
                @not(IsZero(Join_Angle_Start))
                );
        }
        public void FillParameters(Element beam)
        {
            try
            {
                // Reads go through a provider bound to this beam. The finally block resets it so
                // later reads elsewhere do not use this beam's cache.
                FramingParameterUtils.SetCachedParametersProvider(new ElementPersistedParameterPlusMemoryCacheProvider(beam));
                TopAndBottomPlate = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Top&Bottom Plate");
                Left = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Left");
                Right = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Right");
                Slope = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Slope");
                Start_Flange = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Start Flange");
                End_Flange = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Flange");
                End_Gap = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "End Gap");
                Slope_Angle_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Slope_Angle_Start");
                Slope_Angle_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Slope_Angle_End");
                Join_Angle_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Join_Angle_Start");
                Join_Angle_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Join_Angle_End");
                Roof_Slope = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Roof Slope");
                if (_currentLayerWidth.HasValue)
                {
                    _d = _currentLayerWidth.Value;
                }
                else
                {
                    _d = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "#d");
                }
                d = beam.GetH();
                b = beam.GetB();
                Length = beam.GetParameterValueAsDoubleNotNullable(BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH);
                // Must come after _d and d are set above. It falls back to the profile height when
                // the layer width is zero or negative.
                d_True = Get_d_True();
                HP = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "HP");
                Insert_Right = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Insert_Right");
                Insert_Left = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Insert_Left");
                Rotated = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Rotated");
                Header = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Header");
                Butt_End_Join = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, "Butt End Join");
                Split_Lengthen_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Split_Lengthen_Start");
                Split_Lengthen_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Split_Lengthen_End");
                Lengthen_End = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Lengthen_End");
                Lengthen_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Lengthen_Start");
                FM_Start = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.FM_START);
                FM_End = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.FM_END);
                // If either number is missing, both fields keep whatever they held before,
                // including values from a previous beam.
                try
                {
                    FM_Start_Number = FramingParameterUtils.GetParameterValueInstaceOrTypeIntNotNulable(beam, "FM Start Number");
                    FM_End_Number = FramingParameterUtils.GetParameterValueInstaceOrTypeIntNotNulable(beam, "FM End Number");
                }
                catch { }
                // These lengthen values come from the type element, not the instance.
                LengthenStartType = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam.GetObjectTypeAsElement(), "Lengthen Start");
                LengthenEndType = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam.GetObjectTypeAsElement(), "Lengthen End");
                User_End_Formula = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "User_End_Formula");
                User_Start_Formula = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "User_Start_Formula");
                Cutback_S = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Cutback_S");
                Cutback_E = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Cutback_E");
                Sill = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.IsSill);
                Top_Header = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.IsTopSupportHeader);
                Extend_Start_Configuration = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.ExtendStart);
                Extend_End_Configuration = FramingParameterUtils.GetParameterValueInstaceOrTypeBooleanNotNulable(beam, GLOBAL_PARAMETERS.ExtendEnd);
                Rotated_180 = FramingParameterUtils.GetParameterValueAsBooleanNotNullable(beam, GLOBAL_PARAMETERS.ROTATED180);
                TopDirection = FramingParameterUtils.GetParameterValueAsBooleanNotNullable(beam, "Top Direction");
                Start_TB = FramingParameterUtils.GetParameterValueAsBooleanNotNullable(beam, GLOBAL_PARAMETERS.IS_T_CONNECTION_START);
                End_TB = FramingParameterUtils.GetParameterValueAsBooleanNotNullable(beam, GLOBAL_PARAMETERS.IS_T_CONNECTION_END);
                
                // Corner brace is tested first in the angle methods, so brace and corner-brace
                // results never mix.
                _isCornerBrace = IsCornerBrace(beam);
                _isBrace = IsBrace(beam);
                _isBraceGroup = IsBraceGroup(beam);
                HH = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "HH");
                Slope_Angle = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, "Slope_Angle");
                Slope_Angle_Start_SF = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_START_ON_Z_Plane);
                Slope_Angle_End_SF = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_END_ON_Z_PLANE);
                Slope_Angle_Start_Spaces = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_START);
                Slope_Angle_End_Spaces = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_END);
                RotatedBySlope = FramingParameterUtils.GetParameterValueAsBooleanNotNullable(beam, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE);
            }
            finally
            {
                FramingParameterUtils.SetCachedParametersProvider(null);
            }
        }

        private bool IsCornerBrace(Element beam)
        {
            return _frame?.SearchBracingBeams(beam?.UniqueId)?.BracingSettings?.IsCornerBrace == true;
        }
                
        private bool IsBrace(Element beam)
        {
            var frame = _frame?.SearchBracingBeams(beam?.UniqueId);
            // Only a bracing entry explicitly marked as not a corner brace counts. A missing entry
            // gives false, because null == false is false.
            if (frame?.BracingSettings?.IsCornerBrace == false)
            {
                return true;
            }
            return false;
        }
        private bool IsBraceGroup(Element beam)
        {
            return _frame?.SearchBracingGroupBeams(beam?.UniqueId) != null;
        }
    }
}
