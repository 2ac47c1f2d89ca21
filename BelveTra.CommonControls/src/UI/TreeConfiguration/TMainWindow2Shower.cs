/*
 * Opens or reuses the tree configuration window for a guid and handles its OK button. The
 * constructor creates a TreeConfigMainWindow only when the static SingletonInstance holds no
 * window for that guid. Otherwise it activates the existing window, sets WasAlreadyOpened and
 * leaves Form unset. On OK, the ConfigManager saves its default config if allowed, and the current
 * config is bound to the window before it closes, so ConfigManager must be assigned before OK is
 * clicked.
 */
using System;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Repository.Configuration;
using System.Windows;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Wpf.UI;

namespace BelveTra.CommonControls.UI.TreeConfiguration
{
    public class TMainWindow2Shower<T> where T : TreeWindowVM
    {
        private TreeConfigMainWindow form;

        private IConfigManagerVM<T> _configManager;
        private bool _saveConfigOnOkClick = true;
        public bool WasAlreadyOpened = false;

        public IConfigManagerVM<T> ConfigManager
        {
            get => _configManager;
            set => _configManager = value;
        }

        public TreeConfigMainWindow Form
        {
            get => form;
            set => form = value;
        }

        // Multiple instances not implemented, only one instance at same time is possible
        public TMainWindow2Shower(string guid)
        {
            var _ = new WpfStylesSHack();
            if (!TreeConfigMainWindow.SingletonInstance.ContainsKey(guid) || TreeConfigMainWindow.SingletonInstance[guid] == null)
            {
                System.Windows.Media.Imaging.BitmapImage img = null;
                // An icon is passed to the window only in the smart documentation context, and img
                // stays null otherwise.
                if (ConfigAppDomain.IsSmartDocumentation())
                {
                    img = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/BelveTra.Revit.WPFStyles;component/Images/docx16.png", UriKind.RelativeOrAbsolute));
                }
                Form = new TreeConfigMainWindow(guid, img);
                if (Form.buttonOk != null)
                {
                    Form.buttonOk.Click += buttonOK_Click;
                }

            }
            else
            {
                WasAlreadyOpened = true;
                TreeConfigMainWindow.ActivateExistingWindow(guid);
            }
        }

        /// <summary>
        /// The flag is set after the main constructor has built the window. Passing false skips the
        /// save on OK.
        /// </summary>
        public TMainWindow2Shower(string guid, bool saveConfigOnOkClick) : this(guid)
        {
            _saveConfigOnOkClick = saveConfigOnOkClick;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            bool successfullySaved = true;
            if (_configManager != null && _saveConfigOnOkClick)
            {
                successfullySaved = _configManager.SaveAndSetDefaultConfig();
            }

            if (!Form.Topmost)
            {
                Form.DialogResult = true;
            }

            Form.BindCurrentConfig(_configManager.GetCurentConfigVM());
            Form.Close();
        }

        public void HideTreeView()
        {
            // Collapses the first grid column to zero width and disables the splitter so that it
            // cannot be dragged open again.
            Form.grid.ColumnDefinitions[0].Width = new GridLength(0);
            Form.GridSplitter.IsEnabled = false;
        }

        public void HideConfigurationControls()
        {
            Form.assViewConfigBorder.Visibility = Visibility.Collapsed;
        }
    }
}
