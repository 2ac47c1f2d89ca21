/*
 * Finds walls that meet a given Revit wall and classifies each meeting as an end-to-end (TT), T or
 * unconnected L join. It first reads Revit's own join data from each wall's
 * LocationCurve.get_ElementsAtJoin. Where that gives nothing, it falls back on geometry: it
 * collects walls whose bounding boxes touch an enlarged outline around the wall, then intersects
 * this wall's location line with the plane along each neighbour to find joins that lie within an
 * offset tolerance. Results go into WallAndInteger records, which CombineCrossTTypeJoins can then
 * flag when their core-layer curves intersect. Several methods swallow exceptions and return null,
 * an empty list or whatever was gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
	/// <summary>
	/// Static helpers and wall extension methods for detecting wall connections; they hold no state
	/// between calls.
	/// </summary>
	public static class WallConnectionUtilities
	{
		/// <summary>
		/// Returns the direction of the wall met at end wallEndNr, pointing from that wall's joined
		/// end toward its far end, or null. Revit joins are tried first and then the geometric
		/// fallback. When several walls qualify, a later one overwrites the vector. connectingWall
		/// is left as the last element examined in the join loop, or the wall matched in the
		/// fallback.
		/// </summary>
		public static XYZ GetVectorOfConnectingWall(Wall wall, int wallEndNr, double verticalStudB, out Wall connectingWall)
		{
			XYZ vector = null;
			connectingWall = null;
			try
			{
				// Lists the elements Revit has joined at the given end (0 = start, 1 = end) of
				// this wall's location curve.
				ElementArray elementsAtJoin = wall.GetLocationCurve().get_ElementsAtJoin(wallEndNr);
				foreach (Element element in elementsAtJoin)
				{
					if (element.Id != wall.Id)
					{
						connectingWall = element as Wall;
						if (connectingWall != null)
						{
							int userWallEndNr = 0;
							WallConnectionType wtc;
							Wall wall0; Wall wall1;
							bool isConnectionValidAgainstRules = WallCoreConnectionUtilities.IsConnectionValidAgainstRules(wall, connectingWall, verticalStudB);
							if (isConnectionValidAgainstRules)
							{
								// wallEndNr is overwritten here with the end of wall that lists
								// connectingWall. The fallback below reads it again at the
								// distance check.
								ConnectingByEndsCallOnlyPrechecked(wall, connectingWall,
									out wallEndNr,
									out userWallEndNr,
									out wtc,
									out wall0,
									out wall1);
								// userWallEndNr stays -1 when connectingWall's own ends do not
								// list wall, meaning wall runs into it away from its ends, so no
								// end-to-end direction can be formed.
								if (userWallEndNr < 0)
								{
									continue;
								}
								// Flips 0↔1 to get the far end: a joined end of 0 gives 1, and 1
								// gives (1+1)%2 = 0.
								int connectedWallEndNr = (userWallEndNr + 1) % 2;
								Curve lc = connectingWall.GetLocationCurveCurve();
								//create vector
								vector = lc.GetEndPoint(userWallEndNr).GetVector(lc.GetEndPoint(connectedWallEndNr));
							}
						}
					}
				}
				// Fallback for walls that Revit did not join but that sit within allowedOffset of
				// this wall.
				if (vector == null)
				{
					try
					{
						Curve lc = wall.GetLocationCurveCurve();
						double allowedOffset = GetAllowedOffset(wall);
						IList<Element> nearWallsByBbox = GetNearWallsByBbox(wall.Document, wall, allowedOffset);
						foreach (Element e in nearWallsByBbox)
						{
							Wall otherWall = e as Wall;
							if (otherWall != null && otherWall.Id != wall.Id)
							{
								WallConnectionType wtc;
								int userWallEndNr = 0;
								int connectedWallEndNr = 0; Wall wall0; Wall wall1;
								bool isConnectionValidAgainstRules = WallCoreConnectionUtilities.IsConnectionValidAgainstRules(wall, otherWall, verticalStudB);
								if (isConnectionValidAgainstRules)
								{
									// Here the out order is reversed compared with the first loop:
									// userWallEndNr receives this wall's end and
									// connectedWallEndNr receives otherWall's end.
									bool isConnected = ConnectingByEndsCallOnlyPrechecked(wall, otherWall,
										out userWallEndNr,
										out connectedWallEndNr,
										out wtc,
										out wall0,
										out wall1);
									// Walls already joined by Revit are handled by the first loop,
									// so only unjoined pairs are tested geometrically.
									if (!isConnected)
									{
                                        //project other wall to the plane, which is normal of other wall and contains point - end of this wall)
                                        Curve otherLc = otherWall.GetLocationCurveCurve();
										// The plane runs along the other wall's location line,
										// with the wall normal as its normal. Intersecting it with
										// this wall's line gives the point where the two lines
										// cross.
										Plane plane = PlaneUtils.NewPlane(otherWall.GetWallNormal(false), otherLc.GetEndPoint(0));
										XYZ intersection = IntersectionUtils.LinePlaneIntersection(plane, lc.GetEndPoint(0), lc.GetEndPoint(1));
										if (intersection != null)
										{
											//if it lies at the plane, then this is probable L join and it remains to check its bOffset - whether it is inside allowedOffset
											bool isOnCurve = lc.IsPointOnCurve(intersection);
											if (isOnCurve)
											{
												double distToEnd = 0;
												// Picks the other wall's end nearer the crossing
												// point; on a tie, end 1 is chosen.
												if (otherLc.GetEndPoint(0).DistanceTo(intersection) < otherLc.GetEndPoint(1).DistanceTo(intersection))
												{
													distToEnd = otherLc.GetEndPoint(0).DistanceTo(intersection);
													connectedWallEndNr = 0;
												}
												else
												{
													distToEnd = otherLc.GetEndPoint(1).DistanceTo(intersection);
													connectedWallEndNr = 1;
												}
												// The other wall's end must reach the crossing
												// within allowedOffset. For example, a 0.5-wide wall
												// gives 0.25 + 0.083333 = 0.333333, so an end 0.2
												// away passes.
												if (distToEnd.IsLessOrEqual(allowedOffset))
												{
													// фикс бага когда L соединение создавалось вне зависимости от того, что знач bOffset было маленькое, однако 
													// было превышено значение расстояния по умолчанию allowedOffset
													double currWallEndToIntersect = lc.GetEndPoint(wallEndNr).DistanceTo(intersection);
													if (currWallEndToIntersect.IsMoreAndNotEqual(allowedOffset))
													{
														continue; //please don't return - you have to check found by bb neighbours - 'other'
													}
													connectingWall = otherWall;
													// Same direction convention as the join-based path:
													// from the other wall's near end toward its far end.
													XYZ vec = otherLc.GetEndPoint(connectedWallEndNr).GetVector(otherLc.GetEndPoint((connectedWallEndNr + 1) % 2));
													vector = vec;
												}
											}
										}
									}
								}
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			// null when no wall qualified or when an exception was swallowed above.
			return vector;
		}
		
		/// <summary>
		/// Tolerance of half the wall width plus a fixed buffer; a width of 0.5 gives 0.333333.
		/// </summary>
		public static double GetAllowedOffset(Wall wall)
		{
			double buffer = 0.083333;
			return wall.Width / 2 + buffer;
		}
		
		/// <summary>
		/// In wood-tool mode the tolerance is the smaller half-width of the two walls, so widths
		/// 0.5 and 0.3 give 0.15. Otherwise it is GetAllowedOffset of the main wall.
		/// </summary>
		public static double GetAllowedOffsetForNotConnectedLJoin(Wall mainWall, Wall otherWall)
		{
			if (GLOBAL_STATE.IsWoodTool())
			{
				return DoubleUtilities.GetMin(mainWall.Width / 2, otherWall.Width / 2);
			}
			return GetAllowedOffset(mainWall);
		}
		
		/// <summary>
		/// Gathers joins for the host's parent wall. When the direct host is a merged part, it also
		/// appends the joins of every other merged parent host, with no de-duplication.
		/// </summary>
		public static List<WallAndInteger> GetTTypeConnectionsFromWall(FramingHost frameHost, double thickness)
		{
			List<WallAndInteger> list = GetTTypeConnectionsFromWall(frameHost.Document, frameHost.ParentHost as Wall, thickness);
			Part part = frameHost.DirectFrameHost as Part;
			if (part != null)
			{
				if (frameHost.ParentHost is Wall)
				{
					if (PartUtils.IsMergedPart(part))
					{
						List<Element> mergedParentHostsWithoutMain = frameHost.GetMergedParentHostsWithoutMain();
						foreach (Element element in mergedParentHostsWithoutMain)
						{
							list.AddRange(GetTTypeConnectionsFromWall(frameHost.Document, element as Wall, thickness));
						}
					}
				}
			}
			return list;
		}

		
		/// <summary>
		/// Returns 0 when the wall has no base offset parameter.
		/// </summary>
		public static double GetWallBaseOffset(this Wall wall)
		{
			return wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0;
		}

		/// <summary>
		/// Returns 0 when the wall has no user height parameter.
		/// </summary>
		public static double GetWallHeight(this Wall wall)
		{
			return wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0;
		}

		/// <summary>
		/// Collects walls that abut this wall along its length. These are Revit T joins where
		/// otherWall's end is joined onto this wall, plus unjoined walls whose end lies within
		/// allowedOffset of this wall's line away from its ends (recorded as L). otherWall is
		/// stored first and this wall second in each record.
		/// </summary>
		public static List<WallAndInteger> GetTTypeConnectionsFromWall(this Document doc, Wall wall, double verticalStudB = 0)
		{
			List<WallAndInteger> list = new List<WallAndInteger>();
			try
			{
                Curve lc = wall.GetLocationCurveCurve();
				double allowedOffset = GetAllowedOffset(wall);
                IList<Element> nearWallsByBbox = GetNearWallsByBbox(doc, wall, allowedOffset);
                foreach (Element e in nearWallsByBbox)
				{
					Wall otherWall = e as Wall;
					if (otherWall != null)
					{
						WallConnectionType wtc;
						int wallEndNr = 0;
						int connectedWallEndNr = 0;
						Wall wall0; Wall wall1;
						bool isConnectionValidAgainstRules = WallCoreConnectionUtilities.IsConnectionValidAgainstRules(wall, otherWall, verticalStudB);
						if (isConnectionValidAgainstRules)
						{
							// Neighbours whose type does not allow join editing on a disconnected
							// end are skipped entirely.
							bool isJoinTypeEditAllowedOnDisconnectedEndJoin = DisconnectedEndsJoinRules.IsDisconnectedTJoinAllowed(otherWall);
							if (!isJoinTypeEditAllowedOnDisconnectedEndJoin)
							{
								continue;
							}
                            // The T-validity check is applied here, so a T that fails
                            // IsTJoinValidEndToEndConnection returns false and falls through to
                            // the geometric test below.
                            bool isConnected = ConnectingByEndsCallOnlyPrechecked(wall, otherWall,
								out wallEndNr,
								out connectedWallEndNr,
								out wtc,
								out wall0,
								out wall1,
								true);
							// Revit-joined pairs never reach the geometric test. TT pairs and T
							// joins where this wall is the connector are dropped.
							if (isConnected)
							{
								if (wtc == WallConnectionType.T)
								{
									// wall1 is the wall being joined onto. When it is this wall,
									// otherWall's end touches this wall, wallEndNr is -1 and
									// connectedWallEndNr is otherWall's joined end.
									if (wall1.Id == wall.Id)
									{
										list.Add(new WallAndInteger(otherWall, wall, WallConnectionType.T,
											WallJoinType.F, WallJoinType.F, WallJoinType.F,
											connectedWallEndNr, wallEndNr));
									}
								}
                                continue;
							}

                            //project other wall to the plane, which is normal of other wall and contains point - end of this wall)
                            Curve otherLc = otherWall.GetLocationCurveCurve();
							Plane plane = PlaneUtils.NewPlane(otherWall.GetWallNormal(false), otherLc.GetEndPoint(0));
							XYZ intersection = IntersectionUtils.LinePlaneIntersection(plane, lc.GetEndPoint(0), lc.GetEndPoint(1));
							if (intersection != null)
							{
								//if it lies at the plane, then this is probable L join and it remains to check its bOffset - whether it is inside allowedOffset
								bool isOnCurve = lc.IsPointOnCurve(intersection);
								if (isOnCurve)
								{
									// Pairs whose heights fail the core-connection height rule are
									// not recorded.
									bool isWallHeightsValid = WallCoreConnectionUtilities.IsConnectedWallsHeightsValid(wall, otherWall);
									if (isWallHeightsValid)
									{
										// Find to which end of other wall the distance is less - calculated by intersection point
										double distToEnd = 0;
										if (otherLc.GetEndPoint(0).DistanceTo(intersection) < otherLc.GetEndPoint(1).DistanceTo(intersection))
										{
											distToEnd = otherLc.GetEndPoint(0).DistanceTo(intersection);
											connectedWallEndNr = 0;
										}
										else
										{
											distToEnd = otherLc.GetEndPoint(1).DistanceTo(intersection);
											connectedWallEndNr = 1;
										}
										// wallEndNr here keeps whatever the earlier call left: -1
										// when neither wall lists the other, or a found end when a
										// T was rejected.
										if (distToEnd.IsLessOrEqual(allowedOffset))
										{
											//also have to find how far at least one endpoint of current wall from found end
											//opportunity to create k-junction must be exclude
											double minDistToFoundEnd = Math.Min(lc.GetEndPoint(0).DistanceTo(intersection), lc.GetEndPoint(1).DistanceTo(intersection));
											// Example: this wall runs (0,0)→(10,0). A crossing at
											// (4,0) gives a minimum of 4, which exceeds about
											// 0.33, so it is added. A crossing at (0.2,0) gives
											// 0.2, so it is skipped.
											if (minDistToFoundEnd.IsMoreAndNotEqual(GetAllowedOffsetForNotConnectedLJoin(wall, otherWall)))
											{
												list.Add(new WallAndInteger(otherWall, wall, WallConnectionType.L,
													WallJoinType.F, WallJoinType.F, WallJoinType.F,
													connectedWallEndNr, wallEndNr));
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return list;
		}
		
		/// <summary>
		/// Returns wall-category instances whose bounding boxes intersect this wall's box. The box
		/// is widened by allowedOffset on both sides at the start point and by 0.001 past each end
		/// along the curve. The wall itself also passes the filter, so callers must compare Ids
		/// when they need to exclude it.
		/// </summary>
		public static IList<Element> GetNearWallsByBbox(Document doc, Wall wall, double allowedOffset)
		{
			try
			{
				BoundingBoxXYZ bb = wall.get_BoundingBox(null);
                Outline bbFiltered = bb.GetOutline();
				Curve lc = wall.GetLocationCurveCurve();
				bbFiltered.AddPoint(lc.GetEndPoint(0) + wall.GetWallNormal(false) * allowedOffset);
				bbFiltered.AddPoint(lc.GetEndPoint(0) + wall.GetWallNormal(false).Negate() * allowedOffset);
				bbFiltered.AddPoint(lc.GetEndPoint(0) + lc.GetVectorOfCurve().Negate() * 0.001);
				bbFiltered.AddPoint(lc.GetEndPoint(1) + lc.GetVectorOfCurve() * 0.001);
				BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(bbFiltered);
				FilteredElementCollector fec = new FilteredElementCollector(doc);
				List<Element> nearWallsByBbox = fec.OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType().WherePasses(filter).ToList();

				try
                {
					// Keeps only walls whose type FrameHostTypesMegaConfig allows. If this
					// filtering throws, the unfiltered list is returned.
					Func<Element, bool> allowed = (e) =>
					{
						Wall w = e as Wall; 
						if (w != null)
                        {
							return FrameHostTypesMegaConfig.IsWallTypeAllowed(w.WallType);
						}
						return false;
					};
					nearWallsByBbox.RemoveAll(x => !allowed(x));
				}
				catch { }

				return nearWallsByBbox;
			}
			catch
			{
			}
			// Reached only when collecting throws; the result is an empty list, never null.
			return new List<Element>();
		}
		
		/// <summary>
		/// Wraps each join with the core-layer curve of its _wall0 and pairs each index with the
		/// first later one whose member intersects it, marking it IsCrossJoin. The partner is left
		/// out of the result unless it pairs with a later join itself. Example: with A, B and C
		/// where only A crosses B, the result is [A (crossed with B), C].
		/// </summary>
		public static List<WallAndInteger> CombineCrossTTypeJoins(List<WallAndInteger> tTypeJoins)
		{
            List<WallAndInteger> result = new List<WallAndInteger>();
			
            double endOffset = 0;

            try
            {
                if (tTypeJoins != null)
                {
                    List<TJoinCrossMember> tJoinCrossMembers = new List<TJoinCrossMember>();

                    foreach (WallAndInteger item in tTypeJoins)
                    {
                        // endOffset is an out value refreshed for every item and passed into that
                        // item's cross member.
                        Curve lc = HostObjectProfileUtilities.GetCoreLayerCurve(item._wall0, out endOffset);
                        TJoinCrossMember tJoinCrossMember = new TJoinCrossMember(endOffset, lc, item);
                        tJoinCrossMembers.Add(tJoinCrossMember);
                    }

                    List<List<TJoinCrossMember>> result1 = new List<List<TJoinCrossMember>>(); //groups with joins of possible layers
                    List<int> encrossedJoins = new List<int>();

                    for (int i = 0; i < tJoinCrossMembers.Count; i++)
                    {
                        bool isIntersecting = false;
                        for (int j = i + 1; j < tJoinCrossMembers.Count; j++)
                        {
                            if (tJoinCrossMembers[i].IsIntersecting(tJoinCrossMembers[j]))
                            {
                                result1.Add(new List<TJoinCrossMember> { tJoinCrossMembers[i], tJoinCrossMembers[j] });
                                tJoinCrossMembers[i].Info.IsCrossJoin = true;
                                tJoinCrossMembers[i].Info.CrossJoins = new List<TJoinCrossMember> { tJoinCrossMembers[i], tJoinCrossMembers[j] };
                                
                                encrossedJoins.Add(i);
                                encrossedJoins.Add(j);
                                result.Add(tJoinCrossMembers[i].Info);
                                isIntersecting = true;
                                break;
                            }
                        }
                        // Joins that paired with nothing, and were not taken as an earlier
                        // partner, pass through unchanged.
                        if (!encrossedJoins.Contains(i))
                        {
                            result.Add(tJoinCrossMembers[i].Info);
                        }
                    }
                }
            }
            catch
            {
            }

			return result;
		}

		/// <summary>
		/// Reads both walls' Revit joins. When each lists the other, the result is TT with no
		/// connector. When only one lists the other, the result is T: connector is the wall whose
		/// end is joined, and connectsTo is the wall it runs into. Returns false when neither lists
		/// the other. Both Location values must be LocationCurve, or the casts throw.
		/// </summary>
		public static bool ConnectingByEndsCallOnlyPrechecked(
			Wall wall0, Wall wall1,
			out int wall0End, out int wall1End, out WallConnectionType wtc,
			out Wall connector, out Wall connectsTo,
			bool applyTJoinValidCheck = false)
		{
			connector = null;
			connectsTo = null;
			wtc = WallConnectionType.TT;
			wall0End = -1;
			wall1End = -1;

			LocationCurve lc0 = ((LocationCurve)wall0.Location);
			LocationCurve lc1 = ((LocationCurve)wall1.Location);

			bool isFind0 = false;
			bool isFind1 = false;

			// break leaves only the inner loop, so if wall1 is joined at both ends of wall0,
			// wall0End ends up 1.
			for (int i = 0; i < 2; i++)
			{
				ElementArray elementArray = lc0.get_ElementsAtJoin(i);
				foreach (Element e in elementArray)
				{
					if (e.Id == wall1.Id)
					{
						wall0End = i;
						isFind0 = true;
						break;
					}
				}
			}

			for (int j = 0; j < 2; j++)
			{
				ElementArray elementArray = lc1.get_ElementsAtJoin(j);
				foreach (Element e in elementArray)
				{
					if (e.Id == wall0.Id)
					{
						wall1End = j;
						isFind1 = true;
						break;
					}
				}
			}

			if (isFind0 & isFind1)
			{
				wtc = WallConnectionType.TT;
				return true;
			}
			else if (isFind0 | isFind1)
			{
				wtc = WallConnectionType.T;
				if (isFind0)
				{
					connector = wall0;
					connectsTo = wall1;
				}
				else
				{
					connector = wall1;
					connectsTo = wall0;
				}
				// On rejection, connector and connectsTo are cleared, but wtc stays T and the
				// found end numbers are kept.
				if (applyTJoinValidCheck)
                {
                    if (!IsTJoinValidEndToEndConnection(connectsTo, connector))
                    {
                        connector = null;
						connectsTo = null;
						return false;
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Projects both curves onto the XY plane and requires that one end of connector lie on
		/// connectsTo at least connector.Width from either end of connectsTo. Example: connectsTo
		/// runs (0,0)→(10,0) and connector is 0.5 wide. An end at (0.3,0) fails and an end at (3,0)
		/// passes. If neither end lies on the curve, the result is false.
		/// </summary>
		private static bool IsTJoinValidEndToEndConnection(Wall connectsTo, Wall connector)
        {
			Plane p = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
			var lc1Proj = connectsTo.GetLocationCurveCurve().CurveProjectionOnPlane(p);
			var lc2Proj = connector.GetLocationCurveCurve().CurveProjectionOnPlane(p);

			bool b1 = lc1Proj.IsPointOnCurve(lc2Proj.GetEndPoint(0));
			bool b2 = lc1Proj.IsPointOnCurve(lc2Proj.GetEndPoint(1));
			bool isOnEnd = b1 | b2;

			if (isOnEnd)
            {
				double other;
				// When both connector ends lie on the curve, only end 0 is measured.
				if (b1)
                {
					other = DoubleUtilities.GetMin(
						lc2Proj.GetEndPoint(0).DistanceTo(lc1Proj.GetEndPoint(0)),
						lc2Proj.GetEndPoint(0).DistanceTo(lc1Proj.GetEndPoint(1)));
				}
				else
                {
					other = DoubleUtilities.GetMin(
						lc2Proj.GetEndPoint(1).DistanceTo(lc1Proj.GetEndPoint(0)),
						lc2Proj.GetEndPoint(1).DistanceTo(lc1Proj.GetEndPoint(1)));
				}
				return other.IsMoreOrEqual(connector.Width);
			}

			return false;
        }

		/// <summary>
		/// Per-candidate result held by the list-based overload until one connection is chosen.
		/// </summary>
		public class WalConnectionTempInfo
        {
			public WallConnectionType Wtc { get; set; }
			public Wall Connector;
			public Wall ConnectsTo;
			public int Wall0End;
			public int Wall1End;
			public Wall NeighbourWall;
        }

		/// <summary>
		/// Evaluates each candidate wall as the two-wall overload does. It keeps only connections
		/// whose Wall0End equals neededWallEndNr and returns one of them. T entries where only the
		/// candidate lists wall0 carry Wall0End -1, so they survive only when neededWallEndNr is
		/// -1.
		/// </summary>
		public static bool ConnectingByEndsCallOnlyPrechecked(
			Wall wall0, List<Wall> wallPretenders, int neededWallEndNr,
			out int wall0End, out int wall1End, out WallConnectionType wtc,
			out Wall connector, out Wall connectsTo, out Wall neighbourWall,
			bool applyTJoinValidCheck = false)
        {
			List<WalConnectionTempInfo> allConnections = new List<WalConnectionTempInfo>();

			connector = null;
			connectsTo = null;
			wtc = WallConnectionType.TT;
			wall0End = -1;
			wall1End = -1;
			neighbourWall = null;

			foreach (var wallPretender in wallPretenders)
			{
				var wall1 = wallPretender;

				LocationCurve lc0 = ((LocationCurve)wall0.Location);
				LocationCurve lc1 = ((LocationCurve)wall1.Location);

				bool isFind0 = false;
				bool isFind1 = false;
				// Reset per candidate so that one candidate's end does not leak into the next;
				// wall0End is not reset here.
				wall1End = -1;

				for (int i = 0; i < 2; i++)
				{
					ElementArray elementArray = lc0.get_ElementsAtJoin(i);
					foreach (Element e in elementArray)
					{
						if (e.Id == wall1.Id)
						{
							wall0End = i;
							isFind0 = true;
							break;
						}
					}
				}

				for (int j = 0; j < 2; j++)
				{
					ElementArray elementArray = lc1.get_ElementsAtJoin(j);
					foreach (Element e in elementArray)
					{
						if (e.Id == wall0.Id)
						{
							wall1End = j;
							isFind1 = true;
							break;
						}
					}
				}

				if (isFind0 & isFind1)
				{
					wtc = WallConnectionType.TT;
					allConnections.Add(new WalConnectionTempInfo() { Wall0End = wall0End, Wall1End = wall1End, Wtc = wtc, NeighbourWall = wall1 });
				}
				else if (isFind0 | isFind1)
				{
					wtc = WallConnectionType.T;
					int foundEnd;
					if (isFind0)
					{
						connector = wall0;
						connectsTo = wall1;
						foundEnd = wall0End;
					}
					else
					{
						connector = wall1;
						connectsTo = wall0;
						// -1 marks wall0 as the wall being joined onto along its length rather
						// than at an end.
						foundEnd = -1; //def. mark for hosts
					}
					if (applyTJoinValidCheck)
					{
						if (IsTJoinValidEndToEndConnection(connectsTo, connector))
						{
                            allConnections.Add(new WalConnectionTempInfo() { Wall0End = foundEnd, Wall1End = wall1End, Wtc = wtc, Connector = connector, ConnectsTo = connectsTo, NeighbourWall = wall1 });
                        }
					}
					else
					{
                        allConnections.Add(new WalConnectionTempInfo() { Wall0End = foundEnd, Wall1End = wall1End, Wtc = wtc, Connector = connector, ConnectsTo = connectsTo, NeighbourWall = wall1 });
                    }
				}
				else
				{
					//some neighbours which isn't connected with current main wall
				}
			}


			//return result finding already
            allConnections = allConnections.Where(x => x.Wall0End == neededWallEndNr).ToList();

			// A single match is returned as stored.
			if (allConnections.Any())
			{
                if (allConnections.Count == 1)
                {
                    wall0End = allConnections[0].Wall0End;
                    wall1End = allConnections[0].Wall1End;

                    wtc = allConnections[0].Wtc;
                    connector = allConnections[0].Connector;
                    connectsTo = allConnections[0].ConnectsTo;
                    neighbourWall = allConnections[0].NeighbourWall;
                    return true;
                }
                else
                {

                    //let's look into possible wtc cross case and redefine halves A and B to be intersected
                    XYZ currentLcVec = wall0.GetVectorOfElementLocationCurve();
                    // Handles a cross: two matches, both perpendicular to wall0 and in different
                    // directions, such as +Y and -Y against wall0 along X. It forces a T with
                    // wall0 as connector and the first perpendicular match as host.
                    if (allConnections.Count == 2 &&
                        currentLcVec.IsVectorsPerpendicular(allConnections[0].NeighbourWall.GetVectorOfElementLocationCurve()) &&
                        currentLcVec.IsVectorsPerpendicular(allConnections[1].NeighbourWall.GetVectorOfElementLocationCurve()) &&
                        !allConnections[0].NeighbourWall.GetVectorOfElementLocationCurve().IsVectorsEqual(allConnections[1].NeighbourWall.GetVectorOfElementLocationCurve()))
                    {
                        var perp = allConnections.FirstOrDefault(x => currentLcVec.IsVectorsPerpendicular(x.NeighbourWall.GetVectorOfElementLocationCurve()));
						wall0End = perp.Wall0End;
						wall1End = perp.Wall1End;

						wtc = WallConnectionType.T;
						connector = wall0;
						connectsTo = perp.NeighbourWall;
						neighbourWall = perp.NeighbourWall;
						return true;
                    }
                    else
                    {
                        // Otherwise the first perpendicular match wins, falling back to the first
                        // match.
                        var perp = allConnections.FirstOrDefault(x => currentLcVec.IsVectorsPerpendicular(x.NeighbourWall.GetVectorOfElementLocationCurve()));
						if (perp == null)
                        {
							perp = allConnections.FirstOrDefault();
						}

						wall0End = perp.Wall0End;
						wall1End = perp.Wall1End;

						wtc = perp.Wtc;
						connector = perp.Connector;
						connectsTo = perp.ConnectsTo;
						neighbourWall = perp.NeighbourWall;
						return true;
					}
				}
            }

			// No connection at the needed end. The outs are not reset here, so they may hold
			// values left by the last candidate examined.
			return false;
		}
	}
}
