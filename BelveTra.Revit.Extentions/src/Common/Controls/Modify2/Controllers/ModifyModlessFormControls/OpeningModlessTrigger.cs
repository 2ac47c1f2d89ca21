/*
 * Registers a Revit dynamic model updater whose id combines the add-in id with a fixed GUID.
 * Because every instance built from the same AddInId has an equal id, the static methods create a
 * temporary instance only to look that id up, register it or remove it. The instance
 * RegisterUpdater also attaches triggers for window and wall elements in _document, so _document
 * must be assigned before it is called.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls
{
    public class OpeningModlessTrigger : IUpdater
    {
        public static bool m_updateActive = false;

        public Document _document;
        public UIApplication _uiApp;
        public ICollection<ElementId> elementIds;
        public EventHandler callbackRefresh;
        public MODIFY2_TEST modifyFormModless;
        private UIDocument _uidoc;
       
        public OpeningModlessTrigger(AddInId id)
        {
            addinID = id;
            // The GUID is constant, so two instances created with the same AddInId report equal
            // UpdaterIds; UnregisterUpdater depends on this to find the updater that
            // RegisterUpdater added.
            updaterID = new UpdaterId(addinID, new Guid("1BA88564-2703-4E60-955C-6876740764B5"));
        }


        public string GetAdditionalInformation()
        {
            return "Monitors element changes for Cut Opening tool";
        }

        public ChangePriority GetChangePriority()
        {
            // Revit uses this priority to order updaters that respond to the same change.
            return ChangePriority.Structure;
        }
       
        public UpdaterId GetUpdaterId()
        {
            return updaterID;
        }
        
        public string GetUpdaterName()
        {
            return "Cut Opening element Updater";
        }
                
        /// <summary>
        /// This registers an instance of this class, so its id matches the one unregister looks for.
        /// </summary>
        public static void RegisterUpdater(AddInId addInId)
        {
            // Registers the updater and attaches no triggers along this path; the registration
            // check stops a second registration from throwing.
            IUpdater updater = new OpeningModlessTrigger(addInId);            
            
            if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
            {

                // Passing true makes the updater optional, so Revit does not warn when a document
                // is opened without the add-in present.
                UpdaterRegistry.RegisterUpdater(updater, true);
            }
        }

        public void SetModifyForm(ref MODIFY2_TEST modifyFormModless)
        {
            this.modifyFormModless = modifyFormModless;
        }

        public void RegisterUpdater(IUpdater updater)
        {
            // If the id is already registered, this whole block is skipped, and that includes
            // adding triggers.
            if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
            {

                UpdaterRegistry.RegisterUpdater(updater, true);
                List<ElementId> categoryIds = new List<ElementId>();
                categoryIds.Add(new ElementId(BuiltInCategory.OST_Windows));
                categoryIds.Add(new ElementId(BuiltInCategory.OST_Walls));

                // Passing false means the filter is not inverted: any element in either category
                // matches.
                ElementFilter elementFilter = new ElementMulticategoryFilter(categoryIds, false);

                // Each trigger is tied to _document, so changes in other open documents do not
                // fire it.
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), _document,
                    elementFilter, Element.GetChangeTypeElementAddition());

                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), _document,
                    elementFilter, Element.GetChangeTypeElementDeletion());

                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), _document,
                    elementFilter, Element.GetChangeTypeAny());
            }
        }

        public static void UnregisterUpdater(AddInId addInId)
        {
            // This instance is used only to rebuild the shared id, which is then unregistered.
            IUpdater updater = new OpeningModlessTrigger(addInId);
            if (UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
            {
                UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
            }
        }

        private AddInId addinID = null;
        private UpdaterId updaterID = null;


        public void Execute(UpdaterData data)
        {
        }

    }
}
