/*
 * Builds a ceiling's frame vectors from its largest planar Interior-layer face. If that face's
 * normal is not vertical, the slope and right vectors are derived from the face plane and the Z
 * basis. If the normal is vertical, or either derived vector is null, the face's own X and Y axes
 * are used instead. Elements that are not host objects, and hosts without such a face, give null.
 */
namespace BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders
{
    using System.Linq;
    using Autodesk.Revit.DB;
    using BelveTra.ElementUtils;
    using BelveTra.Geometry;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;

    public class CeilingFrameVectorsProvider : IValueProvider<Element, FrameVectorBase>
    {
        public FrameVectorBase Provide(Element item)
        {
            FrameVectorBase frameVectors = null;
            if (item is HostObject)
            {
                var faces = FaceInfo.GetPlanarFacesInfo(item as HostObject, LayerType.Interior);
                // OrderByDescending on area takes the largest planar Interior face as the top surface.
                var topSurface = faces.Where(x => x.F is PlanarFace).OrderByDescending(x => x.F.Area).FirstOrDefault();
                if(topSurface != null)
                {
                    if(!VectorUtils.IsVertical(topSurface?.N))
                    {
                        XYZ slope = null;
                        XYZ right = null;

                        // The derivation may leave either vector null; in that case no frame is
                        // made here and the fallback below runs.
                        FaceInfo.DefineSlopeAndRightDirectionVectorsByFacePlaneAndBasisZ(topSurface, topSurface.P, out slope, out right);
                        if(right != null && slope != null)
                        {
                            frameVectors = FrameVectorBase.Create(topSurface.N, right, slope);
                        }
                    }

                    if(frameVectors == null)
                    {
                        // The fallback puts XVector in the second slot and YVector in the third,
                        // the slots that right and slope fill above, and returns at once.
                        var slope = (topSurface?.F as PlanarFace)?.XVector;
                        var right = (topSurface?.F as PlanarFace)?.YVector;

                        if (slope != null && right != null)
                        {
                            return FrameVectorBase.Create(topSurface.N, slope, right);
                        }
                    }
                }                
            }

            return frameVectors;
        }
    }
}
