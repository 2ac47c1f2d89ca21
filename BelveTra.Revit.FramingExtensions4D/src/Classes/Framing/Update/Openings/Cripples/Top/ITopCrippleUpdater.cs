namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    /// Creates or updates the top cripples of an opening.
    /// </summary>
    public interface ITopCrippleUpdater
    {
        void CreateUpdateTopCripples(bool headerFrameExists);
    }
}
