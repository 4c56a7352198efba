// Stand-in for the engine's networking (UnityEngine.Networking): NetworkLobbyManager is an empty base;
// there is no game server here and nothing is sent anywhere.
namespace UnityEngine.Networking
{
    public class NetworkLobbyManager : MonoBehaviour { }
}
