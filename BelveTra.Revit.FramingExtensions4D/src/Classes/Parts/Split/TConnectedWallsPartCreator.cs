using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;

public class TConnectedWallsPartCreator
{
    /// <summary>
    /// Call after sheating creation. Used to create parts in thinner wall (so far).
    /// </summary>
    /// <param name="wallAndFrames"></param>
    public static void CreatePartsForTConnectedWallToThisWall(WallAndFrames wallAndFrames)
    {
        if (wallAndFrames?.FrameHost?.ParentHost is Wall wall)
        {
            var wallAndIntegers =
            WallConnectionUtilities.GetTTypeConnectionsFromWall(wallAndFrames.FrameHost, thickness: 0);
            foreach (var wallAndInteger in wallAndIntegers)
            {
                wallAndInteger.Wall.CreateParts();
            }            
        }
    }
}
