/*
 * Places framing beams along the hip, valley and ridge edges found by a roof analyzer and keeps a
 * record of them in an extensible-storage DataStorage keyed by host, layer guid and frame layer
 * type. InsertRoofBeams is the entry point: it finds the target layer and its centre depth, loads
 * or creates the stored record, and clears earlier beams. It then runs InserBeam on each edge beam
 * and persists the record at the end. InserBeam picks a family symbol through GetSymbol, lowers
 * and optionally trims the edge line, and calls InsertBeam once or twice. The per-beam methods
 * read the layer, depth, guid and record fields that InsertRoofBeams sets first, so they only work
 * when called through it.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Repository;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Document = Autodesk.Revit.DB.Document;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
	public partial class HipValleyInserter
	{
		private readonly Document _doc;
		private readonly RoofAnalyzer _roofAnalyzer;
		/// <summary>
		/// Depth from the roof top face to the middle of the target layer; InitLayerData computes
		/// it and it stays 0 when that layer is absent.
		/// </summary>
		private double _distanceFromTopFaceToCurrentLayerCenter;
		/// <summary>
		/// Loaded or created in InsertRoofBeams, added to by InsertBeam and saved once after every
		/// edge beam has been processed.
		/// </summary>
		private DataStorageAndEntityAndValue<HipValleyInsertedData> _insertedHipValleyData;
		private readonly HipValleyConfigRepository _hipValleyConfigRepository;
		/// <summary>
		/// Chooses which beam types this run handles; whether it accepts Ridge also switches the
		/// deletion, equality and cutting behaviour.
		/// </summary>
		private readonly Predicate<RoofBeamType> _roofBeamTypeFilter;
		/// <summary>
		/// Optional extra per-beam check that only the first constructor sets; when it is null,
		/// every beam of an allowed type passes.
		/// </summary>
		private readonly Func<RoofBeamM, RoofAnalyzer, bool> _allowRidgeFilter;
		private readonly FrameLayerType _currentFrameLayerType = FrameLayerType.Frame;
		private HostObjectLayerConfigVM _currentLayer;
		/// <summary>
		/// Identifier derived from the target layer; it is part of the key used to find the stored
		/// record.
		/// </summary>
		private string _compoundStructureLayerGuid;
		private string _formCaption;
		private IValueProvider<RoofAnalyzer, List<BimCore.Models.Parameters.ValueAndParamInfo>> _parametersToCopyProvider;
		private RafterInsertionConfig _insertionConfig { get; set; }

		/// <summary>
		/// Delegates all other setup to the second constructor and then adds the ridge filter.
		/// </summary>
		public HipValleyInserter(Document doc, RafterInsertionConfig insertionConfig, RoofAnalyzer roofAnalyzer, HipValleyConfigRepository hipValleyConfigRepository, Predicate<RoofBeamType> roofBeamTypeFilter, Func<RoofBeamM, RoofAnalyzer, bool> allowRidgeFilter, FrameLayerType allowedFrameLayerType, string formCaption)
			: this(doc, insertionConfig, roofAnalyzer, hipValleyConfigRepository, roofBeamTypeFilter, allowedFrameLayerType, formCaption)
		{
			_allowRidgeFilter = allowRidgeFilter;
		}

		public HipValleyInserter(Document doc, RafterInsertionConfig insertionConfig, RoofAnalyzer roofAnalyzer, HipValleyConfigRepository hipValleyConfigRepository, Predicate<RoofBeamType> roofBeamTypeFilter, FrameLayerType allowedFrameLayerType, string formCaption)
		{
			_formCaption = formCaption;
			_insertionConfig = insertionConfig;
			_doc = doc;
			_roofAnalyzer = roofAnalyzer;
			_hipValleyConfigRepository = hipValleyConfigRepository;
			_roofBeamTypeFilter = roofBeamTypeFilter;
			_currentFrameLayerType = allowedFrameLayerType;
			// Values from this provider are written onto every beam instance this class creates.
			_parametersToCopyProvider = new HipValleyParamsProvider();
		}

		public List<RoofBeamMInserted> InsertRoofBeams(bool deleteExisting = true)
		{
			List<RoofBeamMInserted> insertedBeams = new List<RoofBeamMInserted>();
			// With no edge beams, nothing is loaded, deleted or persisted, and an empty list is
			// returned.
			if (!_roofAnalyzer.RoofEdgeBeams.IsNullOrEmptyIList())
			{
				_currentLayer = InitLayerData();
				// A missing layer is fatal only for Siding, and then the method returns null
				// instead of a list; other layer types go on with a depth of 0 and no layer width.
				if (_currentLayer == null && _currentFrameLayerType == FrameLayerType.Siding)
				{
					MessageBoxUtilities.ShowMessage1("No Roofing Layer in Roof.", MessageBoxIcon.Warning, true, false);
					return null;
				}
				_compoundStructureLayerGuid = HostObjectLayerForConfig.GetLayerGuid(_currentLayer?.TmpLayerInfo, _currentLayer?.PersistedMaterial?.MaterialElementId);
				_insertedHipValleyData = GetInsertedHipValleyRidgeData(_roofAnalyzer.HostModel.Guid, _doc, _compoundStructureLayerGuid);
				// When ridges are in scope, only obsolete beams and beams with invalid face info
				// are removed; otherwise, if deleteExisting is set, all matching beams from
				// earlier runs are cleared before reinsertion.
				if (_roofBeamTypeFilter(RoofBeamType.Ridge))
				{
					_insertedHipValleyData.Value.ObsoletedDelete(_doc);
					_insertedHipValleyData.Value.DeleteBeamsWithInvalidFaceInfo(_doc, _roofBeamTypeFilter);
				}
				else
				{
					if (deleteExisting)
					{
						_insertedHipValleyData.Value.DeleteAlreadyExisting(_doc, _roofBeamTypeFilter, _compoundStructureLayerGuid, _currentFrameLayerType);
					}
				}
				// Each edge beam yields zero, one or two instances; null results are skipped.
				foreach (var beam in _roofAnalyzer.RoofEdgeBeams)
				{
					List<RoofBeamMInserted> insertedBeam = InserBeam(beam);
					if (!insertedBeam.IsNullOrEmptyIList())
					{
						insertedBeams.AddRange(insertedBeam);
					}
				}
				_insertedHipValleyData.Value.Persist(_doc, _insertedHipValleyData.StorageAndEntity.DataStorage);
			}
			return insertedBeams;
		}

		/// <summary>
		/// Any exception while reading stored entities is swallowed and treated as no match; a new
		/// DataStorage element is then created, which modifies the document and needs an open
		/// transaction.
		/// </summary>
		private DataStorageAndEntityAndValue<HipValleyInsertedData> GetInsertedHipValleyRidgeData(string hostUid, Document doc, string compoundStructureLayerGuid)
		{
			DataStorageAndEntityAndValue<HipValleyInsertedData> result = null;
			try
			{
				var all = HipValleyPeristance.GetAllDataStoragesWithEntities<HipValleyInsertedData>(doc);
				result = all.Find(x => x.Value.IsEqual(hostUid, compoundStructureLayerGuid, _currentFrameLayerType));
			}
			catch { }
			if (result == null)
			{
				result = new DataStorageAndEntityAndValue<HipValleyInsertedData>(new DataStorageAndEntity(DataStorage.Create(doc), null),
				new HipValleyInsertedData()
				{
					HostGuid = hostUid,
					CompoundStructureLayerGuid = compoundStructureLayerGuid,
				});
			}
			return result;
		}

		/// <summary>
		/// Looks for the target framing layer in case if the roof was modified in the same session and the framing layer wasn't persisted yet
		/// </summary>
		private HostObjectLayerConfigVM InitLayerData()
		{
			// The value is reset on every run so that depths from earlier runs never accumulate.
			// Layers before the target add their full thickness and the target adds half:
			// thicknesses 0.05, 0.1 and a target of 0.2 give 0.05 + 0.1 + 0.1 = 0.25.
			_distanceFromTopFaceToCurrentLayerCenter = 0;
			var hostObjectInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(
				_roofAnalyzer.HostModel.HostElement.GetHostObjectType(), null);
			var targetLayer = hostObjectInfo?.LayerInfo.FirstOrDefault(x => x.FramingLayerType == _currentFrameLayerType);
			if (targetLayer != null)
			{
				foreach (var layer in hostObjectInfo.LayerInfo)
				{
					if (layer.FramingLayerType == _currentFrameLayerType)
					{
						_distanceFromTopFaceToCurrentLayerCenter += layer.ThickensApi / 2;
						break;
					}
					_distanceFromTopFaceToCurrentLayerCenter += layer.ThickensApi;
				}
			}
			return targetLayer;
		}

		/// <summary>
		/// Returns null when the beam is filtered out, no symbol is found, the edge curve is not a
		/// Line, an insertion fails, or any exception is thrown.
		/// </summary>
		private List<RoofBeamMInserted> InserBeam(RoofBeamM beam)
		{
			try
			{
				if (!_roofBeamTypeFilter(beam.RoofbeamType))
				{
					return null;
				}
				if (_allowRidgeFilter != null)
				{
					if (!_allowRidgeFilter(beam, _roofAnalyzer))
					{
						return null;
					}
				}
				// Besides the symbol, the config also says whether this beam type is placed as a
				// left/right pair.
				var cutOption = GetSymbol(beam.RoofbeamType, out var isDoublePossition);
				if (cutOption != null)
				{
					var insetLineOnTopFace = beam.LCTransformed as Line;
					if (insetLineOnTopFace != null)
					{
						var roofSlope = beam.GetRoofSlope();
						// Dividing by the slope cosine turns the depth measured across the slope
						// into a vertical drop; for example, 0.25 with a cosine of 0.8 becomes
						// 0.3125.
						var distanceFromTopFaceToCurrentLayerCenterSloped = _distanceFromTopFaceToCurrentLayerCenter / Utilities.DoubleUtilities.SafeCos(roofSlope);
						// The right face is used only when the left face has no vectors; with
						// neither, no trim plane exists.
						var beamFace = beam.LeftFace?.FaceVectors?.BottomToTop;
						Plane planeToTrim = null;
						if (beamFace == null)
						{
							beamFace = beam.RightFace?.FaceVectors?.BottomToTop;
						}
						if (beamFace != null)
						{
							// The plane passes through the start of the line before it is lowered,
							// with the face's bottom-to-top vector as its normal.
							planeToTrim = Plane.CreateByNormalAndOrigin(beamFace, insetLineOnTopFace.GetEndPoint(0));
						}
						// The line is moved straight down along Z, not perpendicular to the roof
						// plane.
						insetLineOnTopFace = insetLineOnTopFace.CreateTransformed(Transform.CreateTranslation(XYZ.BasisZ.Negate() * distanceFromTopFaceToCurrentLayerCenterSloped)) as Line;
						// Trimming happens only when the family parameter is explicitly false; a
						// missing parameter, which gives null, leaves the line untrimmed.
						var vertCut = cutOption.GetParameterValueAsBooleanNullable("Vertical_Start_Cut");
						if (vertCut.HasValue && vertCut.Value == false)
						{
							if (planeToTrim != null && beam.RoofbeamType == RoofBeamType.Hip || beam.RoofbeamType == RoofBeamType.Valley)
							{
								insetLineOnTopFace = LineUtils.TrimLineToPlane(insetLineOnTopFace, planeToTrim, true);
							}
						}
						// Both instances share the same line and differ only in their position
						// tag; the list is returned only when both insertions succeed.
						if (isDoublePossition)
						{
							var leftBeamInstance = InsertBeam(beam, insetLineOnTopFace, cutOption, HipValleyBeamInsertedPossition.MultipleLeft);
							var rightBeamInstance = InsertBeam(beam, insetLineOnTopFace, cutOption, HipValleyBeamInsertedPossition.MultipleRight);
							if (leftBeamInstance != null && rightBeamInstance != null)
							{
								return new List<RoofBeamMInserted>()
								{
									new RoofBeamMInserted(beam, leftBeamInstance),
									new RoofBeamMInserted(beam, rightBeamInstance)
								};
							}
						}
						else
						{
							var beamInstance = InsertBeam(beam, insetLineOnTopFace, cutOption, HipValleyBeamInsertedPossition.SingleCenter);
							if (beamInstance != null)
							{
								return new List<RoofBeamMInserted>()
								{
									new RoofBeamMInserted(beam, beamInstance)
								};
							}
						}
					}
				}
			}
			catch { }
			return null;
		}

		private Element InsertBeam(RoofBeamM beam, Line insertLineOnTopFace, FamilySymbol fs, HipValleyBeamInsertedPossition insertPossition)
		{
			// A recorded beam for the same edge and position is removed first, so repeated runs
			// replace beams instead of stacking them.
			_insertedHipValleyData.Value.DeleteEqualBeam(beam, _doc, insertPossition, !_roofBeamTypeFilter(RoofBeamType.Ridge));
			FamilyInstance beamInstance = BeamUtils.Insert(_doc, insertLineOnTopFace, fs, false);
			if (beamInstance != null)
			{
				// The new instance is recorded by UniqueId before any parameters are set.
				_insertedHipValleyData.Value.InsertedHipValleyBeams.Add(new HipValleyBeamInsertedData(beamInstance.UniqueId, beam, insertPossition));
				SetParameters(beam, beamInstance);
				_roofAnalyzer.ApplyBeamParameters(beam, beamInstance);
				// These flags mark the side of a doubled pair; SingleCenter leaves both false.
				ParameterUtilsAc.SetParameterValue(beamInstance, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, insertPossition == HipValleyBeamInsertedPossition.MultipleLeft);
				ParameterUtilsAc.SetParameterValue(beamInstance, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, insertPossition == HipValleyBeamInsertedPossition.MultipleRight);
				if (_currentLayer != null)
				{
					// Layer width is applied only when a target layer was found in InitLayerData.
					BeamCreator.SetCurentLayerWidth(beamInstance, _currentLayer.LayerThicknes);
				}
				// In ridge runs the document is regenerated first so that the new instance has
				// geometry to cut against its neighbouring beams.
				if (_roofBeamTypeFilter(RoofBeamType.Ridge))
				{
					DocumentRefreshUtils.RegenerateDocument(beamInstance.Document);
					MultiHostCutBeamsService.CutBeamWithAroundBeams(beamInstance);
				}
				var valuesToCopy = _parametersToCopyProvider?.Provide(_roofAnalyzer);
				if (!valuesToCopy.IsNullOrEmptyIList())
				{
					valuesToCopy.ForEach(x => x.P.ParameterProvider.SetValue(beamInstance, x.Value));
				}
			}
			return beamInstance;
		}

		private void SetParameters(RoofBeamM beam, FamilyInstance beamInstance)
		{
			// Writes the slope angles of the two roof planes that meet at this edge.
			FramingParameterUtils.SetParameterValue(beamInstance, "#Slope_Angle_Left", beam.GetLeftSlope());
			FramingParameterUtils.SetParameterValue(beamInstance, "#Slope_Angle_Right", beam.GetRightSlope());
			FramingRoofHipValleyGirderSleeperJustificationSetter.SetCenterParameters(beamInstance);
			// Marks are applied per beam type, and only when the config, its mark config and the
			// marks are all present.
			_insertionConfig?.MarkConfig?.Marks?.Apply(beamInstance, beam.RoofbeamType);
		}

		/// <summary>
		/// When the insertion config has none, the repository default is used. Any type other than
		/// Hip or Ridge takes the valley settings, and ridges are never doubled. Null is returned
		/// when no config exists or the stored type is not a FamilySymbol.
		/// </summary>
		private FamilySymbol GetSymbol(RoofBeamType beamRoofbeamType, out bool isDoublePossition)
		{
			isDoublePossition = false;
			var conf = _insertionConfig?.Config;
			if (conf == null)
			{
				conf = _hipValleyConfigRepository.GetDefaultConfigItem();
			}
			if (conf != null)
			{
				if (beamRoofbeamType == RoofBeamType.Hip)
				{
					isDoublePossition = conf.DoubleHip;
					return CollectorUtils.GetElement(_doc, conf.HipType.TypeUID) as FamilySymbol;
				}
				else if (beamRoofbeamType == RoofBeamType.Ridge)
				{
					return CollectorUtils.GetElement(_doc, conf.RidgeType.TypeUID) as FamilySymbol;
				}
				else
				{
					isDoublePossition = conf.DoubleValley;
					return CollectorUtils.GetElement(_doc, conf.ValleyType.TypeUID) as FamilySymbol;
				}
			}
			return null;
		}

	}
}
