/*
 * Keeps a set of folder paths: one personal folder, one shared folder and six more shared slots,
 * each with an on/off flag. Each path has a folder-picker command, and the whole set is stored as
 * XML in the application data folder. GetSettings loads the stored instance or builds a default
 * one, and Persist writes the current state back. GetPath resolves which folder to use by checking
 * the enabled slots in a fixed order, and ActivateIfPathExists and SetFirstBlank leave exactly one
 * slot enabled. Every property setter raises PropertyChanged, so bound UI follows each change.
 */
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Utilities;
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails
{
    /// <summary>
    /// Public read/write properties make up the stored XML: the eight flags and eight paths. The
    /// commands are marked XmlIgnore, so only data is written.
    /// </summary>
    public class ConfigurationPathConfig : System.ComponentModel.INotifyPropertyChanged

    {
        /// <summary>
        /// XmlSerializer also runs this constructor when loading, then overwrites PersonalPath with
        /// the stored value if the XML has one. When IsWallPlus is true, the default is the tool's
        /// application data folder itself. Otherwise it is a subfolder named by
        /// ConfigManagerSettings, which createIfNotExists: false leaves uncreated here.
        /// </summary>
        public ConfigurationPathConfig()
        {
            if (!GLOBAL_PARAMETERS.IsWallPlus)
            {
                PersonalPath = BelveTra.Utilities.AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(ConfigManagerSettings.SmartDetailsConfigurationsFolderName, createIfNotExists: false);
            }
            else
            {
                PersonalPath = BelveTra.Utilities.AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder();
            }
        }

        /// <summary>
        /// Persist and GetSettings both pass this name, so they read and write the same file.
        /// </summary>
        [XmlIgnore]
        public static string ConfigFileName = "PathConfiguration.xml";

        /// <summary>
        /// A fresh instance has only the personal slot enabled. GetPath on it therefore returns
        /// PersonalPath when that folder exists, and null otherwise.
        /// </summary>
        private bool personal = true;

        private string personalPath = "";

        private bool shared = false;

        private string sharedPath = "";

        private ICommand browseForPersonal;

        [XmlIgnore]
        public ICommand BrowseForPersonal
        {
            get
            {
                // The command is built on first access and then reused. Its can-execute lambda
                // returns true, so the bound control is always enabled, and the command parameter
                // is ignored.
                if (browseForPersonal == null)
                {
                    browseForPersonal = new RelayCommandWithRS((param) => this.BrowsePersonal(), (param) => true);
                }
                return browseForPersonal;
            }
            // Assigning replaces the lazily built command; assigning null makes the next get build
            // a new one.
            set
            {
                browseForPersonal = value;
            }
        }

        private ICommand browseForShared;

        [XmlIgnore]
        public ICommand BrowseForShared
        {
            get
            {
                if (browseForShared == null)
                {
                    browseForShared = new RelayCommandWithRS((param) => this.BrowseShared(), (param) => true);
                }
                return browseForShared;
            }
            set
            {
                browseForShared = value;
            }
        }


        private ICommand save;

        [XmlIgnore]
        public ICommand Save
        {
            get
            {
                if (save == null)
                {
                    // Runs Persist, which reports its own errors in a message box instead of
                    // throwing.
                    save = new RelayCommandWithRS((param) => this.Persist(), (param) => true);
                }
                return save;
            }
            set
            {
                save = value;
            }
        }

        public bool Personal
        {
            get
            {
                return personal;
            }
            set
            {
                // PropertyChanged is raised even when the new value equals the old one.
                personal = value;
                OnPropertyChanged("Personal");
            }
        }

        public string PersonalPath
        {
            get
            {
                return personalPath;
            }
            set
            {
                personalPath = value;
                OnPropertyChanged("PersonalPath");
            }
        }

        public bool Shared
        {
            get
            {
                return shared;
            }
            set
            {
                shared = value;
                OnPropertyChanged("Shared");
            }
        }

        public string SharedPath
        {
            get
            {
                return sharedPath;
            }
            set
            {
                sharedPath = value;
                OnPropertyChanged("SharedPath");
            }
        }


        /// <summary>
        /// Shared1 to Shared6 and SharedPath1 to SharedPath6 form six extra slots that work like
        /// Shared and SharedPath. In GetPath and ActivateIfPathExists they come after SharedPath,
        /// in numeric order.
        /// </summary>
        private bool _shared1 = false;

        public bool Shared1
        {
            get { return _shared1; }
            set
            {
                _shared1 = value;
                OnPropertyChanged("Shared1");
            }
        }

        private bool _shared2 = false;

        public bool Shared2
        {
            get { return _shared2; }
            set
            {
                _shared2 = value;
                OnPropertyChanged("Shared2");
            }
        }

        private bool _shared3 = false;

        public bool Shared3
        {
            get { return _shared3; }
            set
            {
                _shared3 = value;
                OnPropertyChanged("Shared3");
            }
        }

        private bool _shared4 = false;

        public bool Shared4
        {
            get { return _shared4; }
            set
            {
                _shared4 = value;
                OnPropertyChanged("Shared4");
            }
        }

        private bool _shared5 = false;

        public bool Shared5
        {
            get { return _shared5; }
            set
            {
                _shared5 = value;
                OnPropertyChanged("Shared5");
            }
        }

        private bool _shared6 = false;

        public bool Shared6
        {
            get { return _shared6; }
            set
            {
                _shared6 = value;
                OnPropertyChanged("Shared6");
            }
        }


        /// <summary>
        /// Paths start empty. Directory.Exists returns false for an empty string, so a slot that is
        /// flagged but blank is skipped by GetPath.
        /// </summary>
        private string _sharedPath1 = "";

        public string SharedPath1
        {
            get { return _sharedPath1; }
            set
            {
                _sharedPath1 = value;
                OnPropertyChanged("SharedPath1");
            }
        }

        private string _sharedPath2 = "";

        public string SharedPath2
        {
            get { return _sharedPath2; }
            set
            {
                _sharedPath2 = value;
                OnPropertyChanged("SharedPath2");
            }
        }

        private string _sharedPath3 = "";

        public string SharedPath3
        {
            get { return _sharedPath3; }
            set
            {
                _sharedPath3 = value;
                OnPropertyChanged("SharedPath3");
            }
        }

        private string _sharedPath4 = "";

        public string SharedPath4
        {
            get { return _sharedPath4; }
            set
            {
                _sharedPath4 = value;
                OnPropertyChanged("SharedPath4");
            }
        }

        private string _sharedPath5 = "";

        public string SharedPath5
        {
            get { return _sharedPath5; }
            set
            {
                _sharedPath5 = value;
                OnPropertyChanged("SharedPath5");
            }
        }

        private string _sharedPath6 = "";

        public string SharedPath6
        {
            get { return _sharedPath6; }
            set
            {
                _sharedPath6 = value;
                OnPropertyChanged("SharedPath6");
            }
        }


        /// <summary>
        /// Same lazy pattern as BrowseForShared; each of the six commands drives the browse method
        /// of its own slot.
        /// </summary>
        private ICommand _browseForShared1;

        [XmlIgnore]
        public ICommand BrowseForShared1
        {
            get
            {
                if (_browseForShared1 == null)
                {
                    _browseForShared1 = new RelayCommandWithRS((param) => this.BrowseShared1(), (param) => true);
                }
                return _browseForShared1;
            }
            set
            {
                _browseForShared1 = value;
            }
        }

        private ICommand _browseForShared2;

        [XmlIgnore]
        public ICommand BrowseForShared2
        {
            get
            {
                if (_browseForShared2 == null)
                {
                    _browseForShared2 = new RelayCommandWithRS((param) => this.BrowseShared2(), (param) => true);
                }
                return _browseForShared2;
            }
            set
            {
                _browseForShared2 = value;
            }
        }

        private ICommand _browseForShared3;

        [XmlIgnore]
        public ICommand BrowseForShared3
        {
            get
            {
                if (_browseForShared3 == null)
                {
                    _browseForShared3 = new RelayCommandWithRS((param) => this.BrowseShared3(), (param) => true);
                }
                return _browseForShared3;
            }
            set
            {
                _browseForShared3 = value;
            }
        }

        private ICommand _browseForShared4;

        [XmlIgnore]
        public ICommand BrowseForShared4
        {
            get
            {
                if (_browseForShared4 == null)
                {
                    _browseForShared4 = new RelayCommandWithRS((param) => this.BrowseShared4(), (param) => true);
                }
                return _browseForShared4;
            }
            set
            {
                _browseForShared4 = value;
            }
        }

        private ICommand _browseForShared5;

        [XmlIgnore]
        public ICommand BrowseForShared5
        {
            get
            {
                if (_browseForShared5 == null)
                {
                    _browseForShared5 = new RelayCommandWithRS((param) => this.BrowseShared5(), (param) => true);
                }
                return _browseForShared5;
            }
            set
            {
                _browseForShared5 = value;
            }
        }

        private ICommand _browseForShared6;

        [XmlIgnore]
        public ICommand BrowseForShared6
        {
            get
            {
                if (_browseForShared6 == null)
                {
                    _browseForShared6 = new RelayCommandWithRS((param) => this.BrowseShared6(), (param) => true);
                }
                return _browseForShared6;
            }
            set
            {
                _browseForShared6 = value;
            }
        }


        /// <summary>
        /// Opens a folder dialog that starts at the current PersonalPath. If the user cancels,
        /// BrowseForFile returns null and the path is left unchanged. Any exception from the dialog
        /// is swallowed, so the path also stays as it was.
        /// </summary>
        public void BrowsePersonal()
        {
            try
            {
                string path = this.BrowseForFile(PersonalPath);
                if (path != null)
                {
                    PersonalPath = path;
                }
            }
            catch { }
        }

        public void BrowseShared()
        {
            try
            {
                string path = this.BrowseForFile(SharedPath);
                if (path != null)
                {
                    SharedPath = path;
                }
            }
            catch { }
        }


        /// <summary>
        /// The numbered browse methods repeat this pattern, each one reading and writing only its
        /// own SharedPathN.
        /// </summary>
        public void BrowseShared1()
        {
            try
            {
                string path = this.BrowseForFile(SharedPath1);
                if (path != null)
                {
                    SharedPath1 = path;
                }
            }
            catch { }
        }

        public void BrowseShared2()
        {
            try
            {
                string path = this.BrowseForFile(SharedPath2);
                if (path != null)
                {
                    SharedPath2 = path;
                }
            }
            catch { }
        }

        public void BrowseShared3()
        {
            try
            {
                string path = this.BrowseForFile(SharedPath3);
                if (path != null)
                {
                    SharedPath3 = path;
                }
            }
            catch { }
        }

        public void BrowseShared4()
        {
            try
            {
                string path = this.BrowseForFile(SharedPath4);
                if (path != null)
                {
                    SharedPath4 = path;
                }
            }
            catch { }
        }

        public void BrowseShared5()
        {
            try
            {
                string path = this.BrowseForFile(SharedPath5);
                if (path != null)
                {
                    SharedPath5 = path;
                }
            }
            catch { }
        }

        public void BrowseShared6()
        {
            try
            {
                string path = this.BrowseForFile(SharedPath6);
                if (path != null)
                {
                    SharedPath6 = path;
                }
            }
            catch { }
        }


        /// <summary>
        /// Any failure is reported to the user in a message box rather than thrown to the caller.
        /// </summary>
        public void Persist()
        {
            try
            {
                // The tool's application data folder is created if missing, so it exists before
                // serialization.
                var appconf = BelveTra.Utilities.AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder();
                if (!Directory.Exists(appconf))
                {
                    Directory.CreateDirectory(appconf);
                }

                // The whole instance is written, including all eight flags and paths, before any
                // shared folder is created below.
                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(this, ConfigFileName);

                // Only this folder is created, not SharedPath1 to SharedPath6. If Shared is on
                // while SharedPath is empty, CreateDirectory throws ArgumentException. The XML
                // has already been written by then, and the catch below reports the error.
                if (Shared)
                {
                    var shared = this.SharedPath;
                    if (!Directory.Exists(shared))
                    {
                        Directory.CreateDirectory(shared);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Settings could not be saved completely: " + ex.Message);
            }
        }

        /// <summary>
        /// Any exception during loading, or a result that is not a ConfigurationPathConfig, falls
        /// through to the fallback. With initalizeIfEmpty true, the caller gets a default instance
        /// built by the constructor. With false, it gets null, so it can tell missing or unreadable
        /// settings apart from stored ones.
        /// </summary>
        public static ConfigurationPathConfig GetSettings(bool initalizeIfEmpty = true)
        {
            try
            {
                if (BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(ConfigurationPathConfig), ConfigFileName) is ConfigurationPathConfig result)
                {
                    return result;
                }
            }
            catch { }
            if (initalizeIfEmpty) { return new ConfigurationPathConfig(); }
            else return null;

        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Despite the name, this shows a folder picker, not a file picker. It returns the chosen
        /// folder on OK and null on any other dialog result.
        /// </summary>
        private string BrowseForFile(string path = null)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // A null or empty path leaves the dialog at its own default starting location.
            if (!string.IsNullOrEmpty(path)) { fbd.SelectedPath = path; }
            DialogResult result = fbd.ShowDialog();


            if (result == DialogResult.OK)
            {
                return fbd.SelectedPath;
            }

            return null;
        }


        /// <summary>
        /// Returns the first slot that is both enabled and an existing directory, checked in the
        /// order Personal, Shared, Shared1 to Shared6. Suppose Personal is on but its folder was
        /// deleted, Shared is off, and Shared2 is on with an existing folder; then SharedPath2 is
        /// returned. It returns null when no enabled slot exists on disk, or if an exception
        /// occurs.
        /// </summary>
        public string GetPath()
        {
            try
            {
                if (Personal && Directory.Exists(this.PersonalPath))
                {
                    return PersonalPath;
                }
                if (Shared && Directory.Exists(this.SharedPath))
                {
                    return SharedPath;
                }
                if (Shared1 && Directory.Exists(this.SharedPath1))
                {
                    return SharedPath1;
                }
                if (Shared2 && Directory.Exists(this.SharedPath2))
                {
                    return SharedPath2;
                }
                if (Shared3 && Directory.Exists(this.SharedPath3))
                {
                    return SharedPath3;
                }
                if (Shared4 && Directory.Exists(this.SharedPath4))
                {
                    return SharedPath4;
                }
                if (Shared5 && Directory.Exists(this.SharedPath5))
                {
                    return SharedPath5;
                }
                if (Shared6 && Directory.Exists(this.SharedPath6))
                {
                    return SharedPath6;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Matches by plain string equality, so the selected slot keeps the same path and only the
        /// flags change.
        /// </summary>
        public bool ActivateIfPathExists(string path)
        {
            return ActivateIfPathExists(path, x => x == path);
        }

        /// <summary>
        /// Checks the stored strings with the predicate only, not the file system, in the order
        /// PersonalPath, SharedPath, SharedPath1 to SharedPath6. On the first match, every flag is
        /// cleared, that slot's path is replaced by path, and its flag is set. Only one slot
        /// changes even if several match. It returns false when nothing matches or an exception is
        /// caught.
        /// </summary>
        public bool ActivateIfPathExists(string path, Predicate<string> pathPredicate)
        {
            try
            {
                if (pathPredicate(this.PersonalPath))
                {
                    // Flags must be cleared before the chosen one is set; in the reverse order,
                    // SetAllNonActive would switch the new selection off again.
                    SetAllNonActive();
                    this.PersonalPath = path;
                    Personal = true;
                    return true;
                }
                if (pathPredicate(this.SharedPath))
                {
                    SetAllNonActive();
                    this.SharedPath = path;
                    Shared = true;
                    return true;
                }
                if (pathPredicate(this.SharedPath1))
                {
                    SetAllNonActive();
                    this.SharedPath1 = path;
                    Shared1 = true;
                    return true;
                }
                if (pathPredicate(this.SharedPath2))
                {
                    SetAllNonActive();
                    this.SharedPath2 = path;
                    Shared2 = true;
                    return true;
                }
                if (pathPredicate(this.SharedPath3))
                {
                    SetAllNonActive();
                    this.SharedPath3 = path;
                    Shared3 = true;
                    return true;
                }
                if (pathPredicate(this.SharedPath4))
                {
                    SetAllNonActive();
                    this.SharedPath4 = path;
                    Shared4 = true;
                    return true;
                }
                if (pathPredicate(this.SharedPath5))
                {
                    SetAllNonActive();
                    this.SharedPath5 = path;
                    Shared5 = true;
                    return true;
                }
                if (pathPredicate(this.SharedPath6))
                {
                    SetAllNonActive();
                    this.SharedPath6 = path;
                    Shared6 = true;
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The chained assignment calls the setters from the right, Shared6 first and Personal
        /// last. Each of the eight calls raises its own PropertyChanged.
        /// </summary>
        private void SetAllNonActive()
        {
            Personal = Shared = Shared1 = Shared2 = Shared3 = Shared4 = Shared5 = Shared6 = false;
        }

        /// <summary>
        /// With string.IsNullOrWhiteSpace as the predicate, the first blank slot receives path and
        /// becomes the only active one. For example, if PersonalPath and SharedPath are filled and
        /// SharedPath1 is empty, slot 1 takes path. When no slot is blank, SharedPath6 is
        /// overwritten and activated instead.
        /// </summary>
        public bool SetFirstBlank(string path)
        {
            if (!ActivateIfPathExists(path, string.IsNullOrWhiteSpace))
            {
                SetAllNonActive();
                this.SharedPath6 = path;
                Shared6 = true;
            }
            // Returns true on both branches, whether path went into a blank slot or into slot 6.
            return true;
        }


    }
}
