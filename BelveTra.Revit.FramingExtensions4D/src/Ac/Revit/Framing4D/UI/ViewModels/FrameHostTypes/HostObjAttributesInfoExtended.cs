using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.FrameHost.HostObjAttributes;

namespace Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes
{
    /// <summary>
    /// The stored snapshot of a host type together with the type itself and the choice whether a
    /// curtain wall's centre line lies in its core layer.
    /// </summary>
    public class HostObjAttributesInfoExtended : HostObjAttributesInfoBase
    {
        [XmlIgnore]
        public HostObjAttributes FrameHostType { get; set; }

        public bool CurtainWallCenterlineIsInCoreLayer { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public HostObjAttributesInfoExtended() { }

        public HostObjAttributesInfoExtended(HostObjAttributes frameHostType, bool curtainWallCenterlineIsInCoreLayer) : base(frameHostType)
        {
            FrameHostType = frameHostType;
            CurtainWallCenterlineIsInCoreLayer = curtainWallCenterlineIsInCoreLayer;
        }
    }
}
