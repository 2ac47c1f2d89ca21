/*
 * Splits an element's faces into two lists by comparing each face's outer boundary with the hole
 * boundaries found on all of the element's faces. It gathers the inner loop curves once from every
 * face. It then tests each face's outer loops against that pool. Faces with a match go to the
 * inside list, and the rest form the returned outside list. Every face, in either list or neither,
 * has its Element set to the source element.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Analyzers;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers
{
    public static class InnerFacesParser
    {
        /// <summary>
        /// Runs the full split and throws away the inside list, returning only the outside faces.
        /// </summary>
        public static IList<FaceAndTransfom> OutsideFaces(this Element element, View view)
        {
            return OutsideFaces(element, out _, view);
        }

        public static IList<FaceAndTransfom> OutsideFaces(this Element element, out IList<FaceAndTransfom> insideFaces, View view)
        {
            var opt = new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine };

            // When the element's category id is -2009000, geometry is read through the given view
            // instead of at fine detail level, so a view must be passed for those elements.
            if (element?.Category?.Id?.IntegerValue == -2009000)
            {
                opt = new Options { ComputeReferences = true, View = view };
            }

            var facesAVs = element.GetFacesAll(opt, true);
            // A flat pool of every curve from every inner loop across all faces. When no face has
            // holes, the pool is empty, nothing can match, and every face lands in the outside
            // list.
            var innerCurves = GetInnerCurveLoops(facesAVs);
            var outsideFaces = new List<FaceAndTransfom>();
            insideFaces = new List<FaceAndTransfom>();

            foreach (var faceAV in facesAVs)
            {
                try
                {
                    var outsideCurves = BaseProfileManager.GetOuterLoopsFromFace(faceAV.Face);

                    // A face matches when any curve of its outer loops equals any pooled inner
                    // curve in either direction within 0.0001, so one shared edge is enough.
                    var isOutsideFace = outsideCurves.Any(outerCurve => innerCurves.Any(innerCurve => innerCurve.IsCurvesEqualAnyDirection(outerCurve, 0.0001)));

                    if (isOutsideFace)
                    {
                        insideFaces.Add(faceAV);
                    }
                    else
                    {
                        outsideFaces.Add(faceAV);
                    }
                }
                catch { }
                // This runs for every face, including one whose loop extraction threw and was
                // therefore added to neither list.
                faceAV.Element = element;
            }

            return outsideFaces;
        }

        private static List<Curve> GetInnerCurveLoops(IEnumerable<FaceAndTransfom> faces)
        {
            var innerCurves = new List<Curve>();

            foreach (var face in faces)
            {
                var innerLoops = BaseProfileManager.GetInnerLoopsFromFace(face.Face);

                if (innerLoops.Any())
                {
                    innerCurves.AddRange(innerLoops.SelectMany(x => x));
                }
            }

            return innerCurves;
        }
    }
}
