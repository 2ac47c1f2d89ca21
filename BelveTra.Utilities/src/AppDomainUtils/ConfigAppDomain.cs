using System;
using System.Windows;
using Ac.Gui.Controls;
using Ac.Products;
using Ac.ProgressBar;

namespace BelveTra.Utilities.AppDomainUtils
{
    /// <summary>
    /// Handle configuration values stored on the current app domain
    /// </summary>
    public class ConfigAppDomain
    {

        /// <summary>
        /// Key of the desired language value
        /// </summary>
        public static string DesiredLanguageDomainKey = "SmartDockDesiredLanguage";

        /// <summary>
        /// Key of the vendor panel name value
        /// </summary>
        public static string SmartDockVendorPanelNameDomainKey = "SmartDockVendorPanelName";

        /// <summary>
        /// Key of the vendor value
        /// </summary>
        public static string SmartDockVendorDomainKey = "SmartDockVendorDomainValue";

        /// <summary>
        /// Get the path of the custom folder to be used on the pro installation
        /// </summary>
        /// <returns></returns>
        public static string GetComponentLibaryPathToMetricOrImperial()
        {
            // The empty default means callers get "" when no component has stored the path yet.
            return GetValue("PelreLiaRevitBidExtentionsD47.LibraryPathFull", "").ToString();
        }


        public static void SetComponentLibaryPath(string path)
        {
            try
            {
                SetValue("PelreLiaRevitBidExtentionsD47.LibraryPath", path);
            }
            catch
            {
                
                
            }
        }

        public static string GetComponentLibaryPath()
        {
            return GetValue("PelreLiaRevitBidExtentionsD47.LibraryPath", "").ToString();
        }


        public static void SetComponentLibaryPathDomain(string path)
        {
            try
            {
                SetValue("BelveTra.Domain.LibraryPath", path);
            }
            catch
            {


            }
        }

        public static string GetComponentLibaryPathDomain()
        {
            try
            {
                return GetValue("BelveTra.Domain.LibraryPath", "").ToString();
            }
            catch
            {
                
            }
            return "";
        }

        public static string GetComponentDataFolderPathDomain()
        {
            try
            {
                return GetValue("Ac.Domain.DataFolderPath", "").ToString();
            }
            catch
            {

            }
            return "";
        }


