/*
 * Draws a preview of a header or sill join on a WPF canvas, then turns the whole canvas so the
 * horizontally laid-out drawing stands upright. CustomJoinChanged is the entry point: it stores
 * the identity, clears the canvas, builds preview geometry, adds the "I" and "E" face labels,
 * draws beams through the base class and then the wall outline, and finally sets the canvas
 * RenderTransform. _identity and the inherited _previewData are set at the start of that call, so
 * the helpers depend on running inside it. The top-support outline measures polygons already on
 * the canvas, so it must follow DrawBeams.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using Line = System.Windows.Shapes.Line;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.DrawStrategies
{
    public class CustomJoinHeaders : CustomJoinUIBase
    {
        /// <summary>
        /// Kept from the last CustomJoinChanged call because DrawHorizontalWall receives only the
        /// preview data but must know whether the join is a top support.
        /// </summary>
        private CustomJoinTypeIdentity _identity;
        
        public CustomJoinHeaders(System.Windows.Controls.Canvas canvas) : base(canvas)
        {
            this.canvas = canvas;
        }

        public void CustomJoinChanged(CustomJoinVm join, CustomJoinTypeIdentity identity)
        {
            _identity = identity;
            // Clearing first keeps repeated selections from stacking drawings on the same canvas.
            canvas.Children.Clear();
            _previewData = new CustomJoinPreviewData(identity);
            
            // In canvas coordinates, "I" sits 200 units right of side 1 start and 40 above it, and
            // "E" sits 200 units right of side 2 start and 10 below it.
            AddTextH(new Point(_previewData.HorizontalWallSide1Start.X + 200, _previewData.HorizontalWallSide1Start.Y - 40), "I", Colors.Red, 70);
            AddTextH(new Point(_previewData.HorizontalWallSide2Start.X + 200, _previewData.HorizontalWallSide2Start.Y + 10), "E", Colors.Red, 70);

            DrawBeams(join);
            DrawHorizontalWall(_previewData);

            // The rotation uses the canvas top-left point as its explicit center, so the relative origin stays at 0,0.
            canvas.RenderTransformOrigin = new Point(0, 0);
            canvas.RenderTransform = GetTransformFromHorizontalToHeaderSill(identity);
        }

        /// <summary>
        /// Creates bold text rotated 90 degrees about its own top-left corner, the default render
        /// origin, so the header's -90 degree canvas rotation leaves it upright. Because rotation
        /// is a render transform, Canvas layout still uses the unrotated position.
        /// </summary>
        protected void AddTextH(Point point, string text, Color color, int fontSize)
        {
            var tb = new System.Windows.Controls.TextBlock();
            tb.Text = text;
            tb.FontSize = fontSize;
            tb.FontWeight = System.Windows.FontWeights.Bold;
            tb.Foreground = new SolidColorBrush(color);

            System.Windows.Controls.Canvas.SetLeft(tb, point.X);
            System.Windows.Controls.Canvas.SetTop(tb, point.Y);
            tb.RenderTransform = new RotateTransform(90);

            canvas.Children.Add(tb);
        }

        /// <summary>
        /// TransformGroup children apply in order, so points are rotated, then translated, then
        /// scaled, and the scale also halves the shift. For a header with GroupBox height 300 and
        /// rotation centre Y 50, the shift is (300 - 100) * 2 = 400 on Y and 600 on X, which
        /// becomes 200 and 300 after scaling. A sill shifts by -800 and scales X by -0.5, which
        /// mirrors the drawing and turns the shift into +400.
        /// </summary>
        private TransformGroup GetTransformFromHorizontalToHeaderSill(CustomJoinTypeIdentity identity)
        {
            var tg = new TransformGroup();

            var rotateTransform = GetHeaderSillRotateTransform(identity, _previewData.CanvasTopLeft);
            tg.Children.Add(rotateTransform);
            // ActualHeight comes from the GroupBox returned by FindParent and is 0 until layout
            // has run; for sills this value is computed and then replaced.
            var translateTransform = new TranslateTransform(600, (FindParent<System.Windows.Controls.GroupBox>(canvas).ActualHeight - rotateTransform.CenterY * 2) * 2);

            if (identity.IsSill())
            {
                translateTransform = new TranslateTransform(-800,0);
            }
            
            tg.Children.Add(translateTransform);

            if (identity.IsSill())
            {
                tg.Children.Add(new ScaleTransform(-0.5, 0.5));
            }
            else
            {
                tg.Children.Add(new ScaleTransform(0.5, 0.5));
            }

            return tg;
        }

        /// <summary>
        /// Both cases pivot on the preview's canvas top-left point. Headers turn -90 degrees, which
        /// is counter-clockwise on screen because WPF angles grow clockwise, and sills turn +90
        /// degrees.
        /// </summary>
        private RotateTransform GetHeaderSillRotateTransform(CustomJoinTypeIdentity identity, Point rotateOrigin)
        {
            var rotateTransform = new RotateTransform
            {
                CenterY = rotateOrigin.Y,
                CenterX = rotateOrigin.X
            };

            rotateTransform.Angle = -90;

            if (identity.IsSill())
            {
                rotateTransform.Angle = 90;
            }

            return rotateTransform;
        }

        /// <summary>
        /// Top supports get an outline sized to the drawn beams: two face lines from x 0 to the
        /// rightmost transformed polygon point, defaulting to 150 with no polygons, and a closing
        /// vertical line there. Other joins get both face lines from the preview data plus a
        /// closing line from side 1 start to the virtual side 2 start.
        /// </summary>
        private void DrawHorizontalWall(CustomJoinPreviewData previewData)
        {
            if (_identity.IsTopSupport())
            {
                var polygons = new System.Collections.Generic.List<System.Windows.Shapes.Polygon>();

                foreach (var child in canvas.Children)
                {
                    if (child is System.Windows.Shapes.Polygon)
                    {
                        polygons.Add(child as System.Windows.Shapes.Polygon);
                    }
                }

                var allRenderedPoints = new System.Collections.Generic.List<Point>();

                foreach (var item in polygons)
                {
                    // Points are mapped through each polygon's own RenderTransform, so a flipped
                    // or shifted beam is measured where it is drawn rather than by its raw
                    // coordinates.
                    allRenderedPoints.AddRange(item.Points.Select(point => item.RenderTransform.Transform(point)));
                }

                double maxXValue = 150;

                if (allRenderedPoints.Any())
                {
                    maxXValue = allRenderedPoints.Max(x => x.X);
                }

                var line = new System.Windows.Shapes.Line
                {
                    X1 = maxXValue,
                    Y1 = previewData.HorizontalWallSide1Start.Y,
                    X2 = maxXValue,
                    Y2 = previewData.HorizontalWallSide2StartVirtual.Y,
                    StrokeThickness = 2,
                    Stroke = Brushes.Black
                };

                var lineUp = new System.Windows.Shapes.Line
                {
                    X1 = 0,
                    Y1 = previewData.HorizontalWallSide1Start.Y,
                    X2 = maxXValue,
                    Y2 = previewData.HorizontalWallSide1End.Y,
                    StrokeThickness = 2,
                    Stroke = Brushes.Black
                };

                var lineDown = new System.Windows.Shapes.Line
                {
                    X1 = 0,
                    Y1 = previewData.HorizontalWallSide2Start.Y,
                    X2 = maxXValue,
                    Y2 = previewData.HorizontalWallSide2End.Y,
                    StrokeThickness = 2,
                    Stroke = Brushes.Black
                };

                canvas.Children.Add(lineUp);
                canvas.Children.Add(lineDown);
                canvas.Children.Add(line);
            }
            else
            {
                var line = new System.Windows.Shapes.Line
                {
                    X1 = previewData.HorizontalWallSide1Start.X,
                    Y1 = previewData.HorizontalWallSide1Start.Y,
                    X2 = previewData.HorizontalWallSide1End.X,
                    Y2 = previewData.HorizontalWallSide1End.Y,
                    StrokeThickness = 2,
                    Stroke = Brushes.Black
                };

                var line1 = new System.Windows.Shapes.Line
                {
                    X1 = previewData.HorizontalWallSide2Start.X,
                    Y1 = previewData.HorizontalWallSide2Start.Y,
                    X2 = previewData.HorizontalWallSide2End.X,
                    Y2 = previewData.HorizontalWallSide2End.Y,
                    StrokeThickness = 2,
                    Stroke = Brushes.Black
                };

                var line2 = new System.Windows.Shapes.Line
                {
                    X1 = previewData.HorizontalWallSide1Start.X,
                    Y1 = previewData.HorizontalWallSide1Start.Y,
                    X2 = previewData.HorizontalWallSide2StartVirtual.X,
                    Y2 = previewData.HorizontalWallSide2StartVirtual.Y,
                    StrokeThickness = 2,
                    Stroke = Brushes.Black
                };

                canvas.Children.Add(line);
                canvas.Children.Add(line1);
                canvas.Children.Add(line2);
            }
        }
    }
}
