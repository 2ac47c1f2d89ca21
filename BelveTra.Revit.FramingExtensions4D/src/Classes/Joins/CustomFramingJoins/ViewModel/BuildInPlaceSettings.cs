using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// Whether the members of a join item are built in place and linked to the connected wall.
    /// </summary>
    public class BuildInPlaceSettings
    {
        public bool BuildInPlace { get; set; }

        public bool LinkToConnectedWall { get; set; }

        /// <summary>
        /// Writes both flags into the member's parameters.
        /// </summary>
        public void SetTo(Element beam)
        {
            BeamCreator.SetBuildInPlace(beam, BuildInPlace);
            BeamCreator.SetLinkToConnectedWall(beam, LinkToConnectedWall);
        }
    }
}
