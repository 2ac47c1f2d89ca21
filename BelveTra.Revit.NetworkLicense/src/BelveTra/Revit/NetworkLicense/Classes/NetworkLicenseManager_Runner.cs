/*
 * Connects a lazily created NetworkLicenseManager to Revit's Idling event, so the manager's timer
 * is checked while Revit is idle and no modeless form is registered. Start subscribes the static
 * handler and Shutdown unsubscribes it. Modeless forms register and unregister by code through
 * AddModlessForm and RemoveModlessForm, which keep at most one entry per code in a shared list.
 * The idle handler reads ModlessToolIsRunning, which is true whenever that list is non-empty. List
 * access locks on the manager instance, so calling any of these members creates the manager if it
 * does not exist yet.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.NetworkLicense.Classes
{
    public static class NetworkLicenseManager_Runner
    {
        /// <summary>
        /// Network license manager instance
        /// </summary>
        public static NetworkLicenseManager _networkLicenseManager;

        static bool _modlessToolIsRunning = false;

        /// <summary>
        /// Startup routine from Revit
        /// </summary>
        /// <param name="application">Revit UI application</param>
        public static void Start(UIControlledApplication application)
        {
            // Timer checks happen only after Start has run. Each Idling event then calls
            // revitApp_Idling.
            application.Idling += new EventHandler<IdlingEventArgs>(revitApp_Idling);
        }

        /// <summary>
        /// Shutdown event from Revit
        /// </summary>
        /// <param name="application">Revit UI application</param>
        public static void Shutdown(UIControlledApplication application)
        {

            // Delegates compare equal by target and method, so this newly built delegate removes
            // the one added in Start.
            application.Idling -= new EventHandler<IdlingEventArgs>(revitApp_Idling);
        }

        private static void revitApp_Idling(object sender, IdlingEventArgs e)
        {
            if (NetworkLicenseManager != null)
            {
                // The timer check is skipped for as long as any modeless form code is registered.
                if (!ModlessToolIsRunning)
                {
                    NetworkLicenseManager.CheckTimer();
                }
            }
        }

        /// <summary>
        /// Each entry pairs a form code with a flag. AddModlessForm always stores true, and only
        /// Item1 is ever compared.
        /// </summary>
        private static List<Tuple<string, bool>> _modlessFormsRunning = new List<Tuple<string, bool>>();

        public static void AddModlessForm(string code)
        {
            try
            {
                // Locking on the getter's result also creates the manager on first use. Any
                // exception is swallowed, so a failed add is silent.
                lock (NetworkLicenseManager)
                {
                    // A duplicate code is ignored, so a form added twice needs only one removal to
                    // clear it.
                    if (!_modlessFormsRunning.Any(x => x.Item1 == code))
                    {
                        _modlessFormsRunning.Add(new Tuple<string, bool>(code, true));
                    }
                }
            }
            catch { }

        }
        public static void RemoveModlessForm(string code)
        {
            try
            {
                lock (NetworkLicenseManager)
                {
                    if (_modlessFormsRunning.Any(x => x.Item1 == code))
                    {
                        // RemoveAll drops every entry with this code. Removing a code that is not
                        // registered changes nothing.
                        _modlessFormsRunning.RemoveAll(x => x.Item1 == code);
                    }
                }
            }
            catch
            {


            }
        }

        /// <summary>
        /// List of modessForms running
        /// </summary>
        public static List<Tuple<string, bool>> ModlessFormsRunning
        {
            get
            {
                return _modlessFormsRunning;
            }
            // Neither accessor takes the lock, and the getter hands out the live list itself.
            set
            {
                _modlessFormsRunning = value;
            }

        }

        /// <summary>
        /// if One Form is Open, this will be true
        /// </summary>
        public static bool ModlessToolIsRunning
        {
            get
            {

                bool b = false;

                try
                {


                    lock (NetworkLicenseManager)
                    {
                        // For example, with codes "A" and "B" registered this gives true, and
                        // after both are removed it gives false. If the lock throws, the result
                        // stays false.
                        if (_modlessFormsRunning.Count > 0)//if at least 1 is running
                        {
                            b = true;
                        }
                    }
                }
                catch { }
                return b;
            }
            set
            {
                // The value stored here is kept apart from the list. The getter above reports only
                // from the list count.
                lock (NetworkLicenseManager)
                {
                    _modlessToolIsRunning = value;
                }


            }
        }

        /// <summary>
        /// NetworkLicenseManager singleton
        /// </summary>
        public static NetworkLicenseManager NetworkLicenseManager
        {
            get
            {
                // The instance is created on first access. The public field _networkLicenseManager
                // can also be read or assigned directly.
                if (_networkLicenseManager == null)
                {
                    _networkLicenseManager = new NetworkLicenseManager();
                }

                return _networkLicenseManager;
            }
        }
    }
}
