using BelveTra.ElementUtils;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
  /// <summary>
  /// Fills location-mark parameters of framing and walls with the names of grid lines they lie on
  /// or end at.
  /// </summary>
  public class StructuralFramingGrids
  {
    #region Class variables

    /// <summary>
    /// UI application
    /// </summary>
    private UIApplication _uiApp;

    /// <summary>
    /// Main parameter for framing and walls elements
    /// </summary>
    /// Location Linear BID (Basic)
    /// Инф.о сп.(мм)
    private string _framingLocationMarkParameterName = "Location Mark";

    /// <summary>
    /// Start Location Linear BID
    /// Инф.о сп.ось 1 (мм)
    /// </summary>
    private string _framingLocationMarkStartParameterName = "Start Location Mark";

    /// <summary>
    /// End Location Linear BID
    /// Инф.о сп.ось 2 (мм)
    /// </summary>
    private string _framingLocationMarkEndParameterName = "End Location Mark";

    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public StructuralFramingGrids(UIApplication uiApp)
    {
      _uiApp = uiApp;
    }

    /// <summary>
    /// Method what set Grids ref for specified Framing and Walls
    /// </summary>
    /// <param name="relatedElements">Framings and Walls list</param>
    /// <param name="parameterName">Parameter name</param>
    /// <param name="locationMarkType">LocationMarkType</param>
    /// <param name="collectProcessedElements">True if return list of processed elements</param>
    /// <returns>List of processed Elements</returns>
    public List<Element> SetLocationMarks(List<Element> relatedElements, string parameterName, LocationMarkType locationMarkType, bool collectProcessedElements = false)
    {
      List<Element> processedElements = null;
      if (collectProcessedElements)
        processedElements = new List<Element>();

      // Grids are read from the active document, not from each element's own document.
      var gridElements = CollectorUtils.GetElementsByTypeAndCategory(_uiApp.ActiveUIDocument.Document, typeof(Grid), BuiltInCategory.OST_Grids);

      // List - Element with its Line geometry and Line ends
      List<Tuple<Element, Line, XYZ, XYZ>> gridLines = new List<Tuple<Element, Line, XYZ, XYZ>>();

      // Test if grid element exists
      if (gridElements != null && gridElements.Count > 0)
      {
        // Search Grids with Line geometry
        foreach (var gridElement in gridElements)
        {
          var curve = LocationUtils.GetGridCurve(gridElement);
          // Only straight grids are used; arc grids are skipped.
          if (curve is Line)
          {
            var line = curve as Line;
            var first = CurveUtils.GetEndPoint(line, 0);
            var last = CurveUtils.GetEndPoint(line, 1);
            gridLines.Add(new Tuple<Element, Line, XYZ, XYZ>(gridElement, line, first, last));
          }
        }
      }
      else
        return null;

      // Test if grid elements exist
      if (gridElements == null || gridElements != null && gridElements.Count == 0)
        return null;

      // Failures on one element are swallowed so the rest of the list is still processed.
      foreach (var wFrm in relatedElements)
      {
        try
        {
          if (wFrm != null)
          {
            // Find parameter for current element
            var parFW = ParameterUtilsAc.GetParameter(wFrm, parameterName);

            // If parameter not find
            if (parFW == null)
              continue;

            var framingCurve = LocationUtils.GetLocationCurveLine(wFrm);
            if (framingCurve == (Line)null)
              continue;

            // Overlay Grid lines with framinfCurve plane
            foreach (var gridLine in gridLines)
            {
              // Create fake line with grid line ends at the framing z-coordinate
              var framingPlaneLine =
                LineUtils.NewLineBound(new XYZ(gridLine.Item3.X, gridLine.Item3.Y,
                  CurveUtils.GetEndPoint(framingCurve, 0).Z), new XYZ(gridLine.Item4.X, gridLine.Item4.Y,
                  CurveUtils.GetEndPoint(framingCurve, 0).Z));

              // Axis compares
              var compareResult = SetComparisonResult.Disjoint;
              var wFrmIntesectionPoint = IntersectionUtils.GetLinesIntersectionPoint(framingCurve, framingPlaneLine,
                ref compareResult);

              var isFramingSet = false;
              switch (locationMarkType)
              {
                case LocationMarkType.LocationMark:
                case LocationMarkType.ForceIntToAlpha:
                  // lines coincide
                  if (compareResult == SetComparisonResult.Equal)
                  {
                    // ForceIntToAlpha writes a grid numbered 1, 2 ... 27 as A, B ... AA.
                    var gridName = gridLine.Item1.Name;
                    if (locationMarkType == LocationMarkType.ForceIntToAlpha && int.TryParse(gridName, out int gridNumber) && gridNumber > 0)
                      gridName = Extentions.Forms.NamingConfigurationForm.NumberToLetter(gridNumber);
                    if (parFW.Set(gridName))
                    {
                      // if we need to collect processed elements
                      if (collectProcessedElements)
                        processedElements.Add(wFrm);
                    }
                    isFramingSet = true;
                  }
                  break;
                case LocationMarkType.StartLocationMark:
                  if (wFrmIntesectionPoint != null)
                  {
                    // An intersection within 0.001 internal units of the start point counts as the
                    // element starting on the grid.
                    if (Math.Abs(wFrmIntesectionPoint.DistanceTo(CurveUtils.GetEndPoint(framingCurve, 0))) < 0.001)
                    {
                      if (parFW.Set(gridLine.Item1.Name))
                      {
                        // if we need to collect processed elements
                        if (collectProcessedElements)
                          processedElements.Add(wFrm);
                      }
                      isFramingSet = true;
                    }
                  }
                  break;
                case LocationMarkType.EndLocationMark:
                  if (wFrmIntesectionPoint != null)
                  {
                    if (Math.Abs(wFrmIntesectionPoint.DistanceTo(CurveUtils.GetEndPoint(framingCurve, 1))) < 0.001)
                    {
                      if (parFW.Set(gridLine.Item1.Name))
                      {
                        // if we need to collect processed elements
                        if (collectProcessedElements)
                          processedElements.Add(wFrm);
                      }
                      isFramingSet = true;
                    }
                  }
                  break;
              }

              // The first matching grid wins; later grids are not checked for this element.
              if (isFramingSet)
                break;
            }
          }
        }
        catch (Exception)
        {
        }
      }

      // Null unless collectProcessedElements is true; also null when the document has no grids.
      return processedElements;
    }

    #region Emums

    /// <summary>
    /// Values are 0 to 3, so they cannot be combined as flags; they are used as plain cases.
    /// </summary>
    [Flags]
    public enum LocationMarkType
    {
      StartLocationMark,
      EndLocationMark,
      LocationMark,
      /// <summary>As LocationMark, with grid numbers written as letters.</summary>
      ForceIntToAlpha
    }

    #endregion
  }
}
