/*
 * Implements Revit's IUpdater and registers or unregisters it with UpdaterRegistry. An updater is
 * identified by an UpdaterId built from an AddInId and a Guid. The static RegisterUpdater and
 * UnregisterUpdater therefore create a short-lived instance only to obtain that id and check
 * whether it is registered. The overload taking a UIApplication instead stores the active
 * document, the application and a modeless form in public fields, then registers that same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common {
    public class MyTriger : IUpdater {
        private AddInId   addinID     = null;
        private UpdaterId updaterID   = null;
        public static  bool      m_updateActive;

        public Document                               _document;
        public UIApplication                          _uiApp;
        public ICollection<ElementId> elementIds;
        public EventHandler callbackRefresh;
        public Form modifyFormModless;

        /// <summary>
        /// Leaves addinID and updaterID null, so GetUpdaterId returns null until the UIApplication
        /// overload of RegisterUpdater fills them.
        /// </summary>
        public MyTriger() { }

        /// <summary>
        /// Two instances built from the same AddInId and Guid carry equal UpdaterIds, which the
        /// static register and unregister methods rely on.
        /// </summary>
        public MyTriger(AddInId id, Guid updaterIDGuid) {
            addinID   = id;
            updaterID = new UpdaterId(addinID, updaterIDGuid);
        }


        //IUpdater members
        public string GetAdditionalInformation() {
            return Ac.Mui.Localization.GetString("messageElemetsStateUpdaterAdditionalInformation");
        }

        public ChangePriority GetChangePriority() {
            // Places this updater among those that handle room, space and zone changes, which sets
            // where it runs in Revit's updater order.
            return ChangePriority.RoomsSpacesZones;
        }

        public UpdaterId GetUpdaterId() {
            return updaterID;
        }

        public string GetUpdaterName() {
            return Ac.Mui.Localization.GetString("globalCaptionElemetsStateUpdater");
        }

        
        /// <summary>
        /// Регистрирует обновление модели.
        /// </summary>
        public static void RegisterUpdater(AddInId addInId, Guid updaterIDGuid) {
            IUpdater oUpdater = new MyTriger(addInId, updaterIDGuid);
            // Registration is skipped when the id is already registered, so repeated calls
            // register it once; the true argument marks the updater as optional.
            if (!UpdaterRegistry.IsUpdaterRegistered(oUpdater.GetUpdaterId())) UpdaterRegistry.RegisterUpdater(oUpdater, true);
        }
        public void SetModifyForm(ref Form modifyFormModless) {
            this.modifyFormModless = modifyFormModless;
        }

        public void RegisterUpdater(IUpdater updater) {
            // Same check-then-register step for any updater; the UIApplication overload uses it to
            // register this instance.
            if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId())) UpdaterRegistry.RegisterUpdater(updater, true);
        }


        public static void UnregisterUpdater(AddInId addInId, Guid updaterIDGuid) {
            // Any exception is swallowed, so an id that cannot be unregistered leaves the call
            // without effect.
            try {
                IUpdater oUpdater = new MyTriger(addInId, updaterIDGuid);
                if (UpdaterRegistry.IsUpdaterRegistered(oUpdater.GetUpdaterId()))
                    UpdaterRegistry.UnregisterUpdater(oUpdater.GetUpdaterId());
            } catch (Exception) { }
        }


        /// <summary>
        ///     IUpdater member defined on UpdaterData to execute for the given element
        /// </summary>
        public void Execute(UpdaterData data) {
    

        }



        #region Регистрация закрытия диалога
        /// <summary>
        ///     Регистрация обновления для немодальной формы.
        /// </summary>
        /// <param name="uiApp">UIApplication.</param>
        /// <param name="updaterIDGuid">updaterID Guid.</param>
        /// <param name="formModless">Form to close.</param>
        public void RegisterUpdater(UIApplication uiApp, Guid updaterIDGuid, Form formModless) {
            // A null uiApp does nothing. A later exception, such as from a missing active UI
            // document, is swallowed after addinID and updaterID may already have been replaced,
            // leaving the updater unregistered.
            if (uiApp != null)
                try {
                    addinID = uiApp.ActiveAddInId;
                    if (addinID != null) {
                        //id updater
                        updaterID      = new UpdaterId(addinID, updaterIDGuid);
                        _document      = uiApp.ActiveUIDocument.Document;
                        _uiApp         = uiApp;
                        modifyFormModless = formModless;

                        RegisterUpdater(this);
                    }
                } catch { }
        }
        #endregion
    }
}