        /// <summary>
        /// Set a value on the current app domain
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        public static void SetValue(string code, string value)
        {
            try
            {
                AppDomain.CurrentDomain.SetData(code, value);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Get a existing value on the current app domain
        /// </summary>
        /// <param name="code">Code for the value</param>
        /// <param name="defaulValue">Default value in the case</param>
        /// <returns></returns>
        public static string GetValue(string code, string defaulValue)
        {
            // AppDomain data is shared by all add-ins loaded in the same domain, so keys set here
            // are visible to the other components.
            try
            {
                object data = AppDomain.CurrentDomain.GetData(code);
                // A stored non-string value is returned through ToString(). A null value counts as
                // not set.
                return data == null ? defaulValue : data.ToString();
            }
            catch
            {
            }
            return defaulValue;
        }

        /// <summary>
        /// Check if the current should be installed inside the SD folder
        /// SO this condition is converted in a static folder structure as it was D47 for Smart documentation
        /// </summary>
        /// <returns>True if need to be used a static D47 folders structure</returns>
        public static bool IsSmartDocumentation()
        {
            // Either the sub product key or the CLT key set to "DOCUMENTATION" selects the static
            // folder layout.
            if (ConfigAppDomain.GetValue("ApplicationData_SubProductD47", "") == "DOCUMENTATION")
            {
                return true;
            }

            if (ConfigAppDomain.GetValue("ApplicationData_SubProductD47CLT", "") == "DOCUMENTATION")
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Check if the current should be installed inside the CLT folder
        /// SO this condition is converted in a static folder structure
        /// </summary>
        /// <returns>True if need to be used a static D47 folders structure</returns>
        public static bool IsWoodFramingClt()
        {
            if (ConfigAppDomain.GetValue("ApplicationData_SubProductD47", "") == "CLT")
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Check if the current should be installed inside the CLT or SD folder
        /// SO this condition is converted in a static folder structure
        /// </summary>
        /// <returns>True if need to be used a static D47 folders structure</returns>
        public static bool IsWoodFramingCltOrSmartDocumentation()
        {
            return IsWoodFramingClt() || IsSmartDocumentation();
        }


        /// <summary>
        /// Init the App Domain variables that allowed todos the other T4R Components to understand the context of the current application
        /// </summary>
        /// <param name="LocalizationLanguage"></param>
        /// <param name="ApplicationData_ProductD47"></param>
        /// <param name="ApplicationData_SubProductD47"></param>
        /// <param name="HelpURL"></param>
        public static void InitAppDomain(string LocalizationLanguage,string ApplicationData_ProductD47, string ApplicationData_SubProductD47, string HelpURL)
        {
            // The folder keys are written before anything else, so GetFileName can use them. If
            // the progress call throws, the ActiveFunction reset after it is skipped.
            try
            {
                SetValue("PelreLiaRevitBidExtentionsD47.LocalizationLanguage", LocalizationLanguage);
                SetValue("PelreLiaRevitBidExtentionsD47.HelpURL", HelpURL);
                SetValue("ApplicationData_ProductD47", ApplicationData_ProductD47);
                SetValue("ApplicationData_SubProductD47", ApplicationData_SubProductD47);

                //Hide the progress cancel button
                Progress.HideCancelButton();

                SetValue("PelreLiaRevitBidExtentionsD47.ActiveFunction", "");


            }
            catch (Exception )
            {
                
                
            }
        }



        /// <summary>
        /// Init the App Domain variables that allowed todos the other T4R Components to understand the context of the current application
        /// </summary>
        /// <param name="LocalizationLanguage"></param>
        /// <param name="ApplicationData_ProductD47"></param>
        /// <param name="ApplicationData_SubProductD47"></param>
        /// <param name="HelpURL"></param>
        public static void InitAppDomain(string LocalizationLanguage, string ApplicationData_ProductD47, string ApplicationData_SubProductD47, string HelpURL, string ComponentDisplayName)
        {
            // The display name is set after initialisation, so it is kept even when InitAppDomain
            // swallowed an error.
            InitAppDomain( LocalizationLanguage,  ApplicationData_ProductD47,  ApplicationData_SubProductD47,  HelpURL);
            SetComponentDisplayName(ComponentDisplayName);
        }




        /// <summary>
        /// Set the current component displayed Name
        /// </summary>
        /// <param name="ComponentDisplayName"></param>
        public static void SetComponentDisplayName(string ComponentDisplayName)
        {
            SetValue("PelreLiaRevitBidExtentionsD47.ComponentDisplayName", ComponentDisplayName);
        }

        public static void SetComponentName(string componentName)
        {
            SetValue("PelreLiaRevitBidExtentionsD47.ComponentName", componentName);
        }


        /// <summary>
        /// Get the key Name of the component
        /// Used to get the exact location on settings
        /// </summary>
        /// <returns></returns>
        public static string GetComponentDisplayName()
        {
            return GetValue("PelreLiaRevitBidExtentionsD47.ComponentDisplayName", "").ToString();

        }

        public static void SetActiveFunction(string value)
        {
            SetValue("PelreLiaRevitBidExtentionsD47.ActiveFunction", value);
        }

        public static string GetActiveFunction()
        {
            return GetValue("PelreLiaRevitBidExtentionsD47.ActiveFunction", "").ToString();

        }


        /// <summary>
        /// Get the key Name of the component
        /// Used to get the exact location on settings
        /// </summary>
        /// <returns></returns>
        public static string GetComponentName()
        {
            // Falls back to "tools4revit" when no component name has been set.
            return GetValue("PelreLiaRevitBidExtentionsD47.ComponentName", "tools4revit").ToString();
        }

        public static void SetDisplayVersion(string displayVersion)
        {
            SetValue("PelreLiaRevitBidExtentionsD47.DisplayVersion", displayVersion);
        }

        public static string GetDisplayVersion()
        {
            return GetValue("PelreLiaRevitBidExtentionsD47.DisplayVersion", "").ToString();
        }


        public static void SetComponentProgramDataForlder(string programDataForlder)
        {
            SetValue("PelreLiaRevitBidExtentionsD47.ProgramDataForlder", programDataForlder);
        }

        public static string GetComponentProgramDataForlder()
        {
            return GetValue("PelreLiaRevitBidExtentionsD47.ProgramDataForlder", "").ToString();
        }

        public static void ShowHelp()
        {
            try
            {
                var hlpUrl = GetHelpUrl();
                // GetValue never returns null for the "" default, so a missing URL is still passed
                // to the launcher as an empty string.
                if (hlpUrl != null)
                {
                    HttpLinkLauncher.OpenLink(hlpUrl);
                }
            }
            catch (Exception)
            {
                
            }
        }

        public static string GetHelpUrl(string defaultValue="")
        {
            return GetValue("PelreLiaRevitBidExtentionsD47.HelpURL", defaultValue);
        }

        public static void SetComponentLibraryUnitType(string unitType)
        {
            try
            {
                SetValue("Ac.RevitTRME.Extentions.LibraryUnitType", unitType);
            }
            catch
            {


            }
        }

        public static string GetComponentLibraryUnitType()
        {
            try
            {
                return GetValue("Ac.RevitTRME.Extentions.LibraryUnitType", "");
            }
            catch
            {
                
            }
            return "";
        }

        public static string GetHelpAdress(Component component)
        {
            try
            {
                // Looks up "<AppGuid>HelpUrl" in the app domain. A missing or blank AppGuid, or a
                // blank result, gives an empty string.
                var appGuidParameter = component.Parameters.Find(x => x.Key == "AppGuid");
                if (appGuidParameter != null)
                {
                    if (!string.IsNullOrWhiteSpace(appGuidParameter.Value))
                    {
                        var result = GetValue(appGuidParameter.Value + "HelpUrl", "");
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            return result;
                        }
                    }
                }
            }
            catch
            {
                
            }
            return string.Empty;
        }

        #region Desired Language Domain management

        /// <summary>
        /// Use this to set the desired language 
        /// </summary>
        /// <param name="twoLetterIsoLanguage"></param>
        public static void SetDesiredLanguage(string twoLetterIsoLanguage)
        {
            // Null or blank input is stored as "en".
            if (string.IsNullOrWhiteSpace(twoLetterIsoLanguage))
            {
                twoLetterIsoLanguage = "en";
            }
            SetValue(DesiredLanguageDomainKey, twoLetterIsoLanguage);

        }


        public static string GetDesiredLanguage(string defaultValue = "en")
        {
            return GetValue(DesiredLanguageDomainKey, defaultValue);
        }

        public static string GetDockVendorDomainValue(string defaultValue)
        {
            return GetValue(SmartDockVendorDomainKey, defaultValue);
        }

        public static string GetPanelNameBySmartDock()
        {
            // "TOOLS 4 BIM" is returned when no vendor panel name has been set.
            return GetValue(SmartDockVendorPanelNameDomainKey,"TOOLS 4 BIM");
        }
        #endregion
    }
}
