/*
 * Derives profile data from a Part's front face, which is found from the frame vectors' Normal.
 * From that face, the methods return a profile model oriented by LeftToRight and BottomToTop, the
 * outer loop as curves, or the outer loop together with the inner loops.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.ElementUtils.PartUtilities;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    /// <summary>
    /// Helper class for getting Part profile curves.
    /// </summary>
    public static class PartAnalyzer
    {
        /// <summary>
        /// An extension method that passes true for the last argument, just as
        /// FaceClosedLoopsAnalyzer does.
        /// </summary>
        public static ProfileCurveModel GetPartProfileCurveModel(this Part part, FrameVectorBase fv)
        {
            PlanarFace pf = PartUtilities.GetPartFrontFace(fv.Normal, part);
            return ProfileCurveUtils.GetFaceProfileModel(pf, fv.LeftToRight, fv.BottomToTop, true);
        }
        /// <summary>
        /// Returns only the outer loop, converting the CurveArray from
        /// GetPartOuterEdgeLoopCurveArray into a list.
        /// </summary>
        public static List<Curve> GetPartProfile(Part part, FrameVectorBase fv)
        {
            CurveArray loop = PartAnalyzer.GetPartOuterEdgeLoopCurveArray(part, fv);
            return loop.ToList();
        }
        public static List<Curve> GetPartProfile(Part part, FrameVectorBase fv,
            out List<List<Curve>> innerLoops)
        {
            // The front face is looked up once, and both the outer and inner loops are read from
            // it.
            PlanarFace pf = PartUtilities.GetPartFrontFace(fv.Normal, part);
            CurveArray loop = BaseProfileManager.CalculateProfileFromFace(pf); // outer profile
            innerLoops = BaseProfileManager.CalculateInnerLoopsFromFace(pf); // inner profiles
            return loop.ToList();
        }

        public static CurveArray GetPartOuterEdgeLoopCurveArray(Part part, FrameVectorBase fv)
        {
            PlanarFace pf = PartUtilities.GetPartFrontFace(fv.Normal, part);
            
            // The CurveArray is returned as given, with no conversion to a list.
            CurveArray loop = BaseProfileManager.CalculateProfileFromFace(pf); // outer profile
            
            return loop;
        }
    }
}
