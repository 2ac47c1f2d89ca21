/*
 * Combines shapes into one composite that tells whether a point, line or shape is covered. A point
 * is covered if any inner shape covers it. A line is covered when the parameter spans the inner
 * shapes cover on it join into the single interval 0 to 1. A shape is covered when all of its
 * edges are, and enumeration walks each inner shape's vertices or edges in turn.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Shapes
{
	public class Shape : IShape, IEnumerable<XYZ>
	{
		private List<IShape> _innerShapes;

		public Shape() : this (Enumerable.Empty<IShape>()) { }

		public Shape(IEnumerable<IShape> shapes)
		{
			_innerShapes = shapes.ToList();
		}

		public void Add(IShape shape)
		{
			_innerShapes.Add(shape);
		}

		public void Remove(IShape shape)
		{
			_innerShapes.Remove(shape);
		}

		public bool IsHiding(IShape shape)
		{
			return shape.GetEdges().All(p => IsHiding(p));
		}

		public bool IsHiding(Line line)
		{
			List<Tuple<double, double>> hidingParts = _innerShapes
				.Select(s => GetHidingPart(line, s))
				.Where(p => p != null)
				.ToList();

			IList<double> joinedParts = JoinParts(hidingParts);
			// Coverage needs exactly one joined interval from 0 to 1: spans (0,0.4) and (0.6,1)
			// stay as four bounds, so the line is not hidden.
			return joinedParts.Count == 2 &&
				joinedParts[0].IsDoublesEqual(0) &&
				joinedParts[1].IsDoublesEqual(1);
		}

		public bool IsHiding(XYZ point)
		{
			return _innerShapes.Any(s => s.IsHiding(point));
		}

		public IEnumerator<XYZ> GetEnumerator()
		{
			foreach (var shape in _innerShapes)
			{
				foreach (var vertex in shape)
				{
					yield return vertex;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerable<Line> GetEdges()
		{
			foreach (var shape in _innerShapes)
			{
				foreach (var edge in shape.GetEdges())
				{
					yield return edge;
				}
			}
		}

		/// <summary>
		/// The span of the edge covered by one shape runs from the smallest to the largest position
		/// of the shape's vertices projected onto the edge. A shape that does not hide the middle of
		/// that span lies beside the edge, and gives no span (null).
		/// </summary>
		private Tuple<double, double> GetHidingPart(Line line, IShape shape)
		{
			var projPoints = new List<double>();

			// When both end points are hidden, the whole line counts as covered and no projection
			// is done.
			if (shape.IsHiding(line.GetEndPoint(0)) &&
				shape.IsHiding(line.GetEndPoint(1)))
			{
				return Tuple.Create(0.0, 1.0);
			}

			foreach (var shapeP in shape)
			{
				var proj = line.GetPointProjected(shapeP);
				projPoints.Add(line.EvaluatePoint(proj));
			}

			var part = Tuple.Create(projPoints.Min(), projPoints.Max());
			return shape.IsHiding(line.Evaluate((part.Item1 + part.Item2) / 2, true)) ? part : null;
		}

		private IList<double> JoinParts(IList<Tuple<double, double>> parts)
		{
			// The result is kept as a flat list of bounds in pairs, with starts at even indexes
			// and ends at odd ones, so the parity of an index tells whether a position is inside
			// an interval or in a gap.
			var intervals = new List<double>();

			foreach (var part in parts)
			{
				if (intervals.Count == 0)
				{
					intervals.Add(part.Item1);
					intervals.Add(part.Item2);
					continue;
				}

				int leftPos = intervals.Count;
				int rightPos = -1;

				for (int i = 0; i < intervals.Count; i++)
				{
					if (part.Item1.IsLessOrEqual(intervals[i]))
					{
						leftPos = i;
						break;
					}
				}

				for (int i = intervals.Count - 1; i >= 0; i--)
				{
					if (part.Item2.IsMoreOrEqual(intervals[i]))
					{
						rightPos = i;
						break;
					}
				}

				// A part lying wholly in a gap or past the end is inserted as a new pair:
				// (0.5,0.6) on [0,0.4,0.7,1] gives leftPos 2 and rightPos 1, producing
				// [0,0.4,0.5,0.6,0.7,1].
				if (rightPos < leftPos && leftPos % 2 == 0)
				{
					intervals.Insert(leftPos, part.Item2);
					intervals.Insert(leftPos, part.Item1);
					continue;
				}

				// Change lower border
				if (leftPos % 2 == 0)
				{
					intervals[leftPos] = part.Item1;
				}

				// Change higher border
				if (rightPos % 2 == 1)
				{
					intervals[rightPos] = part.Item2;
				}

				// Otherwise the bounds between the borders are dropped: (0.3,0.8) on [0,0.4,0.7,1]
				// gives leftPos 1 and rightPos 2, neither border changes, and removing indexes 1
				// to 2 leaves [0,1].
				int removeFrom = leftPos % 2 == 0 ? leftPos + 1 : leftPos;
				int removeTo = rightPos % 2 == 1 ? rightPos - 1 : rightPos;
				if (removeTo >= removeFrom)
				{
					intervals.RemoveRange(removeFrom, removeTo - removeFrom + 1);
				}
			}

			return intervals;
		}
	}
}
