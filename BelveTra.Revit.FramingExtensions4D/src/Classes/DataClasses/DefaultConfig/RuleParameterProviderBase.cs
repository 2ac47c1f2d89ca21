using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Base of the settings tabs of the framing configuration window that are not tied to one
    /// member type: their caption, kind (TAG), stud type and rule parameter group.
    /// </summary>
    public class RuleParameterProviderBase : BindableBase, IRuleParameterExtendedProvider
    {
        public string TAG { get; set; }

        public virtual string DisplayName { get; set; }

        public StudType StudsType { get; set; }

        /// <summary>
        /// Prefix of the names of this tab's rule parameters.
        /// </summary>
        public string GroupName { get; set; } = "";

        private bool _isVisible = true;

        /// <summary>
        /// Whether the tab is shown; hidden tabs keep their parameters.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }
    }
}
