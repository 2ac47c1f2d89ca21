// Stand-in for WPF's PresentationFramework under Mono (see PresentationFramework.csproj): the
// window and control types the progress window (001 Ac.ProgressBar) is built from, empty, so that
// its static state loads where the window is never shown; Control and Image, which 005's command
// provider and its items hold, so that the commands load too.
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

    public class Control
    {
    }

    public class Image
    {
    }
}
