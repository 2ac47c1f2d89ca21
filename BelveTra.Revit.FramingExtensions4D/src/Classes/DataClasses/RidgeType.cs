namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Kind of ridge in a frame profile: one framed on a stepped plate, or a plain one.
    /// </summary>
    public enum RidgeType
    {
        Any,
        Steeped,
        NonSteeped
    }

    public static class RidgeTypeExtensions
    {
        /// <summary>
        /// True when a ridge of this type is one asked for; Any asks for every ridge.
        /// </summary>
        public static bool AllowRidge(this RidgeType ridgeType, RidgeType requested)
        {
            return requested == RidgeType.Any || ridgeType == requested;
        }
    }
}
