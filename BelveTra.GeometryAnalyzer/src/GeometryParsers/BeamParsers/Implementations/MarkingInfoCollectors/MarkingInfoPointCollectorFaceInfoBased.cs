/*
 * For each connected beam, tries to build two markings, one from its left faces and one from its
 * right faces. Each attempt first uses the bounding faces and planes of this beam. If that gives
 * null, it falls back to the faces of this beam that are not among its bounding faces. A result is
 * kept only if it is non-null and has a CenterCurvePerpedicularToLc, and it is then linked to the
 * connected beam. The output holds up to two markings per connected beam, with the left one first.
 */
using Autodesk.Revit.DB;

using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors
{
    public class MarkingInfoPointCollectorFaceInfoBased : IMarkingInfoCollector
    {
        public List<MarkingInfo> CalculateBeamMarkings(IParsedBeam parsedBeam)
        {
            List<MarkingInfo> markingInfos = new List<MarkingInfo>();

            if (!parsedBeam.ConnectedBeams.IsNullOrEmptyIList())
            {
                BoundingPlanes bp = parsedBeam.BP;
                ValueObjects.BoundingFaces bf = parsedBeam.BF;
                // faces, not belonging to bounding faces
                List<FaceInfo> otherFace = parsedBeam.Faces.FindAll(x => 
                    !bf.AllBoundingFaces.Any(b => b.GUID == x.GUID)
                    );


                foreach (ConnectedParsedBeamInfo cpb in parsedBeam.ConnectedBeams)
                {
                    // The tolerance passed is the short-curve tolerance of the document's
                    // application.
                    MarkingInfo info = MarkingInfo.GeneratePositionMarkingForFaceByPlanes
                         (
                             cpb.Beam.E.UniqueId,
                             bf,
                             bp,
                             parsedBeam.LC_by_Solids,
                             cpb.Beam.BF.LeftFaces,
                             parsedBeam.E.Document.Application.ShortCurveTolerance
                         );
                    if (info == null)
                    {
                        // "as Line" passes null when the beam axis is not a Line.
                        info = MarkingInfo.GeneratePositionMarkingForFaceByFaceOnFace
                             (
                                cpb.Beam.E.UniqueId,
                                otherFace,
                                bp,
                                parsedBeam.LC_by_Solids as Line,
                                cpb.Beam.BF.LeftFaces,
                                parsedBeam.E.Document.Application.ShortCurveTolerance
                             );
                    }
                    // A marking without a perpendicular center curve is dropped.
                    if (info != null && info.CenterCurvePerpedicularToLc != null)
                    {
                        info.Beam = cpb.Beam;
                        markingInfos.Add(info);
                    }

                    // The same two-step attempt repeated for the connected beam's right faces.
                    MarkingInfo info2 = MarkingInfo.GeneratePositionMarkingForFaceByPlanes
                         (
                             cpb.Beam.E.UniqueId,
                             bf,
                             bp,
                             parsedBeam.LC_by_Solids,
                             cpb.Beam.BF.RightFaces,
                             parsedBeam.E.Document.Application.ShortCurveTolerance
                         );
                    if (info2 == null)
                    {
                        info2 = MarkingInfo.GeneratePositionMarkingForFaceByFaceOnFace
                             (
                                 cpb.Beam.E.UniqueId,
                                 otherFace,
                                 bp,
                                 parsedBeam.LC_by_Solids as Line,
                                 cpb.Beam.BF.RightFaces,
                                 parsedBeam.E.Document.Application.ShortCurveTolerance
                             );
                    }
                    if (info2 != null && info2.CenterCurvePerpedicularToLc != null)
                    {
                        info2.Beam = cpb.Beam;
                        markingInfos.Add(info2);
                    }
                }
            }
            return markingInfos;
        }
    }
}
