using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify3.Interfaces
{
    /// <summary>
    /// Builds the tree of an element browser from its table, grouped by the given fields.
    /// </summary>
    public interface ITreeViewController
    {
        void UpdateTree(List<string> groupFields);
    }
}
