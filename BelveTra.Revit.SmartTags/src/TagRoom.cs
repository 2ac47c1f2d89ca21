/*
 * Wraps a Revit RoomTag behind ITagElement in the same way as TagIndependent. Members forward to
 * the wrapped tag, and LeaderEndCondition is fixed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

// Форма RoomTag

internal class TagRoom : BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap.ITagElement
{
    private Autodesk.Revit.DB.Architecture.RoomTag _rt;
    public Element GetElement() => _rt;

    public TagRoom(Autodesk.Revit.DB.Architecture.RoomTag rt)
    {
        this._rt = rt;
    }

    public bool HasLeader { get => _rt.HasLeader; set => _rt.HasLeader = value; }
    /// <summary>
    /// The getter always reports Attached, and assignments are ignored.
    /// </summary>
    public LeaderEndCondition LeaderEndCondition { get => LeaderEndCondition.Attached; set { } }

    public XYZ TagHeadPosition { get => _rt.TagHeadPosition; set => _rt.TagHeadPosition = value; }
    /// <summary>
    /// Here the int is read as SpatialElementTagOrientation, not TagOrientation. Each value only
    /// has meaning for its own tag kind.
    /// </summary>
    public int TagOrientation { get => (int)_rt.TagOrientation; set => _rt.TagOrientation = (SpatialElementTagOrientation)value; }

    public ElementId ChangeTypeId(ElementId typeId)
    {
        return _rt.ChangeTypeId(typeId);
    }

    public BoundingBoxXYZ get_BoundingBox(View v)
    {
        return _rt.get_BoundingBox(v);
    }
}
