/*
 * Wraps an element that may sit in the current document or in a linked model, so callers can map
 * its points, vectors and references into host coordinates without branching. The constructor
 * resolves the link once. Every helper then takes the host path when LinkedInstance is null and
 * uses the link's data otherwise.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using System;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers
{
    public class ElementOrLinkedElement
    {
        public Element Instance { get; private set; }
        public LinkedElementData LinkedInstance { get; private set; }

        public ElementOrLinkedElement(Element instance, Document curDocument)
        {
            Instance = instance;
            if (instance.IsElementLinked(curDocument))
            {
                var link = curDocument.GetLinkedDocumentsInstances().Cast<RevitLinkInstance>().FirstOrDefault(x => x.GetLinkDocument()?.PathName == instance.Document.PathName);
                LinkedInstance = new LinkedElementData(instance, link);
            }
        }

        /// <summary>
        /// Returns identity for host elements, so callers can apply the result unconditionally.
        /// </summary>
        public Transform GetLinkedTransform ()
        {
            Transform trans = Transform.Identity;
            if (LinkedInstance != null)
            {
                trans = LinkedInstance.Transform;
            }
            return trans;
        }

        /// <summary>
        /// Maps a point with the link's Transform; null input, host elements and any exception all
        /// return the point unchanged.
        /// </summary>
        public XYZ TransformPointFromLinkedIfNeeded (XYZ point)
        {
            try
            {
                if (point != null && LinkedInstance != null)
                {
                    return LinkedInstance.Transform.OfPoint(point);
                }
            }
            catch
            {
            }
            return point;

        }
        /// <summary>
        /// Same rules as the point version, but OfVector applies only the rotation part of the
        /// transform and ignores its origin.
        /// </summary>
        public XYZ TransformVectorFromLinkedIfNeeded(XYZ vec)
        {
            try
            {
                if (vec != null && LinkedInstance != null)
                {
                    return LinkedInstance.Transform.OfVector(vec);
                }
            }
            catch
            {
            }
            return vec;
        }

        /// <summary>
        /// Host elements get an identity function and linked ones get the link's
        /// ConvertLinkedReferenceToModel, so callers convert every reference the same way.
        /// </summary>
        public Func<Reference, Reference> GetReferenceConverter ()
        {
            Func<Reference, Reference> refConverter = r => r;
            if (LinkedInstance != null)
            {
                refConverter = LinkedInstance.ConvertLinkedReferenceToModel;
            }
            return refConverter;

        }

        /// <summary>
        /// Identifies the element by its integer id plus the linked document's PathName, or a null
        /// path for host elements, because an element id is unique only within one document.
        /// </summary>
        public ElementInDocument GetElementAndDocument()
        {
            if (LinkedInstance != null)
            {
                return new ElementInDocument(Instance.Id.IntegerValue, LinkedInstance.RevitLinkInstance.GetLinkDocument().PathName);
            }
            return new ElementInDocument(Instance.Id.IntegerValue, null);

        }
    }
}
