// Namespaces of this library that other parts import (spelt as they spell them) but whose classes
// are not in the first commit and are called nowhere. One internal marker each keeps the namespace
// in the assembly, so those using lines resolve.
namespace BelveTra.Revit.WPFStyles.Forms { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.Forms.BasicWindowControl { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.Forms.CommonControls.View { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.WPFStyleInvalidator { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.WPFSyleSelectorPopup { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.General { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.General.DragDrop { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.Clases.DialogBox { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.Common { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.VIewModels { internal static class NamespaceMarker { } }
namespace BelveTra.Revit.WPFStyles.EventsHandlers.BaseClasses { internal static class NamespaceMarker { } }
