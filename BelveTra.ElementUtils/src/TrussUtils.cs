/*
 * Reads the members of Revit trusses and sorts them into lists of all members, nonzero-volume
 * members, chords and webs, and classifies single members as top, bottom or same-kind chords
 * through GetTrussMemberInfo. CollectAllTrussJunctions first turns members into location curves
 * with ExtractLocationCurvesForTrussMembers, then groups the members meeting at each distinct
 * curve point into a hub. Other helpers find non-structural face-hosted instances inside an
 * element's bounding box, test the "Metal Truss" type parameter, create trusses, and pick wood
 * trusses from the selection or a prompt. Most methods swallow exceptions and return an empty,
 * null, false or fallback result instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.Geometry;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.ElementUtils
{
	public static class TrussUtils
	{

		#region Get/Set Truss Member Types

		/// <summary>
		/// Get trus subcomponentss of higest level with modifications
		/// </summary>
		/// <param name="superComponent"></param>
		public static void GetAllTrussMembers(Autodesk.Revit.DB.Structure.Truss superComponent, ref List<Autodesk.Revit.DB.Element> subComponents)
		{
			// The ref list is replaced, not appended to, so whatever the caller passed in is
			// discarded; on a null truss or an exception the caller gets an empty or partly filled
			// list.
			subComponents = new List<Autodesk.Revit.DB.Element>();
			try
			{
				if (null != superComponent)
				{
					foreach (Autodesk.Revit.DB.ElementId subCOmponentId in superComponent.Members)
					{
						Autodesk.Revit.DB.Element member = CollectorUtils.GetElement(superComponent.Document, subCOmponentId);
						if (null != member)
						{
							Autodesk.Revit.DB.FamilyInstance beam = member as Autodesk.Revit.DB.FamilyInstance;
							List<Autodesk.Revit.DB.Element> sub = SubComponentsUtils.GetSubComponents(beam);
							// A member that has subcomponents is expanded into its lowest-level
							// subcomponents, which go into the same list; a member without them is
							// added itself.
							if (beam != null && (sub != null && sub.Count > 0))
							{
								SubComponentsUtils.GetAllLowestLevelSubcomonents(beam, ref subComponents, false);
							}
							else
							{
								// The Id check keeps a member from being listed twice when it
								// already reached the list, for example through an earlier
								// expansion.
								if (!subComponents.Any((x) => x.Id == member.Id))
								{
									subComponents.Add(member);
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

		/// <summary>
		/// Get trus subcomponentss of higest level with modifications - excluding zero volume elements
		/// </summary>
		/// <param name="truss"></param>
		public static List<Autodesk.Revit.DB.FamilyInstance> GetAllNonEmptyTrussMembers(Autodesk.Revit.DB.Structure.Truss truss)
		{
			List<Autodesk.Revit.DB.FamilyInstance> allMembers = new List<Autodesk.Revit.DB.FamilyInstance>();
			List<Autodesk.Revit.DB.FamilyInstance> nonZeroVolumeAllMembers = new List<Autodesk.Revit.DB.FamilyInstance>();
			List<Autodesk.Revit.DB.FamilyInstance> nonZeroVolumeChords = new List<Autodesk.Revit.DB.FamilyInstance>();
			List<int> nonZeroVolumeChordsIds = new List<int>();
			List<Autodesk.Revit.DB.FamilyInstance> nonZeroVolumeWebs = new List<Autodesk.Revit.DB.FamilyInstance>();

			// GetTrussMembers fills five lists, but only the nonzero-volume list is returned and
			// the others are dropped.
			GetTrussMembers(truss, ref allMembers, ref nonZeroVolumeAllMembers, ref nonZeroVolumeChords, ref nonZeroVolumeChordsIds, ref nonZeroVolumeWebs);
			return nonZeroVolumeAllMembers;
		}

		public static void GetTrussMembers(this Autodesk.Revit.DB.Structure.Truss truss, ref List<Autodesk.Revit.DB.FamilyInstance> allMembers, ref List<Autodesk.Revit.DB.FamilyInstance> nonZeroVolumeAllMembers, ref List<Autodesk.Revit.DB.FamilyInstance> nonZeroVolumeChords, ref List<int> nonZeroVolumeChordsIds, ref List<Autodesk.Revit.DB.FamilyInstance> nonZeroVolumeWebs)
		{
			allMembers = new List<Autodesk.Revit.DB.FamilyInstance>();
			nonZeroVolumeAllMembers = new List<Autodesk.Revit.DB.FamilyInstance>();
			nonZeroVolumeChords = new List<Autodesk.Revit.DB.FamilyInstance>();
			nonZeroVolumeChordsIds = new List<int>();
			nonZeroVolumeWebs = new List<Autodesk.Revit.DB.FamilyInstance>();
			// Only members that resolve to a FamilyInstance and pass BeamUtils.isBeam are kept;
			// each goes to allMembers, and also to the nonzero lists when its volume is not equal
			// to 0 by DoubleUtilities.
			foreach (Autodesk.Revit.DB.ElementId id in truss.Members)
			{
				Autodesk.Revit.DB.FamilyInstance tegg = CollectorUtils.GetElement(truss.Document, id) as Autodesk.Revit.DB.FamilyInstance;
				if (null != tegg && BeamUtils.isBeam(tegg))
				{
					allMembers.Add(tegg);
					if (DoubleUtilities.IsDoublesEqual(0, VolumeUtils.GetElementVolume(tegg)) == false)
					{
						nonZeroVolumeAllMembers.Add(tegg);
						// Chords and webs are split by StructuralUsage, so a nonzero member with
						// any other usage lands only in nonZeroVolumeAllMembers; the id list gets
						// one IntegerValue per chord, in the same order as the chord list.
						if (tegg.StructuralUsage == Autodesk.Revit.DB.Structure.StructuralInstanceUsage.TrussChord)
						{
							nonZeroVolumeChords.Add(tegg);
							nonZeroVolumeChordsIds.Add(tegg.Id.IntegerValue);
						}
						else if (tegg.StructuralUsage == Autodesk.Revit.DB.Structure.StructuralInstanceUsage.TrussWeb)
						{
							nonZeroVolumeWebs.Add(tegg);
						}
					}
				}
			}
		}

		public static List<Autodesk.Revit.DB.FamilyInstance> GetFaceBasedHostedElements(Document document, Autodesk.Revit.DB.Element element, List<ElementId> toExclude)
		{
			// The result stays null when nothing qualifies, when no outline comes from the
			// bounding box, or on any exception, so callers must check for null rather than for an
			// empty list.
			List<Autodesk.Revit.DB.FamilyInstance> faceBasedHosted = null;
			try
			{
				Outline bb = BoundingBoxUtils.GetOutline(element.get_BoundingBox(null));
				if (null != bb)
				{
					try
					{
						ElementStructuralTypeFilter structuralFilter = new ElementStructuralTypeFilter(StructuralType.NonStructural);
						// The second argument is the filter's tolerance, and the structural filter
						// keeps only non-structural elements.
						BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(bb, 0.001);
						FilteredElementCollector fec = new FilteredElementCollector(document).WhereElementIsNotElementType();
						// Ids in toExclude are removed from the collector only when the list is
						// non-empty.
						if (null != toExclude && toExclude.Count > 0)
						{
							fec.Excluding(toExclude);
						}
						LogicalAndFilter topOpeningLogicalFilter = new LogicalAndFilter(bbFilter, structuralFilter);
						List<Element> lstTmp = fec.WherePasses(topOpeningLogicalFilter).ToList();
						if (null != lstTmp && lstTmp.Count > 0)
						{
							List<Autodesk.Revit.DB.FamilyInstance> allInBb = GeneralUtils.ConvertToList(lstTmp);
							// An instance counts as face-based only when both its Host and its
							// HostFace are set.
							List<Autodesk.Revit.DB.FamilyInstance> allInBbFaceBased = allInBb.Where((h) => null != h.Host && null != h.HostFace).ToList();
							if (null != allInBbFaceBased && allInBbFaceBased.Count() > 0)
							{
								faceBasedHosted = allInBbFaceBased.ToList();
							}
							else
							{
								faceBasedHosted = null;
							}
						}
					}
					catch
					{
						faceBasedHosted = null;
					}
				}
			}
			catch (Exception)
			{
				faceBasedHosted = null;
			}
			return faceBasedHosted;
		}

		public static bool AnyTrussIsMetal(List<Autodesk.Revit.DB.Structure.Truss> trussed)
		{
			try
			{
				// True as soon as one truss type reads true for "Metal Truss"; a null list throws
				// inside the try and also ends as false.
				return trussed.Any((x) => IsMetalTrussByMetalTrussParam(x.TrussType));
			}
			catch
			{
			}
			return false;
		}

		public static bool IsMetalTrussByMetalTrussParam(this Autodesk.Revit.DB.Structure.TrussType trussType)
		{
			bool toRet = false;
			try
			{
				// If reading the parameter throws, the result stays false, so the type is then
				// treated as not metal.
				toRet = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(trussType, "Metal Truss");
			}
			catch
			{
			}
			return toRet;
		}

		public static bool IsTopChord(Autodesk.Revit.DB.Structure.Truss truss, Autodesk.Revit.DB.FamilyInstance chord)
		{
			try
			{
				// Any exception, such as one from a null chord, returns false, the same answer as
				// for a member that is not a top chord.
				Autodesk.Revit.DB.Structure.TrussMemberInfo trm = truss.GetTrussMemberInfo(chord.Id);
				if (trm.memberTypeKey == Autodesk.Revit.DB.Structure.TrussMemberType.TopChord)
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		public static bool IsBottomChord(Autodesk.Revit.DB.Structure.Truss truss, Autodesk.Revit.DB.FamilyInstance chord)
		{
			try
			{
				Autodesk.Revit.DB.Structure.TrussMemberInfo trm = truss.GetTrussMemberInfo(chord.Id);
				if (trm.memberTypeKey == Autodesk.Revit.DB.Structure.TrussMemberType.BottomChord)
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		public static double GetFlangeValue(Element trussChordOrWeb)
		{
			double toRet = 0;

			try
			{
				// A nonzero Face Offset is doubled, so an offset of 0.25 gives 0.5; a zero offset
				// falls back to the beam's B value from BeamUtils, and any failure returns 0.
				double faceOffset = ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(trussChordOrWeb, "Face Offset");
				if (DoubleUtilities.IsDoublesEqual(faceOffset, 0) == false)
				{
					toRet = faceOffset * 2;
				}
				else
				{
					toRet = BelveTra.ElementUtils.BeamUtils.GetBeamB(trussChordOrWeb);
				}
			}
			catch
			{
			}

			return toRet;
		}

		public static bool IsSameTrussMemberType(Autodesk.Revit.DB.Structure.Truss truss, Autodesk.Revit.DB.FamilyInstance chord1, Autodesk.Revit.DB.FamilyInstance chord2)
		{
			try
			{
				Autodesk.Revit.DB.Structure.TrussMemberInfo trm1 = truss.GetTrussMemberInfo(chord1.Id);
				Autodesk.Revit.DB.Structure.TrussMemberInfo trm2 = truss.GetTrussMemberInfo(chord2.Id);
				// Both members are compared by memberTypeKey; an exception also returns false, so
				// an error looks the same as differing types.
				if (trm1.memberTypeKey == trm2.memberTypeKey)
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		public static Autodesk.Revit.DB.Structure.TrussMemberType GetTrussMemberType(Autodesk.Revit.DB.Structure.Truss truss, Autodesk.Revit.DB.FamilyInstance trussElement)
		{
			// Web is the fallback when either argument is null, the info is null or the lookup
			// throws, so a failure cannot be told apart from a real web member.
			Autodesk.Revit.DB.Structure.TrussMemberType toRet = Autodesk.Revit.DB.Structure.TrussMemberType.Web;
			try
			{
				if (truss != null && trussElement != null)
				{
					Autodesk.Revit.DB.Structure.TrussMemberInfo trm = truss.GetTrussMemberInfo(trussElement.Id);
					if (trm != null)
					{
						return trm.memberTypeKey;
					}
				}
			}
			catch
			{
			}
			return toRet;
		}

		#endregion Get/Set Truss Memebr Types
		
		#region Collect Junctions

		public static List<AgaHub> CollectAllTrussJunctions(List<Autodesk.Revit.DB.FamilyInstance> members, ref List<FamilyInstanceCurve> memebersLocationCurves, Plane trussLocationLinePlane)
		{
			List<AgaHub> hubs = new List<AgaHub>();
			try
			{
				// The ref list is overwritten with freshly extracted curves and stays filled for
				// the caller even when no hub is built.
				memebersLocationCurves = ExtractLocationCurvesForTrussMembers(members, trussLocationLinePlane);
				if (memebersLocationCurves != null && memebersLocationCurves.Count > 0)
				{
					List<Autodesk.Revit.DB.Curve> allCurves = memebersLocationCurves.Where((c) => (c.CurveOfInstance != null)).Select((c) => c.CurveOfInstance).ToList();
					// The points of all non-null curves are collected, then reduced to distinct
					// points, and each distinct point becomes one hub.
					List<XYZ> pts = CurveArrayUtils.GetAllPoints(allCurves, false, false);
					if (pts != null && pts.Count > 0)
					{
						List<XYZ> junctions = PointUtils.GetDistinctPoints(pts);
						if (junctions != null && junctions.Count > 0)
						{
							foreach (XYZ junction in junctions)
							{
								try
								{
									AgaHub hub = new AgaHub();
									hub.Point = junction;
									//find all curves with indentical point
									hub.ElementsInHub.AddRange(
										memebersLocationCurves.Where((x) => x.CurveOfInstance.IsOnCurveByDistance(junction)).Select((x) => x.InstanceElement).ToList()
										);
									hubs.Add(hub);
								}
								catch
								{
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return hubs;
		}

		public static List<FamilyInstanceCurve> ExtractLocationCurvesForTrussMembers(List<Autodesk.Revit.DB.FamilyInstance> members, Autodesk.Revit.DB.Plane trussLocationLinePlane)
		{
			List<FamilyInstanceCurve> toRet = new List<FamilyInstanceCurve>();
			try
			{
				foreach (Autodesk.Revit.DB.FamilyInstance member in members)
				{
					if (member != null)
					{
						// Members without a location curve are skipped, so the result can be
						// shorter than members and is not index-aligned with it.
						Curve memberLc = member.GetLocationCurveCurve();
						if (null != memberLc)
						{
							toRet.Add(new FamilyInstanceCurve(member, memberLc, trussLocationLinePlane));
						}
					}
				}
			}
			catch
			{
			}
			return toRet;
		}

        #endregion


        public static Autodesk.Revit.DB.Structure.Truss NewTruss(Document document, TrussType trussType, Autodesk.Revit.DB.SketchPlane trussSkechPlane, Curve trussCurve)
		{
			// Unpacks the ids of the type and the sketch plane and hands them to the id-based
			// overload.
			return NewTruss(document, trussType.Id, trussSkechPlane.Id, trussCurve);
		}

		public static Autodesk.Revit.DB.Structure.Truss NewTruss(Document document, ElementId trussTypeId, ElementId trussSkechPlaneId, Curve trussCurve)
		{
			// Truss.Create changes the document, so callers need an open transaction.
			return Autodesk.Revit.DB.Structure.Truss.Create(document, trussTypeId, trussSkechPlaneId, trussCurve);
		}

		public static List<Element> GetOrPromptToSelectWoodTruss(UIDocument uiDoc)
		{
			// Reads the current selection limited to the OST_Truss category, then removes trusses
			// whose type reads as metal.
			List<Element> selection = SelectionUtils.GetElementsFromSelection(uiDoc, new List<int> { (int)Autodesk.Revit.DB.BuiltInCategory.OST_Truss });
			if (CollectionUtils.IsNullOrEmptyIList(selection) == false)
			{
				selection.RemoveAll(x => IsMetalTrussByMetalTrussParam(((Truss)x).TrussType));
			}
			if (selection.Count == 0)
			{//only when no acceptable truss in the selection
				ISelectionFilter trussFilter = new WoodTrussSelectionFilter();
				// Prompts with WoodTrussSelectionFilter and a localized message only when no wood
				// truss is left; a null result leaves the list empty.
				Element wallSelected = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, trussFilter, Ac.Mui.Localization.GetString("messagePleaseSelectTruss"), true);
				if (wallSelected != null)
				{
					selection.Add(wallSelected);
				}
			}
			return selection;
		}

		/// <summary>
		/// gets the plane on which is trusses location line drawn
		/// </summary>
		/// <param name="truss"></param>
		/// <returns></returns>
		public static Plane GetTrussLocationLinePlane(this Truss truss)
		{
			Line trussLocationLine = truss.GetLocationCurveLine();
			// The plane is built from a vector perpendicular to the truss location line and from
			// that line's start point.
			return PlaneUtils.NewPlane(VectorUtils.GetPerpendicularVectorToCurveUp(trussLocationLine), trussLocationLine.GetEndPoint(0));
		}

		
	}
}
