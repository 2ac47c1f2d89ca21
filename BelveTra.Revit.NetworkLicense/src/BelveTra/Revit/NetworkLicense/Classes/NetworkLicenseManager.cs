/*
 * Manages a pool of network licenses kept in a shared general license file, with a local user
 * license record on each machine noting which pool entry that machine holds. GetLicense,
 * ReleaseLicense and CheckLicense read the local record through OpenUserLicense. They then open
 * the general file with OpenGeneralLicence, change its entries in memory, write it back with
 * SaveGeneralLicense and finally save the local record with SaveUserLicense. Pool entries are
 * matched by GUID together with the holder's MAC address and machine name. A static lock
 * serialises this work within the process, and an idle timer driven by ResetTimer and CheckTimer
 * releases the license once the configured inactivity period has passed.
 */
using System;
using System.Collections.Generic;
using Ac.Products;
using System.Windows.Forms;
using System.Linq;
using BelveTra.Revit.NetworkLicense.Forms;
using BelveTra.Revit.NetworkLicense.SerializableObjects;
using BelveTra.Revit.NetworkLicense.ExtentionFunctions;
using BelveTra.Revit.NetworkLicense.Classes.Util;
using Ac.Mui;
using System.Text;
using System.IO;
using BelveTra.Revit.NetworkLicense.Interfaces;

namespace BelveTra.Revit.NetworkLicense.Classes
{
    /// <summary>
    /// Serves as both the license provider and the idle timer. The timer fields _startTime and
    /// _maxTimeSpan belong to each instance, while the lock, the file names and the retry count are
    /// static and shared by every instance.
    /// </summary>
    public class NetworkLicenseManager : ILicenseProvider, ILicenseTimer
    {
        #region Fields

        /// <summary>
        /// Only this file name is handed to ApplicationData when the local record is read or
        /// written; this class adds no folder to it.
        /// </summary>
        public static string FileName_UserLicence = "UserLicense.lic";
        public static string FileName_Licence = "License.lic";

        /// <summary>
        /// Upper bound for every retry loop in this class. With the value 3, the open and save
        /// loops make at most three tries (counter values 0, 1 and 2), and the MAC lookup loops
        /// make at most four lookups (counter values 0 through 3).
        /// </summary>
        public static int Count_Attmepts = 3;

        //Maximum time a locally checked out license stays valid
        //before it has to be retrieved again
        public static TimeSpan UserLicenseExpireTimeSpan = TimeSpan.FromDays(30);
        /// <summary>
        /// Idle period used by CheckTimer. It holds this 60-minute default until ResetTimer
        /// replaces it with ReleaseAfterInactivity from the release settings.
        /// </summary>
        private TimeSpan _maxTimeSpan = TimeSpan.FromMinutes(60);
        #endregion

        #region ILicenseProvider

