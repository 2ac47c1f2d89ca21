/*
 * Places a view on a new sheet and moves its viewport so that the top-left corner of its
 * label-free bounding box matches the template viewport's top-left on the template sheet, plus the
 * offset. The viewport is first created at the origin and given the template viewport's type and
 * parameters. The document is then regenerated before both boxes are measured and the viewport is
 * moved.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Migrate2014;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.SheetAlignment {
  /// <summary>
  /// Puts a viewport on the new sheet so its top-left corner is where the template viewport's
  /// top-left corner is on the template sheet, shifted by the given offset.
  /// </summary>
  public class SheetViewTopLeftCornerAligner {
    private readonly ViewSheet newSheet;
    private readonly ViewSheet templateSheet;
    private readonly UV offset;

    public SheetViewTopLeftCornerAligner(ViewSheet newSheet, ViewSheet templateSheet, UV offset) {
      this.newSheet = newSheet;
      this.templateSheet = templateSheet;
      this.offset = offset;
    }

    public Viewport CreateViewportAlignTopLeftWithTemplate(View viewOnTemplateSheet, View neededViewOnSheet) {
      Viewport templateViewport = SheetUtilities.GetViewport(viewOnTemplateSheet, templateSheet);
      Viewport viewport = SheetViews.CreateViewInSheet(newSheet, neededViewOnSheet, new UV());
      SheetViewAlignmentUtils.ChangeViewPortTypeAndCopyViewPortParameters(viewport, templateViewport, neededViewOnSheet);
      // Regeneration lets the bounding box reflect the copied viewport type and parameters before
      // it is measured. Without it the box could be out of date and the move would be wrong.
      DocumentRefreshUtils.RegenerateDocument(newSheet.Document);
      AlignTopLeftsOfViewPorts(viewport, templateViewport);
      return viewport;
    }

    public void AlignTopLeftsOfViewPorts(Viewport viewportOnNewSheet, Viewport templateViewport) {
      UV templateTopLeft = SheetViewAlignmentUtils.GetBoundingBoxTopLeft(SheetUtilities.GetBoundingBoxWithoutLabel(templateViewport, templateSheet));
      UV topLeft = SheetViewAlignmentUtils.GetBoundingBoxTopLeft(SheetUtilities.GetBoundingBoxWithoutLabel(viewportOnNewSheet, newSheet));
      // The target is the template top-left plus the offset, for example (1, 2) + (0.5, 0) = (1.5,
      // 2). GetDelta turns the target and the current top-left into the move.
      UV move = SheetViewAlignmentUtils.GetDelta(templateTopLeft + offset, topLeft);
      // The move is made in sheet coordinates with a zero Z component.
      ElementTransformUtils.MoveElement(newSheet.Document, viewportOnNewSheet.Id, new XYZ(move.U, move.V, 0));
    }
  }
}
