/*
 * Finds the faces of a parsed element that are produced by a hosted cutting detail. It deletes the
 * detail inside a sub-transaction, reads the element's solid afterwards, and compares that solid
 * with a clone of the joined solid taken before the deletion. The sub-transaction is closed in a
 * finally block and the document is regenerated. The boolean difference of the two solids is tried
 * in both directions, and the difference's faces are matched against the element's faces. When no
 * match is found and the difference was empty or failed, a fallback reports element faces that
 * have no counterpart on the solid taken after the deletion.
 */
using Autodesk.Revit.DB;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;

using Models = BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces.CuttingDetailFacesParsers
{
    public class CuttingDetailFacesParserByDetailDelete : ICuttingDetailFacesParser
    {
        /// <summary>
        /// Wrapper that opens and closes the sub-transaction and regenerates the document around
        /// the deletion.
        /// </summary>
        DocumentContainer _docH;
        ISolidExtractor _solidsExtractor;
        IValueProvider<List<Solid>, List<Models.FaceInfo>> _beamFacesCollector;

        public CuttingDetailFacesParserByDetailDelete(DocumentContainer docH)
        {
            _solidsExtractor = new JoinedSolidExtractor();
            _beamFacesCollector = new SimpleFaceInfoCollectorFromSolids();
            _docH = docH;
        }

        /// <summary>
        /// Needs parsedElement's JoinedSolid, Faces, BF and E. Any exception is swallowed, and
        /// whatever result holds at that point (usually empty) is returned.
        /// </summary>
        public List<Models.FaceInfo> AnalyzeDetailForFaces(IParsedElement parsedElement, Element hosted, Transform t)
        {
            List<Models.FaceInfo> result = new List<Models.FaceInfo>();
            try
            {
                // Cloned before the deletion so the pre-deletion geometry survives regeneration
                // for the comparison.
                Solid beamSolidClone = SolidUtils.Clone(parsedElement.JoinedSolid);
                Solid beamSolidPlusCuts = null;
                // Deletion and regeneration happen inside the sub-transaction, and the finally
                // block closes it even if extraction throws.
                _docH.StartSubTransaction();
                try
                {
                    DocumentUtils.DeleteElement(hosted);
                    _docH.RegenerateDocument();
                    List<Solid> resultingSolids = _solidsExtractor.Get(parsedElement.E, t, SolidUtilities.GetVisibleSolids);
                    if (!resultingSolids.IsNullOrEmptyIList())
                    {
                        // Zero-volume solids are dropped, and only the first remaining solid is
                        // cloned.
                        resultingSolids?.RemoveAll(x => x.Volume.IsLessOrEqual(0));
                        if (!resultingSolids.IsNullOrEmptyIList())
                        {
                            beamSolidPlusCuts = SolidUtils.Clone(resultingSolids.FirstOrDefault());
                        }
                    }
                }
                finally
                {
                    _docH.CommitSubTransaction(true, false);
                    // A second regeneration after closing makes later geometry reads reflect the
                    // document after the sub-transaction.
                    _docH.RegenerateDocument();
                }

                if (beamSolidPlusCuts != null)
                {
                    bool emptyIntersection = false;
                    try
                    {
                        // The pre-deletion solid is first subtracted from the post-deletion one.
                        // If that yields null or zero volume, the subtraction is reversed. For
                        // example, if deleting a drilling detail refills a hole, the first
                        // difference is the hole's volume.
                        Solid difference = BooleanOperationsUtils.ExecuteBooleanOperation(beamSolidPlusCuts, beamSolidClone, BooleanOperationsType.Difference);
                        if (difference == null || difference.Volume.IsDoublesEqual(0))
                        {
                            difference = BooleanOperationsUtils.ExecuteBooleanOperation(beamSolidClone, beamSolidPlusCuts, BooleanOperationsType.Difference);
                        }
                        if (difference != null)
                        {
                            List<Models.FaceInfo> differenceFaces = _beamFacesCollector.Provide(new List<Solid> { difference });
                            if (!differenceFaces.IsNullOrEmptyIList())
                            {
                                // Faces that BF contains (under the given flags) are excluded
                                // first, so boundary faces do not absorb the matches. If nothing
                                // matches, all faces are searched.
                                List<Models.FaceInfo> facesOfInterest = parsedElement.Faces.FindAll(x => !parsedElement.BF.Contains(x, true, true, true, true, false, false, false, true));
                                result = SearchForDetailCutFaces(facesOfInterest, differenceFaces);
                                if (result.IsNullOrEmptyIList())
                                {
                                    result = SearchForDetailCutFaces(parsedElement.Faces.Select(x => x).ToList(), differenceFaces);
                                }
                            }
                            else if (differenceFaces.IsNullOrEmptyIList() && difference.Volume.IsDoublesEqual(0))
                            {
                                emptyIntersection = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        emptyIntersection = true;
                    }
                    if (result.IsNullOrEmptyIList() & emptyIntersection)
                    {
                        List<Models.FaceInfo> facesOfInterest = parsedElement.Faces.FindAll(x => !parsedElement.BF.Contains(x, true, true, true, true, false, false, false, true));
                        if (!facesOfInterest.IsNullOrEmptyIList())
                        {
                            List<Models.FaceInfo> facesNew = _beamFacesCollector.Provide(new List<Solid> { beamSolidPlusCuts });
                            // The fallback runs only when the post-deletion solid has a different
                            // face count from the parsed element. Equal counts leave result empty.
                            if (!facesNew.IsNullOrEmptyIList() && facesNew.Count != parsedElement.Faces.Count)
                            {
                                foreach (Models.FaceInfo fi in facesOfInterest)
                                {
                                    // A cylindrical face is reported when no post-deletion
                                    // cylinder matches it in radius vector (either direction),
                                    // radius, origin on this face's axis line, and origin.
                                    if (fi.F is CylindricalFace)
                                    {
                                        CylindricalFace cf = fi.F as CylindricalFace;
                                        XYZ axis = cf.Axis;
                                        XYZ cfRadii = cf.get_Radius(0);
                                        double radius = cf.GetCylindricalFaceRadius();
                                        Curve axisCurve = cf.Origin.NewLine(axis, false);
                                        List<Models.FaceInfo> newFC = facesNew.FindAll(f => f.F is CylindricalFace
                                        && (f.F as CylindricalFace).get_Radius(0).AreEqualInAnyDirection(cfRadii)
                                        && radius.IsDoublesEqual((f.F as CylindricalFace).GetCylindricalFaceRadius())
                                        && axisCurve.IsOnCurve((f.F as CylindricalFace).Origin)
                                        && cf.Origin.ArePointsEqual((f.F as CylindricalFace).Origin));
                                        if (newFC.IsNullOrEmptyIList())
                                        {
                                            result.Add(fi);
                                        }

                                    }
                                    else if (fi.F is PlanarFace)
                                    {
                                        // A planar face is reported when no post-deletion planar
                                        // face has an equal N, a C that passes IsOnPlane against
                                        // this face's P, and an F on which this F lies.
                                        List<Models.FaceInfo> newFC = facesNew.FindAll(f => f.F is PlanarFace
                                        && f.N.AreEqual(fi.N)
                                        && fi.P.IsOnPlane(f.C)
                                        && fi.F.IsOnFace(f.F));
                                        if (newFC.IsNullOrEmptyIList())
                                        {
                                            result.Add(fi);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Each difference face is compared with the candidate faces, and every candidate that
        /// matches is collected.
        /// </summary>
        private List<Models.FaceInfo> SearchForDetailCutFaces(List<Models.FaceInfo> facesOfInterest, List<Models.FaceInfo> differenceFaces)
        {
            List<Models.FaceInfo> result = new List<Models.FaceInfo>();
            foreach (Models.FaceInfo fi in differenceFaces)
            {
                if (fi.F is CylindricalFace)
                {
                    CylindricalFace cf = fi.F as CylindricalFace;
                    XYZ cfRadii = cf.get_Radius(0);
                    // Cylinders are first narrowed by an equal radius vector, and then the
                    // difference face must lie on the candidate within 0.01.
                    List<Models.FaceInfo> similarFC = facesOfInterest.FindAll(f => f.F is CylindricalFace && (f.F as CylindricalFace).get_Radius(0).AreEqual(cfRadii));
                    if (!similarFC.IsNullOrEmptyIList())
                    {
                        result.AddRange(similarFC.FindAll(snf => fi.F.IsOnFace(snf.F, true, 0.01)));
                    }
                }
                else if (fi.F is PlanarFace)
                {
                    // Planar candidates need an N equal in either direction and a C that passes
                    // IsOnPlane against the difference face's P.
                    List<Models.FaceInfo> similarFC = facesOfInterest.FindAll(f => f.F is PlanarFace
                    && f.N.AreEqualInAnyDirection(fi.N)
                    && fi.P.IsOnPlane(f.C));

                    if (!similarFC.IsNullOrEmptyIList())
                    {
                        List<Models.FaceInfo> similarFCOnPlanes = similarFC.FindAll(snf => fi.F.IsOnFace(snf.F));
                        if (!similarFC.IsNullOrEmptyIList())
                        {
                            // When any edge of the difference face is not a line, candidates must
                            // also contain that face's C, which narrows matches for curved
                            // outlines.
                            if (!fi.EdgesAllAsCurves.All(x => x is Line))
                            {
                                similarFCOnPlanes.RemoveAll(snf => !fi.C.IsOnFace(snf.F));
                            }
                            if (!similarFC.IsNullOrEmptyIList())
                            {
                                result.AddRange(similarFCOnPlanes);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
