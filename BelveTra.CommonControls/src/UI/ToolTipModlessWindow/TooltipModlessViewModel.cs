/*
 * Backs the help window: it keeps a help cache in Help.xml under the user's application data
 * folder, shows the page for the latest tooltip key and follows the main window's position. The
 * constructor subscribes to three aggregator events, creates the folder layout, loads the cache
 * and shows the default page. Loading comes after LoadFoldersStructure because it needs the paths
 * that method sets. Key events rebuild PageSource through HelpProvider, online or from the cache
 * depending on the cache's IsOfflineMode flag. Syncing downloads all items, stores their images
 * locally and writes the result back to Help.xml.
 */
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.Events;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities.SerializationUtils;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace BelveTra.CommonControls.UI.ToolTipModlessWindow
{
    public class TooltipModlessViewModel : ViewModelBaseWithUIValidation
    {
        private string _pageSource;
        private double _actualWidth;
        private double _actualHeight;

        private double _top;

        private double _left;

        private Visibility _defaultPageVisibility;

        private bool _isOfflineModeEnabled;

        /// <summary>
        /// Static, so every instance shares it and each constructor overwrites it with the same
        /// folder.
        /// </summary>
        private static string _helpFilesPath;
        private string _imagesPath;
        /// <summary>
        /// The current user's roaming application data folder, the root of the whole help folder
        /// tree.
        /// </summary>
        private string _applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private string _toolsForRevitFolder = "Tools 4 Revit";
        private string _helpFilesFolder = "Help Files";
        private string _imagesFolder = "Images";
        private HelpItemsList _offlineItemsList;

        public TooltipModlessViewModel()
        {

            EventAgregatorProvider.GetWpfStylesEventAggregator().GetEvent<UpdateToolTipHelpWindowEvent>().Subscribe(UpdateToolTipHelpWindowPayloadChanged);
            EventAgregatorProvider.GetWpfStylesEventAggregator().GetEvent<MainWindowLocationChangedEvent>().Subscribe(MainWindowLocationPayloadChanged);
            EventAgregatorProvider.GetWpfStylesEventAggregator().GetEvent<PressWindowsChromeSyncButtonEvent>().Subscribe(SyncButtonPressed);
            DefaultPageVisibility = Visibility.Visible;
            OfflineModeChangedCommand = new RelayCommand(OfflineModeChangedCommandExecute);
            SyncOfflineContentCommand = new RelayCommand(SyncOfflineContentCommandExecute);
            LoadFoldersStructure();
            // LoadFoldersStructure has just written an empty Help.xml if none existed, so this
            // read finds a file on first start.
            _offlineItemsList = ApplicationData.DeserializeXml(typeof(HelpItemsList), Path.Combine(_helpFilesPath, "Help.xml")) as HelpItemsList;
            // Only a cache that has been synced at least once enables offline mode.
            IsOfflineModeEnabled = OfflineItemsList.LastSyncDate != null;
            // A null key gives the default welcome page. The field is set directly, so the change
            // is announced by hand.
            _pageSource = GetHelpPageContent(null);
            OnPropertyChanged(nameof(PageSource));
        }
        public Visibility DefaultPageVisibility
        {
            get
            {
                return _defaultPageVisibility;
            }
            set
            {
                SetProperty(ref _defaultPageVisibility, value);
            }
        }

        public HelpItemsList OfflineItemsList
        {
            get
            {
                return _offlineItemsList;
            }
            set
            {
                SetProperty(ref _offlineItemsList, value);
            }
        }
        public bool IsOfflineModeEnabled
        {
            get
            {
                return _isOfflineModeEnabled;
            }
            set
            {
                SetProperty(ref _isOfflineModeEnabled, value);
            }
        }

        public string PageSource
        {
            get
            {
                return _pageSource;
            }
            set
            {
                SetProperty(ref _pageSource, value);
            }
        }

        public double ActualWidth
        {
            get
            {
                return _actualWidth;
            }
            set { SetProperty(ref _actualWidth, value); }
        }

        public double ActualHeight
        {
            get
            {
                return _actualHeight;
            }
            set { SetProperty(ref _actualHeight, value); }
        }

        public double Top
        {
            get
            {
                return _top;
            }
            set
            {
                SetProperty(ref _top, value);
            }
        }

        public double Left
        {
            get
            {
                return _left;
            }
            set
            {
                SetProperty(ref _left, value);
            }
        }

        public ICommand OfflineModeChangedCommand { get; set; }

        public ICommand SyncOfflineContentCommand { get; set; }

        private void UpdateToolTipHelpWindowPayloadChanged(UpdateToolTipHelpWindowPayload payload)
        {
            // An empty key is ignored and the current page stays shown.
            if (!string.IsNullOrEmpty(payload.HelpKey))
            {
                _pageSource = GetHelpPageContent(payload.HelpKey);
                OnPropertyChanged(nameof(PageSource));
            }
        }
        /// <summary>
        /// Copies the main window's position into Left and Top.
        /// </summary>
        private void MainWindowLocationPayloadChanged(MainWindowLocationChangedPayload payload)
        {
            Left = payload.Left;
            Top = payload.Top;
            OnPropertyChanged(nameof(Top));
            OnPropertyChanged(nameof(Left));
        }

        private void SyncButtonPressed()
        {
            SyncOfflineContentCommandExecute(null);
        }

        private string GetHelpPageContent(string key)
        {
            var provider = new HelpProvider();
            // The choice depends on the cached list's flag, not on IsOfflineModeEnabled. Online
            // mode downloads the whole list for each key.
            if (OfflineItemsList.IsOfflineMode)
            {
                return provider.GetHelpOfflinePageSource(OfflineItemsList, key, _helpFilesPath, Path.Combine(_imagesPath, "DefaultHelpPage.png"));
            }

            return provider.GetHelpOnlinePageSource(key, Path.Combine(_imagesPath, "DefaultHelpPage.png"));
        }

        /// <summary>
        /// Writes the current cache back to Help.xml, but only once it has a sync date. Write
        /// errors are ignored.
        /// </summary>
        private void OfflineModeChangedCommandExecute(object sender)
        {
            try
            {
                if (OfflineItemsList.LastSyncDate != null)
                {
                    ApplicationData.SerializeXml(OfflineItemsList, Path.Combine(_helpFilesPath, "Help.xml"));
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs both from the command and from the window-chrome sync event. If the download fails,
        /// Items is null, the loop throws, and the catch leaves the previous cache, flags and file
        /// untouched. On success, image links are rewritten to files in the Images folder. The list
        /// then replaces the cache, turns offline mode on and is saved.
        /// </summary>
        private void SyncOfflineContentCommandExecute(object sender)
        {


            try
            {
                var provider = new HelpProvider();
                
                var itemsList = provider.GetHelpOnlineContent();
               

                foreach (var itemsListItem in itemsList.Items)
                {
                    provider = new HelpProvider();
                    itemsListItem.Content = provider.ChangeToOfflineImages(itemsListItem.Content, _imagesPath);
                }

                itemsList.IsOfflineMode = true;
                OfflineItemsList = itemsList;
                IsOfflineModeEnabled = true;
                Serializer.SerializeXml(OfflineItemsList, Path.Combine(_helpFilesPath, "Help.xml"));
                
            }
            catch
            {
            }
          
        }

        /// <summary>
        /// Returns path even when creating the folder failed.
        /// </summary>
        private static string CreateFolderIfNotExist(string path)
        {
            try
            {
                // Determine whether the directory exists.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch { }

            return path;

        }

        /// <summary>
        /// Builds AppData\Tools 4 Revit\Help Files\Images, creating each level. A missing Help.xml
        /// is replaced by an empty list with no sync date, so offline mode starts disabled. The
        /// embedded DefaultHelpPage.png is copied out once for the welcome page. Any failure
        /// silently skips the remaining steps and can leave the later paths null.
        /// </summary>
        private void LoadFoldersStructure()
        {
            try
            {
                var toolForRevitFolderPath = Path.Combine(_applicationDataFolder, _toolsForRevitFolder);
                CreateFolderIfNotExist(toolForRevitFolderPath);

                _helpFilesPath = Path.Combine(toolForRevitFolderPath, _helpFilesFolder);
                CreateFolderIfNotExist(_helpFilesPath);

                _imagesPath = Path.Combine(_helpFilesPath, _imagesFolder);
                CreateFolderIfNotExist(_imagesPath);

                if (!File.Exists(Path.Combine(_helpFilesPath, "Help.xml")))
                {
                    var helpList = new HelpItemsList();
                    helpList.LastSyncDate = null;
                    ApplicationData.SerializeXml(helpList, Path.Combine(_helpFilesPath, "Help.xml"));
                    IsOfflineModeEnabled = false;
                }

                if (!File.Exists(Path.Combine(_imagesPath, "DefaultHelpPage.png")))
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BelveTra.CommonControls.Resources.DefaultHelpPage.png"))
                    {
                        using (var fileStream = new FileStream(Path.Combine(_imagesPath, "DefaultHelpPage.png"), FileMode.Create, FileAccess.Write))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }
            }
            catch
            {
            }
        }
       
    }
}
