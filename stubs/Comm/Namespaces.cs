// Stand-in for the maker's communication framework: namespaces that callers import with a using
// directive but take no type from. Each holds one internal marker so that the namespace exists.
namespace VFC.EMI { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.System { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.Message { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.MessageFactory { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.Message.System { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.Message.Appl { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.Message.PropertyManager { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.PropertyManager { internal static class NamespaceMarker { } }
namespace VFC.EMI.DataStorage { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.Message.DebugMemory { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.Message.FileHandler { internal static class NamespaceMarker { } }
namespace VFC.EMI.Discovery.DTO { internal static class NamespaceMarker { } }
namespace VFC.EMI.HelpUtilities { internal static class NamespaceMarker { } }
namespace VFC.EMI.CommService.Message.GPIO { internal static class NamespaceMarker { } }
namespace VFC.EMI.Controls { internal static class NamespaceMarker { } }
namespace VFC.HMI { internal static class NamespaceMarker { } }
namespace VFC.SERIAL { internal static class NamespaceMarker { } }
namespace VFC.NET.CommunicationInterfaces.Serial { internal static class NamespaceMarker { } }
namespace VFCCommUtils { internal static class NamespaceMarker { } }
namespace VFCCommUtils.Setting { internal static class NamespaceMarker { } }
namespace VFCCommInterfaces { internal static class NamespaceMarker { } }
