/*
 * Holds one Revit host-object type's attributes together with a list of per-layer configuration
 * view models, and stores that pair as XML in the type's extensible storage under the "LinkInfo"
 * key. Layer lists come from HostObjectProfileUtilities.GetAllLayers. FillLayerData builds a fresh
 * list, while UpdateLayers matches each current layer against the held list so earlier settings
 * carry over. GetLinkInfo reads a stored copy back, and
 * GetHostObjectLinkInfoUpdatedLightweightVersion then reconciles that copy with the type's current
 * layers. Smart-wall link validity is computed on every read, and it is re-announced whenever a
 * property change is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Castle.Core.Internal;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Peristance;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.ViewModels.SmartWalls;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.NewFolder;

namespace Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes
{
    public class HostObjectAttrbutesAndLayerInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true, so an invalid configuration reports NotValid unless this flag is
        /// cleared.
        /// </summary>
        private bool _allowToDecomposeNotLinkedWalls = true;

        private HostObjAttributesInfoExtended _frameHostTypeInfo;
		private List<HostObjectLayerConfigVM> _layerInfo;

		public HostObjAttributesInfoExtended FrameHostTypeInfo
        {
            get { return _frameHostTypeInfo; }
            set { _frameHostTypeInfo = value; }
        }

		public List<HostObjectLayerConfigVM> LayerInfo
        {
            get { return _layerInfo; }
            set { _layerInfo = value; }
        }


        /// <summary>
        /// Derived from FrameHostTypeInfo, so it is excluded from the stored XML; it reads
        /// FrameHostTypeInfo.FrameHostType and therefore needs FrameHostTypeInfo to be set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Visibility IsStringThicknessColumnVisible
        {
            get
            {
                if (HostObjectUtilities.IsCurtainWall(FrameHostTypeInfo.FrameHostType) || HostObjectProfileUtilities.IsAdditionalVirtualLayersNeeded(FrameHostTypeInfo.FrameHostType))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Exact complement of IsStringThicknessColumnVisible: curtain walls and types needing
        /// virtual layers show this column instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Visibility IsDoubleThicknessColumnVisible
        {
            get
            {
                if (HostObjectUtilities.IsCurtainWall(FrameHostTypeInfo.FrameHostType) || HostObjectProfileUtilities.IsAdditionalVirtualLayersNeeded(FrameHostTypeInfo.FrameHostType))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }


		[System.Xml.Serialization.XmlIgnore]
        public LinkValidity IsAllLinkConfigurationsValid
        {
            
            // There is no backing field; bindings refresh because OnPropertyChanged raises this
            // name alongside every other change.
            get { return IsAllLinkConfigurationsValidFroSmartWalls(); }

        }

		/// <summary>
		/// Returns Valid whenever smart walls are off. Otherwise only editable layers are checked.
		/// Each needs a configuration name other than NONE's description and, when the global
		/// single-layer wall list exists, a wall of that name with an equal thickness. With no
		/// editable layers, All yields true and the result is Valid. A failed check gives NotValid,
		/// or AlowedNotWalid when AllowToDecomposeNotLinkedWalls is false.
		/// </summary>
		private LinkValidity IsAllLinkConfigurationsValidFroSmartWalls()
		{
			var valid = LinkValidity.Valid;
			if (GLOBAL_STATE.SMART_WALLS)
			{
				bool valid_t = LayerInfo.Where(x => !x.IsReadOnly).All(x => x.ConfigurationName != ConfigurationType.NONE.GetDescription());
				// When the global wall list is null, only the NONE-name check applies.
				if (valid_t && WallTypeToDecomoseWallsConfig.AllSmartWallsSingleLayerWalls != null)
					{
						valid_t = LayerInfo.Where(x => !x.IsReadOnly).All(x => WallTypeToDecomoseWallsConfig.AllSmartWallsSingleLayerWalls.Any(y => y.Name == x.ConfigurationName));
						if (valid_t)
						{
							// Find cannot return null here because the previous step confirmed
							// that every editable layer's name exists in the list.
							valid_t = LayerInfo.Where(x => !x.IsReadOnly).All(x => x.ThickensApi.IsDoublesEqual(WallTypeToDecomoseWallsConfig.AllSmartWallsSingleLayerWalls.Find(y => y.Name == x.ConfigurationName).ThicknessApi));
						}
					}
				if (!valid_t)
				{
					valid = LinkValidity.NotValid;
				}
				if(!AllowToDecomposeNotLinkedWalls)
				{
					if(!valid_t)
						valid = LinkValidity.AlowedNotWalid;
				}

				return valid;
			}
			else
			{
				return valid;
			}

		}

		public bool AllowToDecomposeNotLinkedWalls
		{
			get
			{
				return _allowToDecomposeNotLinkedWalls;
			}
			set
			{
				_allowToDecomposeNotLinkedWalls = value;
				// OnPropertyChanged also raises IsAllLinkConfigurationsValid, whose result depends
				// on this flag.
				OnPropertyChanged(nameof(AllowToDecomposeNotLinkedWalls));
			}
		}




		/// <summary>
		/// Leaves both fields null; this is the form the XML deserializer in GetLinkInfo builds
		/// before filling the properties.
		/// </summary>
		public HostObjectAttrbutesAndLayerInfo()
		{
		}

		/// <summary>
		/// A null type leaves FrameHostTypeInfo and LayerInfo null.
		/// </summary>
		public HostObjectAttrbutesAndLayerInfo(HostObjAttributes frameHostType)
		{
            
			if(frameHostType != null)
			{
				// Starts with the curtain-wall centerline flag false; Update instead carries over
				// the previous value.
				_frameHostTypeInfo = new HostObjAttributesInfoExtended(frameHostType, false);
                FillLayerData(frameHostType);
            }
		}
		
		/// <summary>
		/// Discards any existing layer view models and creates one per returned layer, so no
		/// earlier per-layer settings survive; UpdateLayers is the preserving variant.
		/// </summary>
		public void FillLayerData(HostObjAttributes frameHostType)
        {
			_layerInfo = new List<HostObjectLayerConfigVM>();

			var layers = HostObjectProfileUtilities.GetAllLayers(frameHostType);

			if (layers != null)
			{
				

				foreach (var layer in layers)
				{
					// For roof types, layers without an underlying layer or with an invalid
					// material are skipped; an exception in this check is ignored and the layer is
					// processed anyway.
					if (frameHostType is RoofType) { try { if (layer != null && (layer.Layer == null || layer.Layer.MaterialId == ElementId.InvalidElementId)) continue; } catch { } }

					// The layer width is converted from Revit's internal length to the document's
					// length units, then passed through RoundTruncate before being handed to the
					// view model.
					var thickens_DUT = DoubleUtilities.RoundTruncate(BelveTra.Revit.UnitUtilities.UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi( layer.Layer.Width , frameHostType.Document));

					_layerInfo.Add(new HostObjectLayerConfigVM(frameHostType.Document, layer, thickens_DUT));
                }

                
            }
            // Runs even when GetAllLayers returns null, in which case the list is simply empty.
            SetAdditionalVirtualLayerVisibility(frameHostType, _layerInfo);
        }


		/// <summary>
		/// Rebuilds the attribute info while keeping the previous
		/// CurtainWallCenterlineIsInCoreLayer, then reconciles the layers. Any exception is
		/// swallowed and can leave the info replaced while the layers are not. Null configuration
		/// lists skip the name refresh.
		/// </summary>
		public void Update(HostObjAttributes frameHostType, List<PersistableMaterial> allProjectMaterials = null, List<FrameConfigurationBase> allFramingConfigurations = null, List<FrameConfigurationBase> allSheathingConfigurations = null, List<FrameConfigurationBase> allPartConfigurations = null)
		{

			try
			{
				if (frameHostType != null)
				{
					bool curtainWallCenterlineIsInCoreLayerExisting = false;


					if (_frameHostTypeInfo != null)
					{
						curtainWallCenterlineIsInCoreLayerExisting = _frameHostTypeInfo.CurtainWallCenterlineIsInCoreLayer;
					}
					_frameHostTypeInfo = new HostObjAttributesInfoExtended(frameHostType, curtainWallCenterlineIsInCoreLayerExisting);
					UpdateLayers(frameHostType, allProjectMaterials, allFramingConfigurations, allSheathingConfigurations, allPartConfigurations);


				}
			}
			catch { }
		}


		/// <summary>
		/// Builds the new list in GetAllLayers order. A layer that LayerComparer matches to a held
		/// view model reuses that object after Init and a name refresh. Unmatched layers get new
		/// view models, and held models that match nothing are dropped.
		/// </summary>
		public void UpdateLayers(HostObjAttributes frameHostType, List<PersistableMaterial> allProjectMaterials, List<FrameConfigurationBase> allFramingConfigurations, List<FrameConfigurationBase> allSheathingConfigurations, List<FrameConfigurationBase> allPartConfigurations)
        {
			
			var layers = HostObjectProfileUtilities.GetAllLayers(frameHostType);
            var LayerInfoNew = new List<HostObjectLayerConfigVM>();
			
			if (layers != null)
			{
				
				foreach (var layer in layers)
				{
					if (frameHostType is RoofType) { try { if (layer != null && (layer.Layer == null || layer.Layer.MaterialId == ElementId.InvalidElementId)) continue; } catch { } }

					var thickens_DUT = DoubleUtilities.RoundTruncate(BelveTra.Revit.UnitUtilities.UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(layer.Layer.Width, frameHostType.Document));
					// Searches the old LayerInfo; if that is null, the caught exception yields
					// null and every layer is created fresh.
					var existingLayer = FindInConfig(frameHostType.Document, layer);

					if(existingLayer == null)
					{
						LayerInfoNew.Add(new HostObjectLayerConfigVM(frameHostType.Document, layer, thickens_DUT));
					}
					else
					{
						existingLayer.Init(frameHostType.Document, layer, allProjectMaterials);
						UpdateConfigurationName(allFramingConfigurations, allSheathingConfigurations, allPartConfigurations, existingLayer);
						LayerInfoNew.Add(existingLayer);
					}
				}

			}
			
			SetAdditionalVirtualLayerVisibility(frameHostType, LayerInfoNew);

			// Assigned only after the loop so every lookup above sees the previous list.
			_layerInfo = LayerInfoNew;
        }

		/// <summary>
		/// Hidden rows stay in the list and in the stored XML. This method only ever sets
		/// IsRowVisible to false, for rows of virtual layers the type does not need.
		/// </summary>
		private static void SetAdditionalVirtualLayerVisibility(HostObjAttributes frameHostType, List<HostObjectLayerConfigVM> LayerInfoNew)
		{
			
			if (!HostObjectProfileUtilities.IsAdditionalVirtualInternalLayerNeeded(frameHostType)) { LayerInfoNew.Where(x => x.TmpLayerInfo != null && x.TmpLayerInfo.IsAdditionalInternalVirtualLayer()).ToList().ForEach(x => x.IsRowVisible = false); }
			if (!HostObjectProfileUtilities.IsAdditionalVirtualExternalLayerNeeded(frameHostType)) { LayerInfoNew.Where(x => x.TmpLayerInfo != null && x.TmpLayerInfo.IsAdditionalExternalVirtualLayer()).ToList().ForEach(x => x.IsRowVisible = false); }
		}

		/// <summary>
		/// Refreshes display names by GUID so renamed configurations show their current names. A
		/// whitespace GUID or a null list leaves the name untouched. The sheathing GUID is looked
		/// up in the sheathing list and then in the part list; when both match, the part name wins
		/// because it is applied second.
		/// </summary>
		private static void UpdateConfigurationName(List<FrameConfigurationBase> allFramingConfigurations, List<FrameConfigurationBase> allSheathingConfigurations, List<FrameConfigurationBase> allPartConfigurations, HostObjectLayerConfigVM existingLayer)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(existingLayer.ConfigurationGUID))
				{
					if (allFramingConfigurations != null)
					{
						var newFramingConfig = allFramingConfigurations.Find(x => x.Guid == existingLayer.ConfigurationGUID);
						if (newFramingConfig != null)
						{
							existingLayer.ConfigurationName = newFramingConfig.Name;
						}
					}
				}


				if (!string.IsNullOrWhiteSpace(existingLayer.SheathingConfigurationGUID))
				{
					if (allSheathingConfigurations != null)
					{
						var newSheathingConfig = allSheathingConfigurations.Find(x => x.Guid == existingLayer.SheathingConfigurationGUID);
						if (newSheathingConfig != null)
						{
							existingLayer.SheathingConfigurationName = newSheathingConfig.Name;
						}
					}


					if (allPartConfigurations != null)
					{
						var newPartConfig = allPartConfigurations.Find(x => x.Guid == existingLayer.SheathingConfigurationGUID);
						if (newPartConfig != null)
						{
							existingLayer.SheathingConfigurationName = newPartConfig.Name;
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns the first held layer LayerComparer judges equal, or null when csl is null,
		/// nothing matches or an exception occurs.
		/// </summary>
		public HostObjectLayerConfigVM FindInConfig(Document doc, BelveTra.CompoundStructureExtensions.Classes.CompoundStructureLayerInfo csl)
		{
			HostObjectLayerConfigVM res = null;
			try
			{
				if (csl != null)
				{
					res = LayerInfo.Find(x => LayerComparer.IsEqual(doc, x, csl));
				}

			}
			catch { }
			return res;
		}

		/// <summary>
		/// Any secondary-frame type returns all layers of any secondary type, while other types
		/// need an exact match. Returns an empty list when none match, and null on an exception
		/// such as a null LayerInfo.
		/// </summary>
		public List<HostObjectLayerConfigVM> FindInConfig(FrameLayerType layerType)
		{
			List<HostObjectLayerConfigVM> res = null;
			try
			{
				if (layerType.IsSecomdaryFrame())
				{
					res = LayerInfo.FindAll(x => x.FramingLayerType.IsSecomdaryFrame());
				}
				else
				{
					res = LayerInfo.FindAll(x => x.FramingLayerType == layerType);
				}
			}
			catch { }
			return res;
		}

		#region Save & load


		/// <summary>
		/// Rewrites only the "LinkInfo" key and keeps any other keys already in the entity's
		/// dictionary. XmlIgnore members are not written, and a failure writes nothing.
		/// </summary>
		public void PersistOn(HostObjAttributes element)
		{
			try
			{
				var schema = HostObjAtributesConfigPersistance.GetOrCreateSchema();
				if (schema != null)
				{
					Entity newEntity = new Entity(schema);

					Entity configEntity = element.GetEntity(schema);
					IDictionary<string, string> configProperties = new Dictionary<string, string>();

					Field dataField = schema.GetField(HostObjAtributesConfigPersistance.FieldName);

					// Without a valid existing entity, the fresh entity and an empty dictionary
					// are used.
					if (configEntity.IsValid())
					{
						newEntity = configEntity;
						configProperties = newEntity.Get<IDictionary<string, string>>(dataField);
					}

					if (configProperties.ContainsKey("LinkInfo"))
					{
						configProperties["LinkInfo"] = Serializer.SerializeXml(this );
					}
					else
					{
						configProperties.Add("LinkInfo", Serializer.SerializeXml(this ));
					}
					newEntity.Set<IDictionary<string, string>>(dataField, configProperties);
					element.SetEntity(newEntity);

				}
			}
			catch { }
		}

		/// <summary>
		/// Uses GetSchema rather than GetOrCreateSchema, so reading never creates a schema. Returns
		/// null when the schema, entity or key is missing or deserialization fails.
		/// </summary>
		public static HostObjectAttrbutesAndLayerInfo GetLinkInfo(HostObjAttributes frameHostType)
		{
			HostObjectAttrbutesAndLayerInfo res = null;

			try
			{
				if (frameHostType != null)
				{
					var schema = HostObjAtributesConfigPersistance.GetSchema();

					if (schema != null)
					{
						Entity configEntity = frameHostType.GetEntity(schema);
						if (configEntity != null && configEntity.IsValid())
						{
							IDictionary<string, string> properties = configEntity.Get<IDictionary<string, string>>(HostObjAtributesConfigPersistance.FieldName);

							try { res = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(properties["LinkInfo"], typeof(HostObjectAttrbutesAndLayerInfo), true) as HostObjectAttrbutesAndLayerInfo; } catch { }
						}

					}
				}
			}
			catch { }

			return res;
		}
		
		/// <summary>
		/// A different loader may be passed; otherwise GetLinkInfo is used.
		/// </summary>
		public static HostObjectAttrbutesAndLayerInfo GetHostObjectLinkInfoUpdatedLightweightVersion(HostObjAttributes frameHostType, Func<HostObjAttributes, HostObjectAttrbutesAndLayerInfo> getLinkInfo = null)
		{
			if (getLinkInfo == null)
			{
				getLinkInfo = GetLinkInfo;
			}

			HostObjectAttrbutesAndLayerInfo res = getLinkInfo(frameHostType);

			if (res != null)
			{
				// All lists are null here, so matched layers are initialised without project
				// materials and keep their stored configuration names.
				res.UpdateLayers(frameHostType, null, null, null, null);
			}

			return res;
		}
		#endregion

		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Raises the given name and then IsAllLinkConfigurationsValid. The handler is copied to a
		/// local first so it cannot become null between the check and the calls; with no
		/// subscribers nothing is raised.
		/// </summary>
		public void OnPropertyChanged(string name)
		{
			var changed = PropertyChanged;
			if (changed != null)
			{
				changed(this, new PropertyChangedEventArgs(name));
				changed(this, new PropertyChangedEventArgs(nameof(IsAllLinkConfigurationsValid)));
			}
		}
    }

}
