using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// The beam cuts the elements whose bounding boxes meet its own. Each element met is handed to
    /// onElementInBBox; the predicate may refuse an element the cut.
    /// </summary>
    public class CutBeamsWithBeam : ICutBeamsWithBeamEndCutter
    {
        private readonly Action<Element> _onElementInBBox;
        private readonly Predicate<Element> _allowElementToCut;

        public CutBeamsWithBeam(Action<Element> onElementInBBox, Predicate<Element> allowElementToCut)
        {
            _onElementInBBox = onElementInBBox;
            _allowElementToCut = allowElementToCut;
        }

        public bool Cut<T>(T beam, IEnumerable<T> allVertical) where T : Element
        {
            bool cut = false;
            foreach (var element in CutBeamWithBeams.InBox(beam, allVertical))
            {
                cut |= element.CutWithSolid(beam, _allowElementToCut);
                _onElementInBBox?.Invoke(element);
            }
            if (cut) beam.Document.RegenerateDocument();
            return cut;
        }
    }

    /// <summary>
    /// The elements whose bounding boxes meet the beam's cut the beam; the predicate may refuse an
    /// element the right to cut it.
    /// </summary>
    public class CutBeamWithBeams : ICutBeamsWithBeamEndCutter
    {
        private readonly Action<Element> _onElementInBBox;
        private readonly Predicate<Element> _allowElementInBoxToCut;

        public CutBeamWithBeams(Action<Element> onElementInBBox, Predicate<Element> allowElementInBoxToCut)
        {
            _onElementInBBox = onElementInBBox;
            _allowElementInBoxToCut = allowElementInBoxToCut;
        }

        public bool Cut<T>(T beam, IEnumerable<T> allVertical) where T : Element
        {
            bool cut = false;
            foreach (var element in InBox(beam, allVertical))
            {
                if (_allowElementInBoxToCut == null || _allowElementInBoxToCut(element))
                {
                    cut |= beam.CutWithSolid(element);
                }
                _onElementInBBox?.Invoke(element);
            }
            if (cut) beam.Document.RegenerateDocument();
            return cut;
        }

        internal static List<T> InBox<T>(T beam, IEnumerable<T> elements) where T : Element
        {
            var outline = beam?.GetOutline();
            if (outline == null || elements == null) return new List<T>();
            var filter = new BoundingBoxIntersectsFilter(outline);
            return elements.Where(x => x != null && x.Id != beam.Id && filter.PassesFilter(x)).ToList();
        }
    }

    /// <summary>
    /// The beam cuts the elements that meet one of its ends (CustomConnectionCutWithEndsCutter).
    /// </summary>
    public class CutBeamsWithBeamEndsCutter : ICutBeamsWithBeamEndCutter
    {
        public bool Cut<T>(T beam, IEnumerable<T> allVertical) where T : Element
        {
            bool cut = false;
            foreach (var element in CustomConnectionCutWithEndsCutter.GetBeamsIntersectingBeamsEnds(beam.Document, beam, allVertical, beam.GetB(), beam.GetH()))
            {
                cut |= element.CutWithSolid(beam);
            }
            if (cut) beam.Document.RegenerateDocument();
            return cut;
        }
    }
}
