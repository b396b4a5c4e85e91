/*
 * Sets the shared includeCPUs network variable on the persistent network manager.
 */
using Unity.Netcode;

public partial class LobbyControl
{
    private void ChangeIncludeCPUs(bool includeCPUs)
    {
        var persistentData = NetworkManager.Singleton as PersistentInfo;
        persistentData.includeCPUs.Value = includeCPUs;
    }
}
