// Stand-in for the Revit host (RevitAPI): a graphics style (line style) of a category.
namespace Autodesk.Revit.DB
{
    public enum GraphicsStyleType
    {
        Projection,
        Cut
    }

    public class GraphicsStyle : Element
    {
        public GraphicsStyle(Document document, Category category, GraphicsStyleType styleType) : base(document)
        {
            GraphicsStyleCategory = category;
            GraphicsStyleType = styleType;
            Category = category;
            Name = category.Name;
        }

        public Category GraphicsStyleCategory { get; }
        public GraphicsStyleType GraphicsStyleType { get; }
    }
}
