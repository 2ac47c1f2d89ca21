namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Where a smart detail rule lays its details out along an axis.
    /// </summary>
    public enum LayoutDirection
    {
        Start,
        End,
        StartEnd,
        Center,
        ByGravityPoint,
        FromGravityToBoth,
        RealIntersection,
        Real,
        ConnectionCenter,
        ConnectedEnd,
        Attached,
        ConnectionEnds,
        Edge,
        Left,
        Middle,
        Parallel,
        Right,
        None,
    }
}
