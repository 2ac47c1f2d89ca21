using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.ExplodeWall
{
    public class NewWallInformation
    {
        /// <summary>
        /// The faces of the wall that carry a reference, so that an instance can be hosted on them.
        /// </summary>
        public static List<Face> GetFacesWithReferences(Wall wall, List<Face> faces, RevitLinkInstance linkInstance)
        {
            return faces.Where(f => f != null && f.Reference != null).ToList();
        }
    }
}
