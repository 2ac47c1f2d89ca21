/*
 * Names the sides, ends, faces and combined sides of a host on which a smart detail can be placed.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Side of the host a smart detail is placed on.
    /// </summary>
    public enum Location
    {
        /// <summary>
        /// No member has an explicit value, so Left is 0 and is what an unset Location holds; each
        /// following member is one more, e.g. Top is 3, and adding a member mid-list renumbers the
        /// rest.
        /// </summary>
        Left,
        Right,
        LeftAndRight,
        Top,
        Bottom,
        TopAndBottom,
        Start,
        End,
        StartAndEnd,
        Exterior,
        Finish,
        Topping,
        FacingLengthSide,
        FacingWidthSide,
        LengthCenterWidthFacingLeft,
        Front,
        Back,
        BottomLeft,
        TopBottomFull,
        LeftRightFull,
        StartEndFull,
        TopByProject,
        LeftByProject,
        RightByProject,
        StrBeamFrontSide,
        StrBeamBackSide,
        StrColumnRightBackSide,
        BH,
        TH,
        TOW,
        BTW,
        SH,
        STW,
        LF,
        RF,
        SF,
    }
}
