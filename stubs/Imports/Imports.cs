// Namespaces that the game's scripts only import (PlayMaker's, the engine's rendering, XR and match
// making): a namespace exists in a compiled library only through a type, so each holds an empty marker.
namespace HutongGames.PlayMaker { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
namespace UnityEngine.XR.WSA { internal static class NamespaceMarker { } }
namespace UnityEngine.Networking.Match { internal static class NamespaceMarker { } }
