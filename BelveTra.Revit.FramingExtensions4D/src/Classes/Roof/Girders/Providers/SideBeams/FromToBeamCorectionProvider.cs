/*
 * Decides which of two side beams should be the From beam relative to a girder's plane datum.
 * Clones of both beam curves are made unbound and cut with a horizontal plane to build a baseline
 * between them. The plane origin is projected onto that baseline to get a reference direction. The
 * angle from that direction to each beam, measured about the plane normal, picks the order, and
 * the pair is swapped when the From beam's angle is larger. A new GirderSideBeams is returned, or
 * null on any exception.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using System;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams
{
    public class FromToBeamCorectionProvider : IValueProvider<System.Tuple<GirderSideBeams, PlaneDatum>, GirderSideBeams>
    {
        private DocumentContainer _docH;

        public FromToBeamCorectionProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public GirderSideBeams Provide(Tuple<GirderSideBeams, PlaneDatum> girderInsertionData)
        {
            try
            {
                Plane pl = girderInsertionData.Item2.P;

                GirderSideBeam fBeam = girderInsertionData.Item1.FromBeam;
                GirderSideBeam tBeam = girderInsertionData.Item1.ToBeam;

                // The curves are cloned so that MakeUnbound does not alter the curves held by the
                // side beam objects.
                Curve fc = fBeam.LC.Clone();
                Curve tc = tBeam.LC.Clone();
                fc.MakeUnbound();
                tc.MakeUnbound();

                XYZ plane_pnt = pl.Origin;
                // The plane has normal Z and passes through (0, 0, -10000), so it is horizontal
                // despite its variable name; the unbound curves let sloped beams reach it even
                // though they never extend that far.
                Plane vertical_pl = PlaneUtils.NewPlane(XYZ.BasisZ, new XYZ(0, 0, -10 * 1000));
                XYZ fpnt1 = IntersectionUtils.CurvePlaneIntersection(fc, vertical_pl, true);
                XYZ tpnt1 = IntersectionUtils.CurvePlaneIntersection(tc, vertical_pl, true);
                Line horizontal_line = LineUtils.NewLineBound(fpnt1, tpnt1);

                // The foot of the perpendicular from the plane origin onto the baseline, joined to
                // the origin, gives the reference direction both angles are measured from.
                XYZ hor_pnt_projected = ProjectionUtils.GetPointProjected(horizontal_line, plane_pnt);
                Line new_hor_line = LineUtils.NewLineBound(hor_pnt_projected, plane_pnt);

                // Each beam is represented by the point on its unbound curve nearest the plane
                // origin.
                XYZ fpnt2 = ProjectionUtils.GetPointProjected(fc, plane_pnt);
                XYZ tpnt2 = ProjectionUtils.GetPointProjected(tc, plane_pnt);

                XYZ vfp = VectorUtils.GetVector(plane_pnt, fpnt2);
                XYZ vtp = VectorUtils.GetVector(plane_pnt, tpnt2);

                // Both angles use the same reference and the same normal, so they are directly
                // comparable as positions around the plane origin.
                double angf = AngleUtils.GetAngleOnPlane(new_hor_line.Direction, vfp, pl.Normal);
                double angt = AngleUtils.GetAngleOnPlane(new_hor_line.Direction, vtp, pl.Normal);

                // Example: angf = 2.1 and angt = 0.7 swap the beams, so the beam at the smaller
                // angle always ends up as FromBeam.
                if (angf > angt)
                {
                    GirderSideBeam temp = fBeam;
                    fBeam = tBeam;
                    tBeam = temp;
                }

                return new GirderSideBeams()
                {
                    FromBeam = fBeam,
                    ToBeam = tBeam
                };
            }
            catch
            {

            }
            return null;
        }
    }
}
