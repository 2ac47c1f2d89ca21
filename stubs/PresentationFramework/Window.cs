// Stand-in for WPF's PresentationFramework under Mono (see PresentationFramework.csproj): the
// window and control types the progress window (001 Ac.ProgressBar) is built from, empty, so that
// its static state loads where the window is never shown.
namespace System.Windows
{
    public class Window
    {
    }
}

namespace System.Windows.Controls
{
    public class TextBlock
    {
    }

    public class ProgressBar
    {
    }

    public class Border
    {
    }
}
