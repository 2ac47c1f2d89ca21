using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.ModelInterfaces
{
    /// <summary>
    /// Something with extents in a view: its length runs along the view's right, its width along
    /// the view's up and its height along the view direction.
    /// </summary>
    public interface IMeasurable
    {
        Line LengthCurve { get; }
        Line WidthCurve { get; }
        Line HeightCurve { get; }
        XYZ Center { get; }
    }
}
