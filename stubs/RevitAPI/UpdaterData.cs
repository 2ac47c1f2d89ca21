// Stand-in for the Revit host (RevitAPI): what a dynamic model updater is handed when it is
// triggered: its document and the ids of the elements added, modified and deleted.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class UpdaterData
    {
        private readonly Document _document;
        private readonly List<ElementId> _added, _modified, _deleted;

        public UpdaterData(Document document, IEnumerable<ElementId> added, IEnumerable<ElementId> modified, IEnumerable<ElementId> deleted)
        {
            _document = document;
            _added = added.ToList(); _modified = modified.ToList(); _deleted = deleted.ToList();
        }

        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();

        /// <summary>
        /// Whether the element changed in that way: added, deleted, or (any other kind; the
        /// stand-in does not tell geometry from parameter changes) modified.
        /// </summary>
        public bool IsChangeTriggered(ElementId id, ChangeType changeType) =>
            changeType.Kinds.Any(k => k == "Addition" ? _added.Contains(id) : k == "Deletion" ? _deleted.Contains(id) : _modified.Contains(id) || (k == "Any" && _added.Contains(id)));
    }
}
