using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// A settings tab of the framing configuration window that gives rule parameters; TAG names the kind of tab.
    /// </summary>
    public interface IRuleParameterExtendedProvider
    {
        string TAG { get; set; }

        string DisplayName { get; set; }

        StudType StudsType { get; set; }

        /// <summary>
        /// Prefix of the names of the tab's rule parameters.
        /// </summary>
        string GroupName { get; set; }
    }
}
