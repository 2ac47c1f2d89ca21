/*
 * Runs the general mortise parser, then sets an Angle on each resulting MortiseCut. The angle is
 * computed by AngleUtils.GetAngleOnPlane from the length-curve direction, the left side plane
 * normal and the position plane normal. Results that are not MortiseCut are dropped. An exception
 * gives an empty list.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Utilities;

using System.Collections.Generic;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
  public class MortiseCutParserHundegger : ICutParser
  {
    public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
    {

      try
      {
        var mortiseCutGenerator = new GeneralMortiseCutParser();
        // The general parser also hands rounded-corner mortises to the radius parser, so both
        // kinds reach this loop.
        List<ICut> cuts = mortiseCutGenerator.Calculate(beamM, cut);
        if (!cuts.IsNullOrEmptyIList())
        {
          List<ICut> retVal = new List<ICut>();
          foreach (ICut cutt in cuts)
          {
            MortiseCut singleCut = cutt as MortiseCut;
            if (singleCut != null)
            {
              var vec = singleCut.LengthCurve.GetVectorOfCurve();

              // LengthCurve and LeftSidePlane are always set by both parsers before they return a
              // cut, so they are available here.
              singleCut.Angle = AngleUtils.GetAngleOnPlane(vec, singleCut.LeftSidePlane.Normal, singleCut.CutPositionPlane.Normal);

              retVal.Add(singleCut);
            }
          }

          return retVal;
        }
      }
      catch
      {
      }

      return new List<ICut>();
    }
  }
}
