// Namespaces of this assembly that the callers import but take no type from. A namespace is seen
// by another assembly only through a type declared in it, so each gets an empty internal marker.
// The file can go once the callers drop these using directives.
namespace RendaNia.GeneralSettings { internal static class NamespaceMarker { } }
namespace RendaNia.ExceptionHandling { internal static class NamespaceMarker { } }
namespace RendaNia.DomainObjects { internal static class NamespaceMarker { } }
namespace RendaNia.DocumentTemplate { internal static class NamespaceMarker { } }
namespace RendaNia.CustomEvents { internal static class NamespaceMarker { } }
namespace RendaNia.WPF { internal static class NamespaceMarker { } }
namespace RendaNia.VirtualKeyboard { internal static class NamespaceMarker { } }
namespace RendaNia.Search { internal static class NamespaceMarker { } }
namespace RendaNia.DataLogger { internal static class NamespaceMarker { } }
namespace RendaNia.Converters { internal static class NamespaceMarker { } }
