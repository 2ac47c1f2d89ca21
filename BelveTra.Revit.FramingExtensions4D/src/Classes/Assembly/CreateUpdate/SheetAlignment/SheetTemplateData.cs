/*
 * Analyses a template sheet's views and viewport positions to record which views line up with each
 * other, as columns sharing a vertical line and rows sharing a horizontal line. Views that are not
 * section views go into a first column with no template view. Section viewports are grouped by
 * view scale, and within each group the first remaining viewport becomes the template of a column
 * or row gathering the others its centre line crosses. Columns are built before rows because row
 * building reorders and filters candidates using the finished columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.SheetAlignment {
  public class SheetTemplateData {
    public List<ViewColumn> RowsOfViews { get; set; }
    public List<ViewColumn> ColumnsOfViews { get; set; }
    private ViewSheet TemplateSheet { get; set; }
    private List<View> TemplateSheetViews { get; set; }
    /// <summary>
    /// Starts as the non-section views and also receives section views that end up aligned with no
    /// other viewport while columns are built.
    /// </summary>
    private List<View> _freeViews = new List<View>();
    private List<View> _sectionViews = new List<View>();
    private List<Viewport> _viewportsOfSectionViews = new List<Viewport>();

    public SheetTemplateData(ViewSheet templateSheet, List<View> templateSheetViews) {
      TemplateSheet = templateSheet;
      TemplateSheetViews = templateSheetViews;
      InitRowsAndColumnsOfViews();
    }

    private void InitRowsAndColumnsOfViews() {
      _freeViews = TemplateSheetViews.FindAll(x => !AssemblyViewTypeUtiltes.IsSectionView(AssemblyViewConfigItem.GetViewType(x)));
      _sectionViews = TemplateSheetViews.FindAll(x => AssemblyViewTypeUtiltes.IsSectionView(AssemblyViewConfigItem.GetViewType(x)));
      _viewportsOfSectionViews = new List<Viewport>();
      foreach (View sectionView in _sectionViews) {
        // Section views without a viewport on the template sheet are left out of the alignment
        // lists.
        Viewport vPort = SheetUtilities.GetViewport(sectionView, TemplateSheet);
        if (vPort != null) {
          _viewportsOfSectionViews.Add(vPort);
        }
      }
      // Order matters: InitRowOfViews reads ColumnsOfViews through ResortAvailableForRowsByColumn
      // and IsViewPortsInAlreadyDefinedColumn.
      ColumnsOfViews = InitColumnsOfViews();
      RowsOfViews = InitRowOfViews();
    }

    private List<ViewColumn> InitColumnsOfViews() {
      List<ViewColumn> result = new List<ViewColumn>();

      try {
        // init first column - free views
        var firstCol = new ViewColumn(null, null, _freeViews);
        result.Add(firstCol);

        if (_sectionViews != null && _sectionViews.Count > 0) {
          // GROUP viewPorts
          // 1. sort by Y coord
          // 2. group viewPorts by view scale
          List<Viewport> sortedViewports = _viewportsOfSectionViews
            .Select(o => new { o, midP = SheetViewAlignmentUtils.GetBoundingBoxTopLeft(SheetUtilities.GetBoundingBoxWithoutLabel(o, null)) })
              .OrderBy(a => a.midP.V)
            .Select(a => a.o)
            .ToList();

          // Ascending V order reversed, so the viewport whose box top-left is highest on the sheet
          // comes first and is the first column template tried in its scale group.
          sortedViewports.Reverse();

          List<Viewport> available = new List<Viewport>();
          sortedViewports.ForEach(x => available.Add(x));

          // GroupBy keeps the top-to-bottom order inside each scale group, so each group is
          // scanned from its highest viewport down.
          var groupsViewPorts = sortedViewports
            .Select(vp => new { vp, v = CollectorUtils.GetElement(vp.Document, vp.ViewId) as View })
              .Where(a => a.v != null)
              .GroupBy(a => a.v.Scale, a => a.v)
            .Select(g => g);

          // GROUP Viewports 
          List<List<Viewport>> vPortsGroups = new List<List<Viewport>>();

          foreach (var group in groupsViewPorts) {
            List<Viewport> groupViewPorts = new List<Viewport>();
            foreach (var view in group) {
              Viewport vPort = SheetUtilities.GetViewport(view, TemplateSheet);
              if (vPort != null) {
                groupViewPorts.Add(vPort);
              }
            }
            vPortsGroups.Add(groupViewPorts);
          }

          // init other columns
          foreach (var groupVpPort in vPortsGroups) {
            if (groupVpPort.Count == 0) {
              continue;
            }

            available = new List<Viewport>(groupVpPort);

            while (true) {
              List<Viewport> rest = new List<Viewport>();

              if (available.Count > 0) {
                Viewport viewPort = available[0];
                // The first remaining viewport is the candidate template; its label-less box
                // midpoint, flattened to Z = 0, anchors a vertical segment 2000 units long used as
                // the column line.
                var point = SheetUtilities.GetBoundingBoxWithoutLabel(viewPort, TemplateSheet).GetBoundingBoxMidPoint();
                point = point.GetXYZWithZ(0);

                var oldOutline = new Outline(point + XYZ.BasisY.Negate() * 1000,
                  point + XYZ.BasisY * 1000);

                if (available.Count > 1) {
                  List<View> restToColumn = new List<View>();
                  for (int i = 1; i < available.Count; i++) {
                    var bb = SheetUtilities.GetBoundingBoxWithoutLabel(available[i], TemplateSheet);
                    var outline =
                      new Outline(bb.Min.GetXYZWithZ(0),
                        bb
                        .Max.GetXYZWithZ(0));
                    // A viewport joins the column when its flattened box meets that vertical line
                    // within a 0.02 tolerance. Example: a template box spanning X 1 to 2 gives the
                    // line at X = 1.5; a box from 1.4 to 2.5 joins, while one from 5 to 6 goes to
                    // rest for the next pass.
                    if (outline.Intersects(oldOutline, 0.02)) {
                      restToColumn.Add(CollectorUtils.GetElement(TemplateSheet.Document, available[i].ViewId) as View);
                    }
                    else {
                      rest.Add(available[i]);
                    }
                  }

                  if (restToColumn.Count != 0) {
                    var col = new ViewColumn(CollectorUtils.GetElement(TemplateSheet.Document, viewPort.ViewId) as View,
                      viewPort,
                      restToColumn);

                    result.Add(col);
                  }
                  else {
                    // A template candidate that crossed no other viewport is moved to the free
                    // views.
                    _freeViews.Add(CollectorUtils.GetElement(TemplateSheet.Document, viewPort.ViewId) as View);
                  }

                }
                else { // available.Count == 1          
                  // The last viewport of a group has nothing left to align with, so it becomes
                  // free and the group's scan ends.
                  _freeViews.Add(CollectorUtils.GetElement(TemplateSheet.Document, viewPort.ViewId) as View);
                  break;
                }

                available = rest;
              }
              else { // available.Count == 0
                break;
              }
            }
          }
        }
      }
      catch {
      }

      // sort result
      try {
        if (result.Count > 1) {
          // Columns are ordered left to right by the template viewport's box centre X; the
          // free-view column has no viewport and uses the fixed key 100.0, so it sorts after every
          // template centred at X below 100.
          result = result.OrderBy(x => {
            if (x.TemplateViewPort != null) {
              return x.TemplateViewPort.GetBoxCenter().X;
            }

            return 100.0;

          }).ToList();
        }
      }
      catch {
      }

      return result;
    }

    /// <summary>
    /// Builds rows the same way as columns but along horizontal lines; a viewport with no row
    /// partner is simply left out, and no free-view row is added.
    /// </summary>
    private List<ViewColumn> InitRowOfViews() {
      List<ViewColumn> result = new List<ViewColumn>();
      try {
        if (_sectionViews != null && _sectionViews.Count > 0) {
          // GROUP viewPorts
          // 1. sort by X coord
          // 2. group viewPorts by view scale
          List<Viewport> sortedViewports = _viewportsOfSectionViews
            .Select(o => new { o, midP = SheetUtilities.GetCenterPoint(SheetUtilities.GetBoundingBoxWithoutLabel(o, null)) })
              .OrderBy(a => a.midP.U)
            .Select(a => a.o)
            .ToList();

          List<Viewport> available = new List<Viewport>();
          sortedViewports.ForEach(x => available.Add(x));

          var groupsViewPorts = sortedViewports
            .Select(vp => new { vp, v = CollectorUtils.GetElement(vp.Document, vp.ViewId) as View })
            .Where(a => a.v != null)
            .GroupBy(a => a.v.Scale, a => a.v)
            .Select(g => g);

          // GROUP Viewports 
          List<List<Viewport>> vPortsGroups = new List<List<Viewport>>();

          foreach (var group in groupsViewPorts) {
            List<Viewport> groupViewPorts = new List<Viewport>();
            foreach (var view in group) {
              Viewport vPort = SheetUtilities.GetViewport(view, TemplateSheet);
              if (vPort != null) {
                groupViewPorts.Add(vPort);
              }
            }
            vPortsGroups.Add(groupViewPorts);
          }

          // init rows
          foreach (var groupVpPort in vPortsGroups) {
            if (groupVpPort.Count == 0) {
              continue;
            }

            available = new List<Viewport>(groupVpPort);
            // Column templates of this scale group are moved to the front, so they are tried as
            // row templates before the other viewports, which stay sorted by centre X.
            available = ResortAvailableForRowsByColumn(available);

            while (true) {
              List<Viewport> rest = new List<Viewport>();

              if (available.Count > 0) {
                Viewport viewPort = available[0];
                var point = SheetUtilities.GetBoundingBoxWithoutLabel(viewPort, TemplateSheet).GetBoundingBoxMidPoint();
                point = point.GetXYZWithZ(0);

                var oldOutline = new Outline(point + XYZ.BasisX.Negate() * 1000,
                  point + XYZ.BasisX * 1000);

                if (available.Count > 1) {
                  List<View> restToColumn = new List<View>();
                  for (int i = 1; i < available.Count; i++) {
                    var bb = SheetUtilities.GetBoundingBoxWithoutLabel(available[i], TemplateSheet);
                    var outline1 =
                      new Outline(bb.Min.GetXYZWithZ(0),
                        bb
                          .Max.GetXYZWithZ(0));
                    // A viewport on the horizontal line is still kept out of this row when it and
                    // the candidate template are already linked through one column, as tested by
                    // IsViewPortsInAlreadyDefinedColumn.
                    if (outline1.Intersects(oldOutline, 0.02) && !IsViewPortsInAlreadyDefinedColumn(viewPort.ViewId, available[i].ViewId)) {
                      restToColumn.Add(CollectorUtils.GetElement(TemplateSheet.Document, available[i].ViewId) as View);
                    }
                    else {
                      rest.Add(available[i]);
                    }
                  }

                  if (restToColumn.Count != 0) {
                    var row = new ViewColumn(CollectorUtils.GetElement(TemplateSheet.Document, viewPort.ViewId) as View,
                      viewPort,
                      restToColumn);

                    result.Add(row);
                  }
                }
                else { // available.Count == 1
                  break;
                }

                available = rest;
              }
              else { // available.Count == 0
                break;
              }
            }
          }
        }
      }
      catch {
      }
      return result;
    }

    /// <summary>
    /// Moves column template viewports that are present in available to its front, in
    /// ColumnsOfViews order, keeping the rest in their order; the list is changed in place and
    /// returned. Example: available [P, Q, R] and column templates [R, S] give priority [R] and
    /// result [R, P, Q].
    /// </summary>
    private List<Viewport> ResortAvailableForRowsByColumn(List<Viewport> available) {
      if (ColumnsOfViews != null) {
        List<Viewport> priority = new List<Viewport>();
        foreach (var col in ColumnsOfViews) {
          if (col.TemplateView != null) {
            priority.Add(col.TemplateViewPort);
          }
        }

        // Templates absent from this group are dropped so viewports from other scale groups are
        // not inserted.
        priority.RemoveAll(x => available.All(a => a.Id != x.Id));

        available.RemoveAll(x => priority.Any(p => p.Id == x.Id));

        available.InsertRange(0, priority);
      }

      return available;
    }

    /// <summary>
    /// True when one column has either view as its template and either view among the views it
    /// applies to, for example when the first view is a column template and the second is one of
    /// its members.
    /// </summary>
    private bool IsViewPortsInAlreadyDefinedColumn(ElementId firstViewId, ElementId secondViewId) {
      if (ColumnsOfViews != null) {
        return ColumnsOfViews
          .Where(x => x.TemplateView != null && x.ViewsToApplyTo != null)
          .Any(col => (col.TemplateView.Id == firstViewId || col.TemplateView.Id == secondViewId) &&
                      col.ViewsToApplyTo.Any(v => v.Id == firstViewId || v.Id == secondViewId));
      }

      return false;
    }

    /// <summary>
    /// True when the view is a member of, or the template of, any column that has a template view,
    /// which leaves out the free-view column; any exception gives false.
    /// </summary>
    public bool IsRowViewInColumnWithAlignToView(View view) {
      try {
        return (ColumnsOfViews?.Any(column =>
                  column.ViewsToApplyTo?.Any(v => v?.Id == view?.Id) == true &&
                  column.TemplateView != null) == true) ||
               (ColumnsOfViews?.Any(column =>
                 column.TemplateView?.Id == view?.Id && column.TemplateView != null) == true);
      }
      catch {
        return false;
      }
    }
  }
}
