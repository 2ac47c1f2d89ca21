/*
 * Holds one compound-structure layer's framing settings as an XML-serializable view model that
 * fills itself from a CompoundStructureLayerInfo and the Revit document through Init. Init settles
 * the layer type, the material wrappers and the read-only flag before handing off to the base
 * class and thickness setup. Several getters fill their backing field on first read from
 * FramingLayerType or the global SMART_WALLS switch, so the result depends on when they are first
 * read. Changes are announced two ways: through the opPropertyCahnged and before-change delegates,
 * and through the PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Ac.Mui;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using BelveTra.Revit.FramingExtensions4D.NewFolder;

using Autodesk.Revit.DB;
using MaterialType = BelveTra.Revit.FramingExtensions4D.NewFolder.PersistableMaterial;

namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// Members without XmlIgnore and with a public getter and setter are written by XmlSerializer,
    /// so the lazily defaulted values below are stored once they have been read.
    /// </summary>
    public class HostObjectLayerConfigVM : HostObjectLayerVm, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one value is shared by every instance.
        /// </summary>
        public static bool LinkFrameHostFormIsActive = false;

        private FrameLayerType _framingLayerType = FrameLayerType.INVALID;
        /// <summary>
        /// Starts as the description text of the NONE configuration type rather than as null or
        /// empty.
        /// </summary>
        private string _configurationName = EnumHellper.GetDescription(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType.NONE);
        private bool _isReadOnly = false;
				private bool _isMaterialReadOnly = false;
        private string _sheathingConfigurationName = null;
        private string _configurationGUID = "";
        private string _sheathingConfigurationGUID = null;
        private bool _isRowVisible = true;

        /// <summary>
        /// Layer snapshot kept by Init; XmlIgnore keeps it out of the serialized form.
        /// </summary>
        [XmlIgnore]
        public CompoundStructureLayerInfo TmpLayerInfo;


        public bool IsMaterialReadOnly
        {
        	get
        	{
        		return _isMaterialReadOnly;
        	}
        	set
        	{
        		_isMaterialReadOnly = value;
        	}
        }
        [XmlIgnore]
        public bool IsRowVisible
        {
        	get
        	{
        		return _isRowVisible;
        	}
        	set
        	{
        		_isRowVisible = value;
        	}
        }
        public string ConfigurationGUID
        {
		        get
		        {
		            return _configurationGUID;
		        }
		        set { _configurationGUID = value; }
        }


    		public string ConfigurationName
		    {
		        get { return _configurationName; }
		        // The before-change delegate receives the old and new names while the field still
		        // holds the old one; the change delegate fires only after the assignment.
		        set { beforeConfigurationNameChange?.Invoke(_configurationName, value);  _configurationName = value; opPropertyCahnged?.Invoke("ConfigurationName"); }
		    }

        public string SheathingConfigurationName
        {
            get 
            {
				// The default is fixed on first read: a sheathing layer copies ConfigurationName,
				// any other layer gets the NONE description. Changing FramingLayerType later does
				// not recompute it unless the field is set back to null.
				if(_sheathingConfigurationName == null)
				{
                    if (FrameLayerTypeUtils.IsSheathing(FramingLayerType))
                    {
                        _sheathingConfigurationName = ConfigurationName;
                    }
                    else 
                    {
                        _sheathingConfigurationName = EnumHellper.GetDescription(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType.NONE);
                    }
				}
				
				return _sheathingConfigurationName;
			}
            set { beforeSheathingConfigurationNameChange?.Invoke(_sheathingConfigurationName, value);  _sheathingConfigurationName = value; opPropertyCahnged?.Invoke("SheathingConfigurationName"); }
        }

        public string SheathingConfigurationGUID
        {
          get
          {
            // Same first-read default as the sheathing name: a sheathing layer copies
            // ConfigurationGUID, otherwise the value is an empty string.
            if(_sheathingConfigurationGUID == null)
            {
              if (FrameLayerTypeUtils.IsSheathing(FramingLayerType))
              {
                _sheathingConfigurationGUID = ConfigurationGUID;
              }
              else 
              {
                _sheathingConfigurationGUID = "";
              }
            }
            
            return _sheathingConfigurationGUID;
          }
          set 
          {
            _sheathingConfigurationGUID = value;
            if(opPropertyCahnged != null)
              opPropertyCahnged("SheathingConfigurationGUID");
          }
        }



        public FrameLayerType FramingLayerType
        {
            get { return _framingLayerType; }
            set 
            { 
                // Raised through the PropertyChanged event, not through opPropertyCahnged, so
                // listeners on only one of the two paths miss the other's changes.
                _framingLayerType = value;
                OnPropertyChanged("FramingLayerType");
                OnPropertyChanged("IsSplitSheathingByThisLayerEnabled");
            }
        }

        public bool IsReadOnly
        {
            // The getter returns false whatever the setter or Init stores in _isReadOnly, so the
            // enablement properties below see false.
            get { return false; }
            set { _isReadOnly = value; }
        }

        private MaterialType _frameMaterial;

        public MaterialType FrameMaterial
        {
            get { return _frameMaterial; }
            set { _frameMaterial = value; }
        }

        private bool _createWall = true;

        /// <summary>
        /// Change notification used by the name and GUID setters; it is separate from the
        /// PropertyChanged event.
        /// </summary>
        [XmlIgnore]
        public Action<string> opPropertyCahnged = null;

        [XmlIgnore]
        public Action<string, string> beforeConfigurationNameChange = null;

        [XmlIgnore]
        public Action<string, string> beforeSheathingConfigurationNameChange = null;

        public bool CreateWall
        {
            get
            {
            	// With SMART_WALLS off, reading this on a sheathing layer writes false into the
            	// field, so that stored value survives later serialization.
            	if(!GLOBAL_STATE.SMART_WALLS) //feature not yet enabled, user can not configurate
	            {
	            	if(FrameLayerTypeUtils.IsSheathing(FramingLayerType))
	            	{
	            		_createWall = false;
	            	}
	            }
            	
                return _createWall;
            }
            set { _createWall = value; OnPropertyChanged("CreateWall"); }
        }

        public FramingConfigurationLinkWithLayer ConfigurationLinkWithLayer { get; set; } = FramingConfigurationLinkWithLayer.Fixed;

        private bool _framePart;

        public bool FramePart
        {
            get 
            {
				// Same rule as CreateWall: with SMART_WALLS off, a sheathing layer is forced to
				// false on read.
				if(!GLOBAL_STATE.SMART_WALLS)  //feature not yet enabled, user can not configurate
				{
	            	if(FrameLayerTypeUtils.IsSheathing(FramingLayerType))
	            	{
	            		_framePart = false;
	            	}
            	}
            	
            	return _framePart; 
            }
            set { _framePart = value; OnPropertyChanged("FramePart"); }
        }

        private ExportPartType _partExportType = ExportPartType.INVALID;

        public ExportPartType PartExportType
        {
            get { return _partExportType; }
            set { _partExportType = value; }
        }

        private bool _splitSheathingByThisLayer;

        public bool SplitSheathingByThisLayer
        {
            get { return _splitSheathingByThisLayer; }
            set { _splitSheathingByThisLayer = value; }
        }

        [XmlIgnore]
        public bool IsSplitSheathingByThisLayerEnabled
        {
            get
            {
                // True only for dummy layers, the opposite of LayerIsNotDummy.
                return !LayerIsNotDummy;
            }
        }

        [XmlIgnore]
        public bool IsFramePartEnabled
        {
            get
            {
                // With SMART_WALLS off and a sheathing layer, framing configuration is enabled, so
                // frame-part editing is disabled; dummy layers are always disabled.
                return !IsFramingConfigurationEnabled && LayerIsNotDummy;
            }
        }

        [XmlIgnore]
        public bool IsSheatingConfigurationEnabled
        {
            get
            {
                // Because IsReadOnly reads as false, this follows LayerIsNotDummy.
                return !IsReadOnly && LayerIsNotDummy;
            }
        }

        [XmlIgnore]
        public bool IsFramingConfigurationEnabled
        {
            get
            {
                // With SMART_WALLS on this is always false; otherwise it is true for sheathing
                // layer types.
                if(GLOBAL_STATE.SMART_WALLS)
                {
                    return false;
                }
                return IsReadOnly || FrameLayerTypeUtils.IsSheathing(FramingLayerType);
            }
        }

        private bool? _hidePartsOfThisLayer;

        [XmlElement(IsNullable = true)]
        public bool? HidePartsOfThisLayer
        {
            get 
            {
                // Null means unset. It defaults to the negation of AllowToSplitParts, so a
                // sheathing layer gets split true and hide false, and a frame layer gets split
                // false and hide true.
                if (_hidePartsOfThisLayer == null)
                {
                    _hidePartsOfThisLayer = !AllowToSplitParts;
                }
                return _hidePartsOfThisLayer; 
            }
            set { _hidePartsOfThisLayer = value; }
        }

        private bool? _allowToSplitParts;

        [XmlElement(IsNullable = true)]
        public bool? AllowToSplitParts
        {
            get
            {
                // Once read, the getter never returns null, because it stores a plain bool; only
                // setting null brings back the default.
                if (_allowToSplitParts == null)
                {
                	_allowToSplitParts = FrameLayerTypeUtils.IsSheathing(FramingLayerType);
                }
                return _allowToSplitParts;
            }
            set { _allowToSplitParts = value; }
        }

        public HostObjectLayerConfigVM():base()
        {
        
        }

        /// <summary>
        /// The base constructor already receives the looked-up material, and Init then runs the
        /// same lookup again. The width argument is not used here.
        /// </summary>
        public HostObjectLayerConfigVM(Document doc, CompoundStructureLayerInfo csl, double width)
            : base(csl, CollectorUtils.GetElement(doc, csl.Layer.MaterialId) as Material)
        {
            Init(doc, csl);
        }

        [XmlIgnore]
        public bool IsInCoreBoundary { get; set; }

        public void Init(Document doc, CompoundStructureLayerInfo csl, List<BelveTra.Revit.FramingExtensions4D.NewFolder.PersistableMaterial> allProjectMaterials = null)
        {
          
            try
            {
                // Any exception below is swallowed, leaving the fields set before the throw and
                // skipping base.Init and InitThickness.
                TmpLayerInfo = csl;

                // Only a still-INVALID type is derived, so a value restored from XML is kept. Only
                // the Structure function is mapped: the concrete tool gets Siding, anything else
                // gets Frame, and other functions stay INVALID.
                if (FramingLayerType == FrameLayerType.INVALID)
                {
                    switch (csl.Layer.Function)
                    {
                        case MaterialFunctionAssignment.Structure:
                            if (GLOBAL_STATE.IsConcreteTool())
                            {
                                FramingLayerType = FrameLayerType.Siding;
                                break;
                            }

                            FramingLayerType = FrameLayerType.Frame;
                            break;
                    }
                }

                IsInCoreBoundary = csl.IsInCoreBoundary;
                Material material = CollectorUtils.GetElement(doc, csl.Layer.MaterialId) as Material;
				// Material shows this text unless a real material is found.
				string defaultMaterialName = "by Category";
				Material = defaultMaterialName;
				if (material != null)
                {
                    _isReadOnly = false;
                    Material = material.Name;
                    PersistedMaterial = new PersistableMaterial(material);
                }
                else if (CompoundStructureLayerInfo.IsDummyCurtainWallLayerMaterialId(csl.Layer.MaterialId) || CompoundStructureLayerInfo.IsDummyExternalLayersMaterialId(csl.Layer.MaterialId))
                {
                    // Dummy curtain-wall or external-layer ids have no material element, so only
                    // the raw id is persisted.
                    PersistedMaterial = new PersistableMaterial() { Id = csl.Layer.MaterialId.IntegerValue };
                }				
                else
                {
                    // A non-dummy id with no resolvable material marks the layer read-only.
                    _isReadOnly = true;
                }
	
                // Membrane layers are read-only even when they have a material; dummy layers are
                // exempt from this rule.
                if (!CompoundStructureLayerInfo.IsDummyCurtainWallLayerMaterialId(csl.Layer.MaterialId) &&
                    !CompoundStructureLayerInfo.IsDummyExternalLayersMaterialId(csl.Layer.MaterialId))
                {
                    switch (csl.Layer.Function)
                    {
                        case MaterialFunctionAssignment.Membrane:
                            _isReadOnly = true;
                            break;
                    }
                }	
                
               
                
                // A null FrameMaterial gets a wrapper of the layer material, or a document-based
                // one named by the default text. An existing (for example deserialized) one is
                // refreshed against the document and the optional material list.
                if (FrameMaterial == null) //so far not filled
                {
	                if (material != null)
	                {
	                    FrameMaterial = new PersistableMaterial(material);
	                }
	                else
	                {
	                    FrameMaterial = new PersistableMaterial(doc);
	                    FrameMaterial.Name = defaultMaterialName;
	                }
                }
                else {
					FrameMaterial.FillMaterialInfo(doc, allProjectMaterials);
                }                
                
                // When the layer has a material, FrameMaterial ends up as a new wrapper of it
                // regardless of the block above. That block only decides the value for layers
                // without a material.
                if (material != null)
                {
                    FrameMaterial = new PersistableMaterial(material);
                }
              

                // Runs after the local fields are settled; thickness setup comes last.
                base.Init(csl, material);
                InitThickness(doc, csl);
            }
            catch
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot null it.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Matches the (old, new) signature of beforeConfigurationNameChange. The flag is true only
        /// when the new name equals the NONE description, and any other name clears it.
        /// </summary>
        public void OnConfigurationNameChanged(string oldName, string newName)
        {
            ConfigurationWasSetToNoneByUserInUiSession = newName == EnumHellper.GetDescription(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType.NONE);
        }

        public void OnSheathingConfigurationNameChanged(string oldName, string newName)
        {
            SheathingConfigurationWasSetToNoneByUserInUiSession = newName == EnumHellper.GetDescription(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType.NONE);
        }

        [XmlIgnore]
        public bool ConfigurationWasSetToNoneByUserInUiSession = false;

        [XmlIgnore]
        public bool SheathingConfigurationWasSetToNoneByUserInUiSession = false;

        /// <summary>
        /// Returns the layer from the type's full layer list that LayerComparer matches with this
        /// model, or null when nothing matches or reading the layers throws.
        /// </summary>
        public CompoundStructureLayerInfo FindInType(HostObjAttributes frameHostType, int explicitLayerNumberToFind = -1)
        {
            try
            {               
                List<CompoundStructureLayerInfo> layers = HostObjectProfileUtilities.GetAllLayers(frameHostType);
				
                return FindInType(layers, frameHostType.Document, explicitLayerNumberToFind);
            }
            
            catch
            {
                
            }

            return null;
        }

        public CompoundStructureLayerInfo FindInType(List<CompoundStructureLayerInfo> layers, Document doc, int explicitLayerNumberToFind = -1)
        {
            try
            {
                if (layers != null)
                {
                    // The first match wins, so when duplicates compare equal, the earliest layer
                    // in the list is returned.
                    foreach (CompoundStructureLayerInfo l in layers)
                    {
                        if (LayerComparer.IsEqual(doc, this, l))
                        {
                            // Writes this model's layer type description onto the matched layer
                            // before returning it, so the caller gets it already tagged.
                            l.FrameLayerType = EnumHellper.GetDescription(FramingLayerType);
                            return l;
                        }
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        public bool HasSheathingConfigAssigned()
        {
            // Reading the property can first apply the lazy default, so a non-sheathing layer
            // compares its NONE description with the localized none text.
            return SheathingConfigurationName != Localization.GetString("globalListItemNone", "-- None --");
        }
    }

}
