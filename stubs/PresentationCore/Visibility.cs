// Stand-in for WPF's PresentationCore under Mono (see PresentationCore.csproj): the visibility of an element,
// which view models (011's TaskAction) hold for their views.
namespace System.Windows
{
    public enum Visibility : byte { Visible = 0, Hidden = 1, Collapsed = 2 }
}
