/*
 * Keeps the placement facts of one created note or tag: its line start, line direction, width,
 * side and dimension type name. All of them are fixed at construction except
 * ClosestDimensionEndPoint, which starts as the dimension end point nearest to the given origin
 * and can be reassigned later.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.WorkshopDrawings.TextNote.Persistance
{
	public class TextNoteExtendedInfo
	{
		public readonly Autodesk.Revit.DB.TextNote TNote;
		public readonly XYZ DimensionOrigin;
		public readonly XYZ TextNoteLineDirection;
		public readonly double TextNoteWidth;
		public readonly PositionType SimplifiedPosition;
		public XYZ ClosestDimensionEndPoint;

		public TextNoteExtendedInfo(Autodesk.Revit.DB.TextNote textNote, XYZ dimensionOrigin, XYZ textNoteLineDirection, double textNoteWidth, PositionType simplifiedPosition, string textNotedDimensionTypeName, Autodesk.Revit.DB.Dimension dim)
		{
			ClosestDimensionEndPoint = PickClosestPoint(dim, dimensionOrigin);
			TextNotedDimensionTypeName = textNotedDimensionTypeName;
			TNote = textNote;
			DimensionOrigin = dimensionOrigin;
			TextNoteLineDirection = textNoteLineDirection;
			TextNoteWidth = textNoteWidth;
			SimplifiedPosition = simplifiedPosition;
		}

		private XYZ PickClosestPoint(Autodesk.Revit.DB.Dimension dim, XYZ dimensionOrigin)
		{
			try
			{
				// Any exception from the end point lookup leaves the point null instead of failing
				// construction.
				return PointUtils.GetClossetPointTo(dimensionOrigin, BelveTra.ElementUtils.DimensionUtils.GetDimensionEndpoints(new List<Dimension>() { dim }).ToArray());
			}
			catch { }
			return null;
		}

		public string TextNotedDimensionTypeName { get; }
	}
}
