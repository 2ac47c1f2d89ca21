using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.ExplodeWall
{
    /// <summary>
    /// An opening of a wall: its unique id and the outline it takes in the model.
    /// </summary>
    public abstract class WallOpeningInformation
    {
        public string Guid { get; set; } = string.Empty;
        public Outline OpeningOutline { get; set; }

        protected static Outline GetOutline(Element element)
        {
            BoundingBoxXYZ bbox = element.get_BoundingBox(null);
            return bbox == null ? null : new Outline(bbox.Min, bbox.Max);
        }
    }

    /// <summary>
    /// A family instance in a wall, with its category.
    /// </summary>
    public class FamilyInstanceInformation : WallOpeningInformation
    {
        public Category Category { get; set; }

        public FamilyInstanceInformation(FamilyInstance familyInstance)
        {
            Guid = familyInstance.UniqueId;
            Category = familyInstance.Category;
            OpeningOutline = GetOutline(familyInstance);
        }
    }

    /// <summary>
    /// A door, window or other family instance that opens the wall it is hosted in.
    /// </summary>
    public class OpeningInformation : FamilyInstanceInformation
    {
        public OpeningInformation(FamilyInstance familyInstance) : base(familyInstance)
        {
        }
    }

    /// <summary>
    /// A system opening (wall opening element) cut in the wall.
    /// </summary>
    public class SystemOpeningInformation : WallOpeningInformation
    {
        public SystemOpeningInformation(Opening opening)
        {
            Guid = opening.UniqueId;
            OpeningOutline = GetOutline(opening);
        }
    }

    /// <summary>
    /// An opening of the wall's edited profile: its outline and its edge curves.
    /// </summary>
    public class ProfileOpeningInformation : WallOpeningInformation
    {
        public CurveArray Edges { get; set; }

        public ProfileOpeningInformation(Outline outline, CurveArray edges)
        {
            OpeningOutline = outline;
            Edges = edges;
        }
    }
}
