// Stand-in for the Revit host (RevitAPIUI): the ids of the elements the user has selected.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(_ids);
        public void SetElementIds(ICollection<ElementId> elementIds) { _ids = new List<ElementId>(elementIds); }

        /// <summary>What the user will pick next (the stand-in's way of playing the user); an empty queue means the user cancels.</summary>
        public Queue<object> Picks { get; } = new Queue<object>();

        private T Next<T>() where T : class =>
            Picks.Count > 0 && Picks.Peek() is T ? (T)Picks.Dequeue() : throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");

        public Reference PickObject(ObjectType objectType) => Next<Reference>();
        public Reference PickObject(ObjectType objectType, string statusPrompt) => Next<Reference>();
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, null);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var reference = Next<Reference>();
            return Allows(selectionFilter, objectType, reference) ? reference : throw new Autodesk.Revit.Exceptions.OperationCanceledException();
        }

        /// <summary>The document whose elements are picked (set by its UIDocument).</summary>
        internal Document Document;

        /// <summary>A whole element is offered to the filter's AllowElement, a part of one to its AllowReference.</summary>
        private bool Allows(ISelectionFilter selectionFilter, ObjectType objectType, Reference reference) =>
            selectionFilter == null || (objectType == ObjectType.Element && Document?.GetElement(reference.ElementId) is Element element
                ? selectionFilter.AllowElement(element) : selectionFilter.AllowReference(reference, null));
        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null, null);
        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType, null, statusPrompt);
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter) => PickObjects(objectType, selectionFilter, null);
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var picked = new List<Reference>();
            while (Picks.Count > 0 && Picks.Peek() is Reference r) { Picks.Dequeue(); if (Allows(selectionFilter, objectType, r)) picked.Add(r); }
            return picked;
        }
        /// <summary>The queued elements (the user's rectangle); empty when none are queued.</summary>
        public IList<Element> PickElementsByRectangle(string statusPrompt)
        {
            var picked = new List<Element>();
            while (Picks.Count > 0 && Picks.Peek() is Element e) { Picks.Dequeue(); picked.Add(e); }
            return picked;
        }
        public XYZ PickPoint() => Next<XYZ>();
        public XYZ PickPoint(string statusPrompt) => Next<XYZ>();
        public XYZ PickPoint(ObjectSnapTypes snapSettings) => Next<XYZ>();
        public XYZ PickPoint(ObjectSnapTypes snapSettings, string statusPrompt) => Next<XYZ>();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>Snaps offered while picking points.</summary>
    [System.Flags]
    public enum ObjectSnapTypes { None = 0, Endpoints = 1, Midpoints = 2, Nearest = 4, WorkPlaneGrid = 8, Intersections = 16, Centers = 32, Perpendicular = 64, Tangents = 128, Quadrants = 256, Points = 512, CodePoints = 1024 }
}
