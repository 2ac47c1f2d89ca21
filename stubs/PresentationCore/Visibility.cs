// Stand-in for WPF's PresentationCore under Mono (see PresentationCore.csproj): the visibility of an element,
// which view models (011's TaskAction) hold for their views, and the element that has one (Ac's progress
// window asks its window for it); the routed event handler type that Ac's progress window handlers have;
// how a window sizes to its content.
namespace System.Windows
{
    public enum Visibility : byte { Visible = 0, Hidden = 1, Collapsed = 2 }

    public enum SizeToContent { Manual = 0, Width = 1, Height = 2, WidthAndHeight = 3 }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class RoutedEventArgs : System.EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}
