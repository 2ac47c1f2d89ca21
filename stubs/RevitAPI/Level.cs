// Stand-in for the Revit host (RevitAPI): Level, a named elevation; Level.Create adds one to the document.
namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        private Level(Document document, double elevation) : base(document)
        {
            Elevation = elevation;
            Category = Category.GetCategory(document, BuiltInCategory.OST_Levels);
        }

        public double Elevation { get; set; }
        /// <summary>The reference of the level's plane, to dimension to.</summary>
        public Reference GetPlaneReference() => new Reference(this);
        public double ProjectElevation => Elevation;

        public static Level Create(Document document, double elevation) => new Level(document, elevation);
    }
}
