/*
 * Declares a second empty public class, likewise without members.
 */
namespace BelveTra.Wpf.UI
{
    public class WpfStylesSHack
    {
    }
}
