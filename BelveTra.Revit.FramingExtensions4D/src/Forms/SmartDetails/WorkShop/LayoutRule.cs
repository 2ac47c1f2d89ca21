namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// How many details a smart detail rule places along the X axis.
    /// </summary>
    public enum LayoutRule
    {
        FixedSpacing,
        fixednumber,
        fixedmaxdistance,
        fixednumberAndfixeddistance,
        FixedNumberAndRelativeToLength,
        Relative,
        Fixed,
        Equivalent,
        MaximalDistance,
        MinimalDistance,
    }
}
