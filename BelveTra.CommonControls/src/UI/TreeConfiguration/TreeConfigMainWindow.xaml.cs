using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using BelveTra.CommonControls.Resources;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.ElementExtentions;

namespace BelveTra.CommonControls.UI.TreeConfiguration
{
    /// <summary>
    /// Tree configuration window: tree nodes on the left, the tabs of the selected node on the
    /// right, the configuration choice on top. One window per guid is open at a time.
    /// </summary>
    public partial class TreeConfigMainWindow : Window
    {
        public static Dictionary<string, TreeConfigMainWindow> SingletonInstance { get; } = new Dictionary<string, TreeConfigMainWindow>();

        private readonly string _guid;

        public TreeWindowVM Nodes { get; private set; }

        public object NodeData { get; set; }

        public object VisibilitySettings { get; set; }

        public DocumentContainer DocHolder { get; set; }

        public string HelpUrl { get; set; }

        public TreeConfigMainWindow(string guid, BitmapImage img) : this(guid, false, img)
        {
        }

        public TreeConfigMainWindow(string guid, bool topmost, BitmapImage img)
        {
            InitializeComponent();
            _guid = guid;
            Topmost = topmost;
            if (img != null) Icon = img;

            labelConfiguration.Content = TranslationUtils.GetString("labelConfiguration");
            btSaveA.Content = TranslationUtils.GetString("buttonSave");
            btCommonSettings.Content = TranslationUtils.GetString("labelSettings");
            TreeConfigCreateNewMenuItem.Header = TranslationUtils.GetString("labelCreateNew");
            TreeConfigSaveAsMenuItem.Header = TranslationUtils.GetString("buttonSaveAs");
            TreeConfigRenameMenuItem.Header = TranslationUtils.GetString("buttonRename");
            TreeConfigDeleteMenuItem.Header = TranslationUtils.GetString("buttonDelete");
            buttonOk.Content = TranslationUtils.GetString("buttonOK");
            buttonCancel.Content = TranslationUtils.GetString("buttonCancel");

            SingletonInstance[guid] = this;
            Closed += (s, e) => SingletonInstance.Remove(_guid);
        }

        /// <summary>
        /// Shows the nodes of the given configuration; the selected node index is kept where the
        /// new tree has it, else the first node is selected.
        /// </summary>
        public void BindCurrentConfig(TreeWindowVM nodes)
        {
            int index = listBox.SelectedIndex;
            Nodes = nodes;
            DataContext = nodes;
            listBox.SelectedIndex = index >= 0 && index < listBox.Items.Count ? index : (listBox.Items.Count > 0 ? 0 : -1);
        }

        public static void ActivateExistingWindow(string guid)
        {
            if (SingletonInstance.TryGetValue(guid, out TreeConfigMainWindow window) && window != null)
            {
                if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
                window.Activate();
            }
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(HelpUrl)) Ac.Gui.Controls.HttpLinkLauncher.OpenLink(HelpUrl);
        }
    }
}
