/*
 * Describes one split location on a frame side: the point, the reason for the split, its line and
 * plane, and the curves it meets. The static helper merges points that coincide within 0.0001 and
 * keeps one per location by split-type priority.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.SplitExtentions.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.SplitExtentions.Models
{
	public class LayoutSplitPoint
	{
		private string _splitGuid = string.Empty;
		public string SplitGuid
		{
			get { return _splitGuid; }
			set { _splitGuid = value; }
		}

		private SplitBy _splitBy = SplitBy.Undefined;
		public SplitBy SplitBy
		{
			get { return _splitBy; }
			set { _splitBy = value; }
		}

		private FrameSide _side = FrameSide.Undefined;
		public FrameSide Side
		{
			get { return _side; }
			set { _side = value; }
		}

		public XYZ P { get; set; }
		public List<Curve> SplitPointIntersectingCurves { get; set; } = new List<Curve>();
		public Curve L { get; set; }
		public List<Curve> SplitLineLines = new List<Curve>();
		public Plane SplitPlane { get; set; }

		public LayoutSplitPoint()
		{

		}
		public LayoutSplitPoint( FrameSide side, XYZ layoutPoint )
		{
			P = layoutPoint;
			Side = side;
		}

		/// <summary>
		/// Rewrites the given list in place and returns the same instance. Each point joins the
		/// first group whose key point matches within 0.0001. For example, an Opening point at
		/// (0,0,0) and a BottomIntersection point at (0.00005,0,0) share a group, and only the
		/// Opening one is kept.
		/// </summary>
		public static List<LayoutSplitPoint> ExtractDistinctPointsByPriority( List<LayoutSplitPoint> layoutPoints )
		{
			var pointGroups = new Dictionary<XYZ, List<LayoutSplitPoint>>();
			foreach( LayoutSplitPoint lsp in layoutPoints )
			{
				var res = pointGroups.FirstOrDefault( x => PointUtils.IsTwoPointsEqualByDoubleComparison( x.Key, lsp.P, 0.0001 ) );
				// FirstOrDefault yields a pair with a null key and null value when no group
				// matches, and that case starts a new group.
				if( res.Equals( default( KeyValuePair<XYZ, List<LayoutSplitPoint>> ) ) )
				{
					pointGroups.Add( lsp.P, new List<LayoutSplitPoint>() { lsp } );
				}
				else { res.Value.Add( lsp ); }
			}

			layoutPoints.Clear();
			foreach( var item in pointGroups )
			{
				if( item.Value.Any( x => x.SplitBy == SplitBy.Opening ) )
				{
					layoutPoints.Add( item.Value.Find( x => x.SplitBy == SplitBy.Opening ) );
				}
				else if( item.Value.Any( x => x.SplitBy == SplitBy.BottomIntersection ) )
				{
					layoutPoints.Add( item.Value.Find( x => x.SplitBy == SplitBy.BottomIntersection ) );
				}
				else
				{
					// Without an Opening or BottomIntersection entry, the first non-null point of
					// the group is kept.
					layoutPoints.Add( item.Value.Find( x => x != null ) );
				}
			}
			return layoutPoints;
		}
	}
}
