namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Which L/T wall joins a rule keeps: with a gap, without one, or all.
    /// </summary>
    public enum LTJoinsConnectionSubtype
    {
        All,
        None,
        Gap,
        NoGap,
    }
}
