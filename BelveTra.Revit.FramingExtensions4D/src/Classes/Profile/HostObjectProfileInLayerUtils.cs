/*
 * Provides extension helpers that wrap a host object or framing host in a
 * HostObjectProfileInLayer. It also offers lookups against the per-type framing configuration from
 * HostObjectAttrbutesAndLayerInfo, such as a curtain layer's configured thickness and the distance
 * from one layer to the nearest layer of a given framing type. The lookups swallow failures and
 * return 0 or false.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public static class HostObjectProfileInLayerUtils
    {
        /// <summary>
        /// Wraps the host object in a new FramingHost, and the profile is read without the
        /// layer-face plane.
        /// </summary>
        public static HostObjectProfileInLayer GetFrameHostsProfileInLayer(this HostObject frameHost, CompoundStructureLayerInfo csl, OffsetInfo offsetInfo = null)
        {
            return GetFrameHostsProfileInLayer(new FramingHost(frameHost), csl, false, offsetInfo);
        }

        public static HostObjectProfileInLayer GetFrameHostsProfileInLayer(this FramingHost frameHost, CompoundStructureLayerInfo csl, bool useCurrentLayerAsProfileface = false, OffsetInfo offsetInfo = null)
        {
            return new HostObjectProfileInLayer(frameHost, csl, useCurrentLayerAsProfileface, offsetInfo);
        }
        
        /// <summary>
        /// Thickness configured for this layer in the host type's configuration. Returns 0 when the
        /// type has no configuration, the layer isn't found or the lookup fails.
        /// </summary>
        public static double GetCurtainLayerWidth(HostObject frameHost, CompoundStructureLayerInfo layer)
        {
            try
            {
                HostObjectAttrbutesAndLayerInfo hat = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(frameHost.GetHostObjectType());

                if (hat != null)
                {
                    var config = hat.FindInConfig(frameHost.Document, layer);

                    if(config != null)
                    {
                        return config.LayerThicknes;
                    }
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Returns false when the type has no configuration or the lookup fails.
        /// </summary>
        public static bool GetCurtainLayerIsCenterCurveInCore(HostObjAttributes hostType)
        {
            try
            {
                HostObjectAttrbutesAndLayerInfo hat = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(hostType);
                if (hat != null)
                {
                    return hat.FrameHostTypeInfo.CurtainWallCenterlineIsInCoreLayer;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Walks the type's layer list from this layer toward index 0, adding each layer's
        /// thickness to this layer's width. It returns the sum at the first layer of the requested
        /// type, that layer's thickness included. Example: this layer at index 3 with width 0.1,
        /// index 2 at 0.05 and index 1 at 0.2 of the requested type gives 0.35.
        /// </summary>
        public static double GetDistanceFromThisLayerBottomToPassedLayerTopInExternalDirection(
            FramingHost frameHost,
            CompoundStructureLayerInfo thisLayer, 
            FrameLayerType findDistanceToType)
        {
            try
            {
                HostObjectAttrbutesAndLayerInfo hat = HostObjectAttrbutesAndLayerInfo.
                    GetHostObjectLinkInfoUpdatedLightweightVersion(frameHost.ParentHost.GetHostObjectType());

                int layerIndex = hat.LayerInfo.FindIndex(x=>LayerComparer.IsEqual(frameHost.Document, x, thisLayer));

                if(layerIndex > 0)
                {
                    double distance = thisLayer.Layer.Width;

                    for (int i = layerIndex -1 ; i >= 0; i--)
                    {
                        distance += hat.LayerInfo[i].ThickensApi;

                        if(hat.LayerInfo[i].FramingLayerType == findDistanceToType)
                        {
                            return distance;
                        }
                    }
                }

                // Reached when the layer is first in the list, isn't found, or no earlier layer
                // has the type; only this layer's width is returned, not the partial sum.
                return thisLayer.Layer.Width;
            }
            catch { }

            return 0;
        }
    }
}
