/*
 * Lets the user add extra framing members to an existing frame by picking elements in the Revit
 * model. There are three kinds: horizontal noggings spanning two picked vertical studs, vertical
 * additional studs measured from a picked stud, and support studs between two picked horizontal
 * members. The picks fill a create-data object, which the user edits in a MainWindow dialog.
 * Copies are then made for the requested number, with offsets stepped by spacing, and they are
 * either built directly with a short update or stored in the frame's additional-elements manager
 * and rebuilt by a full FramingUpdater pass. A separate static path deletes additional elements
 * from multi-selected studs, frame by frame.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.AdditionalStud;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Utilities.GenericUtils;
using Ac.Mui;
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement
{
	public class AditionalElementCreator
	{
		#region Constructor

		private readonly UIDocument _uiDoc;
		private readonly Document _doc;

		/// <summary>
		/// Host and frame of the current run. They stay null until the first pick or frame
		/// selection sets them, and PickStudFromCurrentFrame reads that null state to choose
		/// between picking in any frame and picking only in this frame.
		/// </summary>
		private FramingHost _currentHostObject;
		private TotalFrame _currentFrame;

		/// <summary>
		/// Opening boxes that InitOpeningBoxes fills on first need and then reuses for every later
		/// element of the same run.
		/// </summary>
		private List<OrientedXYZBox> _openingBoxes;
		private List<OrientedBoundingBoxFromElements> _openingBoxesFromElements;
		private List<OrientedXYZBox> _tJoinBoxesFromGaps;
		/// <summary>
		/// Title for the settings dialogs; it is passed on to the fresh instance that
		/// AddAdditionalElements creates.
		/// </summary>
		private readonly string _formCaption;

		public AditionalElementCreator(UIDocument uiDoc, string formCaption)
		{
			_formCaption = formCaption;
			_uiDoc = uiDoc;
			_doc = uiDoc.Document;
		}

		#endregion

		/// <summary>
		/// Entry point. Any exception thrown while placing is swallowed, and Cancelled is returned
		/// only if the placing call itself never completes.
		/// </summary>
		public Result AddAdditionalElements(AdditionalElementType addType)
		{
			Result res = Result.Cancelled;
			try
			{
				// A new instance is used so the per-run fields (host, frame, cached opening boxes)
				// start empty on every call, whatever state this instance holds.
				AditionalElementCreator avc = new AditionalElementCreator(_uiDoc, _formCaption);
				res = avc.StartPlacingAdditionalElements(addType);
			}
			catch (Exception ex)
			{
			}

			return res;
		}



		/// <summary>
		/// Returns Succeeded whenever placing returns, even when the user cancels a pick or the
		/// dialog, because PlaceAdditionalElement catches everything itself.
		/// </summary>
		private Result StartPlacingAdditionalElements(AdditionalElementType addType = AdditionalElementType.Horizontal)
		{
			PlaceAdditionalElement(addType);

			return Result.Succeeded;
		}

		/// <summary>
		/// Runs in two phases. First it collects a start element and the frame it belongs to, and
		/// exits silently if that fails. Then it branches on the type into the horizontal workflow
		/// or the vertical/support workflow, each of which ends with a frame update and
		/// persistence.
		/// </summary>
		private void PlaceAdditionalElement(AdditionalElementType addType)
		{
			try
			{
				// Get Start
				XYZ startPickedPoint = null;
				FamilyInstance pickedStartStud = null;
				bool canPlaceAdd = false;

				if (addType == AdditionalElementType.Horizontal)
				{
					// With the host and frame fields still null, this first pick may land in any
					// frame and sets _currentHostObject and _currentFrame from the picked stud.
					PickStudFromCurrentFrame(out startPickedPoint, out pickedStartStud, AdditionalElementType.Horizontal);
					canPlaceAdd = pickedStartStud != null;
				}
				else
				{
					FamilyInstance hostFamilyInstance = null;
					XYZ pickedEndPoint;
					WallAndFrames wallAndFrame = null;
					// A support stud starts from a horizontal member that carries frame data; the
					// frame is taken from that member.
					if (addType == AdditionalElementType.SupportStudVertical)
					{
						var filter = new OnlyHorizontalStudWithFrameDataSelectionFilter(_doc);
						string mess = Localization.GetString("messageSelectHorizontalElement");
						FamilyInstance hostToSelectFrom =
							WallStudSelectionManager.GetSingleStud(_uiDoc, out pickedEndPoint, mess, filter);
						if (hostToSelectFrom != null)
						{
							TotalFrame wf = ExtractFrameRelatedDataFromElement.GetFrameFromStud(hostToSelectFrom);
							if (wf != null)
							{
								FramingHost currentWallH =
									ExtractFrameRelatedDataFromElement.
										GetFramedHostObjectFromStud(hostToSelectFrom);
								wallAndFrame = new WallAndFrames(currentWallH) {Frames = new List<TotalFrame> {wf}};
								hostFamilyInstance = hostToSelectFrom;
								// Arc-shaped hosts are not supported for support studs, so the run
								// ends without placing anything.
								if (wallAndFrame.IsArc(false))
								{
									return;
								}
							}
						}
						
					}
					else
					{
						// Vertical studs start by selecting a frame through one of its studs;
						// hostFamilyInstance receives the stud that was clicked.
						wallAndFrame = WallStudSelectionManager.GetSingleFrameFromStud(_uiDoc, out hostFamilyInstance, out pickedEndPoint, false,
							FramingLocalizationUtils.GetString("globalMessageSelectFrameToAddAdditionalStudTo"));
					}

					// Only the first frame of the selection is used, and it becomes the frame for
					// every later pick and update.
					if (wallAndFrame?.Frames != null && wallAndFrame.Frames.Count > 0)
					{
						_currentHostObject = wallAndFrame.FrameHost;
						_currentFrame = wallAndFrame.Frames[0];

						if (addType != AdditionalElementType.SupportStudVertical)
						{
							if (_currentFrame.FindVerticalSegmentByBeamUid(hostFamilyInstance.UniqueId) !=
							    null) // can place since verticla segement is selected under which new will be placed
							{
								pickedStartStud = hostFamilyInstance;
								startPickedPoint = pickedEndPoint;
							}
						}
						else
						{
							if (_currentFrame.SearchAnyHorizontalStud(hostFamilyInstance.UniqueId, _doc) !=
							    null) // can place since horizontal element is selected on which new will be placed
							{
								pickedStartStud = hostFamilyInstance;
								startPickedPoint = pickedEndPoint;
							}
						}

						// A plain vertical stud may continue without a valid start stud, because
						// the loop below picks a new one whenever pickedStartStud is null.
						canPlaceAdd = pickedStartStud != null || addType == AdditionalElementType.Vertical;
					}
				}

				if (canPlaceAdd)
				{
					if (addType == AdditionalElementType.Horizontal)
					{
						XYZ endPickedPoint;
						FamilyInstance pickedEndStud;
						// The host and frame fields are now set, so this second pick is limited to
						// vertical studs of the same frame.
						PickStudFromCurrentFrame(out endPickedPoint, out pickedEndStud, AdditionalElementType.Horizontal);
						if (pickedEndStud != null)
						{
							#region Horizontal

							// The manager is created before its settings are read, so the first
							// addition to a frame has defaults to start from.
							_currentFrame.InitAdditionalManagerIfEmpty();

							AdditionalElementCreateData createData =
								new AdditionalElementCreateData(_currentFrame.AdditionalElementsManager.AdditionalHorizontalElementSettings);

							createData.AddType = addType;
							// This value is provisional; it is computed again from the settings
							// the user confirms in the dialog.
							createData.DistanceFromMeasureSegment =
								CalculateOffsetsHorizontalMainElement(_currentFrame.AdditionalElementsManager.AdditionalHorizontalElementSettings);

							createData.StartSegment =
								new LineBeamAndSegmentUID(pickedStartStud.GetLocationCurveLineAsCopy(), "-1-", pickedStartStud, StudType.INVALID);
							createData.EndSegment =
								new LineBeamAndSegmentUID(pickedEndStud.GetLocationCurveLineAsCopy(), "-1-", pickedEndStud, StudType.INVALID);

							createData.StartSegment.PickedSegmentPoint = startPickedPoint;
							createData.EndSegment.PickedSegmentPoint = endPickedPoint;

							try
							{
								// The ends are put in frame order. If the picks run against
								// StartToEndDirection, the dot product is negative and start and
								// end are swapped. For example, with a direction of (1,0,0), a
								// vector pointing towards -X gives a negative product, so the stud
								// picked second becomes StartSegment.
								XYZ vect = VectorUtils.GetVector(startPickedPoint, endPickedPoint);
								if (_currentFrame.CommonWallFrameInfo.StartToEndDirection
									    .GetXYZ().DotProduct(vect) < 0)
								{
									createData.EndSegment =
										new LineBeamAndSegmentUID(pickedStartStud.GetLocationCurveLineAsCopy(),
											"-1-",
											pickedStartStud, StudType.INVALID);
									createData.StartSegment =
										new LineBeamAndSegmentUID(pickedEndStud.GetLocationCurveLineAsCopy(), "-1-",
											pickedEndStud, StudType.INVALID);

									createData.EndSegment.PickedSegmentPoint = startPickedPoint;
									createData.StartSegment.PickedSegmentPoint = endPickedPoint;
								}
							}
							catch (Exception ex)
							{
							}

							// One element by default; the dialog can raise this value to place a
							// spaced group.
							createData.Number = 1;

							// Nothing is created unless the dialog is closed with a positive
							// result. The code below reads createData as it is after the dialog.
							if (LetUserModifyCreateData(createData))
							{
								try
								{

									// ReSharper disable once RedundantAssignment
									bool fromStartWasChanged = false;
									// ReSharper disable once RedundantAssignment
									bool fromEndWasChanged = false;

									try
									{
										// Maps each picked stud to the vertical segment that owns
										// it, so the nogging is anchored by segment UID and not by
										// a particular beam instance.
										VerticalFrameSegment fromVerticalSegment =
											_currentFrame.FindVerticalSegmentByBeamUid(createData.StartSegment
												.SegmentBeamUID);

										VerticalFrameSegment toVerticalSegment =
											_currentFrame.FindVerticalSegmentByBeamUid(createData.EndSegment
												.SegmentBeamUID);

										// From
										string beamNumberInVerticalSegment;
										VerticalFrameSegment
											originalSegmentFromStud = VerticalFreeNoggingsFromHorSplitter
												.GetVerticalOriginalSegmentFromSplitedStudInstaceUid(_currentFrame,
													_doc,
													createData.StartSegment
														.SegmentBeamUID,
													out beamNumberInVerticalSegment);

										// When the picked beam is a piece of a stud that was
										// split, the end is re-anchored to the original segment.
										// The beam and line references are cleared so that the end
										// is found by BeamIndexInSegment.
										if (originalSegmentFromStud !=
										    null) // means stud is one of the splitted beams in new stud vertical
										{
											fromStartWasChanged = true;
											fromVerticalSegment = originalSegmentFromStud;
											createData.StartSegment.SegmentUID =
												fromVerticalSegment
													.UID; // assign new segment so stud will be insertid into this segment

											createData.StartSegment.SegmentLine = null;
											createData.StartSegment.SegmentBeam =
												null; // so it will be possible to locate index of stud
											createData.StartSegment.SegmentBeamUID =
												null; // so it will be possible to locate index of stud
										}
										else
										{
											if (fromVerticalSegment != null)
												createData.StartSegment.SegmentUID = fromVerticalSegment.UID;
										}

										// The beam index comes from the split lookup when it gave
										// one; otherwise it is searched in the frame from the beam
										// UID.
										if (string.IsNullOrWhiteSpace(beamNumberInVerticalSegment))
										{
											LineBeamAndSegmentUID seg = createData.StartSegment;
											createData.StartSegment.BeamIndexInSegment =
												SearchInFrameUtils.GetBeamNumberInSegment(_currentFrame,
													seg.SegmentBeamUID,
													_currentHostObject.Document);
										}
										else createData.StartSegment.BeamIndexInSegment = beamNumberInVerticalSegment;

										// To
										string beamNumberInVerticalSegmentTo;
										VerticalFrameSegment
											originalSegmentToStud = VerticalFreeNoggingsFromHorSplitter
												.GetVerticalOriginalSegmentFromSplitedStudInstaceUid(_currentFrame,
													_doc,
													createData.EndSegment
														.SegmentBeamUID,
													out beamNumberInVerticalSegmentTo);

										if (originalSegmentToStud !=
										    null) // means stud is one of the splitted beams in new stud vertical
										{
											fromEndWasChanged = true;
											toVerticalSegment = originalSegmentToStud;
											createData.EndSegment.SegmentUID =
												toVerticalSegment.UID; // assign new segment so stud will be insertid into this segment
											createData.EndSegment.SegmentLine = null;
											createData.EndSegment.SegmentBeam =
												null; // so it will be possible to locate index of stud
											createData.EndSegment.SegmentBeamUID =
												null; // so it will be possible to locate index of stud
										}
										else
										{
											if (toVerticalSegment != null)
												createData.EndSegment.SegmentUID = toVerticalSegment.UID;
										}

										if (string.IsNullOrWhiteSpace(beamNumberInVerticalSegmentTo))
										{
											LineBeamAndSegmentUID seg = createData.EndSegment;
											createData.EndSegment.BeamIndexInSegment =
												SearchInFrameUtils.GetBeamNumberInSegment(_currentFrame,
													seg.SegmentBeamUID,
													_currentHostObject?.Document);
										}
										else
											createData.EndSegment.BeamIndexInSegment = beamNumberInVerticalSegmentTo;
									}
									catch (Exception ex)
									{
									}

									// True if either end lies on a split stud. In that case the
									// direct creation path cannot be used, and the stored data is
									// rebuilt by a full update.
									var fromOrToVerticalWasChanged = fromStartWasChanged | fromEndWasChanged;


#region Progress

									// The progress window is hidden in the finally block below,
									// whichever path runs.
									FramingUpdater.StartProgress(
										true);
									Progress.SetComment(Localization.GetString("messageUpdatingAdditionalElements"));

#endregion

									// The confirmed settings are written back to the frame
									// manager, and the next horizontal addition on this frame
									// seeds its create data from them.
									createData.DistanceFromMeasureSegment =
										CalculateOffsetsHorizontalMainElement(createData.NoggingSettings);
									_currentFrame.AdditionalElementsManager.AdditionalHorizontalElementSettings =
										createData.NoggingSettings;

									if (!createData.SplitCrossedStuds &&
									    !fromOrToVerticalWasChanged)
									{
										// One group UID ties all copies together; the short update
										// uses it to locate this group.
										string groupUid = Guid.NewGuid().ToString();

										WallFramingManager frameManager = new WallFramingManager(_currentHostObject,
											_currentFrame.LayerInfo.MainLayer, _currentFrame.DefaultFrameInfo,
											_currentFrame);

										// Each copy gets its own NumberInGroup, starting at 1, and
										// CalculateOffsetsHorizontal derives its offset from that
										// number. Array1.Number keeps the full group size on each
										// copy.
										for (int i = 0; i < createData.Number; i++)
										{
											// create copies and iterate by number
											AdditionalElementCreateData hData = new AdditionalElementCreateData(createData);
											hData.GroupUid = groupUid;
											hData.NumberInGroup = i + 1;

											CalculateOffsetsHorizontal(createData, hData);
											hData.NoggingSettings.Settings.Array1.Number = createData.Number;

											// Short-bay settings and long noggings use different
											// creators; only the long creator needs the opening
											// boxes.
											if (createData.NoggingSettings.Settings.IsShortBays())
											{
												FramingUpdater updater =
													FramingUpdater.GetUpdaterForFrame(_currentHostObject, _currentFrame);
												AdditionalHorizontalShortNoggingsCreator creator =
													new AdditionalHorizontalShortNoggingsCreator(_currentHostObject,
														frameManager,
														updater);
												creator.Create(hData, createData, i + 1);
											}
											else
											{
												InitOpeningBoxes(frameManager);

												AdditionalHorizontalLongNoggingsCreator creator =
													new AdditionalHorizontalLongNoggingsCreator(_currentFrame,
														_currentHostObject,
														frameManager,
														_openingBoxes);
												creator.CreateUpdate(hData, createData, i + 1);
											}
										}

										// Inside this block both split conditions are already
										// false, so this depends only on the global short-update
										// setting.
										bool useShortUpdate = createData.SplitCrossedStuds == false && !fromOrToVerticalWasChanged &&
										                      GLOBAL_SETTINGS.UseShortUpdateWerePossible;

										if (useShortUpdate)
										{
											HorizontalAdditionalNoggingCustomUpdater.ShortUpdate(frameManager,
												groupUid);
											_currentFrame.PersistOn(_currentHostObject,
												_currentFrame.LayerInfo.MainLayer);
										}

										// Runs whether or not the short update ran.
										frameManager.SetCurrentlayerWidthToVerticalBeams();
									}

									// In the split path nothing is built directly. The group is
									// stored in the manager's Horizontal list, and the whole frame
									// is regenerated from it.
									if (createData.SplitCrossedStuds || fromOrToVerticalWasChanged)
									{
										// next store all data
										try // Sets beam and beam index from Original vertical element
										{
											// Both ends are resolved again, falling back to a
											// plain segment lookup. Each end found gets its
											// segment UID and beam index, and its beam references
											// are cleared, so the full update anchors it by index.
											VerticalFrameSegment originalSegmentFromStud =
												VerticalFreeNoggingsFromHorSplitter
													.GetVerticalOriginalSegmentFromSplitedStudInstaceUid(
														_currentFrame, _doc,
														createData.StartSegment.SegmentBeamUID, out string index);

											if (originalSegmentFromStud == null)
											{
												originalSegmentFromStud =
													_currentFrame.FindVerticalSegmentByBeamUid(createData
														.StartSegment.SegmentBeamUID);
											}

											VerticalFrameSegment originalSegmentToStud =
												VerticalFreeNoggingsFromHorSplitter
													.GetVerticalOriginalSegmentFromSplitedStudInstaceUid(
														_currentFrame, _doc,
														createData.EndSegment.SegmentBeamUID, out string indexTo);

											if (originalSegmentToStud == null)
											{
												originalSegmentToStud = _currentFrame.FindVerticalSegmentByBeamUid(createData.EndSegment.SegmentBeamUID);
											}

											// item1
											if (originalSegmentFromStud != null)
											{
												if (string.IsNullOrWhiteSpace(index))
												{
													LineBeamAndSegmentUID seg = createData.StartSegment;
													createData.StartSegment.BeamIndexInSegment =
														SearchInFrameUtils.GetBeamNumberInSegment(_currentFrame,
															seg.SegmentBeamUID,
															_currentHostObject.Document);
												}
												else
												{
													createData.StartSegment.BeamIndexInSegment = index;
												}

												createData.StartSegment.SegmentUID = originalSegmentFromStud.UID;
												createData.StartSegment.SegmentLine = null;
												createData.StartSegment.SegmentBeam = null;
												createData.StartSegment.SegmentBeamUID = null;
											}

											// item2
											if (originalSegmentToStud != null)
											{
												if (string.IsNullOrWhiteSpace(indexTo))
												{
													LineBeamAndSegmentUID seg = createData.EndSegment;
													createData.EndSegment.BeamIndexInSegment =
														SearchInFrameUtils.GetBeamNumberInSegment(_currentFrame,
															seg.SegmentBeamUID,
															_currentHostObject.Document);
												}
												else
												{
													createData.EndSegment.BeamIndexInSegment = indexTo;
												}

												createData.EndSegment.SegmentUID = originalSegmentToStud.UID;
												createData.EndSegment.SegmentLine = null;
												createData.EndSegment.SegmentBeam = null;
												createData.EndSegment.SegmentBeamUID = null;
											}
										}
										catch
										{
										}

										string groupUid = Guid.NewGuid().ToString();

										for (int i = 0; i < createData.Number; i++)
										{
											// create copies and iterate by number
											AdditionalElementCreateData hData = new AdditionalElementCreateData(createData);
											hData.GroupUid = groupUid;
											hData.NumberInGroup = i + 1;

											// The offsets follow the same per-copy arithmetic as
											// in the direct path, so both paths place a group at
											// the same positions.
											CalculateOffsetsHorizontal(createData, hData);
											hData.NoggingSettings.Settings.Array1.Number = createData.Number;

											_currentFrame.AdditionalElementsManager.Horizontal.Add(hData);
										}

										WallFramingManager frameManager = new WallFramingManager(_currentHostObject,
											_currentFrame.LayerInfo.MainLayer, _currentFrame.DefaultFrameInfo,
											_currentFrame);
										FramingUpdater updater =
											FramingUpdater.GetUpdaterForFrame(_currentHostObject, _currentFrame);
										// The updater is given a manager built for this host,
										// layer and frame before the frame is updated and its
										// changes persisted.
										updater._frameManager = frameManager;
										updater.UpdateFrame(_currentFrame, true);
										updater.PersistChanges();
									}
									else
									{
										// When short updates are disabled, the elements created
										// directly above are followed by a full frame update.
										if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible)
										{
											FramingUpdater updater =
												FramingUpdater.GetUpdaterForFrame(_currentHostObject,
													_currentFrame);
											updater.UpdateFrame(_currentFrame, true);
										}
									}
								}
								finally
								{
									if (Progress.IsShown == true)
									{
										Progress.Hide(true);
									}
								}
							}
							
							#endregion
						}
					}
					else
					{
						// Vertical and support-stud workflow. Support studs are built from two
						// horizontal members; plain vertical studs are built from a start stud
						// plus offset settings.
						_currentFrame.InitAdditionalManagerIfEmpty();

						AdditionalVerticalCreateData createData = null;

						if (addType == AdditionalElementType.SupportStudVertical)
						{
							// Asks for the second horizontal member and replaces createData with
							// support-stud data ordered from bottom to top.
							pickedStartStud = GetCreateDataSupportStud(pickedStartStud, ref startPickedPoint, ref createData);
						}
						else
						{
							createData = new AdditionalVerticalCreateData(
								_currentFrame.AdditionalElementsManager.AdditionalVerElementSettings)
							{
								StartSegment =
									new LineBeamAndSegmentUID(pickedStartStud.GetLocationCurveLineAsCopy(), "-1-", pickedStartStud,
										StudType.INVALID) { PickedSegmentPoint = startPickedPoint }
							};
						}

						// When the measure direction is not from the frame's start or end, the
						// side defaults to Right before the dialog opens.
						if(MeasureDirectionUtils.IsFromStartOrEnd(createData.Settings.LockToElementSettings.LockDirectionForm) == false)
						{
							createData.Settings.LockToElementSettings.DirectionFromSelected = InsertDirection.Right;
						}

						// fromStartOrEndContinueSet is set when a stud from another frame was
						// picked, and it disables the short update. crossStudSet records that the
						// loop got as far as building at least one element, which makes the
						// finally block update the frame.
						bool fromStartOrEndContinueSet = false;
						bool crossStudSet = false;
						try
						{
							if (LetUserModifyCreateData(createData, addType))
							{
								try
								{
									#region Progress

									FramingUpdater.StartProgress(true);
									Progress.SetComment(Localization
										.GetString("messageUpdatingAdditionalElements"));

									#endregion

									// The confirmed data becomes the frame's vertical defaults.
									// Support-stud data built during the loop is seeded from these
									// defaults, so the dialog choices carry over.
									_currentFrame.AdditionalElementsManager.AdditionalVerElementSettings = createData;

									createData.NumberInGroup = 1;
									// DistanceFromLock is set to Offset, so the group's main data
									// starts at the first element's position.
									createData.Settings.LockToElementSettings.DistanceFromLock =
										createData.Settings.LockToElementSettings.Offset;

									var groupUid = Guid.NewGuid().ToString();
									createData.GroupUid = groupUid;

									// One element per number. An early return during a pick still
									// passes through both finally blocks, so the elements already
									// added are updated and persisted.
									for (int num = 0; num < createData.Number; num++)
									{
										// A new reference is picked when none exists, and before
										// every element when measuring from a stud in another
										// frame with FromSelectedExternal.
										if (pickedStartStud == null || (createData.Settings.LockToElementSettings.LockDirectionForm ==
										                              MeasureDirection.FromSelectedExternal &&
										                              addType == AdditionalElementType.Vertical)
										) // pick new tan segment
										{
											if (addType == AdditionalElementType.SupportStudVertical)
											{
												// Support studs need two picks on each pass: this
												// one, and the second horizontal member asked for
												// inside GetCreateDataSupportStud.
												PickStudFromCurrentFrame(out startPickedPoint, out pickedStartStud,
													AdditionalElementType.SupportStudVertical);
												pickedStartStud = GetCreateDataSupportStud(pickedStartStud, ref startPickedPoint,
													ref createData);
											}
											else if (createData.Settings.LockToElementSettings.LockDirectionForm == MeasureDirection.FromSelected)
											{
												PickStudFromCurrentFrame(out startPickedPoint, out pickedStartStud, AdditionalElementType.Vertical);
												if (pickedStartStud != null)
												{
													createData.StartSegment =
														new LineBeamAndSegmentUID(pickedStartStud.GetLocationCurveLineAsCopy(),
															"-1-", pickedStartStud, StudType.INVALID)
														{ PickedSegmentPoint = startPickedPoint };
												}
												else
												{
													return;
												}
											}
											else if (createData.Settings.LockToElementSettings.LockDirectionForm ==
											         MeasureDirection.FromSelectedExternal)
											{
												// The stud may belong to any frame, which is why the
												// short update is turned off for this run.
												PickStudFromAnyFrame(out startPickedPoint, out pickedStartStud, AdditionalElementType.Vertical);
												if (pickedStartStud != null)
												{
													fromStartOrEndContinueSet = true;
													createData.StartSegment =
														new LineBeamAndSegmentUID(pickedStartStud.GetLocationCurveLineAsCopy(),
															"-1-", pickedStartStud, StudType.INVALID)
														{ PickedSegmentPoint = startPickedPoint };
												}
												else
												{
													return;
												}
											}
											else
											{
												createData.StartSegment.SegmentBeamUID = "FromStartEndOfFrame";
											}
										}


										// If the reference stud belongs to one of this frame's
										// vertical segments, its segment UID is stored so that the
										// element stays tied to that segment.
										VerticalFrameSegment selectedFromOrEndVerticalSegment = _currentFrame.
												FindVerticalSegmentByBeamUid(createData.StartSegment
													.SegmentBeamUID);
										if (selectedFromOrEndVerticalSegment != null)
										{
											createData.StartSegment.SegmentUID =
												selectedFromOrEndVerticalSegment.UID;
										}
										if (!crossStudSet)
										{
											crossStudSet = true;
										}
										// Builds the copy for this number, with its offset stepped
										// by spacing and its own start segment.
										AdditionalVerticalCreateData createDataByNumber =
											FormCreateByNumber(createData, pickedStartStud, startPickedPoint,
												groupUid,
												num);

										// Support studs are built right away. They are added to
										// VerticalSupportStuds only if the updater reports
										// success, but the frame is persisted either way.
										if (createDataByNumber is AdditionalVerticalAdditionalStudCreateData)
										{
											WallFramingManager frameManagerTempVerRef =
												new WallFramingManager(_currentHostObject,
													_currentFrame.LayerInfo.MainLayer,
													_currentFrame.DefaultFrameInfo, _currentFrame);
											InitOpeningBoxes(frameManagerTempVerRef);
											VerticalSupportUpdater supportUpdater =
												new VerticalSupportUpdater(frameManagerTempVerRef, _openingBoxes,
													_openingBoxesFromElements);

											if (supportUpdater.CreateUpdateSupportStud(
												createDataByNumber as AdditionalVerticalAdditionalStudCreateData,
												createData as AdditionalVerticalAdditionalStudCreateData)
											)
											{
												_currentFrame.AdditionalElementsManager.
													VerticalSupportStuds.Add(
														createDataByNumber as
														AdditionalVerticalAdditionalStudCreateData);
											}

											_currentFrame.PersistOn(_currentHostObject,
												_currentFrame.LayerInfo.MainLayer);
										}
										else
										{
											// Plain vertical studs are stored and persisted here,
											// and their geometry is made by the update in the
											// finally block.
											_currentFrame.AdditionalElementsManager.Vertical.Add(createDataByNumber);
											_currentFrame.PersistOn(_currentHostObject,
												_currentFrame.LayerInfo.MainLayer);
										}
									}
								}
								finally
								{
									if (Progress.IsShown == true)
									{
										Progress.Hide(true);
									}
								}
							}
						}
						finally
						{
							// Runs even after an early return or a failure, as long as the loop
							// reached at least one element.
							if (crossStudSet)
							{
								// The short update rebuilds only the group described by
								// createData; otherwise the whole frame is regenerated with a new
								// WallFramingManager.
								bool useShortUpdate =
									fromStartOrEndContinueSet == false &&
									GLOBAL_SETTINGS.UseShortUpdateWerePossible;

								if (useShortUpdate)
								{
									FramingUpdater updater =
										FramingUpdater.GetUpdaterForFrame(_currentHostObject, _currentFrame);

									if (createData is AdditionalVerticalAdditionalStudCreateData)
									{
										new AdditionalVerticalSupportStudGroupUpdater(updater).UpdateSingleAdditionalVerticalSupportStudAdditionalElement(
											createData as AdditionalVerticalAdditionalStudCreateData,
											FrameBoxes.GetOpeningBoxesNoHeightWidth(updater._frameManager),
											updater.GetOpeningBoxesFromElements(true));
									}
									else
									{
										new AdditionalStudUpdater(updater._frameManager.FrameHost.Document)
											.UpdateSingleAdditionalVerticalAdditionalElement(
												updater,
												createData, _currentFrame, updater._frameManager,
												FrameBoxes.GetOpeningBoxesNoHeightWidth(updater._frameManager),
												updater.GetOpeningBoxesFromElements(true));
									}

									_currentFrame.PersistOn(_currentHostObject, _currentFrame.LayerInfo.MainLayer);
								}
								else
								{
									WallFramingManager frameManager = new WallFramingManager(_currentHostObject,
										_currentFrame.LayerInfo.MainLayer, _currentFrame.DefaultFrameInfo,
										_currentFrame);

									IFrameUpdate updater =
										new FramingUpdater(_currentHostObject, _currentFrame)
											{ _frameManager = frameManager };

									updater.Update(_currentFrame);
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
		/// Computes the opening boxes once per run and reuses them, even after elements have been
		/// added to the frame.
		/// </summary>
		private void InitOpeningBoxes(WallFramingManager framingManager)
		{
			if (_openingBoxes == null)
			{
				_openingBoxes = FrameBoxes.GetOpeningBoxesNoHeightWidth(framingManager);
			}
		}

		/// <summary>
		/// Makes the create data for the i-th element of a group (i is zero-based). The subclass is
		/// kept, so support-stud data stays support-stud data. The offset is computed from the
		/// group's main data, and the start segment is rebuilt from the given stud while keeping
		/// the main data's segment UID.
		/// </summary>
		public static AdditionalVerticalCreateData FormCreateByNumber(AdditionalVerticalCreateData createData,
		                                                              FamilyInstance pickedStartStud,
		                                                              XYZ pickedStartPoint, string groupUid, int i)
		{
			AdditionalVerticalCreateData vData = new AdditionalVerticalCreateData();
			if (createData is AdditionalVerticalAdditionalStudCreateData)
			{
				vData = new AdditionalVerticalAdditionalStudCreateData();
			}

			vData.CopyFieldsFrom(createData);
			vData.GroupUid = groupUid;
			vData.NumberInGroup = i + 1;

			CalculateOffsetsVertical(createData, vData);

			vData.StartSegment = new LineBeamAndSegmentUID(pickedStartStud.GetLocationCurveLineAsCopy(), "-1-", pickedStartStud, StudType.INVALID);
			vData.StartSegment.PickedSegmentPoint = pickedStartPoint;
			vData.StartSegment.SegmentUID = createData.StartSegment.SegmentUID;

			return vData;
		}

		/// <summary>
		/// Only for main horizontal element
		/// </summary>
		private static double CalculateOffsetsHorizontalMainElement(NoggingSettings additionalHorElementSettings)
		{
			try
			{
				return additionalHorElementSettings.Settings.Array1.Offset;
			}
			catch
			{
			}

			return 0;
		}


		/// <summary>
		/// Asks the user for a second horizontal member in the current frame. If none is picked,
		/// createData and the returned stud stay as they were.
		/// </summary>
		private FamilyInstance GetCreateDataSupportStud(FamilyInstance pickedStartStud,
			ref XYZ pickedStartPoint, ref AdditionalVerticalCreateData createData)
		{
			XYZ endPickedPoint = null;

			var filter = new OnlyHorizontalStudSelectionFilter(_currentFrame);
			string mess = Localization.GetString("messageSelectHorizontalElement");

			FamilyInstance pickedStudWithFrame = StudSelectionManager.GetSingleStud(_uiDoc, _currentFrame, out endPickedPoint, mess, filter);

			if (pickedStudWithFrame != null)
			{
				pickedStartStud = GetCreateDataSupportStud(pickedStartStud, ref pickedStartPoint, ref createData,
					pickedStudWithFrame, endPickedPoint,
					_currentFrame, _doc);
			}

			return pickedStartStud;
		}


		/// <summary>
		/// Both members must be found as horizontal studs of the frame; otherwise, or on any
		/// exception, createData is left unchanged and the start stud is returned unchanged. On
		/// success createData is replaced with single-element support-stud data, and the returned
		/// stud is the lower member, which may be the one passed as pickedEndPlate.
		/// </summary>
		public static FamilyInstance GetCreateDataSupportStud(FamilyInstance pickedStartStud, ref XYZ pickedStartPoint, ref AdditionalVerticalCreateData createData,
			FamilyInstance pickedEndPlate, XYZ pickedEndPoint, TotalFrame currentWallFrame, Document doc)
		{
			try
			{
				VerticalFrameSegment fromVerticalSegment =
					currentWallFrame.SearchAnyHorizontalStud(pickedEndPlate.UniqueId, doc);

				VerticalFrameSegment toVerticalSegment =
					currentWallFrame.SearchAnyHorizontalStud(pickedStartStud.UniqueId, doc);

				if (fromVerticalSegment != null && toVerticalSegment != null)
				{
					// order points from - to by bottom to top direction
					XYZ_ByDirectionComparer xyzCompare = new XYZ_ByDirectionComparer(currentWallFrame.CommonWallFrameInfo.FrameV.BottomToTop);
					// When the comparer ranks the start point after the end point along
					// FrameV.BottomToTop, points, studs and segments are swapped together. For
					// example, a first pick at the top plate and a second at the bottom plate are
					// exchanged, so StartSegment is always the lower member.
					if (xyzCompare.Compare(pickedStartPoint, pickedEndPoint) == 1)
					{
						SwapUtills.Swap(ref pickedStartPoint, ref pickedEndPoint);
						SwapUtills.Swap(ref pickedStartStud, ref pickedEndPlate);
						SwapUtills.Swap(ref toVerticalSegment, ref fromVerticalSegment);
					}

					AdditionalVerticalAdditionalStudCreateData supportVerticalData =
						new AdditionalVerticalAdditionalStudCreateData(currentWallFrame
							.AdditionalElementsManager.AdditionalVerElementSettings)
						{
							StartSegment =
								new LineBeamAndSegmentUID(pickedStartStud.GetLocationCurveLineAsCopy(),
									toVerticalSegment.UID,
									pickedStartStud, StudType.INVALID) { PickedSegmentPoint = pickedStartPoint },
							EndSegment =
								new LineBeamAndSegmentUID(pickedEndPlate.GetLocationCurveLineAsCopy(),
									fromVerticalSegment.UID,
									pickedEndPlate, StudType.INVALID) { PickedSegmentPoint = pickedEndPoint },
							
							Number = 1
						};
					createData = supportVerticalData;
				}
			}
			catch
			{
			}
			return pickedStartStud;
		}
		
		#region User Form

		/// <summary>
		/// Shows the horizontal settings dialog bound to createData. It returns true only for a
		/// positive DialogResult and false on cancel or any exception.
		/// </summary>
		private bool LetUserModifyCreateData(
			AdditionalElementCreateData createData)
		{
			try
			{
				MainWindow form = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);
				form.Init(createData, _currentFrame, _doc, 99,
					DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true),
					FormShowReason.ModifyTypeBeforePlacingInstanceConfiguration);
				form.buttonCancel.Content = Localization.GetString("globalCaptionClose");
				form.SetTitle(_formCaption);

				// The action repeats the same Init call, so the dialog can reload its contents
				// with the same arguments while it is open.
				form.ShowDialogModifyAdditional(new Action(() => form.Init(createData, _currentFrame, _doc, 99,
					DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true),
					FormShowReason.ModifyTypeBeforePlacingInstanceConfiguration)));

				if (form.DialogResult.HasValue && form.DialogResult.Value)
				{
					return form.DialogResult.Value;
				}
			}
			catch
			{
			}

			return false;
		}


		/// <summary>
		/// Vertical variant of the dialog, opened in create mode (isModify is false) for the given
		/// element type.
		/// </summary>
		private bool LetUserModifyCreateData(AdditionalVerticalCreateData createData,
			AdditionalElementType additionalElementType)
		{
			try
			{
				MainWindow form = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);
				bool isModify = false;
				form.Init((AdditionalVerticalInfo)createData, _currentFrame, _doc, 999,
					DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true), isModify, additionalElementType, true);  
				form.buttonCancel.Content = Localization.GetString("globalCaptionClose");
				form.SetTitle(_formCaption);

				form.ShowDialogModifySupportStud(new Action(() => form.Init((AdditionalVerticalInfo)createData, _currentFrame, _doc, 999,
					DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true), isModify, additionalElementType, true)));

				if (form.DialogResult.HasValue && form.DialogResult.Value)
				{
					return form.DialogResult.Value;
				}
			}
			catch
			{
			}

			return false;
		}

		#endregion

		#region Selection

		/// <summary>
		/// Hides the progress window during the pick and restores it afterwards. The outputs stay
		/// null when nothing valid is picked or an error occurs.
		/// </summary>
		private void PickStudFromCurrentFrame(out XYZ pickedPoint, out FamilyInstance pickedStud, AdditionalElementType pickOnlyOfType)
		{
			bool wasShown = Progress.IsShown;
			if (wasShown == true)
			{
				Progress.Hide(false);
			}

			pickedStud = null;
			pickedPoint = null;
			try
			{
				// With no current frame, the pick may hit any vertical stud, or any joist or stud
				// line for hosts other than wall frames. The stud's frame then becomes the current
				// frame.
				if (_currentHostObject == null || _currentFrame == null)
				{
					ISelectionFilter filterN = new VerticalLocationLineSelectionFilter();

					string locMessage = FramingLocalizationUtils.GetString("messageSelectVerticalStud");

					if(GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
					{
						filterN = new VerticalJoistOrStudLineSelectionFilter(_doc);
					}

					pickedStud =
						WallStudSelectionManager.GetSingleStud(_uiDoc, out pickedPoint, locMessage, filterN);

					SelectionUtils.ClearSelection(_uiDoc);

					if (pickedStud != null)
					{
						TotalFrame wf = ExtractFrameRelatedDataFromElement.GetFrameFromStud(pickedStud);
						FramingHost currentObject =
							ExtractFrameRelatedDataFromElement.
								GetFramedHostObjectFromStud(pickedStud);
						if (currentObject != null && wf != null)
						{
							_currentHostObject = currentObject;
							_currentFrame = wf;
						}
						else
						{
							// A stud without frame data is rejected, and the current host and
							// frame stay as they were.
							pickedStud = null;
						}

						if (pickedStud != null)
						{
							// Arc hosts are rejected for every pick type except Vertical.
							if (pickOnlyOfType != AdditionalElementType.Vertical)
							{
								if (currentObject.IsArc() == true)
								{
									pickedStud = null;
								}
							}
						}
					}
				}
				else
				{
					// With a current frame set, the pick is limited to that frame: vertical studs,
					// or horizontal members when picking for a support stud.
					ISelectionFilter filterN = new OnlyVerticalStudSelectionFilter(_doc, _currentFrame);
					string locMessage = FramingLocalizationUtils.GetString("messageSelectVerticalStud");
					if (pickOnlyOfType == AdditionalElementType.SupportStudVertical)
					{
						filterN = new OnlyHorizontalStudSelectionFilter(_currentFrame);
						locMessage = Localization.GetString("messageSelectHorizontalElement");
					}

					pickedStud = StudSelectionManager.GetSingleStud(_uiDoc, _currentFrame, out pickedPoint, locMessage, filterN);
				}
			}
			catch
			{
			}
			finally
			{
				if (wasShown == true)
				{
					Progress.Show(false);
				}
			}
		}

		/// <summary>
		/// Picks an element from any frame, filtered by the current host's BottomToTop and Normal
		/// vectors. This method has no catch, so exceptions reach the catch-all in
		/// PlaceAdditionalElement.
		/// </summary>
		private void PickStudFromAnyFrame(out XYZ pickedPoint, out FamilyInstance pickedStud, AdditionalElementType pickOnlyOfType)
		{
			bool wasShown = Progress.IsShown;
			if (wasShown == true)
			{
				Progress.Hide();
			}

			try
			{
				ISelectionFilter filterN = ExternalElementSelectionFilter.GetFilter(_currentHostObject.Fv.BottomToTop,
					_currentHostObject.Fv.Normal);
				string locMessage = FramingLocalizationUtils.GetString("messageSelectVerticalStud");

				// Elements that are not family instances come back as null and end the run in the
				// caller.
				pickedStud = SelectionUtils.PromptUserToSelectInModel(_uiDoc, ObjectType.Element, filterN, locMessage, out pickedPoint, true) as FamilyInstance;

				SelectionUtils.ClearSelection(_uiDoc);
			}
			finally
			{
				if (wasShown == true)
				{
					Progress.Show(false);
				}
			}
		}

		#endregion

		#region Calculate offsets

		/// <summary>
		/// Sets a copy's offset from the group's main data. In a row situation every copy keeps the
		/// main offset. Otherwise the offset steps by spacing: with an offset of 100, a spacing of
		/// 400 and NumberInGroup 3, it is 100 + 400 × 2 = 900. Exceptions leave the copy unchanged.
		/// </summary>
		public static void CalculateOffsetsHorizontal(AdditionalElementCreateData mainGroupSegment,
		                                              AdditionalElementCreateData currentSegment)
		{
			try
			{
				if (mainGroupSegment.IsRowSituation())
				{
					currentSegment.NoggingSettings.Settings.Array1.Offset =
						mainGroupSegment.NoggingSettings.Settings.Array1.Offset;
				}
				else
				{
					currentSegment.NoggingSettings.Settings.Array1.Offset =
						mainGroupSegment.NoggingSettings.Settings.Array1.Offset +
						mainGroupSegment.NoggingSettings.Settings.Array1.Spacing * (currentSegment.NumberInGroup - 1);
				}
				// The measure distance follows the computed offset, so both values describe the
				// same position.
				currentSegment.DistanceFromMeasureSegment = currentSegment.NoggingSettings.Settings.Array1.Offset;
			}
			catch
			{
			}

		}

		/// <summary>
		/// Steps the vertical offset by spacing: with an offset of 50, a spacing of 600 and
		/// NumberInGroup 2, Offset and DistanceFromLock both become 650. Exceptions leave the copy
		/// unchanged.
		/// </summary>
		public static void CalculateOffsetsVertical(AdditionalVerticalCreateData mainGroupSegment,
													AdditionalVerticalCreateData currentSegment)
		{
			try
			{
				double offset = mainGroupSegment.Settings.LockToElementSettings.Offset +
				  (currentSegment.NumberInGroup - 1) * mainGroupSegment.Settings.LockToElementSettings.Spacing;

				currentSegment.Settings.LockToElementSettings.Offset = offset;
				currentSegment.Settings.LockToElementSettings.DistanceFromLock = offset;
			}
			catch
			{
			}
		}

		#endregion

		#region Delete additional element

		public static Result PromptToDeleteAdditionalElement(UIDocument uiDoc)
		{
			return PromptToDeleteAdditionalElementMultiSelect(uiDoc);
		}

		/// <summary>
		/// Multiselect
		/// </summary>
		private static Result PromptToDeleteAdditionalElementMultiSelect(UIDocument uiDoc)
		{
			// Returns Succeeded unless a frame update reports cancellation, including when an
			// exception was swallowed.
			Result retResult = Result.Succeeded;
			try
			{
				var studFilter = new StudSelectionFilter();
				var filter = new StudInAdditionalSelectionFilter(studFilter, false, AdditionalElementType.Horizontal, true);

				string mess = FramingLocalizationUtils.GetString("messageSelectStudInAdditional");

				// Selected studs are grouped by host and then by frame, so each frame is updated
				// once after all of its deletions.
				List<WallStudSelectionManager.FrameHostAndStudsWithFrame> frameHostArrays =
					WallStudSelectionManager.GetSelectedStudsWithFramePairs(uiDoc, filter,
						mess,
						null, false, true);

				SelectionUtils.ClearSelection(uiDoc);

				// A single frame (one host with one frame, however many studs) is left to the
				// delete call itself, which receives opInOne, and gets no update from this loop.
				bool opInOne = frameHostArrays.Count == 1 && frameHostArrays[0].StudsInFrames.Count == 1;

				foreach (WallStudSelectionManager.FrameHostAndStudsWithFrame frameHost in frameHostArrays)
				{
					foreach (Tuple<List<FamilyInstance>, TotalFrame> it in frameHost.StudsInFrames)
					{
						if (it.Item1.Any()) // elements selected
						{
							foreach (var fmStud in it.Item1)
							{
								AdditionalElementManager.PromtToDeleteAdditionalElement(fmStud, opInOne,
									it.Item2, frameHost.FrameHost);
							}

							// With several frames, each frame is updated right after its
							// deletions.
							if (!opInOne)
							{
								FramingUpdater wu =
									FramingUpdater.GetUpdaterForFrame(frameHost.FrameHost, it.Item2);
								bool modified = wu.UpdateFrame(it.Item2, true);
								// UpdateFrame returns true only when the user cancels; the frames
								// left in the list are then not updated.
								if (modified)
								{
									return Result.Cancelled;
								}
							}
						}
					}
				}
			}
			catch
			{
			}

			return retResult;
		}

		#endregion
	}
}
