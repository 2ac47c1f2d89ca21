// Stand-in for the Revit host (RevitAPI): the sketch of a sketch-based element (floor, roof, opening cut).
// It holds the element's profile loops; Element.GetDependentElements lists it under its owner.
namespace Autodesk.Revit.DB
{
    public class Sketch : Element
    {
        internal Sketch(Document document, Element owner, CurveArrArray profile) : base(document)
        {
            OwnerId = owner?.Id ?? ElementId.InvalidElementId;
            Profile = profile ?? new CurveArrArray();
        }

        /// <summary>The element this sketch belongs to.</summary>
        public ElementId OwnerId { get; }

        /// <summary>The closed loops of the sketch.</summary>
        public CurveArrArray Profile { get; }
    }
}
