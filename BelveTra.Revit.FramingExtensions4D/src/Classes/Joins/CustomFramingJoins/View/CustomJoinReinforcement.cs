/*
 * Renders a schematic preview of a framing join onto a WPF canvas each time the selected join
 * changes. CustomJoinChanged clears the canvas and rebuilds the shared preview geometry from the
 * join identity. It then draws the wall outlines and passes the beams to the base class's
 * DrawBeams, which reads that same geometry. Side and internal/external labels depend on the join
 * kind and the wall-reinforcement flag. Finally one transform on the whole canvas halves the
 * drawing, mirrors it for right-to-left placement and shifts it down, also flipping it vertically
 * for floors and roofs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View
{
    /// <summary>
    /// Отвечает за отрисовку соединения в просмотрщике.
    /// </summary>
    public class CustomJoinReinforcement : CustomJoinReinforcementUIBase
    {
        public CustomJoinReinforcement(Canvas canvas) : base(canvas)
        {
            this.canvas = canvas;
        }

        /// <summary>
        /// Redraws everything for the given join: the identity picks geometry and labels, and the
        /// view model supplies the beams and the wall-reinforcement flag.
        /// </summary>
        public void CustomJoinChanged(CustomJoinVm join, CustomJoinTypeIdentity identity)
        {
            // Without this, shapes from the previous join would stay on screen beside the new
            // ones.
            canvas.Children.Clear();
            // Must be assigned before DrawBeams, because the base class places every beam relative
            // to this geometry.
            _previewData = new CustomJoinPreviewData(identity);
            DrawHorizontalWall(_previewData);
            DrawVerticalWall(_previewData, identity, join);
            DrawBeams(join);

            var joinType = identity.ConnectionType;
            var isLJoinOrVJoin = joinType.IsLJoin() || joinType.IsVJoin();
            // The internal/external symbol appears only for L, V and free L joins, and never in
            // the wall-reinforcement environment.
            if ((isLJoinOrVJoin || joinType.IsFreeLJoin()) && !join.IsWallReinforcementEnviroment)
            {
                AddText(_previewData.TextPoint, joinType.GetInternalExternalSymbol(), System.Windows.Media.Colors.Red, 70);
            }
            // Ridge joins get the higher and lower ridge captions; other L, V and T-like joins get
            // plain 1 and 2.
            if (!join.IsWallReinforcementEnviroment && (isLJoinOrVJoin || identity.IsLikeT()))
            {
                if (identity.IsRidge())
                {
                    AddText(_previewData.TextPointSide1, FramingLocalizationUtils.GetString("globalCaptionHigherRidgeSide"),
                        System.Windows.Media.Colors.Red, 30);
                    AddText(_previewData.TextPointSide2, FramingLocalizationUtils.GetString("globalCaptionLowerRidgeSide"),
                        System.Windows.Media.Colors.Red, 30);
                }
                else
                {
                    AddText(_previewData.TextPointSide1, "1", System.Windows.Media.Colors.Black, 30);
                    AddText(_previewData.TextPointSide2, "2", System.Windows.Media.Colors.Black, 30);
                }
            }

            // The whole drawing is shown at half size.
            double div = 0.5;
            TransformGroup t = new TransformGroup();
            t.Children.Add(new ScaleTransform(div, div));

            // Right-to-left placement mirrors horizontally, and the shift of 600 brings the
            // mirrored content back into view; e.g. x = 200 becomes -100 after scaling and 500
            // after the shift.
            if (identity.IsPlacementFromRightToLeft())
            {
                TransformGroup tg = new TransformGroup();
                tg.Children.Add(new ScaleTransform(-div, div));
                // Floors and roofs sit lower, 205 instead of 55; for them the group is rebuilt
                // further down with the same offset.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    tg.Children.Add(new TranslateTransform(600, 205));
                }
                else
                {
                    tg.Children.Add(new TranslateTransform(600, 55));
                }
                // Replaces the default group, so the unmirrored scale added above no longer
                // applies.
                t = tg;
            }
            else
            {
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    t.Children.Add(new TranslateTransform(0, 205));
                }
                else
                {
                    t.Children.Add(new TranslateTransform(0, 55));
                }
            }

            if (!isLJoinOrVJoin && !joinType.IsFreeLJoin() 
                && !identity.IsRidgeLikeWithTwoPredefinedPositions())
            {
                AddTextH(new Point(_previewData.HorizontalWallSide1Start.X + 200,
                    _previewData.HorizontalWallSide1Start.Y - 40), "I", System.Windows.Media.Colors.Red, 70);
                AddTextH(new Point(_previewData.HorizontalWallSide2Start.X + 200,
                    _previewData.HorizontalWallSide2Start.Y + 10), "E", System.Windows.Media.Colors.Red, 70);
            }

            // Floors and roofs also flip the Y axis and discard the group built above; e.g.
            // without mirroring, y = 100 becomes -50 and then 155 after the 205 shift.
            if (GLOBAL_STATE.IsFloorRoof())
            {
                TransformGroup tg = new TransformGroup();

                if (identity.IsPlacementFromRightToLeft())
                {
                    tg.Children.Add(new ScaleTransform(-div, -div));
                    tg.Children.Add(new TranslateTransform(600, 205));
                }
                else
                {
                    tg.Children.Add(new ScaleTransform(div, -div));
                    tg.Children.Add(new TranslateTransform(0, 205));
                }
                t = tg;
            }

            // Set on the canvas itself, so lines, beams and labels all share one scale, mirror and
            // offset.
            canvas.RenderTransform = t;
        }

        /// <summary>
        /// Works like AddText, but the text is turned 90 degrees about its top-left corner so it
        /// runs along a vertical edge.
        /// </summary>
        protected void AddTextH(Point point, string text, System.Windows.Media.Color color, int fontSize)
        {
            TextBlock txt = new TextBlock();
            txt.Text = text;
            txt.FontSize = (double)fontSize;
            txt.FontWeight = FontWeights.Bold;
            txt.Foreground = new SolidColorBrush(color);
            Canvas.SetLeft(txt, point.X);
            Canvas.SetTop(txt, point.Y);
            txt.RenderTransform = new RotateTransform(90);
            canvas.Children.Add(txt);
        }
        
        /// <summary>
        /// Outlines two wall pieces, each as two side lines plus a closing line. The first piece
        /// closes from side 1 start to the virtual side 2 start; the second joins the two side
        /// ends. Drawn in every environment.
        /// </summary>
        private void DrawHorizontalWall(CustomJoinPreviewData previewData)
        {
            Line line = new Line
            {
                X1 = previewData.HorizontalWallSide1Start.X,
                Y1 = previewData.HorizontalWallSide1Start.Y,
                X2 = previewData.HorizontalWallSide1End.X,
                Y2 = previewData.HorizontalWallSide1End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            Line line2 = new Line
            {
                X1 = previewData.HorizontalWallSide2Start.X,
                Y1 = previewData.HorizontalWallSide2Start.Y,
                X2 = previewData.HorizontalWallSide2End.X,
                Y2 = previewData.HorizontalWallSide2End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            Line line3 = new Line
            {
                X1 = previewData.HorizontalWallSide1Start.X,
                Y1 = previewData.HorizontalWallSide1Start.Y,
                X2 = previewData.HorizontalWallSide2StartVirtual.X,
                Y2 = previewData.HorizontalWallSide2StartVirtual.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            canvas.Children.Add(line);
            canvas.Children.Add(line2);
            canvas.Children.Add(line3);
            
            Line line4 = new Line
            {
                X1 = previewData.HorizontalWallSecondSide1Start.X,
                Y1 = previewData.HorizontalWallSecondSide1Start.Y,
                X2 = previewData.HorizontalWallSecondSide1End.X,
                Y2 = previewData.HorizontalWallSecondSide1End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            Line line5 = new Line
            {
                X1 = previewData.HorizontalWallSecondSide2Start.X,
                Y1 = previewData.HorizontalWallSecondSide2Start.Y,
                X2 = previewData.HorizontalWallSecondSide2End.X,
                Y2 = previewData.HorizontalWallSecondSide2End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            Line line6 = new Line
            {
                X1 = previewData.HorizontalWallSecondSide1End.X,
                Y1 = previewData.HorizontalWallSecondSide1End.Y,
                X2 = previewData.HorizontalWallSecondSide2End.X,
                Y2 = previewData.HorizontalWallSecondSide2End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            canvas.Children.Add(line4);
            canvas.Children.Add(line5);
            canvas.Children.Add(line6);
        }

        /// <summary>
        /// Both side lines are always built, but they are added only outside the wall-reinforcement
        /// environment, and a ridge shows side 1 only.
        /// </summary>
        private void DrawVerticalWall(CustomJoinPreviewData previewData, CustomJoinTypeIdentity identity, CustomJoinVm join)
        {
            Line line = new Line
            {
                X1 = previewData.VerticalWallSide1Start.X,
                Y1 = previewData.VerticalWallSide1Start.Y,
                X2 = previewData.VerticalWallSide1End.X,
                Y2 = previewData.VerticalWallSide1End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };

            Line line2 = new Line
            {
                X1 = previewData.VerticalWallSide2Start.X,
                Y1 = previewData.VerticalWallSide2Start.Y,
                X2 = previewData.VerticalWallSide2End.X,
                Y2 = previewData.VerticalWallSide2End.Y,
                StrokeThickness = 2,
                Stroke = Brushes.Black
            };
            if (!join.IsWallReinforcementEnviroment)
            {
                canvas.Children.Add(line);
                if (!identity.IsRidge())
                {
                    canvas.Children.Add(line2);
                }
            }
        }

    }
}
