/*
 * Divides one part along a list of splitting curves with PartUtils.DivideParts, sketching on a
 * plane built once from the frame normal and the parent host's origin, and then regenerates the
 * document. Curves that CurveComparer judges equal are passed only once, and any exception leaves
 * the returned PartMaker null.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Utilities.ErrorLogUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;

public class SinglePartSplitter : IPartSplitter
{
    private readonly Document _doc;
    private readonly Plane _partPlane;

    public SinglePartSplitter(FramingHost frameHost)
    {
        _doc = frameHost.Document;
        _partPlane = PlaneUtils.NewPlane(frameHost.Fv.Normal, HostObjectUtilities.GetHostObjectOrigin(frameHost.ParentHost));
    }
    public PartMaker Split(Part part, List<SplittingCurve> splitCurves)
    {
        PartMaker result = null;
        try
        {
            IList<ElementId> viewsForChange = new List<ElementId>();
            // A new sketch plane element is created in the document on every call.
            SketchPlane tempSketch = SketchPlane.Create(_doc, _partPlane);

            ICollection<ElementId> parts = new List<ElementId> { part.Id };
            // No views are listed for change, and only the given part is divided.
            result = PartUtils.DivideParts(_doc,
                parts,
                viewsForChange,
                GetDivisionCurves(splitCurves),
                tempSketch.Id);

            _doc.RegenerateDocument();
        }
        catch
        {
        }

        return result;
    }

    /// <summary>
    /// Takes each entry's SplitCurve and drops duplicates by CurveComparer, keeping the first of
    /// equal curves.
    /// </summary>
    private static List<Curve> GetDivisionCurves(List<SplittingCurve> verticalDivisionCurvesBelongingToBounds)
    {
        return verticalDivisionCurvesBelongingToBounds.Select(x => x.SplitCurve).DistinctByExt(x => x, new CurveComparer()).ToList();
    }
}
