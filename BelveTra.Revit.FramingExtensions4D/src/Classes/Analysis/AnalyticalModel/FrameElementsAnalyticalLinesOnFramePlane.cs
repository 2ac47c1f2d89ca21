/*
 * Moves the analytical curves of a frame's beams so they lie on the frame's datum plane. For each
 * beam with a single analytical curve, the curve is projected onto the plane, and the shift
 * between the midpoints of the original and projected curves is applied as an offset to the whole
 * analytical element. Changing the analytical model goes through the Revit API, so calls need an
 * open transaction from the caller.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.AnalyticalModel;

public class FrameElementsAnalyticalLinesOnFramePlane
{
    private readonly TotalFrame _frame;
    private readonly FrameDatumPlane _frameDatumPlane;
    private readonly Document _doc;


    public FrameElementsAnalyticalLinesOnFramePlane(TotalFrame frame, FrameDatumPlane frameDatumPlane, Document doc)
    {
        _frame = frame;
        _frameDatumPlane = frameDatumPlane;
        _doc = doc;
    }


    public void SetAnalyticalCurvesOnFramePlane()
    {
        // If any of the frame, document or plane is missing, nothing is changed.
        if (_frame != null && _doc != null && _frameDatumPlane != null)
        {
            var beams = _frame.GetAllFrameBeams(_doc);
            foreach (var beam in beams)
            {
                 OffsetAnalyticalCurveToFrameCenterIfNeeded(beam);
            }

            
        }
    }

    /// <summary>
    /// Example: a curve midpoint at (0,0,3) projected to (0,0,3.5) gives the offset (0,0,0.5). A
    /// zero shift leaves the model untouched. Exceptions are swallowed per beam, so one failing
    /// beam does not stop the others.
    /// </summary>
    private void OffsetAnalyticalCurveToFrameCenterIfNeeded(FamilyInstance beam)
    {
        try
        {
            var analyticalModel = beam.GetAnalyticalModel();
            if (analyticalModel != null)
            {
                if (analyticalModel.IsSingleCurve())
                {
                    var beamAnalyticalCurve = analyticalModel.GetCurve();
                    var projectedToPlaneCurve = _frameDatumPlane.PushCurveOnPlane(beamAnalyticalCurve);
                    var desiredVector = projectedToPlaneCurve.GetMiddlePointOfCurve() - beamAnalyticalCurve.GetMiddlePointOfCurve();
                    if (!desiredVector.IsTwoPointsEqual(XYZ.Zero))
                    { 
                        analyticalModel.SetOffset(AnalyticalElementSelector.Whole,
                            desiredVector);
                    }
                }
               
            }
        }
        catch
        {
            // ignored
        }
      
      
    }
}
