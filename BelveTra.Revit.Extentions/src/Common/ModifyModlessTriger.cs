/*
 * Implements a Revit IUpdater that keeps the modeless Modify window in step with the model.
 * RegisterUpdater registers it once and adds change and deletion triggers for the window's
 * categories in _document. On each triggered change, Execute refreshes the window's browser while
 * the window is shown. When the categories change, UpdateTriggerCategoriesHandler removes the
 * registration and registers the same instance again, because triggers are added only on first
 * registration. _document and the window must be assigned before registering and before changes
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Controls;

namespace BelveTra.Revit.Extentions.Common
{
    /// <summary>
    /// Revit updater of the modeless Modify elements window: a change of an element of the shown
    /// categories refreshes the window's grid from the model.
    /// </summary>
    public class ModifyModlessTriger : IUpdater
    {
        /// <summary>
        /// A fixed GUID, combined with the add-in id, gives every instance the same UpdaterId. This
        /// lets a fresh instance find and unregister the live one.
        /// </summary>
        static readonly Guid UpdaterGuid = new Guid("6C4F0F7E-3B0A-4E49-9C55-2E7D3A9B1F21");

        /// <summary>
        /// Set to the instance that was actually registered, and read by
        /// UpdateTriggerCategoriesHandler to re-register that same object with its window
        /// reference.
        /// </summary>
        static ModifyModlessTriger _registered;

        private AddInId addinID;
        private UpdaterId updaterID;

        /// <summary>
        /// Triggers are added for this document only, so it must be assigned before
        /// RegisterUpdater.
        /// </summary>
        public Document _document;
        public UIApplication _uiApp;
        /// <summary>
        /// While this is null, Execute does nothing.
        /// </summary>
        public MODIFY2_TEST modifyFormModless;

        public ModifyModlessTriger(AddInId addInId)
        {
            addinID = addInId;
            updaterID = new UpdaterId(addinID, UpdaterGuid);
        }

        public string GetAdditionalInformation() => Ac.Mui.Localization.GetString("messageElemetsStateUpdaterAdditionalInformation");
        public ChangePriority GetChangePriority() => ChangePriority.Structure;
        public UpdaterId GetUpdaterId() => updaterID;
        public string GetUpdaterName() => Ac.Mui.Localization.GetString("globalCaptionElemetsStateUpdater");

        /// <summary>
        /// Stores only the form reference, so assigning a different form to the caller's variable
        /// later does not reach the updater.
        /// </summary>
        public void SetModifyForm(ref MODIFY2_TEST modifyFormModless)
        {
            this.modifyFormModless = modifyFormModless;
        }

        /// <summary>
        /// Triggers on the given categories (or category ids); with neither, on every element.
        /// </summary>
        public void RegisterUpdater(IUpdater updater, List<Category> categories, HashSet<int> categoryIds)
        {
            // If the updater is already registered, this returns without touching triggers, so
            // changing categories requires unregistering first.
            if (UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
                return;
            // The true argument registers the updater as optional.
            UpdaterRegistry.RegisterUpdater(updater, true);
            _registered = updater as ModifyModlessTriger;
            // Categories win over categoryIds, and each id is wrapped as an ElementId.
            List<ElementId> ids = categories != null ? categories.Select(c => c.Id).ToList()
                : categoryIds != null ? categoryIds.Select(i => new ElementId(i)).ToList() : null;
            // With no ids or an empty list, the filter is the inverted element-type filter, so it
            // matches every element that is not a type rather than literally every element.
            ElementFilter filter = ids != null && ids.Count > 0 ? (ElementFilter)new ElementMulticategoryFilter(ids) : new ElementIsElementTypeFilter(true);
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), _document, filter, Element.GetChangeTypeAny());
            // Deletions need their own trigger, in addition to the general change trigger.
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), _document, filter, Element.GetChangeTypeElementDeletion());
        }

        public static void UnregisterUpdater(AddInId addInId)
        {
            // A new instance is enough here because the UpdaterId depends only on addInId and the
            // fixed GUID.
            IUpdater updater = new ModifyModlessTriger(addInId);
            if (UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
                UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
        }

        /// <summary>
        /// After the categories of the window changed: the updater of the window is registered
        /// again on them.
        /// </summary>
        public static void UpdateTriggerCategoriesHandler(AddInId addInId, Document document, List<Category> categories)
        {
            ModifyModlessTriger registered = _registered;
            // Does nothing when no updater is registered, so it never creates a first
            // registration.
            if (registered == null || !UpdaterRegistry.IsUpdaterRegistered(registered.GetUpdaterId()))
                return;
            // The unregistering must come first. Otherwise RegisterUpdater would see the updater
            // as registered and keep the old triggers.
            UnregisterUpdater(addInId);
            registered._document = document;
            registered.RegisterUpdater(registered, categories, null);
        }

        public void Execute(UpdaterData data)
        {
            if (modifyFormModless == null || !modifyFormModless.Visible)
                return;
            // The first argument is true only when the triggering change added elements.
            modifyFormModless.elementBrowser.RefreshDataHEAVY(data.GetAddedElementIds().Count > 0, true);
        }
    }
}
