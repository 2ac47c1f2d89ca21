/*
 * Wraps a list of Revit lines in items that carry a Proceeded flag, then cleans them up in the
 * constructor. A short line is removed when both its nearest neighbours touch it and can be
 * extended to meet each other. GetLinesContinuos then walks the items from nearest endpoint to
 * nearest endpoint, building chains of touching curves and starting a new chain at each gap. Both
 * passes share the items' Proceeded flags: the cleanup resets all of them to false, and the walk
 * leaves them set. Data must hold at least one item before the walk runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
	public class ProceedLinesData
	{
		public List<ProceedLinesDataItem> Data;

		private List<Autodesk.Revit.DB.Line> _lines;
		/// <summary>
		/// Lines shorter than this are treated as too short. The walk also uses it to decide
		/// whether a joined segment is rebuilt.
		/// </summary>
		public static double RevitShortCurveTolerance = 2.560264557291666657414808128588604927062988281250e-3;

		public ProceedLinesData(List<Autodesk.Revit.DB.Line> lines)
		{
			_lines = lines;
			Data = new List<ProceedLinesDataItem>();
			foreach (var item in lines) Data.Add(new ProceedLinesDataItem(item));
			// Running the cleanup here means Data already excludes merged short lines by the time
			// any caller reads it.
			RemoveLinesShorteeThenRevitTolerance();
		}
		private void RemoveLinesShorteeThenRevitTolerance()
		{
			List<Autodesk.Revit.DB.Line> deleteShortLines = new List<Autodesk.Revit.DB.Line>();

			// Устранение крайне коротких линий (которые в Revit удаляются при создании трубы), чтобы не было разрывов в линии
			try
			{
				// The short lines are collected once, before any neighbour is edited.
				var shortLines = Data.FindAll(x => x.Line.Length < RevitShortCurveTolerance);
				foreach (var item in shortLines)
				{
					Autodesk.Revit.DB.XYZ startPoint = item.Line.GetEndPoint(0);
					Autodesk.Revit.DB.XYZ endPoint = item.Line.GetEndPoint(1);
					// The short line stays marked for the rest of the loop, so it is excluded from
					// its own neighbour search and also from the searches of later short lines.
					item.Proceeded = true;
					// Each candidate is scored by the distance from startPoint to its nearer end,
					// ordered by that distance, and stripped of items already marked.
					var firstNext = Data
						.Select(i => new { item = i, dist0 = startPoint.DistanceTo(i.Line.GetEndPoint(0)), dist1 = startPoint.DistanceTo(i.Line.GetEndPoint(1)) })
						.Select(x => new { x.item, x.dist0, x.dist1, dist = (x.dist0 < x.dist1 ? x.dist0 : x.dist1) })
						.Select(x => new { x.item, x.dist0, x.dist1, x.dist, nextPoint = x.dist0 < x.dist1 ? x.item.Line.GetEndPoint(1) : x.item.Line.GetEndPoint(0) })
						.OrderBy(x => x.dist)
						.Where(x => !x.item.Proceeded)
						.Select(x => new { x.dist, x.nextPoint, x.dist0, x.dist1, x.item }).ToList();
					var secondNext = Data
						.Select(i => new { item = i, dist0 = endPoint.DistanceTo(i.Line.GetEndPoint(0)), dist1 = endPoint.DistanceTo(i.Line.GetEndPoint(1)) })
						.Select(x => new { x.item, x.dist0, x.dist1, dist = (x.dist0 < x.dist1 ? x.dist0 : x.dist1) })
						.Select(x => new { x.item, x.dist0, x.dist1, x.dist, nextPoint = x.dist0 < x.dist1 ? x.item.Line.GetEndPoint(1) : x.item.Line.GetEndPoint(0) })
						.OrderBy(x => x.dist)
						.Where(x => !x.item.Proceeded)
						.Select(x => new { x.dist, x.nextPoint, x.dist0, x.dist1, x.item }).ToList();
					var first = firstNext.FirstOrDefault();
					var second = secondNext.FirstOrDefault();
					if (first != null && second != null)
					{
						// The gap is closed only when both nearest neighbours touch the short
						// line. Otherwise the short line is kept.
						if (first.dist.IsDoublesEqual(0) && second.dist.IsDoublesEqual(0))
						{
							// The lines are unbounded so that an intersection lying beyond their
							// current ends can still be found.
							var line1 = first.item.Line.MakeLineUnbound();
							var line2 = second.item.Line.MakeLineUnbound();
							var intersect = IntersectionUtils.GetCurvesIntersectionPoint(line1, line2, null);
							if (intersect != null)
							{
								// Перезапись нового конца найденной линии первого варианта
								var startPoint1 = first.item.Line.GetEndPoint(0);
								var endPoint2 = first.item.Line.GetEndPoint(1);
								// The end nearer the intersection is replaced and the far end is
								// kept. For a line from (0,0,0) to (10,0,0) with the intersection
								// at (10.001,0,0), the start is farther away, so the new line runs
								// from (10.001,0,0) to (0,0,0), which reverses its direction.
								if (intersect.GetDistance(startPoint1, 0) < intersect.GetDistance(endPoint2, 0))
									first.item.Line = LineUtils.NewLineBound(intersect, endPoint2);
								else
									first.item.Line = LineUtils.NewLineBound(intersect, startPoint1);
								// Перезапись нового конца найденной линии второго варианта
								var startPoint2 = second.item.Line.GetEndPoint(0);
								var endPoint3 = second.item.Line.GetEndPoint(1);
								if (intersect.GetDistance(startPoint2, 0) < intersect.GetDistance(endPoint3, 0))
									second.item.Line = LineUtils.NewLineBound(intersect, endPoint3);
								else
									second.item.Line = LineUtils.NewLineBound(intersect, startPoint2);

								// Removal is deferred until after the loop, so Data stays
								// unchanged while the neighbour queries enumerate it.
								deleteShortLines.Add(item.Line);
							}
						}
					}
				}
			}
			catch { }
			try
			{
				// Сброс Proceed и удаление найденныйх лишних коротких линий
				Data.ForEach(x => x.Proceeded = false);
				if (deleteShortLines.Any())
				{
					// Items are matched by geometry in either direction within 0.0001, not by
					// reference, so every item equal to a recorded short line is dropped.
					Data.RemoveAll(x => deleteShortLines.Any(y => x.Line.IsCurvesEqualAnyDirection(y, 0.0001)));
				}
			}
			catch { }
		}
		/// <summary>
		/// Data[0] is read without a check, so an empty Data throws. The walk starts at end 1 of
		/// the first line, as that line is stored.
		/// </summary>
		public List<List<Autodesk.Revit.DB.Curve>> GetLinesContinuos()
		{
			List<List<Autodesk.Revit.DB.Curve>> chunks = new List<List<Autodesk.Revit.DB.Curve>>();
			List<Autodesk.Revit.DB.Curve> curves = new List<Autodesk.Revit.DB.Curve>();
			Autodesk.Revit.DB.Line firstLine = Data[0].Line.Clone() as Autodesk.Revit.DB.Line;
			Autodesk.Revit.DB.XYZ firstPoint = firstLine.GetEndPoint(1);
			curves.Add(firstLine);
			Data[0].Proceeded = true;
			// The cap bounds the walk, because each iteration marks exactly one more item.
			for (int loop = 0; loop < 9999; loop++)
			{
				var nextAny = Data
					.Select(i => new { item = i, dist0 = firstPoint.DistanceTo(i.Line.GetEndPoint(0)), dist1 = firstPoint.DistanceTo(i.Line.GetEndPoint(1)) })
					.Select(x => new { x.item, x.dist0, x.dist1, dist = (x.dist0 < x.dist1 ? x.dist0 : x.dist1) })
					.Select(x => new { x.item, x.dist0, x.dist1, x.dist, nextPoint = x.dist0 < x.dist1 ? x.item.Line.GetEndPoint(1) : x.item.Line.GetEndPoint(0) })
					.OrderBy(x => x.dist)
					.Where(x => !x.item.Proceeded)
					.Select(x => new { x.dist, x.nextPoint, x.dist0, x.dist1, x.item })
					;
				if (nextAny.Count() == 0) break;
				var next = nextAny.First();
				// A gap above 0.0001 closes the current chunk. The new chunk starts from the
				// nearest unmarked line in its stored orientation, whichever of its ends was
				// closer.
				if (next.dist > 0.0001)
				{
					chunks.Add(curves);
					curves = new List<Autodesk.Revit.DB.Curve>();
					firstLine = next.item.Line.Clone() as Autodesk.Revit.DB.Line;
					curves.Add(firstLine);
					firstPoint = firstLine.GetEndPoint(1);
					next.item.Proceeded = true;
				}
				else
				{
					// A joined segment runs from firstPoint to the neighbour's far end, which
					// keeps each chain oriented along the walk. If that span is below the
					// tolerance, the neighbour's own line is used instead of a rebuilt one.
					if (firstPoint.GetDistance(next.nextPoint, 0) < RevitShortCurveTolerance)
						firstLine = next.item.Line;
					else
						firstLine = LineUtils.NewLineBound(firstPoint, next.nextPoint);
					curves.Add(firstLine);
					firstPoint = next.nextPoint;
					next.item.Proceeded = true;
				}
			}
			// The last chain is appended after the loop, so the result always holds at least one
			// chunk.
			chunks.Add(curves);
			return chunks;
		}
	}
}
