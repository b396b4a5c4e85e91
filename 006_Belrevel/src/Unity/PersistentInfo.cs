using Unity.Netcode;

// Lives on the network manager, so it stays across scenes and LobbyControl finds it as NetworkManager.Singleton.
public class PersistentInfo : NetworkManager
{
    public NetworkVariable<int> levelID = new NetworkVariable<int>();
    public NetworkVariable<bool> includeCPUs = new NetworkVariable<bool>();
}
