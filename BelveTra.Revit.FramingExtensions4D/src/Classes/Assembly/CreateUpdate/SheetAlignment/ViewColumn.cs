using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.SheetAlignment {
  /// <summary>
  /// A column (or row) of template-sheet views aligned to the anchor view TemplateView and its
  /// viewport. The free views have no anchor (both null).
  /// </summary>
  public class ViewColumn {
    public View TemplateView { get; set; }
    public Viewport TemplateViewPort { get; set; }
    public List<View> ViewsToApplyTo { get; set; }

    public ViewColumn(View templateView, Viewport templateViewPort, List<View> viewsToApplyTo) {
      TemplateView = templateView;
      TemplateViewPort = templateViewPort;
      ViewsToApplyTo = viewsToApplyTo;
    }
  }
}
