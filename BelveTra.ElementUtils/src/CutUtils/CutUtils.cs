using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.CutUtils
{
    /// <summary>Cutting framing elements with each other and with voids, and taking those cuts off.</summary>
    public static class CutUtils
    {
        /// <summary>Passed to the host's solid-solid cut: the faces of the cutting element are split.</summary>
        public const bool CUT_SPLIT_FACES = true;

        public static bool UnCutBeamsWithEachOther<T, TBeam>(this TBeam beam, IEnumerable<T> others) where T : Element where TBeam : Element =>
            UnCutBeamsWithEachOther(beam, others, null, null, null, null);

        /// <summary>
        /// Takes off every solid-solid cut between the beam and each of the others (either way). Others that the
        /// predicate refuses are left as they are; the actions hear of each element whose cut was taken off.
        /// True when any cut was taken off.
        /// </summary>
        public static bool UnCutBeamsWithEachOther<T, TBeam>(this TBeam beam, IEnumerable<T> others, Action<Element> onBeamInBBoxUnCut,
            Predicate<Element> allowBeamInBBoxToCut, Action<Element> onBeamUnCut, Predicate<Element> allowBeamToCut) where T : Element where TBeam : Element
        {
            if (beam == null || others == null || (allowBeamToCut != null && !allowBeamToCut(beam))) return false;
            bool any = false;
            foreach (var other in others.Where(o => o != null && o.Id != beam.Id))
            {
                if ((allowBeamInBBoxToCut != null && !allowBeamInBBoxToCut(other)) || !SolidSolidCutUtils.CutExistsBetweenElements(beam, other, out _)) continue;
                SolidSolidCutUtils.RemoveCutBetweenSolids(beam.Document, beam, other);
                onBeamInBBoxUnCut?.Invoke(other);
                any = true;
            }
            if (any) onBeamUnCut?.Invoke(beam);
            return any;
        }

        public static bool UnCutBeamsWithEachOtherList<T>(List<T> beams, List<T> others) where T : Element =>
            beams.Aggregate(false, (any, b) => UnCutBeamsWithEachOther(b, others) | any);

        /// <summary>
        /// Cuts the element with the solid of the cutting element, unless the predicate refuses the element, the two
        /// cannot cut each other or a cut between them exists already. True when a cut was added.
        /// </summary>
        public static bool CutWithSolid(this Element element, Element cuttingElement, Predicate<Element> allowElementToCut = null)
        {
            if (element == null || cuttingElement == null || element.Id == cuttingElement.Id) return false;
            if (allowElementToCut != null && !allowElementToCut(element)) return false;
            if (SolidSolidCutUtils.CutExistsBetweenElements(element, cuttingElement, out _) || !SolidSolidCutUtils.CanElementCutElement(cuttingElement, element, out _)) return false;
            SolidSolidCutUtils.AddCutBetweenSolids(element.Document, element, cuttingElement, CUT_SPLIT_FACES);
            return true;
        }

        /// <summary>As CutWithVoid, for an element the predicate allows.</summary>
        public static bool CutWithVoid(this Element element, Element voidInstance, Predicate<Element> allowElementToCut) =>
            (allowElementToCut == null || allowElementToCut(element)) && CutWithVoid(element, voidInstance);

        /// <summary>Cuts the element with the void of the instance, unless it is cut by it already.</summary>
        public static bool CutWithVoid(this Element element, Element voidInstance)
        {
            if (!InstanceVoidCutUtils.CanBeCutWithVoid(element) || InstanceVoidCutUtils.InstanceVoidCutExists(element, voidInstance)) return false;
            InstanceVoidCutUtils.AddInstanceVoidCut(element.Document, element, voidInstance);
            return true;
        }
    }
}
