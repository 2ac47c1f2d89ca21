/*
 * Combines several element hosts into one composite host whose dimension lines span all of its
 * members. The constructor first stores the members keyed by element id, then takes facing and
 * hand directions from the first member and builds length, height and width lines from every
 * member's dimension-line endpoints, moved through a shared center. Queries for faces,
 * bounding-box elements, outline and host ids gather results from every member, while orientation,
 * location line and category come from the first member. Construction order matters: the members
 * must be stored before Initialize runs, because Initialize and the vertex collection read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
namespace BelveTra.Revit.InsertExtensions.Model.Base
{
	/// <summary> Group of elements hosts with geometry center 
	/// (e.g. a column of bricks, consisted of several pieces).
	/// Stores all elements hosts which belongs to group </summary>
	public class ElementHostSystem : ElementHost
	{
		public ElementHostSystem(IEnumerable<ElementHost> elementHosts)
			: base(elementHosts.First().Element, true)
		{
			if (elementHosts == null || elementHosts.FirstOrDefault() == null)
			{
				throw new ArgumentException("Elements Host collection must be not null and not empty", "elementsHosts");
			}
			// Members are stored before Initialize, since GetFacingOrientation and GetAllVertexes
			// read from the dictionary.
			InitializeElementHosts(elementHosts);
			Construct(elementHosts.First().Element);

			Initialize();
		}

		public IEnumerable<ElementHost> ElementHosts
		{
			get { return _elementHosts.Values; }
		}

		public override List<FaceAndTransfom> AllFaces
		{
			get
			{
				var allFaces = new List<FaceAndTransfom>();
				foreach (var elementHost in ElementHosts)
					allFaces.AddRange(elementHost.AllFaces);
				return allFaces;
			}
		}

		public override BuiltInCategory Category
		{
			get { return ElementHosts.First().Category; }
		}

		public override XYZ GetFacingOrientation()
		{
			return GetFirstHost().GetFacingOrientation();
		}

		private ElementHost GetFirstHost()
		{
			return ElementHosts.FirstOrDefault();
		}

		public override Line GetLocationLine()
		{
			return GetFirstHost().GetLocationLine();
		}

		public override XYZ GetLocationLineDirection()
		{
			return GetLocationLine().Direction;
		}

		public override List<Element> GetElementsInBoundingBox()
		{
			return _elementHosts.Values.SelectMany(elementHost => elementHost.GetElementsInBoundingBox()).ToList();
		}

		public override FaceAndTransfom GetFarestFace(Line searchingLine, out XYZ intersectionPoint)
		{
			// Hits from every member are collected so the farthest one is chosen across the whole
			// group, not per member.
			var allIntersections = new List<Tuple<XYZ, FaceAndTransfom>>();
			foreach (var elementHost in ElementHosts)
				allIntersections.AddRange(IntersectionUtils.FindIntersectionsWithFaces(searchingLine, elementHost.Element, null));

			// The farthest hit is measured from the start point of the searching line; its face is
			// found again by matching the point through IsTwoPointsEqual, and null is returned
			// when no index matches.
			var farestPoint = GetFarestPoint(searchingLine.GetEndPoint(0), allIntersections.Select(x => x.Item1));
			intersectionPoint = farestPoint;
			var indexOfFarestPoint = allIntersections.FindIndex(x => x.Item1.IsTwoPointsEqual(farestPoint));
			return indexOfFarestPoint < 0 ? null : allIntersections.ElementAt(indexOfFarestPoint).Item2;
		}

		public override XYZ GetGravityPoint()
		{
			var summaryGravityPoint = new XYZ();
			var i = 0;
			foreach (var elementHost in ElementHosts)
			{
				var gravityPoint = elementHost.GetGravityPoint();
				// Casting to object makes this a plain reference null check, whatever equality
				// operators XYZ defines.
				if ((object)gravityPoint == null)
					continue;
				summaryGravityPoint += gravityPoint;
				i++;
			}
			// Averages only the non-null member points, e.g. (0,0,0) and (2,4,0) give (1,2,0);
			// members without a gravity point are neither added nor counted.
			return summaryGravityPoint / i;
		}

		public ElementHost GetElementHost(XYZ point)
		{
			// Returns the first member whose IsPointInsideHost accepts the point, or null when
			// none does.
			foreach (var elementHost in ElementHosts)
				if (elementHost.IsPointInsideHost(point))
					return elementHost;
			return null;
		}

		private void Initialize()
		{
			var firstElementHost = ElementHosts.FirstOrDefault();

			_facingDirection = GetFacingOrientation();
			// The hand direction is the direction of the first member's length curve, so the whole
			// group takes its axes from that member.
			_handDirection = firstElementHost.LengthCurve.Direction;

			SetDimensionLines();
		}

		private void InitializeElementHosts(IEnumerable<ElementHost> elementHosts)
		{
			_elementHosts = new Dictionary<int, ElementHost>();
			foreach (var elementHost in elementHosts)
			{
				var id = elementHost.Element.Id.IntegerValue;
				// Members sharing an element id keep the first occurrence; later duplicates are
				// ignored.
				if (!_elementHosts.ContainsKey(id))
					_elementHosts.Add(id, elementHost);
			}
		}

		private void SetDimensionLines()
		{
			// The three planes pass through the origin, with normals along facing, hand and hand ×
			// facing; each dimension line is built from a pair of them and all member endpoints.
			var origin = new XYZ();
			var facingPlane = PlaneUtils.NewPlane(_facingDirection, origin);
			var handPlane = PlaneUtils.NewPlane(_handDirection, origin);
			var widthPlane = PlaneUtils.NewPlane(_handDirection.CrossProduct(_facingDirection), origin);

			var allVertexes = GetAllVertexes().ToList();
			LengthCurve = GetDimensionLine(facingPlane, widthPlane, allVertexes);
			HeightCurve = GetDimensionLine(handPlane, facingPlane, allVertexes);
			WidthCurve = GetDimensionLine(widthPlane, handPlane, allVertexes);

			// The center comes from the three new lines, and the lines are then moved to pass
			// through it.
			Center = GetCenterPoint(_lengthCurve, _widthCurve, _heightCurve, origin);

			MoveDimensionLinesToPoint(Center);

			// The reversal runs after the move so that each line points its fixed way: length
			// along hand, width along facing, height along hand × (−facing).
			ReverseDimensionLinesIfNeeded();
		}

		private void ReverseDimensionLinesIfNeeded()
		{
			LengthCurve = ReverseLineIfNeeded(LengthCurve, _handDirection);
			WidthCurve = ReverseLineIfNeeded(WidthCurve, _facingDirection);
			HeightCurve = ReverseLineIfNeeded(HeightCurve, _handDirection.CrossProduct(-_facingDirection));
		}

		private Line ReverseLineIfNeeded(Line dimensionLine, XYZ shouldHaveDirection)
		{
			// The line is kept when its direction nearly equals the wanted one, otherwise the
			// reversed line is returned.
			return shouldHaveDirection.IsAlmostEqualTo(dimensionLine.Direction)
			           ? dimensionLine
			           : LineUtils.ReverseLine(dimensionLine);
		}

		private IEnumerable<XYZ> GetAllVertexes()
		{
			// Each member is lazily reduced to six points, the two ends of each of its three
			// dimension lines; two members give twelve points.
			foreach (var host in ElementHosts)
			{
				yield return host.LengthCurve.GetEndPoint(0);
				yield return host.LengthCurve.GetEndPoint(1);
				yield return host.WidthCurve.GetEndPoint(0);
				yield return host.WidthCurve.GetEndPoint(1);
				yield return host.HeightCurve.GetEndPoint(0);
				yield return host.HeightCurve.GetEndPoint(1);
			}
		}

		public override Outline GetOutline()
		{
			return ElementHosts.Select(x => x.Element).ToList().GetOutline();
		}

		public override List<ElementId> GetHostId()
		{
			return ElementHosts.Select(x => x.Element.Id).ToList();
		}

		private Dictionary<int, ElementHost> _elementHosts;
		private XYZ _facingDirection;
		private XYZ _handDirection;
	}
}
