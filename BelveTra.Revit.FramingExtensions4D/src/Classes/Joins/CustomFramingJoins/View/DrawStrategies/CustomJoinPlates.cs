namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.DrawStrategies
{
    /// <summary>
    /// Draws the preview of a plate block: like a nogging block, in the section of its wall.
    /// </summary>
    public class CustomJoinPlates : CustomJoinNoggings
    {
        public CustomJoinPlates(System.Windows.Controls.Canvas canvas) : base(canvas)
        {
        }
    }
}
