/*
 * Turns the weight warnings of one assembly into a single report item. GravityPointManager builds
 * a table from the assembly and its tuples of missing components. Only the first row is read. The
 * row's text goes after the localized warning prefix and is logged against the current Assembly
 * and MainElement.
 */
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport
{
  // Piece of AssemblyErrorLoger split off (unchanged behaviour): the assembly weight warnings, which
  // need GravityPointManager's warning table (not in 010 yet). Nothing calls it yet.
  public static partial class AssemblyErrorLoger
  {
    public static void Log(ReportItemType reportItemType, Tuple<Autodesk.Revit.DB.AssemblyInstance, List<Tuple<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.Element, GravityPointManager.GravityPointMissinCommponent, GravityPointManager.GravityPointErroLogItemTextData>>> materialsWarningsForWeight)
    {
      // Any failure, such as an empty table making Rows[0] throw, drops the warning and adds no
      // log item.
      try
      {
        var dt = GravityPointManager.CreateDataTableAssmblies(new List<Tuple<Autodesk.Revit.DB.AssemblyInstance, List<Tuple<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.Element, GravityPointManager.GravityPointMissinCommponent, GravityPointManager.GravityPointErroLogItemTextData>>>>() { materialsWarningsForWeight }, "Warning Message");
        var str = SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnCalculateAssemblyWeightFailed);
        // The message is the prefix, then column 0 of the first row, a space, and column 3.
        var txt = str + dt.Rows[0][0].ToString() + " " + dt.Rows[0][3].ToString();


        LogItems.Add(new AssemblyErrorLogItem(Assembly, MainElement, txt, reportItemType));
      }
      catch
      {
      }
    }
  }
}
