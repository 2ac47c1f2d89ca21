/*
 * Redraws the nogging preview from scratch on each call. It clears the canvas, rebuilds the
 * preview geometry from the joint type, draws the wall outline, the block's members and the two
 * side labels, then sets the canvas transform.
 */
using System.Windows;
using System.Windows.Media;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.DrawStrategies
{
    /// <summary>
    /// Draws the preview of a nogging block: the section of its wall, internal (I) above and
    /// external (E) below, with the block's members in it, scaled to half like the wall end
    /// joins.
    /// </summary>
    public class CustomJoinNoggings : CustomJoinUIBase
    {
        public CustomJoinNoggings(System.Windows.Controls.Canvas canvas) : base(canvas)
        {
            this.canvas = canvas;
        }

        public void CustomJoinChanged(CustomJoinVm join, CustomJoinTypeIdentity identity)
        {
            canvas.Children.Clear();
            _previewData = new CustomJoinPreviewData(identity);

            AddLine(_previewData.HorizontalWallSide1Start, _previewData.HorizontalWallSide1End);
            AddLine(_previewData.HorizontalWallSide2Start, _previewData.HorizontalWallSide2End);
            // Closes the wall section at the start, running to the virtual start point of side 2.
            AddLine(_previewData.HorizontalWallSide1Start, _previewData.HorizontalWallSide2StartVirtual);
            DrawBeams(join);

            // Labels sit 200 units right of each side's start, I 90 units above side 1 and E 10
            // units below side 2, all in unscaled coordinates.
            AddText(new Point(_previewData.HorizontalWallSide1Start.X + 200, _previewData.HorizontalWallSide1Start.Y - 90), "I", Colors.Red, 70);
            AddText(new Point(_previewData.HorizontalWallSide2Start.X + 200, _previewData.HorizontalWallSide2Start.Y + 10), "E", Colors.Red, 70);

            // Scale comes first and then the shift, so the 55-unit move is not halved: a point at
            // (400, 200) ends at (200, 155). Assigning a new group replaces any earlier transform
            // instead of compounding it.
            var tg = new TransformGroup();
            tg.Children.Add(new ScaleTransform(0.5, 0.5));
            tg.Children.Add(new TranslateTransform(0, 55));
            canvas.RenderTransform = tg;
        }

        /// <summary>
        /// The 2-unit stroke shows as 1 unit after the half scale.
        /// </summary>
        private void AddLine(Point start, Point end)
        {
            canvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = start.X,
                Y1 = start.Y,
                X2 = end.X,
                Y2 = end.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            });
        }
    }
}
