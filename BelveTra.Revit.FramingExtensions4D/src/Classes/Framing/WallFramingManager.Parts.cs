using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    // Piece of WallFramingManager: the part splitting steps after framing (the original bodies of
    // the calls in WallFramingManager.cs; hiding the host's parts is in WallFramingManager.PartHiding.cs).
    // Needs PartSplitter; include it in the build once that builds.
    public partial class WallFramingManager
    {
        static partial void SplitPartsOfFrameHost(FramingHost frameHost, TotalFrame frame)
        {
            new PartSplitter(frameHost.Document).SplitParts(Classes.Utils.FramingLocalizationUtils.GetString("cSplitParts", ""), new List<WallAndFrames>() { WallAndFrames.Get(frameHost, frame) });
        }

        static partial void CutPartHostWithFrameBeams(Part part, List<FamilyInstance> frameBeams)
        {
            //Contains No split building side task:
            //But After Frame Update need to be edit manually(delete and reCut part which would be auto splitted!).
            PartSplitter.CutPartWithBeams(part, frameBeams);
        }
    }
}
