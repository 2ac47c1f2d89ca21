/*
 * Decides whether two parts can be joined by comparing the boundary curves of their profiles, and
 * holds a part together with its profile for those checks. CanMergePartOnTop tests this part's top
 * edge against the next part's bottom edge. CanMergePartOnSide tests this part's right edge
 * against the next part's left edge. Both methods read only PartProfile and return a yes or no
 * answer.
 */
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Utilities;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Merge
{
    public class MergablePartInfo
    {
        #region Parameters

        /// <summary>
        /// The Revit part the checks are about; only PartProfile is read by the merge tests, so
        /// both values must describe the same part.
        /// </summary>
        public Part Part { get; set; }
        public ProfileCurveModel PartProfile { get; set; }
        
        #endregion
        public MergablePartInfo(Part part, ProfileCurveModel partProfile)
        {
            Part = part;
            PartProfile = partProfile;
        }
        #region Public methods
        //может ли  часть быть объединена с другой сверху
        internal bool CanMergePartOnTop(MergablePartInfo next)
        {
            // Any exception thrown by the curve or intersection checks is caught below and turned
            // into false, so a failed test reads as "cannot merge".
            try
            {
                //сначала проверяем часть на прямоугольность
                if (PartProfile.TopCurves.Count == 1 && next.PartProfile.BottomCurves.Count == 1)
                {
                    // First case: one top curve here and one bottom curve on next, which must
                    // coincide within 0.0001 in either direction. If both counts are 1 but the
                    // curves differ, the second case is not tried and the method returns false.
                    if (CurveUtils.IsCurvesEqualAnyDirection(PartProfile.TopCurves[0], next.PartProfile.BottomCurves[0],0.0001))
                    {
                        return true;
                    }
                }
                //если часть некорректной формы, но верхняя ее кривая больше нижней нижней части, можно с ней объединить
                else if (next.PartProfile.BottomCurves.Count == 1 && next.PartProfile.GetTotalCurveCount() == 3)
                {
                    //если есть верхняя кривая, параллельная нижней даннной детали
                    if (PartProfile.TopCurves.Any(x => CurveUtils.IsCurvesEqualAnyDirection(x,
                            next.PartProfile.BottomCurves[0],0.0001)))
                    {
                        //проверяем, пересекает ли продолжение верхних кривых следующей детали боковые кривые данной
                        foreach (var topCurve in next.PartProfile.TopCurves)
                        {
                            // Each top curve of next is extended to an unbounded line and tested
                            // against this part's left side curves, then its right side curves;
                            // one intersection is enough to allow the merge.
                            bool isIntersecting = PartProfile.LeftSideCurves.Any(
                                x => IntersectionUtils.IsCurvesIntersectingInAnyWay(x, 
                                    (Curve)LineUtils.MakeLineUnbound(topCurve as Autodesk.Revit.DB.Line)));
                            if (!isIntersecting)
                            {
                                isIntersecting = PartProfile.RightSideCurves.Any(
                                    x => IntersectionUtils.IsCurvesIntersectingInAnyWay(x,
                                        (Curve)LineUtils.MakeLineUnbound(topCurve as Autodesk.Revit.DB.Line)));
                            }
                            if (isIntersecting)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
        //может ли  часть быть объединена с другой сбоку
        internal bool CanMergePartOnSide(MergablePartInfo next)
        {
            try
            {
                // A side merge needs exactly one right side curve here and one left side curve on
                // next, equal within the same 0.0001 tolerance in either direction; any other
                // count gives false.
                if (PartProfile.RightSideCurves.Count == 1 && next.PartProfile.LeftSideCurves.Count == 1)
                {
                    if (CurveUtils.IsCurvesEqualAnyDirection(PartProfile.RightSideCurves[0], next.PartProfile.LeftSideCurves[0], 0.0001))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
