// Stand-in for the Revit host (RevitAPI): what a view shows. A view keeps the elements and categories
// hidden in it, its temporary isolation, template, crop box visibility and (3D) orientation; Duplicate
// adds a copy of the view with the same settings.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewDuplicateOption { Duplicate = 0, AsDependent = 1, WithDetailing = 2 }

    public partial class View
    {
        private HashSet<ElementId> _hiddenElements = new HashSet<ElementId>();
        private HashSet<ElementId> _hiddenCategories = new HashSet<ElementId>();

        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public bool CropBoxVisible { get; set; }
        public string Title => Name;
        /// <summary>The elements isolated for now (IsolateElementsTemporary), or empty.</summary>
        public ICollection<ElementId> TemporaryIsolatedElementIds { get; private set; } = new List<ElementId>();

        internal bool IsElementHidden(ElementId id) => _hiddenElements.Contains(id);
        public void HideElements(ICollection<ElementId> elementIds) => _hiddenElements.UnionWith(elementIds);
        public void UnhideElements(ICollection<ElementId> elementIds) => _hiddenElements.ExceptWith(elementIds);
        public bool GetCategoryHidden(ElementId categoryId) => _hiddenCategories.Contains(categoryId);
        public void SetCategoryHidden(ElementId categoryId, bool hide) { if (hide) _hiddenCategories.Add(categoryId); else _hiddenCategories.Remove(categoryId); }
        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) => TemporaryIsolatedElementIds = elementIds.ToList();

        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            var copy = (View)CopyInDocument();
            copy._hiddenElements = new HashSet<ElementId>(_hiddenElements);
            copy._hiddenCategories = new HashSet<ElementId>(_hiddenCategories);
            copy.Name = Name + " Copy 1";
            return copy.Id;
        }

        /// <summary>The built-in parameters the template sets on the views that use it.</summary>
        public ICollection<ElementId> GetTemplateParameterIds() =>
            GetOrderedParameters().Select(p => p.Definition).OfType<InternalDefinition>()
                .Where(d => d.BuiltInParameter != BuiltInParameter.INVALID).Select(d => new ElementId((int)d.BuiltInParameter)).ToList();

        public void ApplyViewTemplateParameters(View viewTemplate)
        {
            Scale = viewTemplate.Scale;
            DetailLevel = viewTemplate.DetailLevel;
            _hiddenCategories = new HashSet<ElementId>(viewTemplate._hiddenCategories);
        }
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection) { EyePosition = eyePosition; UpDirection = upDirection; ForwardDirection = forwardDirection; }
        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public partial class View3D
    {
        /// <summary>The view direction points back at the viewer, against the forward direction.</summary>
        public ViewOrientation3D GetOrientation() => new ViewOrientation3D(Origin, UpDirection, ViewDirection.Negate());

        public void SetOrientation(ViewOrientation3D orientation)
        {
            Origin = orientation.EyePosition;
            UpDirection = orientation.UpDirection;
            ViewDirection = orientation.ForwardDirection.Negate();
            RightDirection = UpDirection.CrossProduct(ViewDirection);
        }
    }

    public partial class Element
    {
        /// <summary>Views and types are not hidden in views; other elements can be.</summary>
        public bool CanBeHidden(View view) => !(this is View) && !(this is ElementType);
        public bool IsHidden(View view) => view.IsElementHidden(Id);

        /// <summary>The types the element may take: those of the same class and category as its own type.</summary>
        public ICollection<ElementId> GetValidTypes()
        {
            var own = Document.GetElement(GetTypeId()) as ElementType;
            return own == null ? new List<ElementId>() : Document.Elements.OfType<ElementType>()
                .Where(t => t.GetType() == own.GetType() && t.Category?.Id == own.Category?.Id).Select(t => t.Id).ToList();
        }
    }
}
