namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.OrientationForm
{
    /// <summary>Eight or sixteen compass points.</summary>
    public enum CompassType
    {
        c8Point,
        c16Point
    }

    /// <summary>
    /// Settings of the orientation calculation, edited in CalculateOrientationForm (its
    /// DataContext): the compass used and how the value is written.
    /// </summary>
    public class CalculateOrientationConfig
    {
        public CompassType Compass { get; set; } = CompassType.c8Point;

        /// <summary>The translated compass point is written as it is.</summary>
        public string FormatValue(string orientation, double angle)
        {
            return orientation;
        }

        public static CalculateOrientationConfig GetConfiguration()
        {
            return new CalculateOrientationConfig();
        }
    }
}
