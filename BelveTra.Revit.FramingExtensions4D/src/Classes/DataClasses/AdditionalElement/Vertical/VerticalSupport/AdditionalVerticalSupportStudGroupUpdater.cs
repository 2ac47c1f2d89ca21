/*
 * Keeps groups of vertical support studs in step with the frame. Each stud has a GroupUid and a
 * NumberInGroup, and the group's main stud (the one with the lowest NumberInGroup) holds the
 * required member count in Number. Updates first give every ungrouped stud its own group of one.
 * Next they delete each group whose main stud is flagged DeleteGroup. Then they trim or extend
 * each remaining group to the main stud's Number and rebuild every member through
 * VerticalSupportUpdater, collecting members that fail so they can be removed from
 * VerticalSupportStuds. The frame's AdditionalElementsManager lists are shared state that every
 * step changes, and most steps swallow exceptions, so a failure can leave partial changes behind
 * without any signal.
 */
using Ac.ProgressBar;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport
{
	public class AdditionalVerticalSupportStudGroupUpdater
	{
		private readonly WallFramingManager _frameManager;

		private readonly TotalFrame _frame;

		private readonly Autodesk.Revit.DB.Document _doc;

		public AdditionalVerticalSupportStudGroupUpdater(FramingUpdater frameUpdater)
			: this(frameUpdater._frameManager)
		{
		}

		/// <summary>
		/// _frame and _doc are read once here, so the updater keeps working on the frame and
		/// document the manager held at construction.
		/// </summary>
		public AdditionalVerticalSupportStudGroupUpdater(WallFramingManager frameManager)
		{
			_frameManager = frameManager;
			_frame = _frameManager.Frame;
			_doc = _frameManager.FrameHost.Document;
		}

		public void UpdateSupportStuds(List<OrientedXYZBox> openingBoxes, List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
		{
			// Curtain wall hosts first refresh their support studs from the curtain wall model;
			// the common group update then runs for every host.
			if (CurtainWallAnalyzer.IsCurtainWall(_frameManager.FrameHost))
			{
				_frameManager.CurtainWallModel.GetUpdateSupportStudsFromCurtainWall();
			}
			UpdateVerticalSupportStuds(openingBoxes, openingBoxesFromElements);
		}

		private void UpdateVerticalSupportStuds(List<OrientedXYZBox> openingBoxes, List<OrientedBoundingBoxFromElements> openingBoxesFromElement)
		{
			try
			{
				// Nothing runs when the Vertical list is null, even though the groups come from
				// VerticalSupportStuds.
				if (_frame.AdditionalElementsManager.Vertical == null)
				{
					return;
				}
				InitEmptyVerticalSupportStudsGroupValues(_frame);
				// This is a deferred query that is grouped again on each enumeration. The second
				// loop therefore re-reads VerticalSupportStuds and no longer sees groups that the
				// first loop deleted.
				IEnumerable<IGrouping<string, AdditionalVerticalAdditionalStudCreateData>> vsStudsByGUid = from x in _frame.AdditionalElementsManager.VerticalSupportStuds
					group x by x.GroupUid;
				foreach (IGrouping<string, AdditionalVerticalAdditionalStudCreateData> group2 in vsStudsByGUid)
				{
					DeleteAdditionalVerticalSupportStudGroupIfDeleteNeeded(_frame, _doc, group2);
				}
				List<AdditionalVerticalAdditionalStudCreateData> deleteThese = new List<AdditionalVerticalAdditionalStudCreateData>();
				foreach (IGrouping<string, AdditionalVerticalAdditionalStudCreateData> group in vsStudsByGUid)
				{
					// True means the user cancelled through the progress bar; returning here skips
					// the pending removals in deleteThese.
					if (UpdateAdditionalVerticalSupportStudGroup(openingBoxes, group, deleteThese, openingBoxesFromElement))
					{
						return;
					}
				}
				// Failed members are removed only after every group has been processed.
				deleteThese.ForEach(delegate(AdditionalVerticalAdditionalStudCreateData x)
				{
					_frame.AdditionalElementsManager.VerticalSupportStuds.Remove(x);
				});
			}
			catch
			{
			}
		}

		/// <summary>
		/// Rebuilds the group that single belongs to from all studs sharing its GroupUid, then
		/// deletes or updates it. Afterwards it runs ShortUpdate for that group only.
		/// </summary>
		public void UpdateSingleAdditionalVerticalSupportStudAdditionalElement(AdditionalVerticalAdditionalStudCreateData single, List<OrientedXYZBox> openingBoxes, List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
		{
			try
			{
				// Runs before the FindAll so that a single with a blank GroupUid that sits in
				// VerticalSupportStuds gets a GroupUid to match on.
				InitEmptyVerticalSupportStudsGroupValues(_frame);
				List<AdditionalVerticalAdditionalStudCreateData> source = _frame.AdditionalElementsManager.VerticalSupportStuds.FindAll((AdditionalVerticalAdditionalStudCreateData x) => x.GroupUid == single.GroupUid);
				MyGrouping<string, AdditionalVerticalAdditionalStudCreateData> group = new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(single.GroupUid, source);
				if (!DeleteAdditionalVerticalSupportStudGroupIfDeleteNeeded(_frame, _doc, group))
				{
					List<AdditionalVerticalAdditionalStudCreateData> deleteThese = new List<AdditionalVerticalAdditionalStudCreateData>();
					if (UpdateAdditionalVerticalSupportStudGroup(openingBoxes, group, deleteThese, openingBoxesFromElements))
					{
						return;
					}
					deleteThese.ForEach(delegate(AdditionalVerticalAdditionalStudCreateData x)
					{
						_frame.AdditionalElementsManager.VerticalSupportStuds.Remove(x);
					});
					VerticalSupportUpdater.ShortUpdate(_frameManager, single.GroupUid);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns true only on user cancellation; every other failure is swallowed and gives
		/// false. The main segment is the member with the lowest NumberInGroup. On an empty group
		/// Min throws and the main segment stays null.
		/// </summary>
		public bool UpdateAdditionalVerticalSupportStudGroup(List<OrientedXYZBox> openingBoxes, IGrouping<string, AdditionalVerticalAdditionalStudCreateData> group, List<AdditionalVerticalAdditionalStudCreateData> deleteThese, List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
		{
			try
			{
				AdditionalVerticalAdditionalStudCreateData mainGroupSegment = null;
				try
				{
					int minNumber = group.Min((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup);
					mainGroupSegment = group.FirstOrDefault((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup == minNumber);
				}
				catch
				{
				}
				MyGrouping<string, AdditionalVerticalAdditionalStudCreateData> modifiedGroup = new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(group.Key, group);
				modifiedGroup = SyncCount(openingBoxes, group, deleteThese, openingBoxesFromElements, mainGroupSegment, modifiedGroup);
				VerticalSupportUpdater verticalSupportUpdater = new VerticalSupportUpdater(_frameManager, openingBoxes, openingBoxesFromElements);
				foreach (AdditionalVerticalAdditionalStudCreateData segment in modifiedGroup)
				{
					// A blank key makes each segment its own main. Otherwise each member's offsets
					// are computed from the main segment.
					if (string.IsNullOrWhiteSpace(group.Key))
					{
						mainGroupSegment = segment;
					}
					else
					{
						AditionalElementCreator.CalculateOffsetsVertical(mainGroupSegment, segment);
					}
					if (Progress.IsShown && Progress.WasTerminatedByUser)
					{
						return true;
					}
					if (!verticalSupportUpdater.CreateUpdateSupportStud(segment, mainGroupSegment))
					{
						// The null-conditional lets a caller pass null to ignore failed members.
						deleteThese?.Add(segment);
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Makes the member count match the main segment's Number; a blank key leaves the group
		/// unchanged. Example: Number 3 with members numbered 1 to 5 queues 4 and 5 for deletion,
		/// deletes their beams, and returns 1 to 3. Number 3 with one member clones members 2 and 3
		/// from the main one.
		/// </summary>
		private MyGrouping<string, AdditionalVerticalAdditionalStudCreateData> SyncCount(List<OrientedXYZBox> openingBoxes, IGrouping<string, AdditionalVerticalAdditionalStudCreateData> group, List<AdditionalVerticalAdditionalStudCreateData> deleteThese, List<OrientedBoundingBoxFromElements> openingBoxesFromElements, AdditionalVerticalAdditionalStudCreateData mainGroupSegment, MyGrouping<string, AdditionalVerticalAdditionalStudCreateData> modifiedGroup)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(group.Key))
				{
					int requiredGroupSize = mainGroupSegment.Number;
					if (group.Count() > requiredGroupSize)
					{
						List<AdditionalVerticalAdditionalStudCreateData> copyGroup = group.ToList();
						// Surplus members are chosen by NumberInGroup above the required size, not
						// by their position in the group.
						List<AdditionalVerticalAdditionalStudCreateData> removeThese = copyGroup.FindAll((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup > requiredGroupSize);
						removeThese.ForEach(delegate(AdditionalVerticalAdditionalStudCreateData y)
						{
							deleteThese.Add(y);
						});
						removeThese.ForEach(delegate(AdditionalVerticalAdditionalStudCreateData x)
						{
							try
							{
								// Beams leave the document now; the data records are removed later
								// through deleteThese.
								x.CreatedSegment.GetAllBeams(_doc).DeleteElements(_doc);
							}
							catch
							{
							}
                        });
                        copyGroup.RemoveAll((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup > requiredGroupSize);
						modifiedGroup = new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(group.Key, copyGroup);
					}
					else if (group.Count() < requiredGroupSize)
					{
						VerticalSupportUpdater updater = new VerticalSupportUpdater(_frameManager, openingBoxes, openingBoxesFromElements);
						List<AdditionalVerticalAdditionalStudCreateData> newCreatedSegs = new List<AdditionalVerticalAdditionalStudCreateData>();
						// New members are numbered from count+1 to Number, so the existing members
						// are taken to hold 1 to count.
						for (int i = group.Count() + 1; i <= requiredGroupSize; i++)
						{
							AdditionalVerticalAdditionalStudCreateData newSeg = new AdditionalVerticalAdditionalStudCreateData(mainGroupSegment);
							newSeg.CopyFieldsFrom(mainGroupSegment);
							newSeg.NumberInGroup = i;
							AditionalElementCreator.CalculateOffsetsVertical(mainGroupSegment, newSeg);
							newSeg.AdditionalElementTag = mainGroupSegment.AdditionalElementTag;
							// A clone can carry null segment holders; empty ones are created so
							// the lines below can be filled in.
							if (newSeg.StartSegment == null)
							{
								newSeg.StartSegment = new LineBeamAndSegmentUID();
							}
							if (newSeg.EndSegment == null)
							{
								newSeg.EndSegment = new LineBeamAndSegmentUID();
							}
							Autodesk.Revit.DB.Line startLine = newSeg.StartSegment.SegmentLine;
							Autodesk.Revit.DB.Line endLine = newSeg.EndSegment.SegmentLine;
							// A clone without a start line takes a copy of the location line of
							// the main segment's start beam, which is looked up by UniqueId. The
							// end line below is filled the same way.
							if (startLine == null && CollectorUtils.GetElement(_frameManager.FrameHost.Document, mainGroupSegment.StartSegment.SegmentBeamUID) is Autodesk.Revit.DB.FamilyInstance startBeam)
							{
								startLine = startBeam.GetLocationCurveLineAsCopy();
								newSeg.StartSegment.SegmentLine = startLine;
								newSeg.StartSegment.SegmentBeam = startBeam;
								newSeg.StartSegment.SegmentBeamUID = startBeam.UniqueId;
							}
							if (endLine == null && CollectorUtils.GetElement(_frameManager.FrameHost.Document, mainGroupSegment.EndSegment.SegmentBeamUID) is Autodesk.Revit.DB.FamilyInstance endBeam)
							{
								endLine = endBeam.GetLocationCurveLineAsCopy();
								newSeg.EndSegment.SegmentLine = endLine;
								newSeg.EndSegment.SegmentBeam = endBeam;
								newSeg.EndSegment.SegmentBeamUID = endBeam.UniqueId;
							}
							// The result is ignored here; the caller's loop passes every new
							// member through CreateUpdateSupportStud again.
							updater.CreateUpdateSupportStud(newSeg, mainGroupSegment);
							newCreatedSegs.Add(newSeg);
						}
						// New members are added to the manager's Vertical list and to the returned
						// grouping.
						_frame.AdditionalElementsManager.Vertical.AddRange(newCreatedSegs);
						List<AdditionalVerticalAdditionalStudCreateData> copyGroup2 = group.ToList();
						copyGroup2.AddRange(newCreatedSegs);
						modifiedGroup = new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(group.Key, copyGroup2);
					}
				}
			}
			catch
			{
			}
			return modifiedGroup;
		}

		public static void FixOldAdditionalStudFamilyStartEndAngleSituation(TotalFrame frame, Autodesk.Revit.DB.Element additionalBeam)
		{
			try
			{
				// Clears RIGHT_SIDE only when wood-element formulas are off and the global state
				// reports a wood wall.
				if (!frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements && GLOBAL_STATE.IsWoodWall())
				{
					additionalBeam.SetParameterValue(GLOBAL_PARAMETERS.RIGHT_SIDE, false);
				}
			}
			catch
			{
			}
		}

		public static void FixOldAdditionalStudFamilyStartEndAngleSituationNonAdditionsStud(TotalFrame frame, Autodesk.Revit.DB.Element additionalBeam)
		{
			try
			{
				// Unlike the method above, this checks only the formula setting, and it sets the
				// side to Right through VerticalFrameSegment.
				if (!frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements)
				{
					VerticalFrameSegment.SetSideParameterToBeam(additionalBeam, FrameSide.Right);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Each stud with a blank GroupUid gets a new GUID and Number and NumberInGroup set to 1,
		/// making a group of one whose required size is one. Studs that already have a group are
		/// left alone, so repeated calls change nothing more.
		/// </summary>
		private static void InitEmptyVerticalSupportStudsGroupValues(TotalFrame totalWallFrame)
		{
			List<AdditionalVerticalAdditionalStudCreateData> ungroupedStuds = totalWallFrame.AdditionalElementsManager.VerticalSupportStuds.FindAll((AdditionalVerticalAdditionalStudCreateData x) => string.IsNullOrWhiteSpace(x.GroupUid));
			foreach (AdditionalVerticalAdditionalStudCreateData item in ungroupedStuds)
			{
				item.Number = 1;
				item.NumberInGroup = 1;
				item.GroupUid = Guid.NewGuid().ToString();
			}
		}

		/// <summary>
		/// Returns true only when the main stud is flagged DeleteGroup.
		/// </summary>
		public static bool DeleteAdditionalVerticalSupportStudGroupIfDeleteNeeded(TotalFrame frame, Autodesk.Revit.DB.Document doc, IGrouping<string, AdditionalVerticalAdditionalStudCreateData> group)
		{
			bool result = false;
			try
			{
				AdditionalVerticalCreateData mainStudInGroup = null;
				try
				{
					int minNumber = group.Min((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup);
					mainStudInGroup = group.FirstOrDefault((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup == minNumber);
				}
				catch
				{
				}
				if (mainStudInGroup != null && mainStudInGroup.DeleteGroup)
				{
					// All beams are removed before any record. If an exception occurs during beam
					// removal, every record stays in the list and the method returns false.
					group.ToList().ForEach(delegate(AdditionalVerticalAdditionalStudCreateData x)
					{
						x.CreatedSegment.ProfileCurve.RemoveAllBeams(doc);
					});
					group.ToList().ForEach(delegate(AdditionalVerticalAdditionalStudCreateData x)
					{
						frame.AdditionalElementsManager.VerticalSupportStuds.Remove(x);
					});
					result = true;
				}
			}
			catch
			{
			}
			return result;
		}
	}
}
