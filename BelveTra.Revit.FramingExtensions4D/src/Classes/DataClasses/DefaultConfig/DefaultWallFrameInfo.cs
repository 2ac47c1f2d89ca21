/*
 * Holds the default wall-framing settings: a connection configuration and an end type for each
 * kind of wall join, reached through WallJoinType values. Most per-join configurations are created
 * lazily on first read. They are built from a base configuration: FConnectionConfig for the F
 * family, VConnectionConfig for the V family, and LConnectionConfig for the internal L. Until they
 * are set on their own, they start from that base. Several getters write a resolved end type back
 * when a configuration holds _0Y0X0Z, so reading can change state. GetFrameEndType and
 * SetFrameEndType route by join type, and GetSideFamilySymbolOffset hands the chosen configuration
 * to EndFrameSegment to measure the end framing.
 */
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class DefaultWallFrameInfo:CommonFrameInfo
    {
        /// <summary>
        /// Set only by the second constructor; the parameterless one leaves it null.
        /// </summary>
        private TotalFrame TotalWallFrame;

        /// <summary>
        /// Keeps every field default below. XmlSerializer needs a parameterless constructor to
        /// create the object when reading XML, and GetDefaultFramingConfig uses it too.
        /// </summary>
        public DefaultWallFrameInfo()
        {
        }

        public DefaultWallFrameInfo(TotalFrame TotalWallFrame)
        {
            this.TotalWallFrame = TotalWallFrame;
        }
        
        /// <summary>
        /// Backing fields left null are filled by their property getters on first read, from the
        /// matching base configuration.
        /// </summary>
        private RotatableConnectionBase _vConnectionConfigInternal;
        private RotatableConnectionBase _fStartConnectionConfig;
        private RotatableConnectionBase _fLInnerConnectionConfig;
        private RotatableConnectionBase _fLOuterConnectionConfig;
        private RotatableConnectionBase _fTConnectionConfig;
        private RotatableConnectionBase _fWindowStartConnectionConfig;
        private RotatableConnectionBase _fWindowEndConnectionConfig;
        private RotatableConnectionBase _vConnectionConfigFreeInner;
        private RotatableConnectionBase _vConnectionConfigFreeOutter;

        /// <summary>
        /// Defaults for a new configuration: ridge studs and beam coping on, no 180 degree
        /// rotations, _1Y0X for the L, free and V end types, and T2Y0XS0Y0Z for T joins.
        /// </summary>
        private bool _insertRidgeStuds = true;
        private bool _copeBeams = true;
        private bool _rotate180L = false;
        private bool _rotate180F = false;
        private bool _rotate180T = false;
        private bool _rotate180V = false;
        private FrameEndType _FreeJoinType = FrameEndType._1Y0X;
        private BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.TJoinType _tJoinType = BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.TJoinType.T2Y0XS0Y0Z;
        private FrameEndType _LJoinType = FrameEndType._1Y0X;
        private FrameEndType _LJoinTypeInternal = FrameEndType._1Y0X;
        private FrameEndType _VEndType = FrameEndType._1Y0X;

        /// <summary>
        /// The L, T, V and F base configurations start as new objects, so reading them gives a
        /// usable object unless a caller assigns null. The internal L and split F configurations
        /// start null and are derived when first read.
        /// </summary>
        private RotatableConnectionBase _lConnectionConfig = new RotatableConnectionBase();
        private RotatableConnectionBase _lConnectionConfigInternal = null;
        private RotatableConnectionBase _fSplittedStartConnectionConfig = null;
        private RotatableConnectionBase _fSplittedEndConnectionConfig = null;
        private RotatableConnectionBase _tConnectionConfig = new RotatableConnectionBase();
        private RotatableConnectionBase _vConnectionConfig = new RotatableConnectionBase();
        public RotatableConnectionBase FConnectionConfig { get; set; } = new RotatableConnectionBase();

        /// <summary>
        /// The getter pattern shared by the F family works as follows. When the backing field is
        /// null, a new RotatableConnectionBase is built from the current FConnectionConfig and
        /// kept, so later reads return that same instance. Assigning null makes the next read build
        /// it again from FConnectionConfig.
        /// </summary>
        public RotatableConnectionBase FLInnerConnectionConfig
        {
            get
            {
                if (_fLInnerConnectionConfig == null)
                {
                    _fLInnerConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }
                return _fLInnerConnectionConfig ?? FConnectionConfig;
            }
            set => _fLInnerConnectionConfig = value;
        }

        public RotatableConnectionBase FLOuterConnectionConfig
        {
            get
            {
                if (_fLOuterConnectionConfig == null)
                {
                    _fLOuterConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }
                return _fLOuterConnectionConfig ?? FConnectionConfig;
            }
            set => _fLOuterConnectionConfig = value;
        }

        public RotatableConnectionBase FTConnectionConfig
        {
            get
            {
                if (_fTConnectionConfig == null)
                {
                    _fTConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }
                return _fTConnectionConfig ?? FConnectionConfig;
            }
            set => _fTConnectionConfig = value;
        }

        /// <summary>
        /// Not written to or read from XML. After loading, it is rebuilt from the loaded
        /// FConnectionConfig on first read.
        /// </summary>
        [XmlIgnore]
        public RotatableConnectionBase FWindowStartConnectionConfig
        {
            get
            {
                if (_fWindowStartConnectionConfig == null)
                {
                    _fWindowStartConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }

                return _fWindowStartConnectionConfig ?? FConnectionConfig;
            }
            set => _fWindowStartConnectionConfig = value;
        }

        /// <summary>
        /// Also excluded from XML, so after loading it too starts from FConnectionConfig.
        /// </summary>
        [XmlIgnore]
        public RotatableConnectionBase FWindowEndConnectionConfig
        {
            get
            {
                if (_fWindowEndConnectionConfig == null)
                {
                    _fWindowEndConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }
                return _fWindowEndConnectionConfig ?? FConnectionConfig;
            }
            set => _fWindowEndConnectionConfig = value;
        }

        public RotatableConnectionBase FSplittedStartConnectionConfig
        {
            get
            {
                if (_fSplittedStartConnectionConfig == null)
                {
                    _fSplittedStartConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }
                return _fSplittedStartConnectionConfig ?? FConnectionConfig;
            }
            set => _fSplittedStartConnectionConfig = value;
        }
        
        public RotatableConnectionBase FSplittedEndConnectionConfig
        {
            get
            {
                if (_fSplittedEndConnectionConfig == null)
                {
                    _fSplittedEndConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }
                return _fSplittedEndConnectionConfig ?? FConnectionConfig;
            }
            set => _fSplittedEndConnectionConfig = value;
        }

        public RotatableConnectionBase TConnectionConfig
        {
            get => _tConnectionConfig;
            set => _tConnectionConfig = value;
        }
        public RotatableConnectionBase LConnectionConfig
        {
            get => _lConnectionConfig;
            set => _lConnectionConfig = value;
        }

        /// <summary>
        /// Unlike the F family, the internal L configuration is built from LConnectionConfig.
        /// </summary>
        public RotatableConnectionBase LConnectionConfigInternal
        {
            get 
            {
                if (_lConnectionConfigInternal == null)
                {
                    _lConnectionConfigInternal = new RotatableConnectionBase(LConnectionConfig);
                }
                return _lConnectionConfigInternal ?? FConnectionConfig; 
            }
            set => _lConnectionConfigInternal = value;
        }
        public RotatableConnectionBase VConnectionConfig
        {
            get => _vConnectionConfig; 
            set => _vConnectionConfig = value; 
        }

        //  0y0x0z = Not defined  - take from globals
        public FrameEndType VEndType
        {
            // Reading can change the configuration. If VConnectionConfig holds _0Y0X0Z, the stored
            // _VEndType (default _1Y0X) is written into it and kept. For example, a V
            // configuration loaded with _0Y0X0Z reads back as _1Y0X from then on.
            get 
            {
                if (VConnectionConfig.ConnectionJoinType == FrameEndType._0Y0X0Z)
                {
                    VConnectionConfig.ConnectionJoinType = _VEndType;
                }
                return VConnectionConfig.ConnectionJoinType;
            }
            set 
            {
                // Keeps the fallback and the configuration in step, so a later reset of the
                // configuration to _0Y0X0Z resolves to the last value set here.
                _VEndType = value;
                VConnectionConfig.ConnectionJoinType = value;
            }
        }

        public bool CopeBeams
        {
            get => _copeBeams;
            set => _copeBeams = value;
        }

        /// <summary>
        /// Used for for Totaly F end for backward compatability.
        /// New F Types uses  xxConnectionConfig.ConnectionJoinType
        /// </summary>
        [System.Obsolete("Used for for Totaly F end for backward compatability. New F Types uses  xxConnectionConfig.ConnectionJoinType")]
        public FrameEndType FreeJoinType
        {
            get 
            {
                // Same resolution as VEndType, using FConnectionConfig and _FreeJoinType. An
                // undefined F type becomes _1Y0X unless a different value was set earlier.
                if (FConnectionConfig.ConnectionJoinType == FrameEndType._0Y0X0Z)
                {
                    FConnectionConfig.ConnectionJoinType = _FreeJoinType;
                }
                
                return FConnectionConfig.ConnectionJoinType; 
            }
            set 
            {
                _FreeJoinType = value;
                FConnectionConfig.ConnectionJoinType = value; 
            }
        }
        public BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.TJoinType TJoinType
        {
            get => _tJoinType;
            set => _tJoinType = value;
        }
        public FrameEndType LJoinType
        {
            get
            {
                return _LJoinType;
            }
            set
            {
                _LJoinType = value;
            }
        }
        public FrameEndType LJoinTypeInternal
        {
            get
            {
                return _LJoinTypeInternal;
            }
            set
            {
                _LJoinTypeInternal = value;
            }
        }

        public bool InsertRidgeStuds
        {
            get => _insertRidgeStuds;
            set => _insertRidgeStuds = value;
        }

        /// <summary>
        /// The four rotation flags are not serialized, so they come back false after loading from
        /// XML.
        /// </summary>
        [XmlIgnore]
        public bool Rotate180L
        {
            get => _rotate180L;
            set => _rotate180L = value;
        }

        [XmlIgnore]
        public bool Rotate180F
        {
            get => _rotate180F;
            set => _rotate180F = value;
        }

        [XmlIgnore]
        public bool Rotate180T
        {
            get => _rotate180T;
            set => _rotate180T = value;
        }

        [XmlIgnore]
        public bool Rotate180V
        {
            get => _rotate180V;
            set => _rotate180V = value;
        }

        /// <summary>
        /// FTS joins read this configuration, which is derived from FConnectionConfig like the
        /// other F-family entries.
        /// </summary>
        public RotatableConnectionBase FStartConnectionConfig
        {
            get
            {
                if (_fStartConnectionConfig == null)
                {
                    _fStartConnectionConfig = new RotatableConnectionBase(FConnectionConfig);
                }
                return _fStartConnectionConfig ?? FConnectionConfig;
            }
            set => _fStartConnectionConfig = value;
        }

        /// <summary>
        /// The V-family derived configurations are built from VConnectionConfig the first time they
        /// are read.
        /// </summary>
        public RotatableConnectionBase VConnectionConfigInternal
        {
            get
            {
                if (_vConnectionConfigInternal == null)
                {
                    _vConnectionConfigInternal = new RotatableConnectionBase(VConnectionConfig);
                }
                return _vConnectionConfigInternal ?? VConnectionConfig;
            }
            set => _vConnectionConfigInternal = value;

        }
        public RotatableConnectionBase VConnectionConfigFreeInner
        {
            get
            {
                if (_vConnectionConfigFreeInner == null)
                {
                    _vConnectionConfigFreeInner = new RotatableConnectionBase(VConnectionConfig);
                }
                return _vConnectionConfigFreeInner ?? VConnectionConfig;
            }
            set => _vConnectionConfigFreeInner = value;

        }
        public RotatableConnectionBase VConnectionConfigFreeOutter
        {
            get
            {
                if (_vConnectionConfigFreeOutter == null)
                {
                    _vConnectionConfigFreeOutter = new RotatableConnectionBase(VConnectionConfig);
                }
                return _vConnectionConfigFreeOutter ?? VConnectionConfig;
            }
            set => _vConnectionConfigFreeOutter = value;

        }

        /// <summary>
        /// Returns a fresh instance with the field defaults; each call gives a separate object.
        /// </summary>
        public static DefaultWallFrameInfo GetDefaultFramingConfig()
        {
            return new DefaultWallFrameInfo();
        }
        /// <summary>
        /// L and LI read their stored end types directly, while F and V go through getters that may
        /// write a resolved type back. Any other join in the V or F family is sent to its own
        /// configuration and the private overload. For example, FS reads
        /// FSplittedStartConnectionConfig (created from FConnectionConfig if still null). If that
        /// holds _0Y0X0Z, it becomes _1Y0X in the wood tool or _1Y0XMetal otherwise, and the value
        /// is stored.
        /// </summary>
        public FrameEndType GetFrameEndType(WallJoinType wallJoinType)
        {
            switch (wallJoinType)
            {
                case WallJoinType.L:
                    return LJoinType;
                    
                case WallJoinType.LI: 
                    return LJoinTypeInternal;
                
                case WallJoinType.F:
                    return FreeJoinType;

                case WallJoinType.V:
                    return VEndType;

                default:
                    if (WallJoinTypeUtils.IsVJoin(wallJoinType))
                    {
                        return GetFrameEndType(GetVConnectionConfig(wallJoinType));
                    }
                    else if (WallJoinTypeUtils.IsFJoin(wallJoinType))
                    {
                        return GetFrameEndType(GetFConnectionConfig(wallJoinType));
                    }

                    // Join types outside both families fall back to the free end type.
                    return FreeJoinType;
            }
        }
        /// <summary>
        /// The switch updates the four base kinds through their properties. The later family checks
        /// then write the value into the matching per-join configuration as well.
        /// </summary>
        public void SetFrameEndType(WallJoinType wallJoinType, FrameEndType endType)
        {

            switch (wallJoinType)
            {
                case WallJoinType.L:
                    LJoinType = endType;
                    break;

                case WallJoinType.LI:
                    LJoinTypeInternal = endType;
                    break;

                case WallJoinType.F:
                    FreeJoinType = endType;
                    break;

                case WallJoinType.V:
                    VEndType = endType;
                    break;

            }

            // For an F-family type with no matching configuration, GetFConnectionConfig returns
            // null and the private setter ignores it.
            if (WallJoinTypeUtils.IsFJoin(wallJoinType))
            {
                SetFrameEndType(GetFConnectionConfig(wallJoinType), endType);
            }

            if (WallJoinTypeUtils.IsVJoin(wallJoinType))
            {
                SetFrameEndType(GetVConnectionConfig(wallJoinType), endType);
            }
        }

        /// <summary>
        /// Returns null for any type outside the listed F joins. Reading a lazy entry here creates
        /// it from FConnectionConfig.
        /// </summary>
        public RotatableConnectionBase GetFConnectionConfig(WallJoinType freeJoinType)
        {
            switch (freeJoinType)
            {
                case WallJoinType.F:
                    return FConnectionConfig;

                case WallJoinType.FTS:
                    return FStartConnectionConfig;

                case WallJoinType.FE:
                    return FSplittedEndConnectionConfig;

                case WallJoinType.FS:
                    return FSplittedStartConnectionConfig;

                case WallJoinType.FLI:
                    return FLInnerConnectionConfig;

                case WallJoinType.FLE:
                    return FLOuterConnectionConfig;

                case WallJoinType.FTI:
                    return FTConnectionConfig;

                case WallJoinType.FWS:
                    return FWindowStartConnectionConfig;

                case WallJoinType.FWE:
                    return FWindowEndConnectionConfig;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null for any type other than V, VI, VFI and VFE.
        /// </summary>
        public RotatableConnectionBase GetVConnectionConfig(WallJoinType freeJoinType)
        {
            switch (freeJoinType)
            {
                case WallJoinType.V:
                    return VConnectionConfig;

                case WallJoinType.VI:
                    return VConnectionConfigInternal; 
                
                case WallJoinType.VFI:
                    return VConnectionConfigFreeInner;
                
                case WallJoinType.VFE:
                    return VConnectionConfigFreeOutter;

                default:
                    break;
            }

            return null;
        }


        /// <summary>
        /// Resolves an undefined join type to the default for the running tool (wood or metal) and
        /// stores it. Later reads and serialization then see the concrete value.
        /// </summary>
        private static FrameEndType GetFrameEndType(RotatableConnectionBase connectionConfig)
        {
            if (connectionConfig.ConnectionJoinType == FrameEndType._0Y0X0Z)
            {
                if (GLOBAL_STATE.IsWoodTool())
                {
                    connectionConfig.ConnectionJoinType = FrameEndType._1Y0X;
                }
                else
                {
                    connectionConfig.ConnectionJoinType = FrameEndType._1Y0XMetal;
                }
            }

            return connectionConfig.ConnectionJoinType;
        }

        /// <summary>
        /// Tolerates null, so callers can pass the result of a lookup that found no configuration.
        /// </summary>
        private static void SetFrameEndType(RotatableConnectionBase connectionConfig, FrameEndType endType)
        {
            if (connectionConfig != null)
            {
                connectionConfig.ConnectionJoinType = endType;
            }
        }


        /// <summary>
        /// Returns half the end framing's width along the left-to-right axis. For example, a
        /// measured 0.5 gives 0.25. When no configuration is found, it has no defined beams, or the
        /// measurement throws, the result is 0.
        /// </summary>
        public double GetSideFamilySymbolOffset(WallJoinType wallJoinType, Autodesk.Revit.DB.Document doc, BelveTra.Revit.FramingExtensions4D.Classes.Profile.HostObjectProfileInLayer frameHostProfile, TotalFrame totalFrame)
        {
            double dimensionInLeftToRightAxis;
            GetWallEndFramingSymbol(wallJoinType, doc, frameHostProfile, totalFrame, out dimensionInLeftToRightAxis);
            return dimensionInLeftToRightAxis / 2;
        }
        
        /// <summary>
        /// Gets connection configuration matching wall join type, build wall connection and return its dimension in the left to right axis
        /// </summary>
        void GetWallEndFramingSymbol(WallJoinType wallJoinType, Autodesk.Revit.DB.Document doc, BelveTra.Revit.FramingExtensions4D.Classes.Profile.HostObjectProfileInLayer frameHostProfile, TotalFrame totalFrame, out double dimensionInLeftToRightAxis)
        {
            // Set before the try block so every early exit leaves the caller with 0.
            dimensionInLeftToRightAxis = 0;

            try
            {
                // The configuration is chosen by EndFrameSegment from this object and the join
                // type, rather than by the lookups above.
                RotatableConnectionBase connectionConfig = EndFrameSegment.PickConnectionConfigFromDefaultConfiguration(this, wallJoinType);

                // Only a custom connection with defined beams is measured; otherwise the width
                // stays 0.
                if (connectionConfig != null && connectionConfig.CustomConnection.HasDefinedBeams())
                {
                    EndFrameSegment.GetWallEndFramingSymbol(connectionConfig, connectionConfig.ConnectionJoinType, wallJoinType, doc, frameHostProfile, totalFrame, out dimensionInLeftToRightAxis); 
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lists 16 configurations in a fixed order. Reading the lazy getters here creates any
        /// derived configuration still missing, so after this call each of them exists.
        /// </summary>
        public System.Collections.Generic.List<RotatableConnectionBase> GetAllFrameEndJoinsConnectionConfigs()
        {
            return new System.Collections.Generic.List<RotatableConnectionBase>()
            {
                LConnectionConfig, 
                LConnectionConfigInternal,
                VConnectionConfig, 
                VConnectionConfigInternal, 
                VConnectionConfigFreeInner, 
                VConnectionConfigFreeOutter, 
                TConnectionConfig, 
                FConnectionConfig, 
                FStartConnectionConfig, 
                FLInnerConnectionConfig, 
                FLOuterConnectionConfig, 
                FSplittedEndConnectionConfig,
                FSplittedStartConnectionConfig,
                FTConnectionConfig, 
                FWindowEndConnectionConfig, 
                FWindowStartConnectionConfig,
            };

        }


    }
}
