using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules
{
    /// <summary>
    /// Base of the older naming rules (see NamingRuleByParameter for the current ones).
    /// </summary>
    public class NamingRule : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
