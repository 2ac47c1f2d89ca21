using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    // Piece of WallFramingManager: the steps on the framed host's parts (the original bodies of
    // the calls in WallFramingManager.cs). Needs the Parts subsystem (PartResetManager,
    // PartSplitter); include it in the build once that subsystem builds.
    public partial class WallFramingManager
    {
        partial void HidePartsOfFrameHost()
        {
            PartResetManager.HideParts(FrameHost);
        }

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
