using System.Windows.Controls;

namespace Ac.WpfControls
{
    /// <summary>
    /// Box for a whole number (the configuration windows' up-down fields). Windows create one before their templates are
    /// built so that this assembly is loaded for them.
    /// </summary>
    public class IntegerUpDown : TextBox
    {
    }
}
