/*
 * Keeps a configuration's fixed old name next to an editable new name and an overwrite flag, and
 * raises a change notification whenever either editable value is set.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.BaseUI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class ConfigurationNaming : ObservableObject
    {
        private bool? _oldConfigExist;

        private bool _overwriteExisting;

        private string _newName;

        /// <summary>
        /// Passes null as the new name, so NewName starts as null.
        /// </summary>
        public ConfigurationNaming(string oldName) : this(oldName, null)
        {
        }

        public ConfigurationNaming(string oldName, string newName)
        {
            OldName = oldName;
            // Goes through the NewName setter, so the constructor already raises a change
            // notification.
            NewName = newName;
        }

        /// <summary>
        /// Set only by the constructor and raises no notification.
        /// </summary>
        public string OldName { get; private set; }

        public string NewName
        {
            get => _newName;
            set
            {
                _newName = value;
                OnPropertyChanged(nameof(NewName));
            }
        }

        public bool OverwriteExisting
        {
            get => _overwriteExisting;
            set
            {
                _overwriteExisting = value;
                OnPropertyChanged(nameof(OverwriteExisting));
            }
        }
    }
}
