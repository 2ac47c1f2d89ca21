namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Kind of Bays possition (members as the framing code uses them).
    /// </summary>
    public enum BaysPossitionType
    {
        StartSide,
        EndSide,
        BothSides,
        LCorner,
        LOuterCorner,
        LInnerCorner,
        LButt,
        LButtInnerCorner,
        LButtOuterCorner
    }
}
