using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.SheetAlignment {
  /// <summary>
  /// Points of viewport boxes on a sheet (sheet XY as UV) used to align views with a template sheet.
  /// </summary>
  public static class SheetViewAlignmentUtils {
    /// <summary>The move from <paramref name="from"/> to <paramref name="to"/>: to minus from.</summary>
    public static UV GetDelta(UV to, UV from) {
      return to - from;
    }

    /// <summary>The top-left of a box is its minimum X with its maximum Y.</summary>
    public static UV GetBoundingBoxTopLeft(BoundingBoxXYZ box) {
      return new UV(box.Min.X, box.Max.Y);
    }

    public static UV GetBoundingBoxCenter(BoundingBoxXYZ box) {
      return SheetUtilities.GetCenterPoint(box);
    }

    public static UV ToUV(XYZ point) {
      return new UV(point.X, point.Y);
    }

    public static void ChangeViewPortTypeAndCopyViewPortParameters(Element newViewPort, Element viewPort, Element viewPortView) {
      UpdateAssembly.ChangeViewPortTypeAndCopyViewPortParameters(newViewPort, viewPort, viewPortView);
    }

    /// <summary>
    /// The viewport centre of the view measured with a large common crop box, so views with
    /// different crop boxes can be aligned by their model origin.
    /// </summary>
    public static XYZ GetCenterWhenCropBoxesAndViewportBoundariesAreAligned(ViewSheet sheet, View view) {
      return UpdateAssembly.GetStdMIN(sheet, view, view.Scale);
    }
  }
}
