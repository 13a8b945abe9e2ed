// Stand-in for Unity namespaces that the game names only in using directives (Unity can't be had here): each holds one
// internal placeholder type so that the using compiles; nothing in them is used.
namespace UnityEngine.AI { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Networking { internal static class NamespacePlaceholder { } }
namespace UnityEngine.UIElements { internal static class NamespacePlaceholder { } }
namespace UnityEngine.EventSystems { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Events { internal static class NamespacePlaceholder { } }
namespace Unity.Profiling { internal static class NamespacePlaceholder { } }
namespace Unity.Collections.LowLevel.Unsafe { internal static class NamespacePlaceholder { } }
