using System.Windows;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// A node of the framing configuration window's tree: its caption, image, the settings tabs
    /// it shows, and the tag that names its kind.
    /// </summary>
    public class NameIRuleParameterProviderExtended : BindableBase
    {
        private bool _isVisible = true;

        public string Name { get; set; }

        public ObservableCollectionEx<IRuleParameterExtendedProvider> RuleParamProvider { get; set; }

        public string ImageResourceName { get; set; }

        public string TAG { get; set; }

        public Visibility Visibility { get; set; } = Visibility.Visible;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public NameIRuleParameterProviderExtended(string name, ObservableCollectionEx<IRuleParameterExtendedProvider> ruleParamProvider, string tag = "", Visibility visibility = Visibility.Visible)
        {
            Name = name;
            RuleParamProvider = ruleParamProvider;
            TAG = tag;
            Visibility = visibility;
        }
    }
}
