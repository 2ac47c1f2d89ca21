/*
 * Decides which groups sharing a group type are mirrored copies of the type's original group by
 * comparing the profiles of the host objects inside them. Each host is turned into
 * ProfileComparerData, with its sketch winding attached, and cached per group id so that original
 * hosts are not rebuilt for every compared group. IsMirrored is the single test behind the mirror
 * checks: profile equality from MirroredProfileComparer, refined by winding. GetMirroredGroups and
 * IsMirroredGroups collect or test mirrored groups, while GetNonMirroredGroups collects groups
 * whose hosts match the original without mirroring. The public checks swallow exceptions and then
 * return false or the groups gathered so far.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater {
	public class UnmirroredFinder {
		/// <summary>
		/// True only when the group type has more than one instance, the original group is found
		/// and is not currentGroup itself, and IsMirroredGroups confirms the mirror.
		/// </summary>
		public bool IsFrameHostInMirroredGroup(FramingHost frameHost, Group currentGroup, out FramingHost unmirroredHostInOriginalGroup) {
			unmirroredHostInOriginalGroup = null;
			try {
				if (currentGroup.GroupType.Groups.Size > 1) {
					Group originalGroup = FrameGroupUtils.GetOriginalGroup(currentGroup);
					if (originalGroup != null && originalGroup.Id != currentGroup.Id) {
						return IsMirroredGroups(currentGroup, originalGroup);
					}
				}
			}
			catch {
			}
			return false;
		}

		public static Sketch GetSketch(Element hostObject) {
			// Takes the first dependent Sketch; a host without one yields null.
			var sketchId = hostObject.GetDependentElements(new ElementClassFilter(typeof(Sketch))).FirstOrDefault();
			if (sketchId != null) {
				return hostObject.Document.GetElement(sketchId) as Sketch;
			}
			else return null;
		}

		/// <summary>
		/// Winding of the sketch's longest loop, seen along normal; null when the host has no
		/// sketch or the profile gives no loop.
		/// </summary>
		public static bool? IsSketchCounterClockwise(Element hostObject, XYZ normal) {
			Sketch sketch = GetSketch(hostObject);
			if (sketch != null) {
				CurveLoop longest = sketch.Profile.GetLongestCurveLoop();
				if (longest != null) {
					return longest.IsCounterclockwise(normal);
				}
			}
			return null;
		}

		/// <summary>
		/// Scans every group returned by the original's GetGroupTypeGroups(true). With
		/// checkOnlySingleHostEquality false, a group is kept only if each of its hosts is mirrored
		/// to some original host; with true, one mirrored host is enough. Example: original hosts A
		/// and B, group hosts X and Y; if X mirrors B but Y mirrors neither, the group is kept only
		/// in single-host mode. A group with no hosts is never kept. Any exception stops the scan
		/// and returns the groups gathered so far.
		/// </summary>
		public static List<Group> GetMirroredGroups(Group currentGroup, bool checkOnlySingleHostEquality = false) {
			List<Group> groupsMirroredToCurrent = new List<Group>();
			try {
				if (currentGroup.GroupType.Groups.Size > 1) {
					Group originalGroup = FrameGroupUtils.GetOriginalGroup(currentGroup);
					if (originalGroup != null) {
						var groups = originalGroup.GetGroupTypeGroups(true);
						List<Element> hostOriginalObjects = FrameGroupUtils.GetHostObjectsInGroup(originalGroup);
						if (hostOriginalObjects.Any()) {
							// Outer key is a group id and inner key a host id; the original
							// group's entry is shared by all passes, so its hosts are built once.
							Dictionary<int, Dictionary<int, ProfileComparerData>> cachedProfileComparerData = new Dictionary<int, Dictionary<int, ProfileComparerData>>();
							cachedProfileComparerData.Add(originalGroup.Id.IntegerValue, new Dictionary<int, ProfileComparerData>());
							foreach (Group group in groups) {
								bool groupDorHostOriginal = false;
								cachedProfileComparerData.Add(group.Id.IntegerValue, new Dictionary<int, ProfileComparerData>());
								List<Element> objects = FrameGroupUtils.GetHostObjectsInGroup(group);
								foreach (Element hostObject in objects) {
									bool groupHasHostOriginalEquality = false;
									ProfileComparerData compData;
									if (!cachedProfileComparerData[group.Id.IntegerValue].TryGetValue(hostObject.Id.IntegerValue, out compData)) {
										compData = GetProfileComparerData(hostObject);
										cachedProfileComparerData[group.Id.IntegerValue][hostObject.Id.IntegerValue] = compData;
									}

									foreach (Element hostOriginal in hostOriginalObjects) {
										ProfileComparerData compOrig;
										if (!cachedProfileComparerData[originalGroup.Id.IntegerValue].TryGetValue(hostOriginal.Id.IntegerValue, out compOrig)) {
											compOrig = GetProfileComparerData(hostOriginal);
											cachedProfileComparerData[originalGroup.Id.IntegerValue][hostOriginal.Id.IntegerValue] = compOrig;
										}

										if (IsMirrored(compOrig, compData, currentGroup.Document)) {
											groupHasHostOriginalEquality = true;
											if (checkOnlySingleHostEquality) {
												groupsMirroredToCurrent.Add(group);
											}
											groupDorHostOriginal = true;
											break;
										}
									}

									// Single-host mode: the group is already added, so its
									// remaining hosts are skipped.
									if (groupHasHostOriginalEquality && checkOnlySingleHostEquality) {
										break;
									}

									// All-hosts mode: one unmatched host rules the group out.
									if (!groupHasHostOriginalEquality && !checkOnlySingleHostEquality) {
										groupDorHostOriginal = false;
										break;
									}
									else {
										groupDorHostOriginal = true;
									}
								}
								if (groupDorHostOriginal && !checkOnlySingleHostEquality) {
									groupsMirroredToCurrent.Add(group);
								}
							}
						}
					}
				}
			}
			catch {
			}
			return groupsMirroredToCurrent;
		}

		/// <summary>
		/// FramingHost supplies the profile and its Fv.Normal, the direction against which the
		/// sketch winding is measured.
		/// </summary>
		public static ProfileComparerData GetProfileComparerData(Element host) {
			FramingHost original = new FramingHost(host);
			ProfileComparerData pcd_original = new ProfileComparerData(original) {
				IsSketchCounterClockwise = IsSketchCounterClockwise(host, original.Fv.Normal)
			};
			return pcd_original;
		} 

		/// <summary>
		/// Every host in currentGroup must be mirrored to at least one original host, and the first
		/// host with no match returns false. An empty currentGroup, a missing original, an original
		/// without hosts, a single-instance type or any exception also gives false.
		/// </summary>
		public static bool IsMirroredGroups(Group currentGroup, Group originalGroup) {
			List<Group> groupsMirroredToCurrent = new List<Group>();
			try {
				if (currentGroup.GroupType.Groups.Size > 1 && originalGroup != null) {
					List<Element> hostOriginalObjects = FrameGroupUtils.GetHostObjectsInGroup(originalGroup);
					if (hostOriginalObjects.Any()) {
						bool hostDorHostOriginal = false;
						Dictionary<int, Dictionary<int, ProfileComparerData>> cachedProfileComparerData = new Dictionary<int, Dictionary<int, ProfileComparerData>>() 
							{ { originalGroup.Id.IntegerValue, new Dictionary<int, ProfileComparerData>() }, { currentGroup.Id.IntegerValue, new Dictionary<int, ProfileComparerData>() } };
						List<Element> objects = FrameGroupUtils.GetHostObjectsInGroup(currentGroup);
						foreach (Element hostObject in objects) {
							bool groupHasHostOriginalEquality = false;
							ProfileComparerData compData;
							if (!cachedProfileComparerData[currentGroup.Id.IntegerValue].TryGetValue(hostObject.Id.IntegerValue, out compData)) {
								compData = GetProfileComparerData(hostObject);
								cachedProfileComparerData[currentGroup.Id.IntegerValue][hostObject.Id.IntegerValue] = compData;
							}

							foreach (Element hostOriginal in hostOriginalObjects) {
								ProfileComparerData compOrig;
								if (!cachedProfileComparerData[originalGroup.Id.IntegerValue].TryGetValue(hostOriginal.Id.IntegerValue, out compOrig)) {
									compOrig = GetProfileComparerData(hostOriginal);
									cachedProfileComparerData[originalGroup.Id.IntegerValue][hostOriginal.Id.IntegerValue] = compOrig;
								}

								if (IsMirrored(compOrig, compData, currentGroup.Document)) {
									groupHasHostOriginalEquality = true;
									hostDorHostOriginal = true;
									break;
								}
							}
							
							if (!groupHasHostOriginalEquality) {
								hostDorHostOriginal = false;
								return false;
							}
							else {
								hostDorHostOriginal = true;
							}
						}
						if (hostDorHostOriginal) {
							groupsMirroredToCurrent.Add(currentGroup);
						}
					}
				}
			}
			catch {
			}
			return groupsMirroredToCurrent.Any();
		}
		/// <summary>
		/// When GLOBAL_STATE.IsWall() is false and both winding values are known, equal profiles
		/// count as mirrored only if the windings differ: true against false gives true, and true
		/// against true gives false. Without winding data, or when IsWall() is true, profile
		/// equality alone decides.
		/// </summary>
		public static bool IsMirrored(ProfileComparerData originalHostProfileData, ProfileComparerData profileComparerData, Document doc) {
			var equals = MirroredProfileComparer.IsProfilesEqual(originalHostProfileData, profileComparerData, doc);
			if (equals && !GLOBAL_STATE.IsWall()) {
				if (originalHostProfileData.IsSketchCounterClockwise.HasValue && profileComparerData.IsSketchCounterClockwise.HasValue) {
					return originalHostProfileData.IsSketchCounterClockwise.Value != profileComparerData.IsSketchCounterClockwise.Value;
				}
			}
			return equals;
		}

		/// <summary>
		/// Keeps each group in which every host has an equal profile, under default
		/// FrameHostComaringOptions, to some original host that is not mirrored to it. A group with
		/// no hosts passes, since nothing rules it out. Exceptions end the scan with the groups
		/// found so far.
		/// </summary>
		public static List<Group> GetNonMirroredGroups(Group currentGroup) {
			List<Group> groupsNotMirroredWithCurrent = new List<Group>();
			try {
				if (currentGroup.GroupType.Groups.Size > 1) {
					Group originalGroup = FrameGroupUtils.GetOriginalGroup(currentGroup);
					if (originalGroup != null) {
						List<Element> hostOriginalObjects = FrameGroupUtils.GetHostObjectsInGroup(originalGroup);
						if (hostOriginalObjects.Any()) {
							Dictionary<int, Dictionary<int, ProfileComparerData>> cachedProfileComparerData = new Dictionary<int, Dictionary<int, ProfileComparerData>>();
							cachedProfileComparerData.Add(originalGroup.Id.IntegerValue, new Dictionary<int, ProfileComparerData>());
							List<Group> groups = originalGroup.GetGroupTypeGroups(true);
							foreach (Group group in groups) {
								bool IsSameGroupNotMirrored = true;
								cachedProfileComparerData.Add(group.Id.IntegerValue, new Dictionary<int, ProfileComparerData>());
								List<Element> objects = FrameGroupUtils.GetHostObjectsInGroup(group);
								foreach (Element hostObject in objects) {
									bool IsSameObjNotMirrored = false;
									ProfileComparerData compData;
									if (!cachedProfileComparerData[group.Id.IntegerValue].TryGetValue(hostObject.Id.IntegerValue, out compData)) {
										compData = GetProfileComparerData(hostObject);
										cachedProfileComparerData[group.Id.IntegerValue][hostObject.Id.IntegerValue] = compData;
									}
									foreach (Element hostOriginal in hostOriginalObjects) {
										ProfileComparerData compOrig;
										if (!cachedProfileComparerData[originalGroup.Id.IntegerValue].TryGetValue(hostOriginal.Id.IntegerValue, out compOrig)) {
											compOrig = GetProfileComparerData(hostOriginal);
											cachedProfileComparerData[originalGroup.Id.IntegerValue][hostOriginal.Id.IntegerValue] = compOrig;
										}
										// Both tests must hold for the same original host; an
										// equal but mirrored host does not count.
										if (ProfileComparer.IsProfilesEqual(compOrig, compData, new FrameHostComaringOptions()) && !IsMirrored(compOrig, compData, originalGroup.Document)) {
											IsSameObjNotMirrored = true;
											break;
										}
									}

									if (!IsSameObjNotMirrored) {
										IsSameGroupNotMirrored = false;
										break;
									}
								}
								if (IsSameGroupNotMirrored) {
									groupsNotMirroredWithCurrent.Add(group);
								}
							}
						}
					}
				}
			}
			catch {
			}
			return groupsNotMirroredWithCurrent;
		}

	}
}
