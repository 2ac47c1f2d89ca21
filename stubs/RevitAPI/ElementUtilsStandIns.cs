// Stand-in for the Revit host (RevitAPI): the static element utilities of the host: moving and rotating elements,
// the faces of host objects, and the cut relations between elements (kept per document in memory).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            // An id not in the document gives null here, so the next line throws
            // NullReferenceException; Revit throws an ArgumentException for such an id.
            var e = document.GetElement(elementToMove);
            e.Location?.Move(translation);
            if (e is Instance i) i.Transform = Transform.CreateTranslation(translation).Multiply(i.Transform);
            if (e is Viewport vp) vp.SetBoxCenter(vp.GetBoxCenter() + translation);
            if (e is ScheduleSheetInstance ssi) ssi.Point += translation;
            if (e is Viewer viewer) viewer.View.Turn(Transform.CreateTranslation(translation));
            if (e is Dimension d) d.Curve = d.Curve.CreateTransformed(Transform.CreateTranslation(translation));
        }

        public static void MoveElements(Document document, ICollection<ElementId> elementsToMove, XYZ translation)
        {
            foreach (var id in elementsToMove) MoveElement(document, id, translation);
        }

        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation)
        {
            var copy = document.GetElement(elementToCopy).CopyInDocument();
            MoveElement(document, copy.Id, translation);
            // Always one id here; Revit also copies dependent elements, such as hosted ones, and
            // may return several ids.
            return new List<ElementId> { copy.Id };
        }

        /// <summary>Copies the elements into the destination document, moved by the transform's translation (a group with copies of its members).</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument,
            Transform transform, CopyPasteOptions options)
        {
            var result = new List<ElementId>();
            foreach (var id in elementsToCopy)
            {
                var copy = sourceDocument.GetElement(id).CopyInDocument(destinationDocument);
                // Only the transform's origin is used, and the options are ignored; Revit applies
                // the whole transform, rotation included, and uses the options for duplicate type
                // names.
                if (transform != null) MoveElement(destinationDocument, copy.Id, transform.Origin);
                result.Add(copy.Id);
                // A group is copied with copies of its members.
                if (copy is Group group)
                    foreach (var member in CopyElements(sourceDocument, ((Group)sourceDocument.GetElement(id)).GetMemberIds(), destinationDocument, transform, options))
                        destinationDocument.GetElement(member).GroupId = group.Id;
            }
            return result;
        }

        /// <summary>Copies view-specific elements into the destination view (of the same or another document).</summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView,
            Transform additionalTransform, CopyPasteOptions options)
        {
            var result = CopyElements(sourceView.Document, elementsToCopy, destinationView.Document, additionalTransform, options);
            foreach (var id in result) destinationView.Document.GetElement(id).OwnerViewId = destinationView.Id;
            return result;
        }

        /// <summary>Mirrors the elements about the plane, or mirrored copies of them; the ids of the mirrored elements.</summary>
        public static IList<ElementId> MirrorElements(Document document, ICollection<ElementId> elementsToMirror, Plane plane, bool mirrorCopies)
        {
            var reflection = Transform.CreateReflection(plane);
            var result = new List<ElementId>();
            foreach (var id in elementsToMirror)
            {
                var e = mirrorCopies ? document.GetElement(id).CopyInDocument() : document.GetElement(id);
                if (e.Location is LocationCurve lc) lc.Curve = lc.Curve.CreateTransformed(reflection);
                else if (e.Location is LocationPoint lp) lp.Point = reflection.OfPoint(lp.Point);
                if (e is Instance i && !(e.Location is LocationPoint)) i.Transform = reflection.Multiply(i.Transform);
                result.Add(e.Id);
            }
            return result;
        }

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            var e = document.GetElement(elementToRotate);
            e.Location?.Rotate(axis, angle);
            if (e is Instance i && !(e.Location is LocationPoint)) i.Transform = Location.RotationAbout(axis, angle).Multiply(i.Transform);
            if (e is Viewer viewer) viewer.View.Turn(Location.RotationAbout(axis, angle));
        }
    }

    public enum ArrayAnchorMember { Second = 0, Last = 1 }

    /// <summary>Arrays: copies of elements in a row (the translation reaches the second copy, or the last one).</summary>
    public static class LinearArray
    {
        public static ICollection<ElementId> ArrayElementsWithoutAssociation(Document document, View view, ICollection<ElementId> ids, int count,
            XYZ translationToAnchorMember, ArrayAnchorMember anchorMember)
        {
            // Here a count of 1 or less copies nothing and returns an empty list; Revit rejects
            // such a count with an exception.
            var step = anchorMember == ArrayAnchorMember.Last ? translationToAnchorMember / (count - 1) : translationToAnchorMember;
            var result = new List<ElementId>();
            for (int i = 1; i < count; i++)
                foreach (var id in ids) result.AddRange(ElementTransformUtils.CopyElement(document, id, step * i));
            return result;
        }

        public static ICollection<ElementId> ArrayElementWithoutAssociation(Document document, View view, ElementId id, int count,
            XYZ translationToAnchorMember, ArrayAnchorMember anchorMember) =>
            ArrayElementsWithoutAssociation(document, view, new List<ElementId> { id }, count, translationToAnchorMember, anchorMember);
    }

    public enum ShellLayerType { Exterior = 1, Interior = 2 }

    /// <summary>Top, bottom and side faces of a host object, from the planar faces of its geometry.</summary>
    public static class HostObjectUtils
    {
        private static IList<Reference> Faces(HostObject host, System.Func<PlanarFace, bool> pick) =>
            (host.get_Geometry(new Options()) ?? new GeometryElement(new GeometryObject[0])).OfType<Solid>()
                .SelectMany(s => s.Faces.Cast<Face>()).OfType<PlanarFace>().Where(pick).Select(f => new Reference(host, f)).ToList();

        public static IList<Reference> GetTopFaces(HostObject host) => Faces(host, f => f.FaceNormal.Z > 1e-9);
        public static IList<Reference> GetBottomFaces(HostObject host) => Faces(host, f => f.FaceNormal.Z < -1e-9);

        /// <summary>Vertical faces on the wall's exterior (along its orientation) or interior side.</summary>
        public static IList<Reference> GetSideFaces(HostObject host, ShellLayerType side)
        {
            var exterior = (host as Wall)?.Orientation ?? XYZ.BasisY;
            return Faces(host, f => System.Math.Abs(f.FaceNormal.Z) < 1e-9 &&
                (side == ShellLayerType.Exterior ? f.FaceNormal.DotProduct(exterior) > 1e-9 : f.FaceNormal.DotProduct(exterior) < -1e-9));
        }
    }

    public enum CutFailureReason { None = -1, CutAllowed = 0, CutNotAllowed = 1 }

    /// <summary>Solid-solid cuts: pairs (cut element, cutting element) per document.</summary>
    public static class SolidSolidCutUtils
    {
        private static readonly ConditionalWeakTable<Document, HashSet<(ElementId cut, ElementId cutting)>> Cuts =
            new ConditionalWeakTable<Document, HashSet<(ElementId, ElementId)>>();
        private static HashSet<(ElementId cut, ElementId cutting)> Of(Document d) => Cuts.GetOrCreateValue(d);

        public static bool IsAllowedForSolidCut(Element element) => element?.get_Geometry(new Options()) != null;

        public static bool CanElementCutElement(Element cuttingElement, Element cutElement, out CutFailureReason reason)
        {
            var ok = cuttingElement.Id != cutElement.Id && IsAllowedForSolidCut(cuttingElement) && IsAllowedForSolidCut(cutElement);
            reason = ok ? CutFailureReason.CutAllowed : CutFailureReason.CutNotAllowed;
            return ok;
        }

        public static void AddCutBetweenSolids(Document document, Element solidToBeCut, Element cuttingSolid) =>
            Of(document).Add((solidToBeCut.Id, cuttingSolid.Id));

        /// <summary>
        /// The splitFacesOfCuttingSolid flag is ignored, and neither overload checks
        /// CanElementCutElement; Revit uses the flag and throws when the cut is not allowed.
        /// </summary>
        public static void AddCutBetweenSolids(Document document, Element solidToBeCut, Element cuttingSolid, bool splitFacesOfCuttingSolid) =>
            AddCutBetweenSolids(document, solidToBeCut, cuttingSolid);

        public static void RemoveCutBetweenSolids(Document document, Element first, Element second)
        {
            Of(document).Remove((first.Id, second.Id));
            Of(document).Remove((second.Id, first.Id));
        }

        public static ICollection<ElementId> GetCuttingSolids(Element element) =>
            Of(element.Document).Where(c => c.cut == element.Id).Select(c => c.cutting).ToList();

        public static ICollection<ElementId> GetSolidsBeingCut(Element element) =>
            Of(element.Document).Where(c => c.cutting == element.Id).Select(c => c.cut).ToList();

        public static bool CutExistsBetweenElements(Element first, Element second, out bool firstCutsSecond)
        {
            firstCutsSecond = Of(first.Document).Contains((second.Id, first.Id));
            return firstCutsSecond || Of(first.Document).Contains((first.Id, second.Id));
        }
    }

    /// <summary>Cuts of elements by the voids of family instances, per document.</summary>
    public static class InstanceVoidCutUtils
    {
        private static readonly ConditionalWeakTable<Document, HashSet<(ElementId cut, ElementId cutting)>> Cuts =
            new ConditionalWeakTable<Document, HashSet<(ElementId, ElementId)>>();
        private static HashSet<(ElementId cut, ElementId cutting)> Of(Document d) => Cuts.GetOrCreateValue(d);

        public static bool CanBeCutWithVoid(Element element) => element?.get_Geometry(new Options()) != null;

        /// <summary>A family instance already cutting elements with its void.</summary>
        public static bool IsVoidInstanceCuttingElement(Element element) =>
            element is FamilyInstance && Of(element.Document).Any(c => c.cutting == element.Id);

        public static void AddInstanceVoidCut(Document document, Element element, Element cuttingInstance) =>
            Of(document).Add((element.Id, cuttingInstance.Id));

        public static void RemoveInstanceVoidCut(Document document, Element element, Element cuttingInstance) =>
            Of(document).Remove((element.Id, cuttingInstance.Id));

        public static bool InstanceVoidCutExists(Element element, Element cuttingInstance) =>
            Of(element.Document).Contains((element.Id, cuttingInstance.Id));

        public static ICollection<ElementId> GetCuttingVoidInstances(Element element) =>
            Of(element.Document).Where(c => c.cut == element.Id).Select(c => c.cutting).ToList();

        public static ICollection<ElementId> GetElementsBeingCut(Element element) =>
            Of(element.Document).Where(c => c.cutting == element.Id).Select(c => c.cut).ToList();
    }
}
