/*
 * Face system and face measures for elements from a linked model. Each face is wrapped by its
 * element: rebar faces become RebarFaceMeasure, others LinkedFaceMeasure, which combines the link
 * transform with the face's own transform and converts each edge reference into the host model
 * through LinkedElementData.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.ReferencePlanesUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class LinkedFaceSystemMeasure : FaceSystemMeasure
    {
        private LinkedElementData _instance;

        public LinkedFaceSystemMeasure(LinkedElementData instance, IEnumerable<FaceAndTransfom> faces, XYZ viewX, XYZ viewY, View view)
            : base(faces, viewX, viewY, view, false)
        {
            _instance = instance;
            this.FaceMeasures = faces.Select(f =>
            {
                // Rebar faces get no link transform and keep only the face's own transform; a
                // missing face transform counts as identity.
                if (f.Element is Rebar || f.Element is RebarInSystem)
                    return new RebarFaceMeasure(f.Element, view, f.Face, f.T ?? Transform.Identity, viewX, viewY) as FaceMeasure;

                return new LinkedFaceMeasure(instance, f.Face, f.T ?? Transform.Identity, viewX, viewY) as FaceMeasure;
            })
                                     .ToList();
            Initialize();
        }
        /// <summary>
        /// Builds from ready face measures and stores no link data, so _instance stays null.
        /// </summary>
        public LinkedFaceSystemMeasure(List<FaceMeasure> faceMeasures, XYZ viewX, XYZ viewY) : base(faceMeasures, viewX, viewY)
        {
        }

    }

    public class LinkedFaceMeasure : FaceMeasure
    {
        private LinkedElementData _instance;
        public LinkedFaceMeasure(LinkedElementData instance, Face face, Transform transform, XYZ xView, XYZ yView) : base(face, transform, xView, yView, false)
        {
            _instance = instance;
            // Order matters: Multiply applies transform first, taking element to link coordinates,
            // and then the link transform, taking link to host coordinates.
            this.FaceTransform = instance.Transform.Multiply(transform);//transfrom is the transform from element to the model
            Initialize();
        }
        public override IEnumerable<EdgeWithTransform> GetEdgesWithTransform()
        {
            return Face.GetEdges()
                       .Select(e => new EdgeWithTransform(e, this.FaceTransform, _instance.ConvertLinkedReferenceToModel));
        }
    }
}
