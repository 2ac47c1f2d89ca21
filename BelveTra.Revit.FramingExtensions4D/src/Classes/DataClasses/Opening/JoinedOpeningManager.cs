/*
 * Keeps groups of openings that are joined within one framing host and stores them on the host as
 * XML in an extensible-storage entity. Manual joining checks that all picked openings share one
 * host, loads the stored groups, adds the new group, merges groups that overlap, stores the result
 * and writes each member's marks into its "Joined Opening" parameter. Auto-joining first disjoins
 * the host. It then sorts the host's openings left to right, filters some out, and joins each pair
 * whose horizontal gap is within the largest configured join range. After that it drops vertically
 * stacked openings from the groups. Disjoining blanks those parameters and deletes the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Utilities;
using Ac.Mui;
using Ac.Gui;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.CompoundStructureExtensions.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening {
	/// <summary>
	/// Each group holds opening UniqueIds, not elements, so the list can be written to and read
	/// back from the host's XML field.
	/// </summary>
	public class JoinedOpeningManager {
		/// <summary>
		/// After every JoinOpenings call, Merge leaves these groups non-empty and with no UniqueId
		/// in two groups.
		/// </summary>
		public List<JoinedOpenig> OpeningJoins = new List<JoinedOpenig>();

		/// <summary>
		/// GetPersisted starts from an instance built here and returns it unchanged when nothing is
		/// stored or it cannot be read.
		/// </summary>
		public JoinedOpeningManager()
		{
		}

		#region AutoJoinOpenings
		public static Result PromtToJoinOpenings(UIDocument uiDoc)
		{
			var rslt = Result.Cancelled;

			try {
				var openings = SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, new OpeningSelectionFilter(), Localization.GetString("messageSelectOpening"));

				if (openings.Count > 0) {
					// With only one opening preselected, the selection is cleared and the user is
					// prompted again, so a second opening can be added to the list.
					if (openings.Count == 1) {
						SelectionUtils.ClearSelection(uiDoc);
						openings.AddRange(SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, new OpeningSelectionFilter(), Localization.GetString("messageSelectOpening")));
					}

					// Comparing the distinct count with the total rejects picks that repeat an
					// opening, e.g. A preselected and A picked again gives 2 items but 1 distinct.
					if (openings.Distinct(new ElementComparer<Element>()).Count() == openings.Count) {
						if (openings.Count > 1) {
							Element frameHost = null;
							// The first opening's host becomes the reference, and an opening with
							// no host or a different host id cancels the whole command.
							foreach (var opening in openings) {
								var frHost = opening.GetHostElement();
								if (frHost == null) {
									MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageSelectOpeningsFromSameFrame"), MessageBoxIcon.Exclamation);
									return Result.Cancelled;
								}

								if (frameHost == null) {
									frameHost = frHost;
								} else if (frameHost.Id != frHost.Id) {
									MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageSelectOpeningsFromSameFrame"), MessageBoxIcon.Exclamation);
									return Result.Cancelled;
								}
							}

							if (frameHost != null) {
								var frHostObj = new FramingHost(frameHost);
								// Existing groups are loaded first so the new group is merged into
								// them rather than replacing them.
								var jManager = GetPersisted(frHostObj);

								if (jManager.JoinOpenings(openings)) {
									jManager.PersistOn(frHostObj);
									jManager.SetInfoParameters(frameHost.Document);
									MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageOpeningsSuccessfullyJoined"), MessageBoxIcon.Exclamation);
									rslt = Result.Succeeded;
								}
							} else {
								MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageSelectOpeningsFromSameFrame"), MessageBoxIcon.Exclamation);
							}
						}
					} else {
						MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageSelectDifferentOpenings"), MessageBoxIcon.Exclamation);
					}
				}
			} catch {
			}

			// Stays Cancelled unless the join completed; an exception anywhere also leaves it
			// Cancelled.
			return rslt;
		}

		public static Result PromtToAutoJoinOpenings(UIDocument uiDoc)
		{
			// Starts as Succeeded and stays so even when no host is chosen.
			var rslt = Result.Succeeded;

			try {
				var frFilter = new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(BuiltInCategory.OST_Walls);

				var frameHosts = SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, frFilter, Localization.GetString("globalCaptionSelectFrameHostToJoinOpenings")).Cast<HostObject>().ToList();
				if (frameHosts.Count > 0) {
					foreach (var frameHost in frameHosts) {
						AutoJoinFrameHostOpenings(new FramingHost(frameHost), uiDoc);
					}
				}
			} catch {
			}

			return rslt;
		}

		public static void AutoJoinFrameHostOpenings(FramingHost frameHost, UIDocument uiDoc)
		{
			try {
				// Clears this host's stored groups and Joined Opening text so the groups are
				// recomputed from scratch.
				Disjoin(uiDoc.Document, frameHost);

				var frameVectors = frameHost.Fv;
				var joinedOpeningsList = new List<List<string>>();

				var openingInfos = GetFrameOpeningInfos(frameHost, frameVectors);

				var openMngr = new OpeningsInSameHoleManager(frameHost.Fv);
				openingInfos = openMngr.FilterOutOpeningsInSameHoleAndWithVerticalJoins(openingInfos);

				openingInfos = FilterOutOpeningsWithComplexHeaders(openingInfos);

				// A join needs at least two openings left after filtering.
				if (openingInfos.Count > 1) {
					double autoJoinWindowDoorDelta = 0, autoJoinWindowWindowDelta = 0;
					GetAutoJoinDeltas(frameHost, out autoJoinWindowDoorDelta, out autoJoinWindowWindowDelta);

					// Because the list is sorted left to right, each pair compares the right side
					// curve of the earlier opening with the left side curve of the later one.
					for (int i1 = 0; i1 < openingInfos.Count - 1; i1++) {
						Line fI1RightCurve = openingInfos[i1].GetRightCurveWithOpeningOffset(frameVectors, null, false, true);

						for (int i2 = i1 + 1; i2 < openingInfos.Count; i2++) {
							Line fI2LeftCurve = openingInfos[i2].GetLeftCurveWithOpeningOffset(frameVectors, null, false, true);

							XYZ vec1 = VectorUtils.GetVector(CurveUtils.GetEndPoint(fI1RightCurve, 0), CurveUtils.GetEndPoint(fI2LeftCurve, 0));
							// The pair is kept only when the vector between the curve start points
							// points left to right, is zero, or is parallel to bottom-to-top in
							// either direction.
							bool toBreakOn2ndCrv = (VectorUtils.IsVectorPointingToSide(vec1, frameVectors.LeftToRight) || PointUtils.IsTwoPointsEqual(vec1, XYZ.Zero)) || (VectorUtils.IsVectorsEqualAnySide(vec1, frameHost.Fv.BottomToTop));
							if (toBreakOn2ndCrv) {
								// A null common line for the two side curves skips the pair.
								Line commonLine = LineUtils.GetCommonLine(fI1RightCurve, fI2LeftCurve, frameVectors.Normal, frameVectors.LeftToRight, false);
								if (commonLine != null) {
									// If either opening is a door, the window–door range applies;
									// otherwise the window–window range applies.
									double delta = (openingInfos[i1].IsDoor || openingInfos[i2].IsDoor) ? autoJoinWindowDoorDelta : autoJoinWindowWindowDelta;
									var openDst = PointUtils.GetDistance(CurveUtils.GetEndPoint(fI2LeftCurve, 0), CurveUtils.GetEndPoint(fI1RightCurve, 0), frameVectors.LeftToRight, 0);

									// The gap is measured along left-to-right and may equal the
									// range within tolerance; e.g. with range 2.0 a gap of 1.5
									// joins and a gap of 2.3 does not.
									if (openDst < delta || DoubleUtilities.IsDoublesEqual(openDst, delta)) {
										var joinedOpenings = new List<string>() { openingInfos[i1].OpeningUID, openingInfos[i2].OpeningUID };
										joinedOpeningsList.Add(joinedOpenings);
									}
								}
							}
						}
					}

					if (joinedOpeningsList.Any()) {
						var joinManager = GetPersisted(frameHost);
						// Merge chains pairs that share an opening, so (A,B) and (B,C) become one
						// group {A,B,C}.
						joinedOpeningsList.ForEach(x => joinManager.JoinOpenings(x));

						#region Remove Vertical Joins
						// Only groups with three or more openings are checked for stacked
						// openings. ToList snapshots them because the loop body edits
						// OpeningJoins.
						foreach (var possibleOpeningAboveOpening in joinManager.OpeningJoins.Where(x => x.JoinedOpenings.Count >= 3).Select(x => x.JoinedOpenings).ToList()) {
							var belowOpeningInJoinedOpenings = new List<string>();
							for (int i = 0; i < possibleOpeningAboveOpening.Count - 1; i++) {
								var fI1OpeningInfo = openingInfos.Find(x => x.OpeningUID == possibleOpeningAboveOpening[i]);
								for (int j = i + 1; j < possibleOpeningAboveOpening.Count; j++) {
									var fI2OpeningInfo = openingInfos.Find(x => x.OpeningUID == possibleOpeningAboveOpening[j]);

									// Both calls take left side curves; midpoints less than 0.01
									// apart horizontally mean the two openings are stacked, and
									// the lower one is marked.
									Line fI1RightCurve = fI1OpeningInfo.GetLeftCurveWithOpeningOffset(frameVectors, null, false, true);
									Line fI2LeftCurve = fI2OpeningInfo.GetLeftCurveWithOpeningOffset(frameVectors, null, false, true);

									XYZ centr1 = fI1RightCurve.GetMiddlePointOfCurve();
									XYZ centr2 = fI2LeftCurve.GetMiddlePointOfCurve();
									if (PointUtils.GetDistance(centr1, centr2, frameHost.Fv.LeftToRight) < 0.01) {
										if (VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(centr1, centr2), frameHost.Fv.BottomToTop)) {
											belowOpeningInJoinedOpenings.Add(fI1OpeningInfo.OpeningUID);
										} else {
											belowOpeningInJoinedOpenings.Add(fI2OpeningInfo.OpeningUID);
										}
									}

									// The same test is repeated on the right side curves, so an
									// opening may be marked twice, which Contains below tolerates.
									Line fI1RightCurve1 = fI1OpeningInfo.GetRightCurveWithOpeningOffset(frameVectors, null, false, true);
									Line fI2LeftCurve1 = fI2OpeningInfo.GetRightCurveWithOpeningOffset(frameVectors, null, false, true);

									XYZ centr11 = fI1RightCurve1.GetMiddlePointOfCurve();
									XYZ centr21 = fI2LeftCurve1.GetMiddlePointOfCurve();
									if (PointUtils.GetDistance(centr11, centr21, frameHost.Fv.LeftToRight) < 0.01) {
										if (VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(centr11, centr21), frameHost.Fv.BottomToTop)) {
											belowOpeningInJoinedOpenings.Add(fI1OpeningInfo.OpeningUID);
										} else {
											belowOpeningInJoinedOpenings.Add(fI2OpeningInfo.OpeningUID);
										}
									}
								}
							}

							// Marked lower openings are removed from every group, and groups left
							// with one or no member are dropped.
							joinManager.OpeningJoins.ForEach(jOp => jOp.JoinedOpenings.RemoveAll(x => belowOpeningInJoinedOpenings.Contains(x)));
							joinManager.OpeningJoins.RemoveAll(x => x.JoinedOpenings.Count <= 1);
						}

						#endregion
						joinManager.PersistOn(frameHost);
						joinManager.SetInfoParameters(frameHost.Document);
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Removes, from the given list itself, openings whose profile has more than one top curve.
		/// </summary>
		private static List<FrameOpeningInfo> FilterOutOpeningsWithComplexHeaders(List<FrameOpeningInfo> openingInfos)
		{
			openingInfos.RemoveAll(x => x.ProfileOfOpening != null && x.ProfileOfOpening.TopCurves.Count > 1);

			return openingInfos;
		}

		/// <summary>
		/// Each delta is the largest To among the configured ranges for bearing or non-bearing
		/// hosts, e.g. ranges ending at 1.0 and 2.5 give 2.5. An empty range list makes Max throw,
		/// which ends auto-joining with no joins.
		/// </summary>
		private static void GetAutoJoinDeltas(FramingHost frameHost, out double autoJoinWindowDoorDelta, out double autoJoinWindowWindowDelta)
		{
			var frType = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(HostObjectUtilities.GetHostObjectType(frameHost.ParentHost));
			CompoundStructureLayerInfo coreLayer = BelveTra.CompoundStructureExtensions.Utilities.HostObjectProfileUtilities.GetCoreLayer(frameHost.ParentHost);
			var layerFrInfo = frType.FindInConfig(frameHost.Document, coreLayer);
			var frameConfig = WallPlusConfigRepository.GetConfigurationsRepository().GetConfiguration(layerFrInfo);
			if (frameHost.ParentHost.GetBearingType() == BearingType.Bearing) {
				autoJoinWindowDoorDelta = frameConfig.DoorWindowJoinRanges.BearingWalls.Ranges.Max(x => x.To); 
				autoJoinWindowWindowDelta = frameConfig.WindowWindowJoinRanges.BearingWalls.Ranges.Max(x => x.To);
			} else {
				autoJoinWindowDoorDelta = frameConfig.DoorWindowJoinRanges.NonBearingWalls.Ranges.Max(x => x.To); 
				autoJoinWindowWindowDelta = frameConfig.WindowWindowJoinRanges.NonBearingWalls.Ranges.Max(x => x.To); 
			}
		}
		/// <summary>
		/// All openings are measured against one datum plane of the host and sorted by location
		/// point along left-to-right, which the pairwise loop relies on.
		/// </summary>
		private static List<FrameOpeningInfo> GetFrameOpeningInfos(FramingHost frameHost, FrameVectors frameVectors)
		{
			var openings = FrameOpeningUtils.GetFrameHostOpenings(frameHost, true);

			var commonPlane = new FrameDatumPlane(frameHost, frameHost.ParentHost.GetHostObjectPlane());
			var openingInfos = new List<FrameOpeningInfo>();
			openings.ForEach(x => openingInfos.Add(new FrameOpeningInfo(x, commonPlane, null, frameHost)));

			var mp = new XYZ_ByDirectionComparer(frameVectors.LeftToRight);
			openingInfos = openingInfos.OrderBy(x => x.LocationPoint.GetXYZ(), mp).ToList();
			return openingInfos;
		}
		#endregion AutoJoinOpenings

		/// <summary>
		/// Writes the marks of a group's members, each followed by ", ", into every member's
		/// "Joined Opening" parameter, e.g. "W1, W2, ". With clear set, an empty string is written
		/// instead.
		/// </summary>
		private void SetInfoParameters(Document doc, bool clear = false)
		{
			try {
				foreach (var openingJoin in OpeningJoins) {
					var openings = new List<Element>();
					openingJoin.JoinedOpenings.ForEach(x => openings.Add(CollectorUtils.GetElement(doc, x)));

					var info = "";
					if (!clear) {
						openings.ForEach(x => info = info + ParameterUtilsAc.GetParameterValueString(x, BuiltInParameter.ALL_MODEL_MARK) + ", ");
					}
					openings.ForEach(x => ParameterUtilsAc.SetParameterValue(x, "Joined Opening", info));
				}
			} catch {
			}
		}

		/// <summary>
		/// Wraps the elements' UniqueIds into a new group and merges it into the existing groups.
		/// </summary>
		private bool JoinOpenings(List<Element> openings)
		{
			bool rslt = false;
			try {
				if (openings != null) {
					var jOp = new JoinedOpenig();
					openings.ForEach(x => jOp.JoinedOpenings.Add(x.UniqueId));
					OpeningJoins.Add(jOp);
					Merge();
					rslt = true;
				}
			} catch {
			}

			return rslt;
		}
		/// <summary>
		/// Same as the element overload, but takes UniqueIds directly, as produced by auto-joining.
		/// </summary>
		private bool JoinOpenings(List<string> openingUids)
		{
			bool rslt = false;
			try {
				if (openingUids != null) {
					var jOp = new JoinedOpenig();
					jOp.JoinedOpenings.AddRange(openingUids);
					OpeningJoins.Add(jOp);
					Merge();
					rslt = true;
				}
			} catch {
			}

			return rslt;
		}

		/// <summary>
		/// Each later group that shares a UniqueId with group i is unioned into i and emptied. The
		/// sweep repeats until nothing merges, because a union can make i overlap a group already
		/// passed. E.g. i={A,B}, then {C,D}, then {B,C}: the first sweep gives {A,B,C} and the
		/// second gives {A,B,C,D}.
		/// </summary>
		private void Merge()
		{
			try {
				for (int i = 0; i < OpeningJoins.Count; i++) {
					if (OpeningJoins[i].JoinedOpenings.Count > 0) {
						bool findMegre;
						do {
							findMegre = false;
							for (int j = i + 1; j < OpeningJoins.Count; j++) {
								if (OpeningJoins[j].JoinedOpenings.Count > 0) {
									if (OpeningJoins[j].JoinedOpenings.Any(x => OpeningJoins[i].JoinedOpenings.Contains(x))) {
										OpeningJoins[i].JoinedOpenings = OpeningJoins[i].JoinedOpenings.Union(OpeningJoins[j].JoinedOpenings).ToList();

										OpeningJoins[j].JoinedOpenings.Clear();

										findMegre = true;
									}
								}
							}
						} while (findMegre);
					}
				}
				// Groups emptied by merging are removed only here, so the indexes stay stable
				// during the loops.
				OpeningJoins.RemoveAll(x => x.JoinedOpenings.Count == 0);
			} catch {
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not skip entries. UniqueIds that match no current host
		/// opening are removed, and groups left empty are dropped.
		/// </summary>
		internal void ClearNonExistingopenings(List<FrameOpening> frameHostOpenings)
		{
			try {
				for (int i = OpeningJoins.Count - 1; i >= 0; i--) {
					var jOpening = OpeningJoins[i];
					jOpening.JoinedOpenings.RemoveAll(openingInJoinUid => !frameHostOpenings.Any(x=>x.IsEqualOpenings(openingInJoinUid)));

					if (jOpening.JoinedOpenings.Count == 0) {
						OpeningJoins.RemoveAt(i);
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Reuses the host's existing entity and its map when valid; otherwise it creates both. The
		/// whole manager is stored as XML under a key equal to the field name.
		/// </summary>
		private void PersistOn(FramingHost element)
		{
			try {
				var schema = FrameHostJoinedOpeningsExtendedData.GetOrCreateSchema();
				if (schema != null) {
					Entity entity = new Entity(schema);
					var origanalEntity = element.ParentHost.GetEntity(schema);
					IDictionary<String, String> fieldMap = new Dictionary<String, String>();

					Field field = schema.GetField(FrameHostJoinedOpeningsExtendedData.FieldName);
					if (origanalEntity.IsValid()) {
						entity = origanalEntity;
						fieldMap = entity.Get<IDictionary<String, String>>(field);
					}

					if (fieldMap.ContainsKey(FrameHostJoinedOpeningsExtendedData.FieldName)) {
						fieldMap[FrameHostJoinedOpeningsExtendedData.FieldName] = Serializer.SerializeXml(this);
					} else {
						fieldMap.Add(FrameHostJoinedOpeningsExtendedData.FieldName, Serializer.SerializeXml(this));
					}

					// set map in entity
					entity.Set<IDictionary<String, String>>(field, fieldMap);

					// set entity in element
					element.ParentHost.SetEntity(entity);
				}
			} catch {
			}
		}

		/// <summary>
		/// Returns an empty manager when the element is null, the schema or entity is missing, or
		/// the XML cannot be read. It uses GetSchema, so reading never creates the schema.
		/// </summary>
		public static JoinedOpeningManager GetPersisted(FramingHost element)
		{
			var rslt = new JoinedOpeningManager();
			try {
				if (element != null) {
					var schema = FrameHostJoinedOpeningsExtendedData.GetSchema();
					if (schema != null) {
						Entity entity = element.ParentHost.GetEntity(schema);

						if (entity != null && entity.IsValid()) {
							IDictionary<String, String> fieldMap = entity.Get<IDictionary<String, String>>(FrameHostJoinedOpeningsExtendedData.FieldName);

							try {
								rslt = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(fieldMap[FrameHostJoinedOpeningsExtendedData.FieldName], typeof(JoinedOpeningManager), true) as JoinedOpeningManager;
							} catch {
							}
						}
					}
				}
			} catch {
			}
			return rslt;
		}

		/// <summary>
		/// Used as the selection predicate for disjoining; it only checks that a valid entity of
		/// the schema is present.
		/// </summary>
		public static bool HasPersisted(Element element)
		{
			try {
				if (element != null) {
					var schema = FrameHostJoinedOpeningsExtendedData.GetSchema();
					if (schema != null) {
						Entity entity = element.GetEntity(schema);

						if (entity != null && entity.IsValid()) {
							return true;
						}
					}
				}
			} catch {
			}
			return false;
		}

		public static Result PromtToDisJoinOpenings(UIDocument uiDoc)
		{
			var rslt = Result.Cancelled;

			try {
				// Only hosts that have stored join data can be picked.
				var frameHosts = SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, new PredicateSelectionFilter(HasPersisted), Localization.GetString("globalMessageSelectFrameHostToDisJoinOpenings"));
				if (frameHosts.Count > 0) {
					foreach (var frameHost in frameHosts) {
						Disjoin(uiDoc.Document, new FramingHost(frameHost));
					}
					rslt = Result.Succeeded;
					MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageOpeningsSuccsessfullyDisjoined"), MessageBoxIcon.Exclamation);
				}
			} catch {
			}

			return rslt;
		}

		/// <summary>
		/// The stored groups must be read and their parameters blanked before the entity is
		/// deleted, or the members would no longer be known.
		/// </summary>
		private static void Disjoin(Document doc, FramingHost frameHost)
		{
			try {
				GetPersisted(frameHost).SetInfoParameters(doc, true);

				var schema = FrameHostJoinedOpeningsExtendedData.GetSchema();
				if (schema != null) {
					frameHost.DirectFrameHost.DeleteEntity(schema);
				}
			} catch {
			}
		}
	}

	/// <summary>
	/// Holds shared opening segments in a list that stays null until the first add.
	/// </summary>
	public class SharedSegmentDatabase
	{
		public List<SharedOpeningSegmentWithInBetweens> SharedSegments { get; set; }

		public class SharedOpeningSegment
		{
			public FrameOpeningSegment Segment { get; set; }
			public List<String> SharedBetween { get; set; }
		}

		public SharedSegmentDatabase()
		{
		}

		/// <summary>
		/// Creates the list on first use, so SharedSegments may still be null before any segment is
		/// added.
		/// </summary>
		internal void AddSharedSegment(SharedOpeningSegmentWithInBetweens sharedSegment)
		{
			if (SharedSegments == null) {
				SharedSegments = new List<SharedOpeningSegmentWithInBetweens>();
			}
			SharedSegments.Add(sharedSegment);
		}
	}
}
