/*
 * Moves the spaces of the selected grid rows into a zone, either an existing one or one created
 * for them. Any former zone of those spaces that ends up empty and is not the default zone is
 * deleted and removed from the caller's list. A new zone is added to that list unless one with its
 * name is already listed. Both methods create, change or delete elements, so they need an open
 * Revit transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using Autodesk.Revit.DB.Mechanical;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
  using System.Windows.Forms;

  using Autodesk.Revit.UI;

  public class SetZone
  {
    private void ChangeSpaceZone(Zone zone, ref List<Zone> zones, DataGridView dgElements, UIApplication uiApp)
    {
      // Several selected cells of one row collapse to one row, so each space is handled once.
      var rows =
        dgElements.SelectedCells.Cast<DataGridViewCell>()
          .Select(cell => cell.OwningRow)
          .Distinct()
          .ToList();
      var zns = new List<Zone>();
      var spaceSet = new SpaceSet();
      foreach (var row in rows)
      {
        var elemId = new ElementId(Convert.ToInt32(row.Cells["Id"].Value));
        var space = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, elemId) as Space;
        if (space != null)
        {
          spaceSet.Insert(space);

          var spcSet = new SpaceSet();
          spcSet.Insert(space);
          // Each previous zone is remembered once and the space is taken out of it; any failure
          // here is ignored, and the space still joins the target zone below.
          try
          {
            if (!zns.Contains(space.Zone, ElementComparer<Zone>.Instance))
              zns.Add(space.Zone);
            space.Zone.RemoveSpaces(spcSet);
          }
          catch
          {
          }
        }
      }

      zone.AddSpaces(spaceSet);

      foreach (var localZ in zns.Select(zn => zn))
      {
        if (localZ != null)
        {
          if (localZ.Spaces.Size == 0)
          {
            if (!localZ.IsDefaultZone)
            {
              // Single throws unless exactly one listed zone has this Id, and that exception is
              // not caught here.
              var t = zones.Where(zn => zn.Id.IntegerValue == localZ.Id.IntegerValue).Single();
              zones.Remove(t);
              DocumentUtils.DeleteElement(uiApp.ActiveUIDocument.Document, localZ);
            }
          }
        }
      }
    }

    private void ChangeSpaceZone(string newZoneName, DataGridView dgElements, ref List<Zone> zones, UIApplication uiApp)
    {
      var rows =
        dgElements.SelectedCells.Cast<DataGridViewCell>()
          .Select(cell => cell.OwningRow)
          .Distinct()
          .ToList();

      if (rows.Count > 0)
      {
        var row = rows.First();
        var elemId = new ElementId(Convert.ToInt32(row.Cells["Id"].Value));
        var space = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, elemId) as Space;
        if (space != null)
        {
          // The new zone takes the level and phase of the first selected row's space only; the
          // other rows just join it in the call below.
          elemId = ParameterUtilsAc.GetParameter(space, BuiltInParameter.ROOM_PHASE).AsElementId();
          var phase = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, elemId) as Phase;
          Zone zone = uiApp.ActiveUIDocument.Document.Create.NewZone(space.Level(), phase);
          zone.Name = newZoneName;
          if (!zones.Any(x => x.Name == newZoneName))
            zones.Add(zone);

          ChangeSpaceZone(zone, ref zones, dgElements, uiApp);
        }
      }
    }
  }
}
