namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Where the placed points sit on a run (set from the rule's layout direction).
    /// </summary>
    public enum Justification
    {
        Start,
        End,
        Start_End,
        Center,
        FromGravityToBoth,
    }
}
