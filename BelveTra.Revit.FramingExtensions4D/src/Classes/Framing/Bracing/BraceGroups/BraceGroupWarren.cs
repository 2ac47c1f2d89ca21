using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups
{
    /// <summary>
    /// Lays out a brace group between two studs as a Warren truss: diagonals zigzag from one stud
    /// to the other over the studs' common stretch, and with bridging noggings a horizontal runs
    /// between the studs at every node.
    /// </summary>
    public class BraceGroupWarren
    {
        private readonly BraceGroupSettings _settings;
        private readonly Line _line1;
        private readonly Line _line2;
        private readonly XYZ _acrossDirection;
        private readonly bool _applySpacings;

        /// <summary>
        /// line1 is the first stud's stretch shared with line2, the second stud's line. The host
        /// slope (roofSlope) needs no handling: both lines already lie in the host's plane. With
        /// applySpacings the settings' start and end spacings are kept free at the ends; without it
        /// the lines already end where the braces start.
        /// </summary>
        public BraceGroupWarren(BraceGroupSettings settings, Line line1, Line line2, XYZ acrossDirection, double roofSlope, bool applySpacings)
        {
            _settings = settings;
            _line1 = line1;
            _line2 = line2;
            _acrossDirection = acrossDirection;
            _applySpacings = applySpacings;
        }

        /// <summary>
        /// The fewest diagonals whose angle to the across direction stays within the maximum angle
        /// (45° when no maximum is set); empty when the studs have no common stretch.
        /// </summary>
        public List<Line> GetLinesFromSettings()
        {
            var lines = new List<Line>();
            XYZ a0 = _line1.GetEndPoint(0);
            XYZ a1 = _line1.GetEndPoint(1);
            XYZ along = (a1 - a0).Normalize();
            if (_applySpacings)
            {
                a0 = a0 + along * _settings.StartSpacing;
                a1 = a1 - along * _settings.EndSpacing;
            }
            double length = (a1 - a0).DotProduct(along);
            Line other = Line.CreateUnbound(_line2.GetEndPoint(0), _line2.Direction);
            double distance = other.Project(a0).XYZPoint.DistanceTo(a0);
            if (length < 1e-6 || distance < 1e-6)
            {
                return lines;
            }

            double maxAngle = _settings.MaximumAngle > 1e-6 && _settings.MaximumAngle < Math.PI / 2 ? _settings.MaximumAngle : Math.PI / 4;
            int count = Math.Max(1, (int)Math.Ceiling(length / (distance * Math.Tan(maxAngle)) - 1e-9));
            double step = length / count;

            var onFirst = new List<XYZ>();
            var onSecond = new List<XYZ>();
            for (int i = 0; i <= count; i++)
            {
                XYZ p = a0 + along * (step * i);
                onFirst.Add(p);
                onSecond.Add(other.Project(p).XYZPoint);
            }

            for (int i = 0; i < count; i++)
            {
                lines.Add(i % 2 == 0
                    ? LineUtils.NewLineBound(onFirst[i], onSecond[i + 1])
                    : LineUtils.NewLineBound(onSecond[i], onFirst[i + 1]));
            }

            if (_settings.AddBridgingNogging)
            {
                for (int i = 0; i <= count; i++)
                {
                    XYZ direction = (onSecond[i] - onFirst[i]).Normalize();
                    lines.Add(direction.DotProduct(_acrossDirection) >= 0
                        ? LineUtils.NewLineBound(onFirst[i], onSecond[i])
                        : LineUtils.NewLineBound(onSecond[i], onFirst[i]));
                }
            }
            return lines;
        }
    }
}
