/*
 * Checks every custom connection configuration for types missing in the current project and lists
 * the results in a report window whose Fix button opens the replacement dialog. GetVm builds a new
 * static collector and flattens each affected configuration's missing types into log items. The
 * fix dialog receives that same collector, so its type-change callbacks and PersistChanges act on
 * the same configuration objects. After a fix or a refresh, changes are persisted and the check
 * runs again. The window is then refreshed in place or closed once nothing is missing.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using BelveTra.CollectionExtensions;
using BelveTra.Common.UI;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class CustomConnectionsMissingTypesRaport
    {
        private FramingMissingTypesReport _view;
        private List<AssemblyErrorLogItemFraming> _vm;
        /// <summary>
        /// Static, so it is shared by all instances and replaced on every GetVm call; the fix
        /// dialog and PersistChanges both work on whichever collector was built last.
        /// </summary>
        private static ReplaceTypesInAllCustomConnectionConfigurations _collector;
        UIDocument _uiDoc;
        private string _title;

        public Result CheckCustomConnectionTypes(UIDocument uiDoc, string title)
        {
            _title = title;
            _uiDoc = uiDoc;
            
            _vm = GetVm();

            // With nothing missing, a message box is shown instead of the report window.
            if (_vm.Count == 0)
            {
                MessageBoxUtilities.ShowMessage1("All configurations are valid", System.Windows.Forms.MessageBoxIcon.Asterisk);
                return Result.Succeeded;
            }
            
            _view = GetView(_vm);
            _view.ShowDialog();

            return Result.Succeeded;
        }


        private FramingMissingTypesReport GetView(List<AssemblyErrorLogItemFraming> vm)
        {
            // A window that is still active is reused: its data and grouping are reloaded and it
            // is brought forward instead of a new window being built.
            if (_view?.IsActive ?? false)
            {
                _view.InitData("Checking all..", vm);
                _view.InitGrouping();
                _view.Activate();
            }
            else
            {
                _view = new FramingMissingTypesReport(vm,"Checking all..");
                _view.btFixInAllOpeningConfigurations.Visibility = Visibility.Collapsed;
                _view.Width = 750;
                _view.Height = 450;
                ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(_view, "CustomConnectionsWindowSettings.xml");
                _view.Title = _title;
            }

            // Reassigned on every call so the window's refresh action always reruns this check.
            _view.Refresh = RefreshMissingTypes;
           
            // GetView can run many times on the same window, so earlier Click handlers are cleared
            // first. Without this, each refresh would stack another handler, and one click would
            // open the fix dialog several times.
            RemoveRoutedEventHandlers(_view.btFixTypes,ButtonBase.ClickEvent);
            _view.btFixTypes.Click += (s, e) =>
            {
                var helper = new CustomConnectionReplaceMissingTypesHelper(_uiDoc.Document);
                helper.PromptToRepair(_vm,_collector);
                RefreshMissingTypes();
            };

            _view.buttonLoadFamilies.Visibility = Visibility.Collapsed;
            _view.buttonBuildTypes.Visibility = Visibility.Collapsed;
            _view.FrameConfigurationLabel.Visibility = Visibility.Collapsed;
            _view.FrameConfigurationLabelBottom.Visibility = Visibility.Collapsed;
            _view.btFixTypes.Content =FramingLocalizationUtils.GetString("globalCaptionFixReplaceTypes");
            return _view;
        }


        /// <summary>
        /// Reads the non-public EventHandlersStore of UIElement through reflection, asks it for the
        /// handlers of the given routed event, and removes each one. Any reflection failure is
        /// swallowed, and the element then keeps its handlers.
        /// </summary>
        public static void RemoveRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            try
            {
                PropertyInfo propertyInfo = typeof(UIElement).GetProperty(
                    "EventHandlersStore",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                object eventHandlersStore = propertyInfo.GetValue(element, null);
                // An element that never had a handler added has no store, so there is nothing to
                // remove.
                if (eventHandlersStore == null)
                    return;
                MethodInfo methodInfo = eventHandlersStore.GetType().GetMethod(
                    "GetRoutedEventHandlers",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                RoutedEventHandlerInfo[] routedEventHandlers = (RoutedEventHandlerInfo[]) methodInfo.Invoke(
                    eventHandlersStore, new object[] {routedEvent});

                foreach (var routedEventHandler in routedEventHandlers)
                    element.RemoveHandler(routedEvent, routedEventHandler.Handler);
            }
            catch
            {
            }
        }

        private static List<AssemblyErrorLogItemFraming> GetVm()
        {
            var items = new List<AssemblyErrorLogItemFraming>();
            // A new collector rescans all configurations, so entries already fixed drop out of the
            // result.
            _collector = new ReplaceTypesInAllCustomConnectionConfigurations();
            foreach (var config in _collector.AllConfigsWithMissingTypes)
            {
                foreach (var item in config.MissingTypes)
                {
                    var vm = new AssemblyErrorLogItemFraming()
                    {
                        Message = "'" + $"{item.TypeFamilyName}: {item.TypeName}" + "' " + Ac.Mui.Localization.GetString("warningNotFoundInCurrentProject", "not found in current project."),
                        TypeInfo2 = item,
                        LocationOnForm = System.IO.Path.Combine(CustomJoinVmRepository.GetConfigurationFolderName(config.Config.Identity), config.Config.ConfigurationName)
                    };
                    items.Add(vm);
                }
            }

            return items;
        }


        public void OnSomeTypesFixed()
        {
            PersistChanges();
        }
        
        public void PersistChanges()
        {
            _collector?.AllConfigsWithMissingTypes?.ForEachExt(c => c.Persist());
        }


        private void RefreshMissingTypes()
        {
            // Writes the changes held by the current collector before GetVm replaces it with a
            // fresh scan.
            OnSomeTypesFixed();
            var vm = _vm = GetVm();
            if (vm.Count == 0)
            {
                _view?.Close();
            }
            else
            {
                GetView(vm);
            }
        }
    }
}
