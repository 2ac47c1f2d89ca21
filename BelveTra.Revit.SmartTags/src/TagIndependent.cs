/*
 * Wraps a Revit IndependentTag behind ITagElement, so that tag-overlap code can read and set its
 * leader, head position and orientation, change its type and get its bounding box in a view. Each
 * member forwards to the wrapped tag except LeaderEndCondition.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

// Форма IndependentTag (обозначения элементов модели),
// под будущие новые обозначения

internal class TagIndependent : BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap.ITagElement
{
    private Autodesk.Revit.DB.IndependentTag _it;
    public Element GetElement() => _it;

    public TagIndependent(Autodesk.Revit.DB.IndependentTag it)
    {
        this._it = it;
    }

    public bool HasLeader { get => _it.HasLeader; set => _it.HasLeader = value; }
    /// <summary>
    /// The getter always returns Attached, and the setter discards its value.
    /// </summary>
    public LeaderEndCondition LeaderEndCondition { get => LeaderEndCondition.Attached; set { } }

    public XYZ TagHeadPosition { get => _it.TagHeadPosition; set => _it.TagHeadPosition = value; }
    /// <summary>
    /// The int is cast to and from TagOrientation with no range check.
    /// </summary>
    public int TagOrientation { get => (int)_it.TagOrientation; set => _it.TagOrientation = (TagOrientation)value; }

    public ElementId ChangeTypeId(ElementId typeId)
    {
        return _it.ChangeTypeId(typeId);
    }

    public BoundingBoxXYZ get_BoundingBox(View v)
    {
        return _it.get_BoundingBox(v);
    }
}
