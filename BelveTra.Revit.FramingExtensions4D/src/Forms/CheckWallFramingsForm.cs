using System;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    /// The refresh hook of the check-wall-framings view: after framing, the framing service asks
    /// every open view of that check to reload from the document. No file opens such a view
    /// yet; one that does subscribes to Refresh.
    /// </summary>
    public static class CheckWallFramingsForm
    {
        public static event Action<Document> Refresh;

        public static void RefreshWallframingsForm(Document doc)
        {
            Refresh?.Invoke(doc);
        }
    }
}
