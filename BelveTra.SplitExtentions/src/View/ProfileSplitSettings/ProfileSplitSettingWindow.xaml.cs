/*
 * Code-behind for a modal dialog that edits a MainLayoutSplitSettings object. The window binds to
 * itself as its DataContext, so XAML reaches the settings, visibility flags and localized checkbox
 * labels through its own properties. Save runs validation on the main settings and, when that
 * section is visible, checks the split-by-elements settings too. It closes with DialogResult true
 * only if they are valid. Outside modify mode it also persists the settings. A separate button
 * opens the nested panel split window, using settings taken from the injected provider and sharing
 * this window's visibility flags. F1 help opens a configured URL.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.WPFStyles.Converters;
using BelveTra.Revit.WPFStyles.Interfaces;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using System.Windows.Input;
using Ac.Gui.Controls;

namespace BelveTra.SplitExtentions.View.ProfileSplitSettings

{
    /// <summary>
    /// Interaction logic for ProfileSplitSettingWindow.xaml
    /// </summary>
    public partial class ProfileSplitSettingWindow : Window
    {
        /// <summary>
        /// The parameterized constructor replaces this placeholder with the caller's flags. Save
        /// and the nested panel window both read it.
        /// </summary>
        private PanelWindowVisibility _visibilitySettings = new PanelWindowVisibility();

        public DocumentContainer DocHolder { get; set; }

        public MainLayoutSplitSettings SplitS { get; set; }

        public IProvider<PanelLayoutSplitSettings> PanelSplitSProvider { get; set; }

        public PanelWindowVisibility VisibilitySettings
        {
            get
            {
                return _visibilitySettings;
            }
            set
            {
                _visibilitySettings = value;
            }
        }

        /// <summary>
        /// Looked up once when the window is built, with an English fallback if the key has no
        /// translation.
        /// </summary>
        public string _CheckBoxSplitByTopText = Ac.Mui.Localization.GetString("checkBoxSplitByTop", "Split by Top");

        public string CheckBoxSplitByTopText
        {
      get
      {
         return _CheckBoxSplitByTopText;
      }
      set
      {
         _CheckBoxSplitByTopText = value;
      }
    }

 
    public string _CheckBoxSplitByBottomText = Ac.Mui.Localization.GetString("checkBoxSplitByBottom", "Split by Bottom");
        public string CheckBoxSplitByBottomText { 
      get
      {
         return _CheckBoxSplitByBottomText;
      }
      set
      {
         _CheckBoxSplitByBottomText = value;
      }
    }
        public bool ModifyMode { get; set; }



        public ProfileSplitSettingWindow()
        {
            var enumMatchToBooleanConverter = new EnumMatchToBooleanConverter();

            AddHelpCommand();
            

            InitializeComponent();


        }
    

    /// <summary>
    /// Chaining to this() runs InitializeComponent first, so buttonSave exists before its caption
    /// is changed below.
    /// </summary>
    public ProfileSplitSettingWindow(DocumentContainer docH, MainLayoutSplitSettings splitSettings, PanelWindowVisibility panelWindowVisibility, IProvider<PanelLayoutSplitSettings> panelLayoutSettingsSProvider, bool modifyMode = false) : this()
    {
      VisibilitySettings = panelWindowVisibility;

            ModifyMode = modifyMode;
            // In modify mode the Save button is relabelled, and buttonSave_Click skips persisting.
            if (modifyMode == true)
            {
                buttonSave.Content = Ac.Mui.Localization.GetString("buttonModify");

            }
      
      

      DocHolder = docH;
            SplitS = splitSettings;
      PanelSplitSProvider = panelLayoutSettingsSProvider;

      // DataContext is set last, after all bound properties have their values.
      this.DataContext = this;
      
    }

        /// <summary>
        /// Add context sensitive help
        /// </summary>
        private void AddHelpCommand()
        {
            // The Help routed command, bound to F1 by default in WPF, is routed to the handlers
            // below.
            var helpBinding = new CommandBinding(ApplicationCommands.Help);
            helpBinding.CanExecute += CanHelpExecute;
            helpBinding.Executed += HelpExecuted;
            this.CommandBindings.Add(helpBinding);
        }

        /// <summary>
        /// Help command
        /// </summary>
        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Help link launcher
        /// </summary>
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {

            // A null, empty or whitespace help URL does nothing.
            if (!string.IsNullOrWhiteSpace(ConfigAppDomain.GetHelpUrl()))
            {
                string url = ConfigAppDomain.GetHelpUrl();

                HttpLinkLauncher.OpenLink(url);
            }

        }




        /// <summary>
        /// The dialog only closes when both the main settings and the split-by-elements settings
        /// are valid. If SplitByElementsVisible is false only the main settings are checked.
        /// </summary>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SplitS.ValidateProperties();
            if (_visibilitySettings.SplitByElementsVisible == true)
            {
                if (SplitS.SplitByElementsConfig.AllPropertiesValid == true)
                {
                    SplitS.SplitByElementsConfig.ValidateProperties();
                }
            }


            


      // The split-by-elements flag counts only when that section is visible. Otherwise the dialog
      // closes once the main settings are valid.
      if (SplitS.AllPropertiesValid == true && (_visibilitySettings.SplitByElementsVisible == false || SplitS.SplitByElementsConfig.AllPropertiesValid == true))
      {
               

        // In modify mode the caller receives DialogResult true and is left to apply the edited
        // object itself.
        if (this.ModifyMode == false)
        {
          SplitS.Save();
        }


        DialogResult = true;
        Close();
      }

    }

    private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false for the caller.
            Close();
        }

        private void buttonOpenPanelSplitSettings_Click(object sender, RoutedEventArgs e)
        {
            

            // The window title is copied from the main settings onto the object the provider
            // returns, before the nested window is shown.
            var settings = this.PanelSplitSProvider.Provide();

            settings.WindowTitle = SplitS.PanelWindowTitle;

            // The same visibility object is passed along, so the nested window sees the same flags
            // as this one.
            var panelSplitWindow = new PanelSplitSettingWindow(DocHolder, settings, _visibilitySettings, false);
            panelSplitWindow.ShowDialog();
        }
    }
}
