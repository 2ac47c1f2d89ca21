using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Host
{
    public static class FramingPartUtils
    {
        /// <summary>
        /// A host whose DirectFrameHost is not a Part passes null as the part.
        /// </summary>
        public static CompoundStructureLayerInfo GetPartLayer(FramingHost frameHost)
        {
            return GetPartLayer(frameHost, frameHost.DirectFrameHost as Part);
        }

        /// <summary>
        /// Finds which layer of the parent host's compound structure a part is bound to.
        /// </summary>
        public static CompoundStructureLayerInfo GetPartLayer(FramingHost frameHost, Part part)
        {
            try
            {
                var allLayers = HostObjectProfileUtilities.GetAllLayers(frameHost.ParentHost);
                var bindingInformations = HostObjectProfileUtilities.BindLayersWithParts(allLayers, new List<Part>() { part }, frameHost.Fv.BottomToTop);
                if(bindingInformations != null && bindingInformations.Any())
                {
                    // The first binding that has any parts gives the layer. Any exception inside
                    // the try lands in the empty catch, so null means either failure or no
                    // binding.
                    CompoundStructureLayerInfo result = bindingInformations.Find(x => x.Item2.Any()).Item1;
                    return result;
                }
            }
            catch { }

            return null;
        }
    }
}
