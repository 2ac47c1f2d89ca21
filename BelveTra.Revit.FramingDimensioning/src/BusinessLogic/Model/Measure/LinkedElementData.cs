/*
 * Holds an element with the link instance it comes from and that link's transform, and converts
 * directions, points, curves and references from the linked document into the host model. With no
 * link instance the transform stays identity, so the geometry conversions return the same geometry
 * and the reference conversion returns its input. Conversion errors are swallowed and the input is
 * returned as is.
 */
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class LinkedElementData
    {
        public Element Element;
        public RevitLinkInstance RevitLinkInstance;
        public Transform Transform = Transform.Identity;

        public LinkedElementData(Element element, RevitLinkInstance revitLinkInstance)
        {
            Element = element;
            RevitLinkInstance = revitLinkInstance;
            if (revitLinkInstance != null)
                Transform = revitLinkInstance.GetTransform();
        }

        /// <summary>
        /// OfVector applies only the rotation part, so the link's translation does not change
        /// directions.
        /// </summary>
        public XYZ TransformVecToCurrentModel(XYZ dir)
        {
            if (dir != null)
                return Transform.OfVector(dir);
            return dir;
        }

        public XYZ TransformPointToCurrentModel(XYZ point)
        {
            if (point != null)
                return Transform.OfPoint(point);
            return point;
        }

        public Line TransformLineToModel(Line locationLine)
        {
            if (locationLine != null)
            {
                try
                {
                    // If CreateTransformed throws, the untransformed line is returned.
                    return locationLine.CreateTransformed(Transform) as Line;
                }
                catch
                {
                }
            }
            return locationLine;
        }

        public Curve TransformCurveToModel(Curve locationLine)
        {
            try
            {
                if (locationLine != null)
                    return locationLine.CreateTransformed(Transform);
            }
            catch
            {
            }
            return locationLine;
        }

        /// <summary>
        /// Builds a stable representation string starting with the link's unique id, ":0:RVTLINK:",
        /// and parses it in the link instance's document; the input reference comes back when there
        /// is no link or any step throws.
        /// </summary>
        public Reference ConvertLinkedReferenceToModel(Reference r)
        {
            try
            {
                if (r != null && RevitLinkInstance != null)
                {
                    var linkReference = r.CreateLinkReference(RevitLinkInstance);
                    var document = RevitLinkInstance.Document;
                    var stableRepresentation = linkReference.ConvertToStableRepresentation(document);
                    var linkUniqueId = RevitLinkInstance.UniqueId;
                    var elementId = Element.Id.ToString();
                    var parts = stableRepresentation.Split(':').ToList();
                    var partsArray = parts.ToArray();
                    // The second-to-last colon-separated part is taken as the reference index,
                    // e.g. parts a:b:c:d give c; with three parts or fewer it is set to 0.
                    var referenceIndex = partsArray[partsArray.Length - 2];
                    var referenceKind = "SURFACE";
                    if (!(partsArray.Length > 3))
                        referenceIndex = "0";

                    // For instance references, everything after the RVTLINK token is kept and
                    // joined onto this link's unique id; linkIndex must be above 0, so a token in
                    // the first part falls through to the generic surface form.
                    if (parts.Any(x => x.Contains("INSTANCE")))
                    {
                        var linkIndex = partsArray.ToList().FindIndex(x => x.Contains("RVTLINK"));
                        if (linkIndex > 0)
                        {
                            var tail = parts.Skip(linkIndex + 1).Aggregate((s, s1) => s + ":" + s1);
                            var instanceRepresentation = linkUniqueId + ":0:RVTLINK:" + tail;
                            return Reference.ParseFromStableRepresentation(document, instanceRepresentation);
                        }
                    }

                    var representation = linkUniqueId + ":0:RVTLINK:" + elementId + ":" + referenceIndex + ":" + referenceKind;
                    return Reference.ParseFromStableRepresentation(document, representation);
                }
            }
            catch
            {
            }
            return r;
        }
    }
}
