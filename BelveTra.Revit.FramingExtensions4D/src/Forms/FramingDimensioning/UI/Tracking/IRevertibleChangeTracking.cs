namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Tracking
{
    /// <summary>
    /// A wrapper whose edits can be kept or undone (ModelWrapper and the wrappers it tracks).
    /// </summary>
    public interface IRevertibleChangeTracking
    {
        bool HasChanges { get; }

        void AcceptChanges();

        void RejectChanges();
    }
}
