namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters.PostUpdate
{
    /// <summary>
    /// Cleans up after vertical opening members (kings, trimmers) were deleted: reconnects the horizontal members of the opening.
    /// </summary>
    public interface IDeletedVerticalOpeningElementsManager
    {
        /// <summary>
        /// Returns true when all joins of the horizontal members are fine afterwards.
        /// </summary>
        bool FixHorizontalElements();
    }
}
