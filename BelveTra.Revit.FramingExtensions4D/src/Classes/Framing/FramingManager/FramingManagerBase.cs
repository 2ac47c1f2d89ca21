/*
 * Holds the framing context for one framing host and one compound-structure layer. It resolves the
 * layer profile, datum plane, layer width and level lazily, the first time each is read. The
 * constructor also sets the shared static FramingSymbolUtils.CurrentFrameHost, which affects other
 * users of that utility. FrameHostProfile reads settings and offset info from Frame, and
 * DatumPlane and CurrentLayerWidth go through FrameHostProfile. Frame is not set by the
 * constructor, so it must be assigned before any of those are first read. Each cache is filled
 * independently; changing FrameHost, FrameLayer or Frame later does not clear the values already
 * cached.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingManager
{
    public class FramingManagerBase
    {
        #region Properties
        private CompoundStructureLayerInfo _frameLayer = null;
        private FramingHost _frameHost = null;
        private TotalFrame _totalFrame = null;
        private HostObjectProfileInLayer _wallsProfile = null;
        private FrameDatumPlane _datumPlane = null;
        private Level _frameHostLevel;
        private double _currentLayerWidth = 0;
        public FrameInfo TmpFrame { get; set; }
        public bool ProfileTopCenterPointIsLocked = false;
        protected DeleteRidgeReconnectPlates _deletedRidgeManager;

        #endregion
        /// <summary>
        /// When no layer is passed, the parent host's core layer is used; if none is found,
        /// FrameLayer stays null.
        /// </summary>
        public FramingManagerBase(FramingHost frameHost, CompoundStructureLayerInfo layer)
        {
            FramingSymbolUtils.CurrentFrameHost = frameHost.DirectFrameHost;
            if (layer == null)
            {
                CompoundStructureLayerInfo coreBoundLayer = HostObjectProfileUtilities.GetCoreLayer(frameHost.ParentHost);
                if (coreBoundLayer != null)
                    layer = coreBoundLayer;
            }
            FrameLayer = layer;
            FrameHost = frameHost;
        }

        #region Public properties
        public FrameDatumPlane DatumPlane
        {
            get
            {
                // Filled once from the profile's plane; after that it only changes through the
                // setter, even if FrameHostProfile is replaced.
                if (_datumPlane == null)
                {
                    _datumPlane = FrameHostProfile.ProfilePlane;
                }
                return _datumPlane;
            }
            set
            {
                _datumPlane = value;
            }
        }

        public HostObjectProfileInLayer FrameHostProfile
        {
            get
            {
                if (_wallsProfile == null)
                {
                    // Needs Frame to be set, since its CommonWallFrameInfo settings and offset
                    // info feed the profile lookup.
                    _wallsProfile = HostObjectProfileInLayerUtils.GetFrameHostsProfileInLayer(FrameHost, FrameLayer, Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile, Frame.GetOffsetInfo());
                }
                return _wallsProfile;
            }
            set
            {
                _wallsProfile = value;
            }
        }

        public double CurrentLayerWidth
        {
            get
            {
                // Zero means not yet computed, so a layer whose real width is 0 is recomputed on
                // every read.
                if (DoubleUtilities.IsDoublesEqual(_currentLayerWidth, 0))
                {
                    _currentLayerWidth = FrameHostProfile.GetCurrentLayerWidth();
                }
                return _currentLayerWidth;
            }
        }

        public FramingHost FrameHost
        {
            get
            {
                return _frameHost;
            }
            set
            {
                _frameHost = value;
            }
        }

        public TotalFrame Frame
        {
            get
            {
                return _totalFrame;
            }
            set
            {
                _totalFrame = value;
            }
        }

        public CompoundStructureLayerInfo FrameLayer
        {
            get
            {
                return _frameLayer;
            }
            set
            {
                _frameLayer = value;
            }
        }

        public Level FrameHostLevel
        {
            get
            {
                // Assigns through the setter; if no level is found, the lookup is repeated on the
                // next read.
                if (_frameHostLevel == null)
                {
                    FrameHostLevel = LevelUtils.GetLevel(FrameHost.DirectFrameHost);
                }
                return _frameHostLevel;
            }
            set
            {
                _frameHostLevel = value;
            }
        }

        /// <summary>
        /// Takes the profile curve reported as lowest in Z and returns whichever of its two
        /// endpoints is lower. Any exception on the way gives null.
        /// </summary>
        public XYZ GetProfileBottomCenterPoint()
        {
            XYZ point = null;
            try
            {
                KeyValuePair<double, Tuple<Curve, List<XYZ>>> kv = WallsProfileManager.GetMinZProfilePoints(FrameHostProfile.Profile);
                List<XYZ> pointsList = kv.Value.Item2;
                // Strict comparison: when both endpoints share the same Z, endpoint 1 is returned.
                // Example: Z values 3.0 and 1.5 select endpoint 1.
                if (CurveUtils.GetEndPoint(kv.Value.Item1, 0).Z < CurveUtils.GetEndPoint(kv.Value.Item1, 1).Z)
                {
                    point = CurveUtils.GetEndPoint(kv.Value.Item1, 0);
                }
                else
                {
                    point = CurveUtils.GetEndPoint(kv.Value.Item1, 1);
                }
            }
            catch { }
            return point;
        }

        #endregion
    }
}
