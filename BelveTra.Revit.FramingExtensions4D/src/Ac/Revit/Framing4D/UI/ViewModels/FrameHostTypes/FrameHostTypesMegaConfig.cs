using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes
{
    /// <summary>
    /// The framing configuration of the host types as a whole: which types the frame links allow.
    /// </summary>
    public static class FrameHostTypesMegaConfig
    {
        /// <summary>
        /// A wall type is allowed when its stored link info ties at least one layer to a framing
        /// configuration and the links are not invalid.
        /// </summary>
        public static bool IsWallTypeAllowed(WallType wallType)
        {
            var linkInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(wallType);
            return linkInfo?.LayerInfo != null
                && linkInfo.LayerInfo.Any(x => x.ConfigurationName != ConfigurationType.NONE.GetDescription())
                && linkInfo.IsAllLinkConfigurationsValid != LinkValidity.NotValid;
        }
    }
}
