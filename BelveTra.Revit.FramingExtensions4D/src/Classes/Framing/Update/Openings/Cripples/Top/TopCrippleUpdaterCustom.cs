/*
 * Creates, updates or deletes the top cripple studs above an opening header, using the beam items
 * of a custom connection block. CreateUpdateTopCripples decides whether top cripples are allowed.
 * If they are, CreateUpdateTopCrippleStuds builds placement data, optionally realigns it, and
 * hands it to CreateUpdateTopCrippleBySide. That method syncs the cripple segments, then fills
 * each segment's beam slots with one beam per analyzed block item, keeping index i shared across
 * the item loop. Placed beams are registered with the overlay manager, and the untranslated insert
 * line of each processed segment is returned and appended to TopCripplesFroBottomCrippleAlign.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
	public class TopCrippleUpdaterCustom : ITopCrippleUpdater
	{
		/// <summary>
		/// Custom connection whose definition supplies the total beam count per segment and,
		/// through CustomJoinAnalyzer, the items to place.
		/// </summary>
		protected readonly CustomConnectionBase _block;

		protected readonly Level _frameHostLevel;

		protected readonly WallFramingManager _frameManager;

		private readonly TopCrippleInsertLineProvider _topCrippleLineProvider;

		protected readonly string _openingUid;

		/// <summary>
		/// Offset passed to every TopCrippleInsertLineProvider this class creates.
		/// </summary>
		protected readonly double _topOffset;

		/// <summary>
		/// Passed with _useVerticalSegments to TopCrippleSegmentsCalculator when segments are
		/// synced.
		/// </summary>
		protected readonly List<VerticalFrameSegment> _verticalSegments;

		protected readonly bool _useVerticalSegments;

		private readonly TotalFrame _frame;

		private readonly Document _doc;

		private readonly FramingHost _frameHost;

		private Action<FamilyInstance, FramingBeam> _customRotate;

		/// <summary>
		/// The header's top segment UID becomes each cripple's BottomUID, and its existence gates
		/// placement in IsAllowedToPlace.
		/// </summary>
		private readonly SharedSegmentAndHeader _openingHeader;

		private readonly OpeningOverlayManager _overlayManagerSingleton;

		protected readonly CrippleStudManager _topCrippleStudsManager;

		private readonly FrameOpening _fOpening;

		protected readonly IProfileIntersectionProvider _intersectManager;

		/// <summary>
		/// Receives the segments returned by CreateUpdateTopCrippleBySide via AddRange, so it must
		/// be non-null when cripples are created; an exception there is absorbed by the surrounding
		/// catch.
		/// </summary>
		protected readonly List<VerticalFrameSegment> TopCripplesFroBottomCrippleAlign;

		private readonly RotateBySlopeAndPushToSideReCalculator _topBottomRotateBySlopeCalculator;

		/// <summary>
		/// Rebuilds the insert line after it has been shifted by yTranslation, using the calculator
		/// and the top and bottom profile segments the line joins to; the passed object is modified
		/// and returned.
		/// </summary>
		protected CrippleInsertLineData ReCalculateYTranslatedLine(CrippleInsertLineData line, XYZ yTranslation, ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment)
		{
			line.InsertLine = _topBottomRotateBySlopeCalculator.ReCalculate(line.InsertLine, yTranslation, joinsToTopSegment, joinsToBottomSegment);
			return line;
		}

		public TopCrippleUpdaterCustom(WallFramingManager frameManager, OpeningOverlayManager overlayManagerSingleton, FrameOpening fOpening, IProfileIntersectionProvider intersectManager, SharedSegmentAndHeader openingHeader, CrippleStudManager topCrippleStudsManager, string openingUid, double topOffset, CustomConnectionBase block, List<VerticalFrameSegment> verticalSegments = null, bool useVerticalSegments = false, List<VerticalFrameSegment> topCripplesFroBottomCrippleAlign = null, SerializedTypeByDepth topBottomTrimmerSymbol = null)
		{
			this._frameManager = frameManager;
			this._frame = this._frameManager.Frame;
			this._frameHost = this._frameManager.FrameHost;
			this._frameHostLevel = this._frameManager.FrameHostLevel;
			this._doc = this._frameHost.Document;
			this._topBottomRotateBySlopeCalculator = new RotateBySlopeAndPushToSideReCalculator(frameManager);
			this.TopCripplesFroBottomCrippleAlign = topCripplesFroBottomCrippleAlign;
			this._openingUid = openingUid;
			this._topOffset = topOffset;
			this._verticalSegments = verticalSegments;
			this._useVerticalSegments = useVerticalSegments;
			this._openingHeader = openingHeader;
			this._overlayManagerSingleton = overlayManagerSingleton;
			this._fOpening = fOpening;
			this._topCrippleStudsManager = topCrippleStudsManager;
			this._intersectManager = intersectManager;
			this._block = block;
			// GetLineProvider reads _frame, _doc, _openingHeader, _overlayManagerSingleton,
			// _intersectManager and _fOpening, so this must stay after those assignments.
			this._topCrippleLineProvider = GetLineProvider(this._openingUid, this._topOffset);
		}

		public virtual List<VerticalFrameSegment> CreateUpdateTopCrippleBySide(CripplePlacementData placementData)
		{
			TopCrippleInsertLineProvider topCrippleInsertLineProvider = GetLineProvider(_openingUid, _topOffset);
			// Adjusts the stud manager's segments to match the placement data before any beams are
			// touched.
			CrippleSegmentSyncWithNeeded crippleSegmentSyncWithNeeded = new CrippleSegmentSyncWithNeeded(_topCrippleStudsManager, new TopCrippleSegmentsCalculator(_frame, topCrippleInsertLineProvider, _useVerticalSegments, _verticalSegments), _doc);
			crippleSegmentSyncWithNeeded.Sync(placementData);
			// For this opening type the right segment needs at least one beam slot, so an empty
			// one is added if it has none.
			if (CrippleUpdaterBase.IsSideProfileOpeningSideCrippleTogetherWithMainCripples(_fOpening))
			{
				VerticalFrameSegment rightSegment = _topCrippleStudsManager.GetRightSegment();
				if (!rightSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Any())
				{
					rightSegment.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(_doc);
				}
			}
			List<VerticalFrameSegment> list = new List<VerticalFrameSegment>();
			try
			{
				_topCrippleStudsManager.Length = placementData.Length;
				foreach (VerticalFrameSegment verticalFrameSegment in _topCrippleStudsManager.LeftStuds.Segments)
				{
					if (verticalFrameSegment?.ProfileCurve == null)
					{
						continue;
					}
					// A locked beam on any segment ends the whole run and returns only the
					// segments finished so far.
					if (verticalFrameSegment.ProfileCurve.IsAnyBeamLocked(_doc))
					{
						return list;
					}
					// TopUID is cleared and only set again if the provider finds a top element;
					// the bottom always joins to the header's top segment.
					verticalFrameSegment.TopUID = "";
					verticalFrameSegment.BottomUID = _openingHeader.Header.TopSegment.UID;
					XYZ startPoint = verticalFrameSegment.ProfileCurve.GetStartPoint();
					XYZ originalStartPointOnOpeningProfile = startPoint;
					// startPoint is passed by ref and may be reassigned, so the untouched copy is
					// kept for translating per item below.
					CrippleInsertLineData crippleInsertLineData = topCrippleInsertLineProvider.GetTopCrippleInsertLineData(ref startPoint);
					if (crippleInsertLineData.TopUID != null)
					{
						verticalFrameSegment.TopUID = crippleInsertLineData.TopUID;
					}
					CrippleInsertLineData originalInsertLineData = crippleInsertLineData;
					int i = 0;
					// The loop indexes FramingBeams[i] for every item, so the slot count is set
					// from the block definition's total beam count first.
					UtilsWallPlus.RemoveAddSegmentFramingBeams(verticalFrameSegment.ProfileCurve, _block.Definition.GetTotalBeamCount(), _doc);
					foreach (CustomJoinItemAnalyzed item in GetItemsToPlace(_doc))
					{
						FramingBeam framingBeam = verticalFrameSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[i];
						framingBeam.RemoveSetting("SideCutOutCripple");
						FamilyInstance familyInstance = framingBeam.GetBeam(_doc) as FamilyInstance;
						// A beam deleted by its delete setting, or a locked beam, is skipped and
						// its slot consumed, so the next item takes the next beam slot.
						if (DeleteStudService.DeleteStudIfHasDeleteSetting(framingBeam, _doc, verticalFrameSegment.ProfileCurve, onlyFramingBeam: true))
						{
							i++;
							continue;
						}
						if (BeamCreator.IsBeamLocked(familyInstance))
						{
							i++;
							continue;
						}
						// Each item shifts the base insert line and start point along the wall by
						// its own translation from the zero X axis.
						Transform transform = Transform.CreateTranslation(item.TranslationFromZeroXAxis);
						CrippleInsertLineData translatedLineData = originalInsertLineData.Transform(transform) as CrippleInsertLineData;
						translatedLineData.InsertLine = MoveStudService.MoveStudLineIfHasSettings(translatedLineData.InsertLine, framingBeam, _frame.CommonWallFrameInfo.FrameV.LeftToRight);
						ProfileSegment joinsToTopSegment;
						ProfileSegment joinsToBottomSegment;
						// GetInsertLine recomputes the insert data at the shifted start point and
						// also resolves the top and bottom profile segments the cripple joins.
						IInsertLineData insertLine = GetInsertLine(verticalFrameSegment, translatedLineData, transform.OfPoint(originalStartPointOnOpeningProfile), out joinsToTopSegment, out joinsToBottomSegment);
						// Without usable insert data the beam in this slot is removed and the slot
						// consumed.
						if (!(insertLine is CrippleInsertLineData placedLineData))
						{
							framingBeam?.RemoveAll(_doc);
							i++;
							continue;
						}
						// Join targets are taken before the Y translation below shifts the line.
						framingBeam.JoinstoOnEnd = placedLineData.TopIntersectCustom;
						framingBeam.JoinstoOnStart = placedLineData.JoinsOnStart;
						// The item's offset from the X axis to the Y axis moves the line across
						// the wall, after which the line is recalculated against the joined
						// segments.
						placedLineData = placedLineData.Transform(Transform.CreateTranslation(item.TranslationFromXAxisToYAxis)) as CrippleInsertLineData;
						placedLineData = ReCalculateYTranslatedLine(placedLineData, item.TranslationFromXAxisToYAxis, joinsToTopSegment, joinsToBottomSegment);
						// Both the placement rules and the minimum cut length must pass; otherwise
						// the slot's beam is removed and nothing is registered.
						if (IsAllowedToPlace(placedLineData, item.Symbol.Symbol) && IsCutLengthValid(verticalFrameSegment, placedLineData))
						{
							if (familyInstance != null)
							{
								UtilsWallPlus.AssignLocationCurve(familyInstance, placedLineData.InsertLine, item.Symbol.Symbol, verticalFrameSegment.ProfileCurve.FramingBeamsMngr, _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
							}
							else
							{
								familyInstance = CreateBeam(item, placedLineData);
								// A newly created instance replaces the slot's FramingBeam wrapper
								// at the same index.
								verticalFrameSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[i] = new FramingBeam(familyInstance, framingBeam, "");
							}
							if (familyInstance != null)
							{
								UpdateParameters(familyInstance, item, verticalFrameSegment, joinsToTopSegment, joinsToBottomSegment, framingBeam);
							}
						}
						else
						{
							framingBeam?.RemoveAll(_doc);
							familyInstance = null;
						}
						i++;
						if (familyInstance != null)
						{
							// Registering the beam lets later CanAddElement checks see it.
							_overlayManagerSingleton.Add(familyInstance, StudType.TopCrippleStud, _openingUid, verticalFrameSegment.TMP_TAG);
						}
					}
					// One zero-width, side-undefined segment per processed stud segment, built
					// from the untranslated insert line.
					list.Add(new VerticalFrameSegment(originalInsertLineData.InsertLine, 0, FrameSide.Undefined));
					CustomJoinUpdaterUtils.SetBuildInPlaceParameter(verticalFrameSegment, _doc, _block);
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// Applies the shared stud parameters first, then the header-dependent top slope and
		/// flanges.
		/// </summary>
		public void UpdateParameters(FamilyInstance beam, CustomJoinItemAnalyzed item, VerticalFrameSegment segment, ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment, FramingBeam fb)
		{
			if (beam != null)
			{
				StudCreatorUpdaterBase.UpdateParameters(_frameManager, beam, item, segment, joinsToTopSegment, joinsToBottomSegment, fb, false);
				OpeningUpdater.SetTopSlopeAndFlangeForTopOpening(_openingHeader, beam, fb, _frame, setFlanges: true);
			}
		}

		public TopCrippleInsertLineProvider GetLineProvider(string openingUid, double topOffset)
		{
			return new TopCrippleInsertLineProvider(_frame, _doc, _openingHeader, _overlayManagerSingleton, _intersectManager, openingUid, _fOpening, topOffset);
		}

		/// <summary>
		/// The start point alone decides the result: insert data comes from the constructor-built
		/// provider, and the UIDs it returns are searched in the frame's top and bottom profiles.
		/// </summary>
		public IInsertLineData GetInsertLine(VerticalFrameSegment segment, IInsertLineData line, XYZ originalStartPointOnOpeningProfile, out ProfileSegment joinsToTopSegment, out ProfileSegment joinsToBottomSegment)
		{
			XYZ startPoint = originalStartPointOnOpeningProfile;
			CrippleInsertLineData topCrippleInsertLineData = _topCrippleLineProvider.GetTopCrippleInsertLineData(ref startPoint);
			joinsToTopSegment = _frameManager.Frame.SearchTopProfileSegment(topCrippleInsertLineData.TopUID);
			joinsToBottomSegment = _frameManager.Frame.SearchBottomProfileSegment(topCrippleInsertLineData.BottomUID);
			return topCrippleInsertLineData;
		}

		/// <summary>
		/// Analyzes the block at the origin with zero end offset, oriented by the host's
		/// left-to-right and normal vectors; the list order matches the beam slot order in
		/// CreateUpdateTopCrippleBySide.
		/// </summary>
		public List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
		{
			XYZ zero = XYZ.Zero;
			double endOffset = 0.0;
			CustomJoinAnalyzer customJoinAnalyzer = new CustomJoinAnalyzer(_block, _frame.GetCurrentLayerWidth(), doc, null, null, _frame.GetIFamilySymbolAndDimensionDataProvider());
			List<CustomJoinItemAnalyzed> list = customJoinAnalyzer.AnalyzeT(zero, _frameHost.Fv.LeftToRight, _frameHost.Fv.Normal, _frameHost.Fv.Normal, endOffset);
			return list;
		}

		public FamilyInstance CreateBeam(CustomJoinItemAnalyzed item, IInsertLineData insertLine)
		{
			FamilyInstance result = BeamCreator.CreateBeam(_frame.GetCreateBeamData(), _frameHost.UniqueId, _doc, item.Symbol.Symbol, _frameHostLevel, insertLine.InsertLine, _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value, false, _openingUid, false);
			return result;
		}

		/// <summary>
		/// Placement needs an insert line pointing bottom-to-top, an existing header, and the
		/// overlay manager's consent; if the header check throws, the header is treated as
		/// existing.
		/// </summary>
		public bool IsAllowedToPlace(CrippleInsertLineData insertLine, FamilySymbol fs)
		{
			bool headerExists = true;
			try
			{
				headerExists = _openingHeader.Header.HeaderExists(_doc);
			}
			catch
			{
			}
			return insertLine.InsertLine.Direction.IsAlmostEqualTo(_frame.CommonWallFrameInfo.FrameV.BottomToTop) && headerExists && _overlayManagerSingleton.CanAddElement((Curve)insertLine.InsertLine, fs, insertLine.TopIntersectCustom, StudType.TopCrippleStud, _openingUid, _frame.Get180());
		}

		/// <summary>
		/// Cut length is the line length minus half of each flange; for example a 2.0 line with a
		/// 0.2 top and 0.1 bottom flange gives 2.0 - 0.1 - 0.05 = 1.85, which passes only if
		/// strictly greater than the minimal distance.
		/// </summary>
		public bool IsCutLengthValid(VerticalFrameSegment verticalSegment, CrippleInsertLineData insertLine)
		{
			double cutLength = ((Curve)insertLine.InsertLine).GetLength() - insertLine.TopFlange / 2.0 - insertLine.BottomFlange / 2.0;
			double minimalDistanceWithDeleteSetting = _frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(StudType.TopCrippleStud);
			return cutLength > minimalDistanceWithDeleteSetting;
		}

		/// <summary>
		/// When top cripples are not allowed, existing top cripple studs are deleted instead.
		/// </summary>
		public void CreateUpdateTopCripples(bool headerFrameExists)
		{
			if (OpeningUpdater.IsTopCripplesAllowed(_fOpening, headerFrameExists))
			{
				CreateUpdateTopCrippleStuds();
				return;
			}
			FrameDeleter.Delete(_fOpening.TopCrippleStudsManager, _doc);
		}

		private void CreateUpdateTopCrippleStuds()
		{
			try
			{
				if (_fOpening?.TopCrippleStudsManager != null)
				{
					CrippleStudManager topCrippleStudsManager = _fOpening.TopCrippleStudsManager;
					// An opening above disables diagonal cripple placement before placement data
					// is computed.
					if (_overlayManagerSingleton.IsAnyOpeningAbove(_fOpening))
					{
						topCrippleStudsManager.DiagonalPlacingCripple = false;
					}
					double topCrippleLength = TopCrippleUpdater.GetTopCrippleLength(_doc, _frame, _fOpening);
					CripplePlacementData cripplePlacementData = topCrippleStudsManager.GetCripplePlacementData(topCrippleLength, _frame, _doc, _fOpening, leftToRight: false, allowStretchCripples: false);
					// Aligning with studs places directly from the first placement data and skips
					// the other alignment options.
					if (_frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value)
					{
						List<VerticalFrameSegment> studAlignedSegments = CreateUpdateTopCrippleBySide(cripplePlacementData);
						TopCripplesFroBottomCrippleAlign.AddRange(studAlignedSegments);
						return;
					}
					if (_frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCriplesWithNearestLeftStud)
					{
						// The aligner changes the manager, so placement data is computed again
						// afterwards.
						OpeningCripplesFreeAlligner openingCripplesFreeAlligner = new OpeningCripplesFreeAlligner(_frame, _doc);
						openingCripplesFreeAlligner.Allign(topCrippleStudsManager, _fOpening);
						cripplePlacementData = topCrippleStudsManager.GetCripplePlacementData(topCrippleLength, _frame, _doc, _fOpening, leftToRight: false, allowStretchCripples: false);
					}
					else if (topCrippleStudsManager.SpacingType == CrippleSpacingType.OffsetFromStart)
					{
						// With neither alignment option on, OffsetFromStart spacing is switched to
						// Centered on the manager; the placement data computed above is still the
						// one used for this pass.
						topCrippleStudsManager.SpacingType = CrippleSpacingType.Centered;
					}
					// Any exception here or while placing is absorbed by the catch, leaving
					// earlier changes in place.
					List<VerticalFrameSegment> segments = CreateUpdateTopCrippleBySide(cripplePlacementData);
					TopCripplesFroBottomCrippleAlign.AddRange(segments);
				}
			}
			catch
			{
			}
		}
	}
}
