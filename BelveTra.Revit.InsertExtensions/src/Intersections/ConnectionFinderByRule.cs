/*
 * Finds the elements around one host element that connect to it under a rule's connection
 * settings, and reports them as T, L or butt connections. Initialize builds a chain of checker
 * objects that wrap one another. GetConnectedElements and GetConnectionEnds both collect
 * neighbours within the search distance and skip those without a straight location line. When a
 * neighbour's line does not touch the main line, they extend one line to meet the other before
 * asking a checker. The results pass through the caller-supplied update and filter delegates
 * before being returned.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Revit.InsertExtensions.Common.Models;
using BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers;
using BelveTra.Revit.InsertExtensions.Intersections.IntersectionFinders;
using BelveTra.Revit.InsertExtensions.Model;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.CollectionExtensions;
using BelveTra.Utilities;
using BelveTra.ElementUtils.MaterialUtils;
using BelveTra.ElementUtils.PartUtilities;
using System.Linq;
using System.Collections.Generic;
using System;

namespace BelveTra.Revit.InsertExtensions.Intersections {
	public partial class ConnectionFinderByRule : IConnectionFinder {
		private readonly ElementHost _elementHost;
		private readonly SDRule _rule;
		private readonly ConnTypeSettings _connectionSettings;
		private readonly XAxisSettings _xAxisSettings;
		/// <summary>
		/// When set, HasConnectionOnDirectionsOther asks this finder instead of this instance's own
		/// checkers.
		/// </summary>
		private readonly IConnectionFinder _lFinder = null;
		/// <summary>
		/// Receives the main line, the other line, a point on the main line and the host, and
		/// returns a searching direction.
		/// </summary>
		private readonly Func<Line, Line, XYZ, ElementHost, XYZ> _directionProvider;
		/// <summary>
		/// Gets the end records, the connection sides collected per main-line end index (0 or 1),
		/// and the host's distinct searching directions.
		/// </summary>
		private readonly Action<IEnumerable<EndConnectionData>, Dictionary<int, List<VectorWithStart>>, HashSet<XYZ>> _updateConnectionDataByOtherConnections;
		private readonly IEqualityComparer<XYZ> _pointEqualityComparer = null;

		/// <summary>
		/// Assigned in Initialize. The Start/End variants are bound to end index 0 or 1 of the
		/// checker they wrap.
		/// </summary>
		private IButtConnectionChecker _endConnection;
		private IButtConnectionChecker _endConnectionStart;
		private IButtConnectionChecker _endConnectionEnd;
		private IButtConnectionChecker _tButtConnection;
		private IButtConnectionChecker _tButtStartConnection;
		private IButtConnectionChecker _tButtEndConnection;
		private IButtConnectionChecker _lButtConnection;
		private IButtConnectionChecker _lButtStartConnection;
		private IButtConnectionChecker _lButtEndConnection;
		private IConnectionChecker _tConnection;
		private IConnectionChecker _lConnection;
		private IConnectionChecker _lConnectionStart;
		private IConnectionChecker _lConnectionEnd;
		private IConnectionChecker _emptyConnection;
		/// <summary>
		/// When true, dimension lines come from GetDimensionLineByProject instead of
		/// GetDimensionLine.
		/// </summary>
		private bool _topByProject = false;

		/// <summary>
		/// Applied last to the end-connection results, so it can drop or reorder records.
		/// </summary>
		private readonly Func<List<EndConnectionData>, ConnTypeSettings, List<EndConnectionData>> _onEndPointConnectionsFoundFilterConnections;
		private readonly Func<List<ConnectionData>, ConnTypeSettings, List<ConnectionData>> _onConnectionsFoundFilterConnections;

		private EndConnectionFilter _endConnectionFilter = null;
		/// <summary>
		/// Side normals of connections must be parallel to this vector. Null means every side is
		/// allowed.
		/// </summary>
		private XYZ _validConnectionVectorAnySide;

		public ConnectionFinderByRule(
			ElementHost elementHost,
			SDRule rule,
			Func<Line, Line, XYZ, ElementHost, XYZ> directionProvider,
			Action<IEnumerable<EndConnectionData>, Dictionary<int, List<VectorWithStart>>, HashSet<XYZ>> updateConnectionDataByOtherConnections,
			Func<List<EndConnectionData>, ConnTypeSettings, List<EndConnectionData>> onEndPointConnectionsFoundFilterConnection,
			Func<List<ConnectionData>, ConnTypeSettings, List<ConnectionData>> onConnectionsFoundFilterConnection,
			IConnectionFinder lFinder = null
			) {
			_elementHost = elementHost;
			_rule = rule;
			// The settings and X-axis fields must be set before Initialize, because point-based
			// hosts read _xAxisSettings there.
			_connectionSettings = rule.ConnTypeSettings;
			_xAxisSettings = rule.XAxis;
			_directionProvider = directionProvider;
			_updateConnectionDataByOtherConnections = updateConnectionDataByOtherConnections;
			_pointEqualityComparer = new PointEqualityComparer();
			Initialize();
			_onEndPointConnectionsFoundFilterConnections = onEndPointConnectionsFoundFilterConnection;
			_onConnectionsFoundFilterConnections = onConnectionsFoundFilterConnection;
			_lFinder = lFinder;

			// Computed after _rule and _elementHost are assigned, since it reads both fields.
			_validConnectionVectorAnySide = GetValidConnectionDirectionAnySide(_rule, _elementHost);
			_endConnectionFilter = new EndConnectionFilter(this);

		}

		/// <summary>
		/// Applies only to columns and framing: end rules give the length direction, side rules the
		/// width direction, and other rules the height direction. Any other host gives null, which
		/// lifts the restriction.
		/// </summary>
		private XYZ GetValidConnectionDirectionAnySide(SDRule rule, ElementHost elementHost) {
			if(elementHost is StrColumnHost || elementHost is StructuralFramingHost) {
				if(_rule.IsEndRule()) {
					return _elementHost.LengthCurve.Direction;
				} else if(_rule.IsSideRule()) {
					return _elementHost.WidthCurve.Direction;
				} else {
					return _elementHost.HeightCurve.Direction;
				}
			}
			return null;
		}

		/// <summary>
		/// ConnTButt uses the same T checker as ConnT but labels results ConnTButt. That label
		/// later decides which end index is cleared to -1. Unlisted values throw.
		/// </summary>
		public IEnumerable<ConnectionData> GetConnectedElements(ConnectionDirection connection) {
			switch(connection) {
			case ConnectionDirection.ConnT:
				return GetConnectedElements(_tConnection, ConnectionDirection.ConnT);
			case ConnectionDirection.ConnTButt:
				return GetConnectedElements(_tConnection, ConnectionDirection.ConnTButt);
			case ConnectionDirection.ConnL:
				return GetConnectedElements(_lConnection, ConnectionDirection.ConnL);
			case ConnectionDirection.ConnLButtStart:
				return GetConnectedElements(_lConnectionStart, ConnectionDirection.ConnLButtStart);
			case ConnectionDirection.ConnLButtEnd:
				return GetConnectedElements(_lConnectionEnd, ConnectionDirection.ConnLButtEnd);
			}
			throw new InvalidOperationException("Invalid connection value " + connection);
		}

		private Line GetMainElementLocationLineForConnectionAnalysis() {
			return GetMainElementLocationLineForConnectionAnalysis(_elementHost);
		}

		/// <summary>
		/// Columns are analysed along their height curve; every other host along its location line.
		/// </summary>
		public static Line GetMainElementLocationLineForConnectionAnalysis(ElementHost mainElement) {
			if(mainElement is StrColumnHost) {
				return mainElement.HeightCurve;
			}
			return mainElement.GetLocationLine();
		}

		public bool HasConnectionOnDirections(params ConnectionDirection[] connectionDirections) {
			// Returns false for an empty array, and stops at the first direction that yields any
			// end connection.
			return connectionDirections.Any(connectionDirection => GetConnectionEnds(connectionDirection).Any());
		}

		public bool HasConnectionOnDirectionsOther(params ConnectionDirection[] connectionDirections) {
			// Any exception from either path is swallowed and gives false.
			try {
				if(_lFinder != null) {
					return connectionDirections.Any(connectionDirection => _lFinder.GetConnectedElements(connectionDirection).Any());
				}
				return HasTOrLConnections(connectionDirections);
			} catch {

			}
			return false;
		}

		public bool HasTOrLConnections(ConnectionDirection[] connectionDirections) {
			return connectionDirections.Any(connectionDirection => GetConnectedElements(connectionDirection).Any());
		}

		/// <summary>
		/// Builds one ConnectionData per neighbour that the checker accepts and whose side normal
		/// is allowed. The caller's filter is then applied.
		/// </summary>
		public IEnumerable<ConnectionData> GetConnectedElements(IConnectionChecker connectionChecker, ConnectionDirection connectionType) {
			var mainLine = this.GetMainElementLocationLineForConnectionAnalysis();
			var results = new List<ConnectionData>();
			var arounds = GetAroundElements(_connectionSettings);
			foreach(var around in arounds) {
				var line = GetElementLocationLine(around);
				if(line == null) {
					continue;
				}
				// Counts as joined only when exactly one of the neighbour's endpoints lies on the
				// main line.
				var isLinesJoined = IsLinesJoined(mainLine, line);
				if(!isLinesJoined) {
					var distance = GetDistance(mainLine, line);
					// Skips a zero distance (compared with tolerance) and any distance beyond
					// MaximalSearchingDistance. With a maximum of 1.0, a distance of 0.4 is kept
					// and 1.5 is skipped.
					if(DoubleUtilities.IsDoublesEqual(distance, 0d) || distance > _connectionSettings.MaximalSearchingDistance) {
						continue;
					}
					// Null here means the neighbour already meets the main line's infinite
					// extension or runs parallel to it, so the neighbour is skipped.
					line = LengthenLineForConnection(line, mainLine);
					if(line == null) {
						continue;
					}
				}
				var connResult = connectionChecker.HasConnectionUnjoined(mainLine, line, around);
				if(!connResult) {
					continue;
				}
				// The main line is extended toward the neighbour only to find the side. It falls
				// back to the unextended line when no extension is possible.
				var mainLineLengthened = LengthenLineForConnection(mainLine, line) ?? mainLine;
				var direction = GetSideOfConnection(mainLineLengthened, line, _elementHost);
				Func<BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location, Line> dimLineGetter = null;
				if(_topByProject) {
					dimLineGetter = _elementHost.GetDimensionLineByProject;
				} else {
					dimLineGetter = _elementHost.GetDimensionLine;
				}
				// The main-line endpoint nearest the connection point is the reference point given
				// to the direction provider.
				var intersectionByOtherDirection = mainLine.GetEndPoint(mainLine.GetCurveEndIndexCloserToPoint(direction.Start));
				var intersectionDirection = direction.Direction;
				try {
					// A null result or an exception keeps the side-plane normal as the direction.
					var newIntersectionDirection = _directionProvider(mainLine, line, intersectionByOtherDirection, _elementHost);
					if(newIntersectionDirection != null) {
						intersectionDirection = newIntersectionDirection;
					}
				} catch {

				}
				if(IsConnectionDirectionAllowed(direction))	{
					var con = new ConnectionData {
						Point = direction.Start,
						ConnectToElementId = around.Id.IntegerValue,
						ConnectionDirection = _elementHost.GetLocationSearch(intersectionDirection),
						ConnectedEndIndex = mainLine.GetCurveEndIndexCloserToPoint(direction.Start),
						ConnectedEndIndexForWritingStartEnd = mainLine.GetCurveEndIndexCloserToPoint(direction.Start),
						OtherConnectedElementEndIndex = line.GetCurveEndIndexCloserToPoint(direction.Start),
						ConnectionType = connectionType
					};
					// Each record keeps only one of the two end indices. Butt connections clear
					// the other element's index, and the rest clear the start/end writing index.
					if(connectionType.IsButtConnection()) {
						con.OtherConnectedElementEndIndex = -1;
					} else {
						con.ConnectedEndIndexForWritingStartEnd = -1;
					}
					// Vector from the neighbour's end nearest the connection toward its far end;
					// (endIndex + 1) % 2 maps 0 to 1 and 1 to 0.
					int endIndex = line.GetCurveEndIndexCloserToPoint(direction.Start);
					con.ConnectedElementDirectionFromConnection = VectorUtils.GetVector(
							line.GetEndPoint(endIndex),
							line.GetEndPoint((endIndex + 1) % 2)
						);
					con.DirectionFromIntersectionToConnectedElementByMainElementVectors = direction.Direction;
					results.Add(con);
				}
			}
			results = _onConnectionsFoundFilterConnections(results, _connectionSettings);
			return results;
		}

		private bool IsConnectionDirectionAllowed(VectorWithStart connectionDirection) {
			if (_validConnectionVectorAnySide != null) {
				return connectionDirection.Direction.AreParallel(_validConnectionVectorAnySide);
			}
			return true;
		}

		/// <summary>
		/// Unlike GetConnectedElements, this path does not skip a zero distance, and it skips
		/// parallel neighbours unless allowParallel is set. Exceptions from the direction provider
		/// are not caught here.
		/// </summary>
		public IEnumerable<EndConnectionData> GetConnectionEnds(IButtConnectionChecker buttConnectionChecker, IConnectionChecker otherConnectionChecker, bool allowParallel = false) {
			var mainLine = this.GetMainElementLocationLineForConnectionAnalysis();
			var endIndices = new int[] { 0, 1 };
			var arounds = GetAroundElements(_connectionSettings);
			var connections = new Dictionary<int, List<VectorWithStart>>();
			var connectionsData = new List<EndConnectionData>();
			foreach(var around in arounds) {
				var line = GetElementLocationLine(around);
				if(line == null) {
					continue;
				}
				var mainLineEx = mainLine;
				var isLinesJoined = IsLinesJoined(line, mainLine);
				if(!isLinesJoined) {
					var distance = GetDistance(mainLine, line);
					if(distance > _connectionSettings.MaximalSearchingDistance) {
						continue;
					}
					// If no intersection point exists, the main line is lengthened by the measured
					// distance at both ends.
					mainLineEx = LengthenLineForConnection(mainLine, line) ?? LineUtils.LengthenLine(mainLine, distance, distance);
				}
				if(!allowParallel && mainLineEx.IsLinesParallel(line)) {
					continue;
				}
				// The butt checker is tested at each end of the extended main line, so one
				// neighbour can produce up to two end records.
				foreach(var endIndex in endIndices) {
					var thisEndConResult = buttConnectionChecker.HasConnectionForUnjoined(mainLineEx, line, mainLineEx.GetEndPoint(endIndex), _elementHost);
					if(thisEndConResult) {
						connectionsData.Add(GetEndConnectionData(
							endIndex,
							around.Id.IntegerValue,
							_directionProvider(mainLineEx, line, mainLineEx.GetEndPoint(endIndex), _elementHost),
							mainLineEx
						));
					}
					// Joined neighbours are used unchanged. Others are extended toward the
					// extended main line, and null skips the other-checker test.
					var line2ex = isLinesJoined ? line : LengthenLineForConnection(line, mainLineEx);
					if(line2ex != null) {
						var otherEndConResult = isLinesJoined ? otherConnectionChecker.HasConnection(mainLine, line) : otherConnectionChecker.HasConnectionUnjoined(mainLine, line2ex, around);
						if(otherEndConResult) {
							// The neighbour's endpoint lying on the extended main line is taken as
							// the connected end, otherwise its end 1.
							XYZ connectedEnd = LineUtils.IsPointInLine(mainLineEx, line2ex.GetEndPoint(0)) ? line2ex.GetEndPoint(0) : line2ex.GetEndPoint(1);
							int endIndexConnected = CurveUtils.CloserEndToPoint(mainLine, connectedEnd);
							// The other-checker result is the same on both loop passes. Storing it
							// only when the closer main-line end matches endIndex records each
							// neighbour's side once.
							if(endIndexConnected == endIndex) {
								if(!connections.ContainsKey(endIndexConnected)) {
									connections.Add(endIndexConnected, new List<VectorWithStart>());
								}
								connections[endIndexConnected].Add(GetSideOfConnection(mainLineEx, line2ex, _elementHost));
							}
						}
					}
				}
			}
			// The point comparer collapses equal searching directions into one set entry.
			var checkXYZ = _elementHost.GetSearchingDirections(_xAxisSettings.Location).ToHashSetExt(_pointEqualityComparer);
			_updateConnectionDataByOtherConnections(connectionsData, connections, checkXYZ);
			connectionsData = _onEndPointConnectionsFoundFilterConnections(connectionsData, _connectionSettings);
			return connectionsData;
		}

		/// <summary>
		/// Returns null when the bound line already meets the other line's infinite extension, or
		/// when the two infinite lines do not meet. For example, a main line from (0,0,0) to
		/// (5,0,0) and another line from (8,1,0) to (8,4,0) meet at (8,0,0), so the main line is
		/// lengthened to reach (8,0,0).
		/// </summary>
		private Line LengthenLineForConnection(Line lineToLengthen, Line otherLine) {
			var otherLineUnbound = Line.CreateUnbound(otherLine.Origin, otherLine.Direction);
			var lineToLengthenUnbound = Line.CreateUnbound(lineToLengthen.Origin, lineToLengthen.Direction);
			var lineIntersection = lineToLengthen.GetLinesIntersectionPoint(otherLineUnbound);
			if(lineIntersection != null) {
				return null;
			}
			var lengthenTo = lineToLengthenUnbound.GetLinesIntersectionPoint(otherLineUnbound);
			if(lengthenTo == null) {
				return null;
			}
			return LineUtils.LengthenLineToPoint(lineToLengthen, lengthenTo);
		}

		private bool IsLinesJoined(Line mainLine, Line connectedLine) {
			var endPoint0 = connectedLine.GetEndPoint(0);
			var endPoint1 = connectedLine.GetEndPoint(1);
			var p0 = mainLine.IsPointInLine(endPoint0);
			var p1 = mainLine.IsPointInLine(endPoint1);
			// Both endpoints on the main line means an overlapping segment, not a joint, so it
			// returns false.
			if(p0 && p1) {
				return false;
			}
			if(p0 || p1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Arcs and other non-line location curves give null. Elements without a location curve go
		/// through their host wrapper, and a missing wrapper also gives null.
		/// </summary>
		public static Line GetElementLocationLine(Element element) {
			if(element.Location is LocationCurve) {
				return (element.Location as LocationCurve).Curve as Line;
			}
			var elementHost = ElementHost.GetObjectHost(element, false);
			return elementHost?.GetLocationLine();
		}

		/// <summary>
		/// Projects both neighbour endpoints onto the main line and returns the smaller distance
		/// from those projections back to the neighbour line.
		/// </summary>
		private double GetDistance(Line mainLine, Line line) {
			var p0 = mainLine.GetPointProjected(line.GetEndPoint(0));
			var p1 = mainLine.GetPointProjected(line.GetEndPoint(1));
			return Math.Min(line.Distance(p0), line.Distance(p1));
		}

		private VectorWithStart GetSideOfConnection(Line mainLine, Line otherLine, ElementHost elementHost) {
			// i is the index of the other line's end lying on the main line (1 when end 0 is not
			// on it), and n is its opposite end.
			var i = mainLine.IsPointInLine(otherLine.GetEndPoint(0)) ? 0 : 1;
			var n = -i + 1;
			var point0 = elementHost.LengthCurve.GetPointProjected(otherLine.GetEndPoint(i));
			// The start point is moved 1% of the way toward the host centre before the side plane
			// is chosen from this line.
			var otherLineNormal = Line.CreateBound(point0 + (elementHost.Center - point0) * .01, otherLine.GetEndPoint(n));
			var plane = elementHost.GetSidePlane(otherLineNormal);
			return new VectorWithStart(plane.Normal, point0);
		}

		private IEnumerable<Element> GetAroundElements(ConnTypeSettings settings) {
			var result = IntersectionsFinder.GetAroundElements(_elementHost.GetAroundElements(settings.Category, settings.MaximalSearchingDistance), _elementHost.Element.Document, settings);
			// For parts, the host is cast to Part. Only unsplit, non-excluded parts with the same
			// material as the host part are kept.
			if(settings.Category == BuiltInCategory.OST_Parts) {
				var principalMaterial = (_elementHost.Element as Part).GetPartMaterial();
				result = result.Where(x => !(x as Part).IsPartSplitted() && !(x as Part).IsPartExcluded() && principalMaterial.IsMaterialsEqual((x as Part).GetPartMaterial()));
			}
			// Framing hosts ignore neighbours with zero volume.
			if(_elementHost is StructuralFramingHost) {
				return result.Where(VolumeUtils.IsNonZeroVolume);
			}
			return result;
		}

		/// <summary>
		/// End 0 is reported as Left and end 1 as Right. The direction is the curve vector from
		/// that endpoint, negated.
		/// </summary>
		private EndConnectionData GetEndConnectionData(int connectedEnd, int connectToElement, XYZ searchDirection, Line mainElementLocationLineForConnectionAnalysis) {
			var endData = new EndConnectionData {
				ConnectToElementId = connectToElement,
				SearchingDirection = searchDirection,
				ConnectedEndIndex = connectedEnd,
				ConnectionEnd = connectedEnd == 0 ? LayoutDirection.Left : LayoutDirection.Right,
				DirectionFromIntersectionToConnectedElement = mainElementLocationLineForConnectionAnalysis.GetVectorOfCurveFromEndPoint(connectedEnd).Negate()
			};
			return endData;
		}

		/// <summary>
		/// The construction order follows the dependencies: each checker takes the ones built
		/// before it.
		/// </summary>
		private void Initialize() {
			_endConnection = new EndConnectionChecker();
			_endConnectionStart = new EndConnectionStartEndChecker(_endConnection, 0);
			_endConnectionEnd = new EndConnectionStartEndChecker(_endConnection, 1);
			_lButtConnection = new LButtConnectionChecker(_endConnection, _elementHost);
			_lButtStartConnection = new LButtStartEndChecker(_lButtConnection, 0);
			_lButtEndConnection = new LButtStartEndChecker(_lButtConnection, 1);
			_lConnection = new LConnectionChecker(_lButtConnection, _endConnection, _elementHost);
			_lConnectionStart = new EndConnectionLConnectionChecker(_lConnection, 0);
			_lConnectionEnd = new EndConnectionLConnectionChecker(_lConnection, 1);
			_tConnection = new TConnectionChecker(_lConnection);
			_tButtConnection = new TButtConnectionChecker(_tConnection, _lButtConnection, _endConnection);
			_tButtStartConnection = new TButtStartEndChecker(_tButtConnection, 0);
			_tButtEndConnection = new TButtStartEndChecker(_tButtConnection, 1);
			_emptyConnection = new EmptyConnectionChecker();
			// For point-based hosts other than structural columns, _lConnection is replaced after
			// the L start/end and T checkers were built on the original. The replacement therefore
			// affects only ConnL lookups. The T-butt checkers are wrapped with the dimension-line
			// axis direction.
			if(_elementHost is PointBasedHost && !(_elementHost is StrColumnHost)) {
				var axisDirection = _elementHost.GetDimensionLine(_xAxisSettings.Location).Direction;
				_lConnection = new EndLConnectionChecker(_endConnection, _elementHost);
				_tButtConnection = new ColumnTButtConnectionChecker(axisDirection, _tButtConnection);
				_tButtStartConnection = new ColumnTButtConnectionChecker(axisDirection, _tButtStartConnection);
				_tButtEndConnection = new ColumnTButtConnectionChecker(axisDirection, _tButtEndConnection);
			}
		}
	}

}
