using Unity.Netcode;

public partial class LobbyControl
{
    private void ChangeIncludeCPUs(bool includeCPUs)
    {
        var persistantData = (object)NetworkManager.Singleton as PersistentInfo;
        persistantData.includeCPUs.Value = includeCPUs;
    }
}
