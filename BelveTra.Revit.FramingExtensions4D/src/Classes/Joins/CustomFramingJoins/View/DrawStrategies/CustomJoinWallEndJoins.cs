/*
 * Draws a preview of a wall end join on a WPF canvas, then scales, mirrors and shifts the whole
 * canvas. CustomJoinChanged clears the canvas, builds preview geometry into the inherited
 * _previewData, draws the two horizontal wall pieces, the vertical wall and the beams, and adds
 * labels chosen from the connection type and identity. The canvas transform is built last from
 * three inputs: half scale in every case, a horizontal mirror for right-to-left placement, and a
 * vertical flip with a larger offset when GLOBAL_STATE reports a floor or roof. Labels are plain
 * canvas children, so they receive the same transform.
 */
using System.Windows;
using System.Windows.Media;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.DrawStrategies
{
    public class CustomJoinWallEndJoins : CustomJoinUIBase
    {
        public CustomJoinWallEndJoins(System.Windows.Controls.Canvas canvas) : base(canvas)
        {
            this.canvas = canvas;
        }

        public void CustomJoinChanged(CustomJoinVm join, CustomJoinTypeIdentity identity)
        {
            canvas.Children.Clear();
            _previewData = new CustomJoinPreviewData(identity);

            DrawHorizontalWall(_previewData);
            DrawVerticalWall(_previewData, identity);
            DrawBeams(join);

            WallJoinType type = identity.ConnectionType;
            // L and V joins share both the internal/external symbol and the side captions, so they
            // are grouped once here.
            bool jlike = type.IsLJoin() || type.IsVJoin();

            // Free L joins also get the symbol, but they get side captions only if the identity is
            // T-like.
            if (jlike || type.IsFreeLJoin())
            {
                AddText(_previewData.TextPoint, type.GetInternalExternalSymbol(), Colors.Red, 70);
            }

            // The first matching caption case wins, so the window-window bottom trimmer check must
            // stay ahead of the general bottom trimmer check. Identities drawn like a stud get no
            // side captions.
            if (jlike || identity.IsLikeT())
            {
                if (identity.IsRidge())
                {
                    AddText(_previewData.TextPointSide1, FramingLocalizationUtils.GetString("globalCaptionHigherRidgeSide"), Colors.Red, 30);
                    AddText(_previewData.TextPointSide2, FramingLocalizationUtils.GetString("globalCaptionLowerRidgeSide"), Colors.Red, 30);
                }
                else if (identity.IsJoinedBottomTrimmerWindowWindow())
                {
                    AddText(_previewData.TextPointSide1, FramingLocalizationUtils.GetString("globalCaptionLeftSide"), Colors.Red, 30);
                    AddText(_previewData.TextPointSide2, FramingLocalizationUtils.GetString("globalCaptionRightSide"), Colors.Red, 30);
                }
                else if (identity.IsJoinedBottomTrimmer())
                {
                    AddText(_previewData.TextPointSide1, FramingLocalizationUtils.GetString("labelWindowSide"), Colors.Red, 30);
                    AddText(_previewData.TextPointSide2, FramingLocalizationUtils.GetString("labelDoorSide"), Colors.Red, 30);
                }
                else if (!identity.DrawLikeStud())
                {
                    AddText(_previewData.TextPointSide1, "1", Colors.Black, 30);
                    AddText(_previewData.TextPointSide2, "2", Colors.Black, 30);
                }
            }

            // Half scale is shared by every transform branch below, including the mirrored and
            // flipped ones.
            var scale = 0.5;

            var tg = new TransformGroup();
            tg.Children.Add(new ScaleTransform(scale, scale));

            // Right-to-left placement replaces the group with one whose negative X scale mirrors
            // the drawing, then shifts it 600 right to bring it back. For example, x 400 maps to
            // -200 and then to 400.
            if (identity.IsPlacementFromRightToLeft())
            {
                var tg2 = new TransformGroup();
                tg2.Children.Add(new ScaleTransform(-scale, scale));

                // Floor and roof previews are moved down 205 instead of 55.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    tg2.Children.Add(new TranslateTransform(600, 205));
                }
                else
                {
                    tg2.Children.Add(new TranslateTransform(600, 55));
                }

                tg = tg2;
            }
            else
            {
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    tg.Children.Add(new TranslateTransform(0, 205));
                }
                else
                {
                    tg.Children.Add(new TranslateTransform(0, 55));
                }
            }

            // The "I" and "E" face labels are added only when the join is neither L, V nor free L
            // by this check and the identity is not ridge-like with two predefined positions.
            if (!jlike && !WallJoinTypeUtils.IsFreeLJoin(type) && !identity.IsRidgeLikeWithTwoPredefinedPositions())
            {
                AddTextH(new Point(_previewData.HorizontalWallSide1Start.X + 200, _previewData.HorizontalWallSide1Start.Y - 40), "I", Colors.Red, 70);
                AddTextH(new Point(_previewData.HorizontalWallSide2Start.X + 200, _previewData.HorizontalWallSide2Start.Y + 10), "E", Colors.Red, 70);
            }

            // For floors and roofs, the group built above is discarded and replaced by one that
            // also flips Y with a negative scale and shifts down 205. For example, y 100 maps to
            // -50 and then to 155.
            if (GLOBAL_STATE.IsFloorRoof())
            {
                var tg3 = new TransformGroup();

                if (identity.IsPlacementFromRightToLeft())
                {
                    tg3.Children.Add(new ScaleTransform(-scale, -scale));
                    tg3.Children.Add(new TranslateTransform(600, 205));
                }
                else
                {
                    tg3.Children.Add(new ScaleTransform(scale, -scale));
                    tg3.Children.Add(new TranslateTransform(0, 205));
                }

                tg = tg3;
            }

            // The transform is set only after every child exists, and it replaces any transform
            // from an earlier call.
            canvas.RenderTransform = tg;
        }

        /// <summary>
        /// This is the same rotated bold text helper as in the header preview: each label is turned
        /// 90 degrees about its own top-left corner.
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
        /// Draws the first horizontal wall piece as two faces closed at their start by a line from
        /// side 1 start to the virtual side 2 start. The second piece is drawn as two faces closed
        /// at their far end by a line between their end points.
        /// </summary>
        private void DrawHorizontalWall(CustomJoinPreviewData previewData)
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

            var line3 = new System.Windows.Shapes.Line
            {
                X1 = previewData.HorizontalWallSecondSide1Start.X,
                Y1 = previewData.HorizontalWallSecondSide1Start.Y,
                X2 = previewData.HorizontalWallSecondSide1End.X,
                Y2 = previewData.HorizontalWallSecondSide1End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            
            var line4 = new System.Windows.Shapes.Line
            {
                X1 = previewData.HorizontalWallSecondSide2Start.X,
                Y1 = previewData.HorizontalWallSecondSide2Start.Y,
                X2 = previewData.HorizontalWallSecondSide2End.X,
                Y2 = previewData.HorizontalWallSecondSide2End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };

            var line5 = new System.Windows.Shapes.Line
            {
                X1 = previewData.HorizontalWallSecondSide1End.X,
                Y1 = previewData.HorizontalWallSecondSide1End.Y,
                X2 = previewData.HorizontalWallSecondSide2End.X,
                Y2 = previewData.HorizontalWallSecondSide2End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };

            canvas.Children.Add(line3);
            canvas.Children.Add(line4);
            canvas.Children.Add(line5);
        }

        /// <summary>
        /// Side 1 of the vertical wall is always drawn, dashed when the identity is drawn like a
        /// stud. Side 2 is added only when the identity is neither stud-like nor ridge-like with
        /// two predefined positions, which leaves a single line in those cases.
        /// </summary>
        private void DrawVerticalWall(CustomJoinPreviewData previewData, CustomJoinTypeIdentity identity)
        {
            var line = new System.Windows.Shapes.Line
            {
                X1 = previewData.VerticalWallSide1Start.X,
                Y1 = previewData.VerticalWallSide1Start.Y,
                X2 = previewData.VerticalWallSide1End.X,
                Y2 = previewData.VerticalWallSide1End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };

            if (identity.DrawLikeStud())
            {
                // Dash and gap lengths are multiples of StrokeThickness, so with thickness 2 this
                // gives 12-unit dashes and 8-unit gaps.
                line.StrokeDashArray = new DoubleCollection(new System.Collections.Generic.List<double>()
                {
                    6,4
                });
            }

            var line1 = new System.Windows.Shapes.Line
            {
                X1 = previewData.VerticalWallSide2Start.X,
                Y1 = previewData.VerticalWallSide2Start.Y,
                X2 = previewData.VerticalWallSide2End.X,
                Y2 = previewData.VerticalWallSide2End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };

            canvas.Children.Add(line);

            if (!identity.IsRidgeLikeWithTwoPredefinedPositions() && !identity.DrawLikeStud())
            {
                canvas.Children.Add(line1);
            }
        }
    }
}
