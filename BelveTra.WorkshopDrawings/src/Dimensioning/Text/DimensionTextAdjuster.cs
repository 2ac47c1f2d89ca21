using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.WorkshopDrawings.Dimensioning.Text
{
    /// <summary>
    /// Moves the value text of a dimension segment off the dimension line when the text is wider
    /// than the segment, so that it no longer lies over its neighbours' texts.
    /// </summary>
    public class DimensionTextAdjuster
    {
        /// <summary>
        /// Text size of the dimension type, 2.5 mm when the type has none.
        /// </summary>
        private const double DefaultTextSize = 2.5 / 304.8;

        public void MoveOutOverlaidText(Dimension dimension)
        {
            if (!(dimension?.Curve is Line line) || dimension.View == null)
            {
                return;
            }
            double textSize = dimension.DimensionType?.get_Parameter(BuiltInParameter.TEXT_SIZE)?.AsDouble() ?? 0;
            if (textSize <= 0)
            {
                textSize = DefaultTextSize;
            }
            double scale = dimension.View.Scale;
            XYZ offDirection = dimension.View.ViewDirection.CrossProduct(line.Direction).Normalize();

            var segments = new List<DimensionSegment>();
            foreach (DimensionSegment segment in dimension.Segments)
            {
                segments.Add(segment);
            }
            for (int i = 0; i < segments.Count; i++)
            {
                double value = segments[i].Value ?? 0;
                double textWidth = TextLength(value) * textSize * 0.8 * scale;
                if (textWidth > value)
                {
                    // Every other short segment goes to the other side, so neighbours do not meet.
                    double side = i % 2 == 0 ? 1 : -1;
                    segments[i].TextPosition = segments[i].Origin + offDirection * (side * textSize * 1.5 * scale);
                }
            }
        }

        /// <summary>
        /// Characters of the value written in millimetres.
        /// </summary>
        private static int TextLength(double value)
        {
            return Math.Round(value * 304.8).ToString().Length;
        }
    }
}