        /// <summary>
        /// Generates a local license or if it's already present it checks 
        /// if it's still valid
        /// </summary>
        /// <param name="component"></param>
        /// <param name="package"></param>
        /// <returns></returns>
        public bool GetLicense(Package package, Component component)
        {
            // result starts false, and only the three branches below can set it to true.
            bool result = false;


            //Open user license from Local App data
            UserLicence userLicense = GetUserLicenseFile();
            // message collects the reason given by whichever check runs, and it decides which
            // dialog is shown at the end.
            string message = "";

            //Check if license file exists
            if (userLicense != null && !string.IsNullOrEmpty(userLicense.LicensePath))
            {
                // A record not marked Taken tries to claim a pool entry, but only if the general
                // file's location passes CheckLicensePath.
                if (!userLicense.Taken && NetworkLicenseLocationManager.CheckLicensePath(userLicense, out message))
                {
                    result = GetLicense(ref userLicense, package, out message);
                }
                else if (!userLicense.Taken && !NewtorkUtilities.IsNetworkAvailable())
                {
                    // Reached when the record is not Taken, the path check failed and the network
                    // is down; the no-network text replaces whatever CheckLicensePath reported. If
                    // the network is up, CheckLicensePath's reason is kept and result stays false.
                    result = false;
                    message = Localization.GetString("messageNoNetwork");
                }
                else if (userLicense.Taken)
                {
                    // A record already marked Taken is verified against the pool, and that check
                    // may re-claim the entry or release it.
                    result = CheckIfUserLicenseIsValid(userLicense, package, out message);
                }
            }

            // On failure the record is not saved, so the local file keeps its previous state.
            if (!result)
            {


                if (!string.IsNullOrEmpty(message))
                {
                    MessageBox.Show(
                                    string.Format(Localization.GetString("messageArgumentLicenceWasNotRetrieved"), message),
                                    CurrentComponent.Component.DisplayName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show(
                                    Localization.GetString("messageLicenceWasNotRetrieved"),
                                    CurrentComponent.Component.DisplayName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                //Save into the UserLicenseFile.lic
                userLicense.LASTRUNDATE = DateTime.Now;

                //Registration form
                bool showRegistrationForm = false;

                // showRegistrationForm is set to false just above, so this block runs on every
                // successful call.
                if (!showRegistrationForm)
                {
                    // For the component whose id equals CurrentComponentId.Id, any non-empty
                    // message is shown. For any other component, the two routine texts (user
                    // already has a license, license was retrieved) are suppressed and only other
                    // messages appear.
                    if ((!string.IsNullOrEmpty(message) && component.Definition.Id == CurrentComponentId.Id) ||
                         (!string.IsNullOrEmpty(message) && component.Definition.Id != CurrentComponentId.Id &&
                          !message.Equals(Localization.GetString("messageUserHasLicence")) &&
                          !message.Equals(Localization.GetString("messageLicenceWasRetrieved"))))
                    {
                        MessageBox.Show(
                                         message,
                                         CurrentComponent.Component.DisplayName,
                                         MessageBoxButtons.OK,
                                         MessageBoxIcon.Asterisk);
                    }
                }

                // Persists the LASTRUNDATE stamped above. userLicense is non-null here, because
                // result can only become true in branches that required a non-null record.
                SaveUserLicense(userLicense);
            }
            return result;
        }
        /// <summary>
        /// Frees the login in the general license file and marks the
        /// local user license as released
        /// </summary>
        /// <param name="component"></param>
        /// <param name="package"></param>
        /// <returns></returns>
        public void ReleaseLicense(bool fromIdle, Package package, Component component, bool showRealeasingMessage=true, bool showMessage = true)
        {

            // Reads the record directly, without the folder prompt that GetUserLicenseFile may
            // add.
            UserLicence userLicense = OpenUserLicense();
            // A record marked Taken but with an empty LicensePath matches neither this branch nor
            // the else-if below, so the call then does nothing.
            if (userLicense != null && !string.IsNullOrEmpty(userLicense.LicensePath) && userLicense.Taken)
            {
                string message = "";
                // If the folder of the general file cannot be reached, nothing is released and the
                // local record stays Taken; CheckLicensePath is called only to supply the reason
                // to show.
                if (Directory.Exists(Path.GetDirectoryName(userLicense.LicensePath)))
                {
                    ReleaseLicense(userLicense, package, out message);
                    if (!string.IsNullOrEmpty(message)&& showRealeasingMessage)
                    {
                        MessageBox.Show(
                                        message,
                                        CurrentComponent.Component.DisplayName,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    NetworkLicenseLocationManager.CheckLicensePath(userLicense, out message);
                    if (!string.IsNullOrEmpty(message)&& showRealeasingMessage)
                    {
                        MessageBox.Show(
                                         message,
                                         CurrentComponent.Component.DisplayName,
                                         MessageBoxButtons.OK,
                                         MessageBoxIcon.Asterisk);
                    }

                }
            }
            else if (userLicense == null ||
                        (userLicense != null && !userLicense.Taken))
            {
                // A release triggered by the idle timer (fromIdle true) never shows the no-license
                // notice, so CheckTimer raises no dialog when the idle period ends while nothing
                // is held.
                if (showMessage&&!fromIdle)//can change the checkoutmessageboolean
                {
                    MessageBox.Show(
                                     Localization.GetString("messageYouDoNotHaveLicence"),
                                    CurrentComponent.Component.DisplayName,
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Asterisk);
                }
            }
        }
        /// <summary>
        /// Checks whether the user holds a license and reports the number of free licenses
        /// </summary>
        /// <param name="package"></param>
        /// <param name="component"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool CheckLicense(Ac.Products.Package package, Ac.Products.Component component, out string message)
        {
            bool isUserLicenseValid = false;
            message = "";
            //Open user license from Local App data
            UserLicence userLicense = OpenUserLicense();
            // Without a readable local record, the caller is asked to configure the license path
            // and false is returned.
            if (userLicense == null)
            {
                message = Localization.GetString("messageConfigureLicencePath");
                return false;
            }
            // The return value follows the local Taken flag unless the pool turns out to show
            // every entry free below.
            if (userLicense != null && userLicense.Taken)
            {
                isUserLicenseValid = true;
            }

            if (!string.IsNullOrEmpty(userLicense.LicensePath))
            {
                int freeCount = 0;
                GeneralLicense generaLicense = OpenGeneralLicence(userLicense.LicensePath);
                if (generaLicense != null && generaLicense.UserLicenses != null)
                {
                    // A product mismatch or an expired pool returns false at once, before any
                    // counting takes place.
                    if (!PackageComparer.IsEqual(generaLicense.Packages, package))
                    {
                        message = string.Format(Localization.GetString("messageLicenceFileIsNotForThisProduct"), Path.GetFileName(userLicense.LicensePath));
                        return false;
                    }
                    // On expiry, the general file's LASTRUNDATE is refreshed and saved with check
                    // false, so the random GUID passed is never looked up. The expiry date in the
                    // message is built from year, month and day with no zero padding.
                    if (NetworkLicenseExpirationManager.IsExpired(generaLicense.DATECREATED, generaLicense.LASTRUNDATE, generaLicense.DayValidUntil))
                    {
                        generaLicense.LASTRUNDATE = DateTime.Now;
                        SaveGeneralLicense(userLicense.LicensePath, generaLicense, Guid.NewGuid(), false);
                        message = string.Format(Localization.GetString("messageLicenceExpired"), Path.GetFileName(userLicense.LicensePath), generaLicense.DayValidUntil.Year.ToString() + "-" + generaLicense.DayValidUntil.Month.ToString() + "-" + generaLicense.DayValidUntil.Day.ToString());
                        return false;
                    }

                    // Counts the entries not marked Taken. In a pool of 5 entries with 2 taken,
                    // freeCount is 3 and the message reports 3 of 5.
                    foreach (UserLicence userLic in generaLicense.UserLicenses)
                    {
                        if (!userLic.Taken)
                        {
                            freeCount++;
                        }
                    }
                    // If every entry is free, nothing in the pool belongs to this machine, so a
                    // local Taken flag no longer holds: the record is released and false is
                    // returned. The release message is overwritten by the availability text below.
                    if (freeCount == generaLicense.UserLicenses.Count)
                    {
                        ReleaseLicense(userLicense, package, out message);
                        isUserLicenseValid = false;
                    }
                    string freeCountA = freeCount.ToString();
                    string numberOfLicencsA = generaLicense.UserLicenses.Count.ToString();
                    // In the unlimited version both numbers are replaced by the unlimited caption,
                    // so the counts are not shown.
                    if (LicenceReleaseSettingsManager.IsUnlimitedVersion())
                    {
                        freeCountA = Localization.GetString("globalCaptionUnlimited");
                        numberOfLicencsA = Localization.GetString("globalCaptionUnlimited");
                    }
                    message = string.Format(Localization.GetString("messageAvailableLicences"), freeCountA, numberOfLicencsA);

                }
                else if (generaLicense == null)
                {
                    // Only a general file that could not be opened gets a path diagnosis. A file
                    // that opened with a null UserLicenses list leaves message empty.
                    NetworkLicenseLocationManager.CheckLicensePath(userLicense, out message);
                }
            }

            if (isUserLicenseValid)
            {
                // The holder line goes in front of the availability text, separated by a newline.
                message = Localization.GetString("messageUserHasLicence") + "\n" + message;
            }
            return isUserLicenseValid;
        }

        public void ResetTimer()
        {
            // If reading the settings throws, the exception is swallowed before either field is
            // assigned, so the period and the start time both keep their old values.
            try
            {
                _maxTimeSpan = LicenceReleaseSettingsManager.GetSettings().ReleaseAfterInactivity;
                // Both this method and CheckTimer use UtcNow, so a daylight-saving change does not
                // alter the measured interval.
                _startTime = DateTime.UtcNow;
            }
            catch { }
        }

        /// <summary>
        /// Start of the current idle period. It holds default(DateTime) until ResetTimer first
        /// succeeds, so a CheckTimer call made before that sees an enormous elapsed time and
        /// releases at once; ResetTimer should be called when timing begins.
        /// </summary>
        DateTime _startTime;
        /// <summary>
        /// Releases the license when the inactivity time has passed
        /// </summary>
        /// <returns></returns>
        public void CheckTimer()
        {
            // Any exception, including one raised during the release, is swallowed, so a timer
            // tick never throws.
            try
            {
                TimeSpan dt = DateTime.UtcNow.Subtract(_startTime);
                // The comparison is made in hours. With the 60-minute default, 75 minutes elapsed
                // gives 1.25 >= 1.0 and triggers a release, while 59 minutes gives about 0.98 and
                // does not.
                if (dt.TotalHours >= _maxTimeSpan.TotalHours)
                {
                    // The timer restarts before the release, so the next idle period is measured
                    // from now even if the release fails.
                    ResetTimer();
                    // fromIdle true suppresses the no-license notice and showRealeasingMessage
                    // false hides the released text. An idle release therefore shows no dialog of
                    // its own, apart from any raised while the files are being read.
                    ReleaseLicense(true, CurrentPackage.Package, CurrentComponent.Component, false, true);
                }
            }
            catch { }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Checks the locally checked out license against the general license on the network.
        /// If the license entry was freed, taken by another machine or removed, the license is retrieved again.
        /// If the license has expired or the maximum checkout time has passed, the license is released.
        /// </summary>
        /// <param name="userLicense"></param>
        /// <returns></returns>
        private bool CheckIfUserLicenseIsValid(UserLicence userLicense, Package package, out string message)
        {
            message = "";
            //Means the userLicense had locally retrieved a Network License
            if (userLicense != null)
            {
                // When the path check fails or the general file cannot be opened, the pool
                // comparison is skipped and only the local expiry and checkout-time checks below
                // apply. A held license thus keeps working while the share cannot be reached.
                string m = "";
                //Check if usperLicense has networkLicensePath
                if (NetworkLicenseLocationManager.CheckLicensePath(userLicense, out m))
                {

                    //Find if GUID is in general list    

                    GeneralLicense gl = OpenGeneralLicence(userLicense.LicensePath);
                    if (gl != null)
                    {
                        // A product mismatch or an expired pool returns false without changing or
                        // saving the local record; unlike CheckLicense, nothing is written here.
                        if (!PackageComparer.IsEqual(gl.Packages, package))
                        {
                            message = string.Format(Localization.GetString("messageLicenceFileIsNotForThisProduct"), Path.GetFileName(userLicense.LicensePath));
                            return false;
                        }
                        if (NetworkLicenseExpirationManager.IsExpired(gl.DATECREATED, gl.LASTRUNDATE, gl.DayValidUntil))
                        {
                            message = string.Format(Localization.GetString("messageLicenceExpired"), Path.GetFileName(userLicense.LicensePath), gl.DayValidUntil.Year.ToString() + "-" + gl.DayValidUntil.Month.ToString() + "-" + gl.DayValidUntil.Day.ToString());
                            return false;
                        }
                        if (gl.UserLicenses != null)
                        {
                            // Three outcomes are tracked. userIsRemoved starts true and stays true
                            // only if no entry with this GUID matches one of the three branches.
                            bool guidIsTaken = false;
                            bool guidIsFree = false;
                            bool userIsRemoved = true;
                            foreach (UserLicence userLic in gl.UserLicenses)
                            {
                                // Counts as taken by another machine only when both MAC and
                                // machine name differ from the record's. An entry with this GUID
                                // that is taken and differs in just one of the two matches none of
                                // the branches, so the search goes on.
                                if (userLicense.GUID == userLic.GUID && userLic.Taken &&
                                    !userLic.PCMAC.Equals(userLicense.PCMAC) && !userLic.PCNAME.Equals(userLicense.PCNAME))
                                {
                                    // The entry now belongs to another holder, so the local record
                                    // gives up its GUID and Taken flag. The pool entry itself is
                                    // left unchanged.
                                    userLicense.DayValidUntil = gl.DayValidUntil;
                                    userLicense.LASTRUNDATE = DateTime.Now;
                                    userLicense.GUID = Guid.Empty;
                                    userLicense.Taken = false;
                                    guidIsTaken = true;
                                    userIsRemoved = false;
                                    break;
                                }
                                else if (userLicense.GUID == userLic.GUID && !userLic.Taken)
                                {
                                    //Guid is no longer checked out
                                    guidIsFree = true;
                                    // The pool entry is no longer marked Taken, so the local
                                    // record is cleared and a new entry can be claimed below.
                                    userLicense.DayValidUntil = gl.DayValidUntil;
                                    userLicense.LASTRUNDATE = DateTime.Now;
                                    userLicense.GUID = Guid.Empty;
                                    userLicense.Taken = false;
                                    userIsRemoved = false;
                                    break;
                                }
                                else if (userLicense.GUID == userLic.GUID && userLic.Taken &&
                                    userLic.PCMAC.Equals(userLicense.PCMAC) && userLic.PCNAME.Equals(userLicense.PCNAME))
                                {
                                    //Guid was found so this license is still valid
                                    userIsRemoved = false;
                                    // This machine still holds the entry, so no flag is set and
                                    // the method falls through to the local expiry checks.
                                    break;
                                }
                            }
                            // In any of the three cases, the cleared record is saved first and a
                            // fresh entry is claimed through the private GetLicense, whose result
                            // and message are returned directly.
                            if (guidIsTaken || guidIsFree || userIsRemoved)
                            {
                                if (userIsRemoved)
                                {
                                    // A GUID missing from the pool needs the same clearing the
                                    // other two cases already did inside the loop.
                                    userLicense.DayValidUntil = gl.DayValidUntil;
                                    userLicense.LASTRUNDATE = DateTime.Now;
                                    userLicense.GUID = Guid.Empty;
                                    userLicense.Taken = false;
                                }
                                SaveUserLicense(userLicense);
                                if (!GetLicense(ref userLicense, package, out message))
                                {
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                //Check if the offline or server license is expired

                if (NetworkLicenseExpirationManager.IsExpired(userLicense.DATETAKEN, userLicense.LASTRUNDATE, userLicense.DayValidUntil))
                {
                    // Expiry is judged on the record's own dates, where DayValidUntil is the copy
                    // taken from the general file at the last contact. The pool is released only
                    // if the share is reachable; otherwise just the expiry message is returned.
                    if (NetworkLicenseLocationManager.CheckLicensePath(userLicense, out m))
                    {
                        // This release goes through the instance held by
                        // NetworkLicenseManager_Runner, which rereads the local record from disk,
                        // so the userLicense object in this method is not updated by it.
                        NetworkLicenseManager_Runner.NetworkLicenseManager.ReleaseLicense(false, CurrentPackage.Package, CurrentComponent.Component, true, true);
                    }
                    message = string.Format(Localization.GetString("messageLicenceExpired"), Path.GetFileName(userLicense.LicensePath), userLicense.DayValidUntil.Year.ToString() + "-" + userLicense.DayValidUntil.Month.ToString() + "-" + userLicense.DayValidUntil.Day.ToString());
                    return false;

                }

                // Once UserLicenseExpireTimeSpan has run since DATETAKEN, the checkout is renewed:
                // it is released through the pool when reachable and then claimed again. On
                // failure, the claim's reason is wrapped in the local-time-expired text.
                if (NetworkLicenseExpirationManager.IsMaxLicenseCheckoutTimePassed(userLicense.DATETAKEN, UserLicenseExpireTimeSpan))
                {
                    if (NetworkLicenseLocationManager.CheckLicensePath(userLicense, out m))
                    {
                        NetworkLicenseManager_Runner.NetworkLicenseManager.ReleaseLicense(false, CurrentPackage.Package, CurrentComponent.Component, false, true);
                    }
                    // The in-memory record still carries the old GUID. If the release above
                    // succeeded, it emptied that entry's MAC and machine name, so the lookup in
                    // GetLicense does not match it and a free entry is claimed instead.
                    if (!GetLicense(ref userLicense, package, out message))
                    {
                        message = string.Format(Localization.GetString("messageLocalLicenceTimeExpired"),message);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            // Reached when the pool still shows this machine as holder (or could not be checked)
            // and neither local limit has passed.
            message = Localization.GetString("messageUserHasLicence");
            return true;
        }

        /// <summary>
        /// Claims or re-adopts a pool entry for the given record while holding the shared lock. On
        /// success the record is saved and, after a new claim, replaced through the ref parameter
        /// by a fresh read from disk. Every failure returns false with the reason in message, and
        /// an exception contributes its own text.
        /// </summary>
        private bool GetLicense(ref UserLicence userLicense, Package package, out string message)
        {
            message = "";
            try
            {
                // _myLock is static and C# locks are re-entrant, so the nested locks in
                // OpenGeneralLicence on the same thread do not block. Other threads in this
                // process wait for the whole read-modify-write, but the lock does nothing to
                // coordinate other machines sharing the file.
                lock (_myLock)
                {
                    string errorMessage = "";
                    if (NetworkLicenseLocationManager.CheckLicensePath(userLicense, out errorMessage))
                    {
                        //Open the license
                        GeneralLicense generalLicense = OpenGeneralLicence(userLicense.LicensePath);
                        if (generalLicense != null)
                        {
                            if (!PackageComparer.IsEqual(generalLicense.Packages, package))
                            {
                                message = string.Format(Localization.GetString("messageLicenceFileIsNotForThisProduct"), Path.GetFileName(userLicense.LicensePath));
                                return false;
                            }
                            // An expired pool gets its LASTRUNDATE refreshed and is written back
                            // with check false before the refusal is returned.
                            if (NetworkLicenseExpirationManager.IsExpired(generalLicense.DATECREATED, generalLicense.LASTRUNDATE, generalLicense.DayValidUntil))
                            {
                                generalLicense.LASTRUNDATE = DateTime.Now;
                                SaveGeneralLicense(userLicense.LicensePath, generalLicense, Guid.NewGuid(), false);
                                message = string.Format(Localization.GetString("messageLicenceExpired"), Path.GetFileName(userLicense.LicensePath), generalLicense.DayValidUntil.Year.ToString() + "-" + generalLicense.DayValidUntil.Month.ToString() + "-" + generalLicense.DayValidUntil.Day.ToString());
                                return false;
                            }
                            //Find first the usher in the General Licence if it already has GUID
                            bool isLicenseTaken = false;
                            //Copy the GUID, mac and pc name of the user so they can be compared with the general license
                            Guid currentUserGUID = userLicense.GUID;
                            string userLicenceMac = userLicense.PCMAC;
                            string userLicencePcName = userLicense.PCNAME;

                            // Matches on GUID, MAC and machine name without looking at Taken, so
                            // an entry carrying this machine's details is re-adopted whether or
                            // not it is marked Taken. A null UserLicenses makes the LINQ call
                            // throw, and the catch turns that into the message.
                            IEnumerable<UserLicence> dataLicense = from u in generalLicense.UserLicenses
                                                                   where u.GUID == currentUserGUID && u.PCMAC.Equals(userLicenceMac) && u.PCNAME.Equals(userLicencePcName)
                                                                   select u;

                            if (dataLicense != null && dataLicense.Count() > 0)
                            {
                                // Re-adoption writes nothing to the general file. The local record
                                // takes DATETAKEN from the pool entry, so the checkout age keeps
                                // counting from the original claim.
                                var checkedOut = dataLicense.First();

                                userLicense.GUID = checkedOut.GUID;
                                userLicense.Taken = true;
                                userLicense.DATETAKEN = checkedOut.DATETAKEN;
                                userLicense.LASTRUNDATE = DateTime.Now;
                                userLicense.DayValidUntil = generalLicense.DayValidUntil;
                                SaveUserLicense(userLicense);
                                message = Localization.GetString("messageLicenceWasRetrieved");
                                return true;
                            }
                            else
                            {
                                //Check if there any free licenses in the Generl Licence if the GUID was not found or GUID is not taken
                                foreach (UserLicence userLic in generalLicense.UserLicenses)
                                {
                                    if (!userLic.Taken)
                                    {
                                        isLicenseTaken = true;
                                        userLic.Taken = true;
                                        userLic.PCMAC = userLicense.PCMAC;
                                        userLic.PCNAME = userLicense.PCNAME;
                                        userLic.USERNAME = userLicense.USERNAME;
                                        userLic.DATETAKEN = DateTime.Now;
                                        generalLicense.LASTRUNDATE = DateTime.Now;
                                        //Save the data into the Local User Licence
                                        userLicense.GUID = userLic.GUID;
                                        userLicense.Taken = true;
                                        userLicense.DATETAKEN = DateTime.Now;
                                        userLicense.LASTRUNDATE = DateTime.Now;
                                        userLicense.DayValidUntil = generalLicense.DayValidUntil;
                                        break;
                                    }
                                }
                                // The pool is written first, with check true: SaveGeneralLicense
                                // rereads the file and writes nothing unless the entry for
                                // currentUserGUID is absent or not Taken. The local record is
                                // saved only after a successful write.
                                if (isLicenseTaken)
                                {
                                    if (SaveGeneralLicense(userLicense.LicensePath, generalLicense, currentUserGUID))
                                    {
                                        SaveUserLicense(userLicense);
                                        // The record is reread from disk so that the caller's
                                        // reference holds what was saved. If that read fails, the
                                        // reference becomes null while true is still returned.
                                        userLicense = OpenUserLicense();
                                        message = Localization.GetString("messageLicenceWasRetrieved");
                                        return true;
                                    }
                                    else
                                    {
                                        // A refused write returns false with message still empty,
                                        // so the public GetLicense shows its generic not-retrieved
                                        // text.
                                        return false;
                                    }
                                }
                                else
                                {
                                    message = Localization.GetString("messageNoFreeLicenseAvailable");

                                }
                            }
                        }
                        else
                        {
                            // For a general file that could not be opened, the reason comes from
                            // CheckLicensePath.
                            NetworkLicenseLocationManager.CheckLicensePath(userLicense, out message);
                        }
                    }
                    else
                    {
                        // message is still empty at this point, so it simply takes the path-check
                        // reason.
                        message = message + errorMessage;
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            return false;
        }
        /// <summary>
        /// Frees this machine's pool entry and clears the local record while holding the shared
        /// lock. Exceptions are turned into the unexpected-error message and are not thrown.
        /// </summary>
        private void ReleaseLicense(UserLicence userLicense, Package package, out string message)
        {
            message = string.Empty;
            try
            {
                lock (_myLock)
                {
                    GeneralLicense generaLicense = OpenGeneralLicence(userLicense.LicensePath);
                    if (generaLicense != null)
                    {
                        if (!PackageComparer.IsEqual(generaLicense.Packages, package))
                        {
                            message = string.Format(Localization.GetString("messageLicenceFileIsNotForThisProduct"), Path.GetFileName(userLicense.LicensePath));
                            return;
                        }
                        //Find the license with the proper GUID and mark it free
                        bool isGuidFreed = false;
                        bool isGuidUsedElsewere = false;
                        // wasGUIDFound starts true and is set false when an entry with the
                        // record's GUID is met, so it ends true only when no entry carries that
                        // GUID.
                        bool wasGUIDFound = true;
                        foreach (UserLicence userLic in generaLicense.UserLicenses)
                        {
                            if (userLic.GUID == userLicense.GUID)
                            {
                                // Only an entry held by this same MAC and machine name is freed on
                                // the share. An entry with the GUID but another holder is left
                                // untouched, and only the local side is cleared.
                                if (userLic.Taken && userLic.PCMAC.Equals(userLicense.PCMAC) && userLic.PCNAME.Equals(userLicense.PCNAME))
                                {
                                    //Guid was matching the user and everything is ok.
                                    isGuidFreed = true;
                                    userLic.Taken = false;
                                    userLic.PCMAC = string.Empty;
                                    userLic.PCNAME = string.Empty;
                                    userLic.USERNAME = string.Empty;
                                }
                                else
                                {
                                    //GUID was matching the user but only used for something else (We should not change the MAC, PCNAME and USERNAME in the general license)
                                    isGuidUsedElsewere = true;
                                }
                                // Whichever branch matched, the local record is cleared in memory
                                // before any save.
                                userLicense.DayValidUntil = generaLicense.DayValidUntil;
                                userLicense.LASTRUNDATE = DateTime.Now;
                                userLicense.GUID = Guid.Empty;
                                userLicense.Taken = false;
                                wasGUIDFound = false;

                                break;
                            }
                        }
                        // The local file is written only if the pool write succeeded. If that
                        // write is refused, the record on disk stays Taken and message stays
                        // empty.
                        if (isGuidFreed)
                        {
                            if (SaveGeneralLicense(userLicense.LicensePath, generaLicense, userLicense.GUID))
                            {
                                SaveUserLicense(userLicense);
                                message = Localization.GetString("messageLicenceWasReleased");
                            }
                        }
                        //pass this first to save the release date
                        if (isGuidUsedElsewere)
                        {
                            SaveUserLicense(userLicense);
                            message = Localization.GetString("messageLicenceWasReleased");
                        }

                        // No entry carries the GUID, so the record is cleared the same way and
                        // saved, leaving a holder that vanished from the pool released locally.
                        if (wasGUIDFound)
                        {
                            userLicense.DayValidUntil = generaLicense.DayValidUntil;
                            userLicense.LASTRUNDATE = DateTime.Now;
                            userLicense.GUID = Guid.Empty;
                            userLicense.Taken = false;

                            SaveUserLicense(userLicense);
                            message = Localization.GetString("messageLicenceWasReleased");
                        }
                    }
                    else
                    {
                        // An unreadable general file changes nothing; the path check only supplies
                        // the message.
                        NetworkLicenseLocationManager.CheckLicensePath(userLicense, out message);
                    }
                }
            }
            catch (Exception e)
            {
                message = string.Format(Localization.GetString("messageUnexpectedErrorDuringLicenceRelease"), e.Message);
            }
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Opens the general license file on the network share, retrying a few times
        /// when the network is unavailable or the file is locked.
        /// </summary>
        /// <param name="licensePath"></param>
        /// <returns></returns>
        private GeneralLicense OpenGeneralLicence(string licensePath)
        {

            // Starts from an empty object, but this object is never what gets returned: every exit
            // below yields either the deserialized license or null.
            GeneralLicense generalLicense = new SerializableObjects.GeneralLicense();
            // A missing folder or file returns null at once, with no retries and no message.
            if (Directory.Exists(Path.GetDirectoryName(licensePath)) && File.Exists(licensePath))
            {
                lock (_myLock)
                {
                    try
                    {
                        int ap = 0;
                        while (true)
                        {
                            if (ap < 0)
                            {
                                ap = 0;
                            }
                            // Each pass needs the network to be up and the file to be openable for
                            // exclusive read/write. With Count_Attmepts 3, passes with ap at 0, 1
                            // and 2 are tried and the pass with ap at 3 breaks out. The checks are
                            // repeated without any wait between them.
                            if (ap < Count_Attmepts && NewtorkUtilities.IsNetworkAvailable() && !IsFileLocked(licensePath))
                            {

                                string FinalString = string.Empty;

                                string serverName = "";
                                int countA = 0;
                                // With useMacForEncryption, the server's MAC is looked up and
                                // retried while it equals either of the two listed values, up to
                                // four lookups when Count_Attmepts is 3. Without that setting, a
                                // single host-name lookup is made and the loop exits.
                                string macServerNew = "00-00-00-00-00-00";
                                while (true)
                                {
                                    if (Applications.StartUp.useMacForEncryption)
                                    {
                                        macServerNew = NewtorkUtilities.GetServerMACFromLanSharePath(licensePath, out serverName);
                                    }
                                    else
                                    {
                                        NewtorkUtilities.GetHostNameFromLanSharePath(licensePath, out serverName);
                                    }
                                    if (!Applications.StartUp.useMacForEncryption)
                                    {
                                        break;
                                    }
                                    if (!(!string.IsNullOrEmpty(macServerNew) && (macServerNew.Equals("00-00-00-00-00-00") || macServerNew.Equals("00-00-00-00-00-00-00-E0")) && countA < Count_Attmepts))
                                    {
                                        break;
                                    }
                                    countA++;
                                }
                                // FinalString is the MAC, server name and license folder joined
                                // together, or just the server name and folder. SaveGeneralLicense
                                // builds the same string the same way, and both give it to
                                // ApplicationData for the same path, so any change must be made in
                                // both places.
                                if (Applications.StartUp.useMacForEncryption)
                                {
                                    FinalString += macServerNew + serverName + Path.GetDirectoryName(licensePath);
                                }
                                else
                                {
                                    FinalString += serverName + Path.GetDirectoryName(licensePath);
                                }
                                if (Applications.StartUp.useMacForEncryption)
                                {
                                    // If the MAC is still one of the listed values, or the server
                                    // name is empty, the file is not read: a dialog names the file
                                    // and null is returned.
                                    if (!string.IsNullOrEmpty(macServerNew) && !macServerNew.Equals("00-00-00-00-00-00") && !macServerNew.Equals("00-00-00-00-00-00-00-E0") && !string.IsNullOrEmpty(serverName))
                                    {
                                        generalLicense = (GeneralLicense)ApplicationData.DeserializeLicenceFromPath(generalLicense.GetType(), licensePath, FinalString);
                                    }
                                    else
                                    {
                                        MessageBox.Show(string.Format(
                                            Localization.GetString("messageLicenceFileCouldNotBeOpened"),
                                            Path.GetFileName(licensePath)),
                                            CurrentComponent.Component.DisplayName,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Exclamation);
                                        return null;
                                    }
                                }
                                else
		                    	{
                                    if (!string.IsNullOrEmpty(serverName))
                                    {
                                        generalLicense = (GeneralLicense)ApplicationData.DeserializeLicenceFromPath(generalLicense.GetType(), licensePath, FinalString);
                                    }
                                    else
                                    {
                                        MessageBox.Show(string.Format(
                                            Localization.GetString("messageLicenceFileCouldNotBeOpened"),
                                            Path.GetFileName(licensePath)),
                                            CurrentComponent.Component.DisplayName,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Exclamation);
                                        return null;
                                    }
                                }
                                // The first pass that meets the conditions always returns, so the
                                // outer loop repeats only while the network or lock check fails.
                                return generalLicense;
                            }
                            else
                            {
                                if (ap < Count_Attmepts)
                                {
                                    ap++;
                                }
                                else
                                {
                                    break;
                            }
                        }
                        }

                        // Once the tries are used up, CheckLicensePath supplies the reason shown
                        // to the user, and null is returned.
                        string errorMessage = "";
                        NetworkLicenseLocationManager.CheckLicensePath(licensePath, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            MessageBox.Show(
                                            errorMessage,
                                            CurrentComponent.Component.DisplayName,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Asterisk);
                        }
                        return null;
                    }
                    catch
                    {
                        // Any exception, including one from deserialization, yields null without a
                        // message.
                        generalLicense = null;
                    }
                }
            }
            else
            {
                generalLicense = null;
            }
            return generalLicense;
        }
        /// <summary>
        /// Writes gl to licensePath with the same retries and the same FinalString as
        /// OpenGeneralLicence, stamping LASTRUNDATE just before serializing. It returns true only
        /// when the serializer was called; an exception from the serializer is not caught here and
        /// reaches the caller.
        /// </summary>
        private bool SaveGeneralLicense(string licensePath, GeneralLicense gl, Guid guid, bool check = true)
        {

            int bp = 0;
            while (true)
            {
                if (bp < 0)
                {
                    bp = 0;
                }
                if (bp < Count_Attmepts && NewtorkUtilities.IsNetworkAvailable() && !IsFileLocked(licensePath))
                {
                    // With check true (the default), the file is reread first, and nothing is
                    // written unless the entry for guid is absent or not Taken. That reread opens
                    // the file again under the same lock.
                    if (check)
                    {
                        if (!CheckIfEntryInGeneralLicenseIsFree(licensePath, guid))
                        {
                            return false;
                        }
                    }

                    string FinalString = string.Empty;
                    string serverName = "";
                    int count = 0;
                    string macServerNew = "00-00-00-00-00-00";
                    while (true)
                    {
                        if (Applications.StartUp.useMacForEncryption)
                        {
                            macServerNew = NewtorkUtilities.GetServerMACFromLanSharePath(licensePath, out serverName);
                        }
                        else
                        {
                            NewtorkUtilities.GetHostNameFromLanSharePath(licensePath, out serverName);
                        }
                        if (!Applications.StartUp.useMacForEncryption)
                        {
                            break;
                        }
                        if (!(!string.IsNullOrEmpty(macServerNew) && (macServerNew.Equals("00-00-00-00-00-00") || macServerNew.Equals("00-00-00-00-00-00-00-E0")) && count < Count_Attmepts))
                        {
                            break;
                        }
                        count++;
                    }
                    if (Applications.StartUp.useMacForEncryption)
                    {
                        FinalString += macServerNew + serverName + Path.GetDirectoryName(licensePath);
                    }
                    else
                    {
                        FinalString += serverName + Path.GetDirectoryName(licensePath);
                    }
                    if (Applications.StartUp.useMacForEncryption)
                    {
                        if (!string.IsNullOrEmpty(macServerNew) && !macServerNew.Equals("00-00-00-00-00-00") && !macServerNew.Equals("00-00-00-00-00-00-00-E0") && !string.IsNullOrEmpty(serverName))
                        {
                            gl.LASTRUNDATE = DateTime.Now;
                            ApplicationData.SerializeLicenseXmlWithPath(gl, licensePath, FinalString);
                            return true;
                        }
                        else
                        {
                            MessageBox.Show(string.Format(
                                Localization.GetString("messageLicenceFileCouldNotBeOpened"),
                                Path.GetFileName(licensePath)),
                                CurrentComponent.Component.DisplayName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                        }
                    }
                    else
	                    {
                        if (!string.IsNullOrEmpty(serverName))
                        {
                            gl.LASTRUNDATE = DateTime.Now;
                            ApplicationData.SerializeLicenseXmlWithPath(gl, licensePath, FinalString);
                            return true;
                        }
                        else
                        {
                            MessageBox.Show(string.Format(
                                Localization.GetString("messageLicenceFileCouldNotBeOpened"),
                                Path.GetFileName(licensePath)),
                                CurrentComponent.Component.DisplayName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                        }
                    }
                    // A missing MAC or server name returns false after the dialog, with no further
                    // tries.
                    return false;
                }
                else
                {
                    if (bp < Count_Attmepts)
                    {
                        bp++;
                    }
                    else
                    {
                        break;
                    }
                }
            }


            // Reached only when every try failed the network or lock check.
            string errorMessage = "";
            NetworkLicenseLocationManager.CheckLicensePath(licensePath, out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                MessageBox.Show(
                                errorMessage,
                                CurrentComponent.Component.DisplayName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }

            return false;
        }
        /// <summary>
        /// Opens UserLocalLicense.lic that contains the Local information on
        /// the user licence and path to the network license
        /// </summary>
        /// <returns></returns>
        public static UserLicence OpenUserLicense()
        {
            UserLicence userLicense = new UserLicence();
            try
            {
                int f = 0;
                string serverName;
                string server_mac;
                string FinalString;
                while (true)
                {
                    serverName = Environment.MachineName;
                    server_mac = "";
                    // Uses the first address from adapters that are Up and falls back to the first
                    // from adapters that are Down, so the string depends on the order and state of
                    // the adapters.
                    var allDownMacs = NewtorkUtilities.GetAllLocalMACs(System.Net.NetworkInformation.OperationalStatus.Up);
                    if (allDownMacs != null && allDownMacs.Count > 0)
                    {
                        server_mac = allDownMacs.First();
                    }
                    if (string.IsNullOrEmpty(server_mac))
                    {
                        allDownMacs = NewtorkUtilities.GetAllLocalMACs(System.Net.NetworkInformation.OperationalStatus.Down);
                        if (allDownMacs != null && allDownMacs.Count > 0)
                        {
                            server_mac = allDownMacs.First();
                        }
                    }
                    FinalString = serverName + server_mac;
                    // The lookup is retried while the address equals either listed value, up to
                    // four lookups when Count_Attmepts is 3.
                    if (!(!string.IsNullOrEmpty(server_mac) && (server_mac.Equals("00-00-00-00-00-00") || server_mac.Equals("00-00-00-00-00-00-00-E0")) && f < Count_Attmepts))
                    {
                        break;
                    }
                    f++;
                }
                if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(server_mac) && !server_mac.Equals("00-00-00-00-00-00") && !server_mac.Equals("00-00-00-00-00-00-00-E0"))
                {
                    // SaveUserLicense builds FinalString in the same way, so the two methods must
                    // change together.
                    userLicense = (UserLicence)ApplicationData.DeserializeLicenseXml(userLicense.GetType(), FileName_UserLicence, FinalString, serverName);
                }
                else
                {
                    MessageBox.Show(Localization.GetString("messageUserLicenceCouldNotBeOpened"),
                                    CurrentComponent.Component.DisplayName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                    userLicense = null;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format(Localization.GetString("messageErrorCouldNotReadUserLicenceFile"), e.Message),
                                CurrentComponent.Component.DisplayName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
                userLicense = null;
            }
            return userLicense;
        }

        /// <summary>
        /// Writes the local record with the same machine-name-plus-MAC string as OpenUserLicense. A
        /// null record is ignored and serializer exceptions are swallowed, so callers get no sign
        /// that a write failed.
        /// </summary>
        public static void SaveUserLicense(UserLicence userLicense)
        {
            if (userLicense != null)
            {
                int countA = 0;
                string serverName = "";
                string server_mac = "00-00-00-00-00-00";
                while (true)
                {
                    serverName = Environment.MachineName;
                    server_mac = "";
                    var allDownMacs = NewtorkUtilities.GetAllLocalMACs(System.Net.NetworkInformation.OperationalStatus.Up);
                    if (allDownMacs != null && allDownMacs.Count > 0)
                    {
                        server_mac = allDownMacs.First();
                    }
                    if (string.IsNullOrEmpty(server_mac))
                    {
                        allDownMacs = NewtorkUtilities.GetAllLocalMACs(System.Net.NetworkInformation.OperationalStatus.Down);
                        if (allDownMacs != null && allDownMacs.Count > 0)
                        {
                            server_mac = allDownMacs.First();
                        }
                    }
                    if (!(!string.IsNullOrEmpty(server_mac) && (server_mac.Equals("00-00-00-00-00-00") || server_mac.Equals("00-00-00-00-00-00-00-E0")) && countA < Count_Attmepts))
                    {
                        break;
                    }
                    countA++;
                }
                string FinalString = serverName + server_mac;
                // The write happens only when a usable MAC and machine name were found.
                if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(server_mac) && !server_mac.Equals("00-00-00-00-00-00") && !server_mac.Equals("00-00-00-00-00-00-00-E0"))
                {
                    try
                    {
                        ApplicationData.SerializeLicence(userLicense, FileName_UserLicence, FinalString);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Without a usable MAC nothing is written, and the read-error dialog text is
                    // reused.
                    MessageBox.Show(Localization.GetString("messageUserLicenceCouldNotBeOpened"),
                                    CurrentComponent.Component.DisplayName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);

                }
            }
        }

        /// <summary>
        /// Always get the user from UserLicenseFile.lic in LocalAppData
        /// and gets the path of the NetworkLicense file
        /// </summary>
        /// <returns></returns>
        public UserLicence GetUserLicenseFile()
        {
            UserLicence userLicense = OpenUserLicense();
            if (userLicense != null)
            {
                // Unlike OpenUserLicense, this may prompt the user for the license folder when the
                // record has no path.
                CheckIfUserLicenseFileContainsPathToLicenseFile(ref userLicense);
            }
            return userLicense;
        }

        /// <summary>
        /// Fills in a missing license path by prompting for a folder. A cancelled or empty prompt
        /// leaves the record unchanged, and any exception is swallowed.
        /// </summary>
        private void CheckIfUserLicenseFileContainsPathToLicenseFile(ref UserLicence userLicense)
        {
            try
            {
                // A null record is replaced through CreateDefaultUserLicense and kept only in the
                // ref variable; this method itself does not save it.
                if (userLicense == null)
                {
                    try
                    {
                        userLicense = UserLicence.CreateDefaultUserLicense();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format(Localization.GetString("messageUnexpectedError"), e.Message),
            CurrentComponent.Component.DisplayName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Hand);
                    }
                }
                if (userLicense != null)
                {
                    if (string.IsNullOrEmpty(userLicense.LicensePath))
                    {
                        // The prompt starts with an empty folder; only a non-empty answer is
                        // passed on to SetNetworkLicenceLocation.
                        string licensePath = LicenseLocationForm.PromptForLicenceFolder("");
                        if (!string.IsNullOrEmpty(licensePath))
                        {

                            NetworkLicenseLocationManager.SetNetworkLicenceLocation(userLicense, licensePath);
                        }
                    }
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Rereads the general file and reports whether the entry with the given GUID may be
        /// written. It returns true when no entry has that GUID or the first one is not Taken, and
        /// false when that entry is Taken, the file cannot be read, UserLicenses is null or any
        /// exception occurs.
        /// </summary>
        public bool CheckIfEntryInGeneralLicenseIsFree(string licensePath, Guid guid)
        {
            try
            {
                GeneralLicense gl = OpenGeneralLicence(licensePath);

                if (gl != null && gl.UserLicenses != null)
                {
                    //It looks if someone has already took the target license when this user was getting the license
                    var license = from us in gl.UserLicenses where us.GUID.ToString().Equals(guid.ToString()) select us;
                    // Count() and First() each enumerate the query over the list again.
                    if (license == null || (license != null && license.Count() == 0))
                    {
                        return true;
                    }
                    if (license != null && license.Count() > 0)
                    {
                        UserLicence userLicence = license.First();
                        if (userLicence != null && !userLicence.Taken)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {

            }
            return false;
        }
        //Check if the file is locked
        public static bool IsFileLocked(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);

            FileStream stream = null;

            try
            {
                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                // The probe handle is closed at once, so it does not block the real read or write
                // that follows.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// One lock object for all instances in the process. OpenGeneralLicence and the private
        /// GetLicense and ReleaseLicense all take it, and re-entry on the same thread is allowed.
        /// </summary>
        private static readonly object _myLock = new object();
    }
}
