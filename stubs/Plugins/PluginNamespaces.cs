// Stand-in for namespaces of plug-ins that the game imports with `using` lines but takes no type
// from: ZenmetorMobile, com.zenmetor.plugins.aserversocial, lorvatec.GServe.Constant and .Core,
// belretia.GServe.Core, GServe.Missions and .Data, and Prime31 (the game names its Game Center
// types without it). A namespace reaches another assembly only through a type in it, so each holds
// one internal, empty marker.
namespace ZenmetorMobile { internal static class NamespaceMarker { } }
namespace com.zenmetor.plugins.aserversocial { internal static class NamespaceMarker { } }
namespace lorvatec.GServe.Constant { internal static class NamespaceMarker { } }
namespace lorvatec.GServe.Core { internal static class NamespaceMarker { } }
namespace belretia.GServe.Core { internal static class NamespaceMarker { } }
namespace GServe.Missions { internal static class NamespaceMarker { } }
namespace GServe.Data { internal static class NamespaceMarker { } }
namespace Prime31 { internal static class NamespaceMarker { } }
