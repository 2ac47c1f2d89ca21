/*
 * Revit updater that forwards each triggered change to the callbackRefresh handler. The static
 * RegisterUpdater and UnregisterUpdater create a throwaway instance only to get the updater id,
 * which depends on nothing but the add-in id and a fixed GUID. The instance RegisterUpdater also
 * adds triggers for geometry changes, additions and deletions on _document and elementIds, so
 * those fields must be set before it runs. The static overload adds no triggers.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Utilities.TrigerUpdater
{
    public class InterferenceCheckUpdater : IUpdater
    {
        #region Fields

        public static bool m_updateActive = false;
        public Document _document;
        private UIDocument _uidoc;
        private AddInId addinID = null;
        private UpdaterId updaterID = null;

        public ICollection<ElementId> elementIds;
        public EventHandler callbackRefresh;

        #endregion

        #region Constructors

        public InterferenceCheckUpdater(AddInId id)
        {
            addinID = id;
            // The fixed GUID gives every instance for the same add-in one id, which lets a new
            // instance check or remove a registration made by another.
            updaterID = new UpdaterId(addinID, new Guid("2B47E3E5-B4D5-4CF8-BD9D-572EC1C4E80F"));
        }

        #endregion
        #region Methods
        #region Public Methods

        public string GetAdditionalInformation()
        {
            return "Automatically call interference check update";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.FloorsRoofsStructuralWalls;
        }

        public UpdaterId GetUpdaterId()
        {
            return updaterID;
        }

        public string GetUpdaterName()
        {
            return "Interference Check Updater";
        }

        public static void RegisterUpdater(AddInId addInId)
        {
            IUpdater updater = new InterferenceCheckUpdater(addInId);

            if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
                UpdaterRegistry.RegisterUpdater(updater, true);
        }

        public void RegisterUpdater(IUpdater updater)
        {
            if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
            {
                UpdaterRegistry.RegisterUpdater(updater, true);

                // The first trigger fires on geometry changes of the watched ids in _document.
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), _document, elementIds, Element.GetChangeTypeGeometry());

                // The second trigger fires on additions or deletions, combined into one change
                // type.
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), _document, elementIds, ChangeType.ConcatenateChangeTypes(Element.GetChangeTypeElementDeletion(),
                                                         Element.GetChangeTypeElementAddition()));
            }
        }

        public static void UnregisterUpdater(AddInId addInId)
        {
            IUpdater updater = new InterferenceCheckUpdater(addInId);

            if (UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
                UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
        }

        public void Execute(UpdaterData data)
        {
            try
            {
                // UpdaterData is passed as the sender with null event args; a null callbackRefresh
                // throws, and the catch ignores it.
                callbackRefresh.Invoke(data, null);
            }
            catch
            {
            }
        }
        #endregion
        #endregion
    }
}
