namespace BelveTra.Geometry
{
    public class Constants
    {
        /// <summary>
        /// A const may refer to a later const in the same class, so this value is -1E18.
        /// </summary>
        public const double DOUBLE_MIN_VALUE = -DOUBLE_MAX_VALUE;
        public const double DOUBLE_MAX_VALUE = 1E18;
        /// <summary>Revit's short curve tolerance in feet: curves shorter than this cannot be made.</summary>
        public const double DefaultShortCurveTolerance = 0.0025602645572916664;
    }
}
