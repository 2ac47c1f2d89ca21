/*
 * Measure for an element coming from a linked model: the linked element's faces are fetched
 * through the supplied provider and wrapped in a LinkedFaceSystemMeasure, which maps them into the
 * host model, and Initialize runs only once FacesMeasure is set.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.ReferencePlanesUtilities;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class LinkedElementWithFaceMeasure : ElementWithFaceMeasure
    {
        public LinkedElementWithFaceMeasure(ElementOrLinkedElement instance,
            Func<Element, ICollection<FaceAndTransfom>> facesProvider,
            XYZ viewX,
            XYZ viewY,
            View view) : base(instance, facesProvider, viewX, viewY, view, false)
        {
            var faces = facesProvider.Invoke(instance.LinkedInstance.Element);

            if (instance == null)
                throw new ArgumentNullException("instance", "FamilyInstance cannot be null");
            // The face measure gets UpDirection, set by the base constructor, rather than the
            // viewY argument.
            this.FacesMeasure = new LinkedFaceSystemMeasure(instance.LinkedInstance, faces, viewX, this.UpDirection, view);
            this.Initialize();

        }
    }
}
