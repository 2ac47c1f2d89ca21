/*
 * Enumerates the kinds of machining cut a beam can carry, from end cuts and holes to joints,
 * markings and contour cuts, with Undifiend as the zero value.
 */
namespace BelveTra.GeometryAnalyzer.Enums
{
    public enum CutType
    {
        /// <summary>
        /// Because this member is zero, an unset CutType field reads as Undifiend. Later members
        /// count up from 1 in declaration order, so inserting a member anywhere shifts the numeric
        /// value of every member after it.
        /// </summary>
        Undifiend = 0,
        StartCut,
        EndCut,
        Cut,
        SlantwiseCut,
        ArcCut,
        RoundHole,
        RectangularHole,
        RoundOpening,
        RectangularOpening,
        SeatCut,
        Housing,
        BirdsMouth,
        Mortise,
        MortiseRadius,
        TextMarking,
        AlongSideCut,
        ValleyRafterBirdsmouth,
        HipRafterBirdsmouth,
        VCut,
        DovetailTenon,
        DovetailMortiseTenon,
        DovetailMortise,
        DovetailRectangleMortise,
        DovetailRectangleTenon,
        RoundedTenon,
        RoundedTenonByTenonMortise,
        RoundedTenonMortise,
        ProfileArchCotour,
        DrillByDetail,
        ProfileOpening,
        EndRectCutout,
        EndSlotCutout,
        SlotByDetail,
        SlotByStructuralFramingDetail,
        DovetailMortiseOnSideByDetail,
        DovetailMortiseAlongSideByDetail,
        DovetailMortiseFrontAlongSideByDetail,
        FreeContourCut,
        LongitudinalCut,
        RidgeOrValleyCut,
        HousingByDetail,
        LapByDetail,
        ShoulderLapByDetail,
        MortiseShoulder,
        BlockHouseHalfLapBTL,
        BlockHouseHalfLapBTLByDetail,
        PocketBTL,
        LongitudinalRipCut,
        NailingLine,
        ProfileCotour,
        BraceShoulder,
        /// <summary>
        /// Adding members after this point leaves earlier numeric values unchanged. The trailing
        /// aliases Unknown and None equal Undifiend and take no new value, so formatting the value
        /// 0 may give any of the three names.
        /// </summary>
        SimpleScarf,
        /// <summary>
        /// Square mortise made by a tenon detail (the counterpart of RoundedTenonMortise).
        /// </summary>
        TenonMortiseSquare,
        /// <summary>
        /// A cut by a cutting plane through the whole section.
        /// </summary>
        CuttingPlane,
        /// <summary>
        /// Other names of Undifiend.
        /// </summary>
        Unknown = Undifiend, None = Undifiend
    }
}
