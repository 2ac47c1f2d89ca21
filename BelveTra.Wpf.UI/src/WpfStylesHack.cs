/*
 * Declares an empty public class with no members or behavior.
 */
namespace BelveTra.Wpf.UI
{
    public class WpfStylesHack
    {
    }
}
