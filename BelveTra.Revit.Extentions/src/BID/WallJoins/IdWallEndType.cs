/*
 * Pairs a wall's element id, kept as a plain int, with a WallEndType, so the pair can be stored
 * and later turned back into the wall.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.WallUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.BID.WallJoins
{
    public class IdWallEndType
    {
        public int IdInt;
        public WallEndType EndType;

        public IdWallEndType()
        {

        }

        public IdWallEndType(ElementId id, WallEndType endType)
        {
            IdInt = id.IntegerValue;

            EndType = endType;
        }

        public Wall GetWall(Document doc)
        {
            // The int is wrapped in a new ElementId, so it only resolves to the right wall in the
            // document the id was taken from.
            return WallUtilities.GetWall(new ElementId(IdInt), doc);
        }
    }
}
