// Namespaces of this library that other parts import but whose classes are not in the first commit
// and are called nowhere. One internal marker each keeps the namespace in the assembly, so those
// using lines resolve.
namespace BelveTra.Wpf.UI.Controls { internal static class NamespaceMarker { } }
namespace BelveTra.Wpf.UI.Windows { internal static class NamespaceMarker { } }
namespace BelveTra.Wpf.UI.CustomDialogs { internal static class NamespaceMarker { } }
namespace BelveTra.Wpf.UI.UICommandsFramework { internal static class NamespaceMarker { } }
namespace BelveTra.Wpf.UI.Implementations.TreeViews.Model { internal static class NamespaceMarker { } }
