using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Generics;
using GamePrefs;
using UnityEngine;
using UnityEngine.Events;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Netcode;


public partial class LobbyControl : MonoBehaviour
{
    private LobbyUI lobbyUI;
    [SerializeField]
    private StartPopUpUI startPopUpUI;
    private SceneHandler sceneHandler;
    private LobbyControl.AttackerAssignType attackerAssignType;
    private GameMode assignedGameMode;
    [SerializeField]
    private LobbyControl.LobbyGameData[] lobbyGameData;
    private bool overwriteIsReady;
    private bool overwriteIsAttacker;
    private void OnModeChange(GameMode toAssignGameMode)
    {

        if (this.attackerAssignType == LobbyControl.AttackerAssignType.None)
        {
            this.attackerAssignType = LobbyControl.AttackerAssignType.Rand;
        }
        switch (toAssignGameMode)
        {
            case GameMode.PvE:
                this.ChangeAttackerAssignType(LobbyControl.AttackerAssignType.Rand, false);
                break;

            case GameMode.PvP:
                this.ChangeAttackerAssignType(LobbyControl.AttackerAssignType.Claim, false);
                break;

            case GameMode.Team:
                this.ChangeAttackerAssignType(LobbyControl.AttackerAssignType.Claim, true);
                break;

            case GameMode.Mission:
                this.EnableMissionSelect();
                this.ChangeAttackerAssignType(LobbyControl.AttackerAssignType.None, true);
                break;

            case GameMode.Raid:
                this.EnableRaidSelect();
                this.ChangeAttackerAssignType(LobbyControl.AttackerAssignType.None, true);
                break;
        }
        this.assignedGameMode = toAssignGameMode;
    }
    private void EnableRaidSelect()
    {
        ChangeMissionRaidId(0);
        this.lobbyUI.RaidVisable(true);
    }
    private void EnableMissionSelect()
    {
        ChangeMissionRaidId(0);
        this.lobbyUI.MissionVisable(true);
    }
    private void ChangeMissionRaidId(int missionRaidId)
    {
        var persistantData = (object)NetworkManager.Singleton as PersistentInfo;
        persistantData.levelID.Value = missionRaidId;
    }
    private void ChangeAttackerAssignType(LobbyControl.AttackerAssignType attackerAssignType, bool limited)
    {
        switch (attackerAssignType)
        {
            case LobbyControl.AttackerAssignType.Rand:
                break;

            case LobbyControl.AttackerAssignType.Claim:
                break;

            case LobbyControl.AttackerAssignType.None:
                break;
        }
        this.attackerAssignType = attackerAssignType;
    }
    private string GetGameSceneName(GameMode mode)
    {
        return this.lobbyGameData.FirstOrDefault<LobbyControl.LobbyGameData>((LobbyControl.LobbyGameData data) => data.gameMode == mode).gameScene;
    }
    private void OnEnable()
    {
        sceneHandler = FindFirstObjectByType<SceneHandler>();
        lobbyUI = GetComponent<LobbyUI>();
    }

    private void Start()
    {
        LobbyService.Instance.ReconnectToLobbyAsync(NetworkingControl.LobbyInstance.currentLobby.Id);
        string text = NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host) ? "All Ready" : "Ready";
        this.lobbyUI.SetStartButtonText(text);
        ResetPlayerStatus();
        RegisterEvents();
        SubscribeToLobbyEvents();
        UpdateUI();
        AddInitialPlayers();
    }
    private void RegisterEvents()
    {
        lobbyUI.ReturnToMainMenu.AddListener(new UnityAction(this.ReturnToMainMenu));
        lobbyUI.GameReady.AddListener(new UnityAction(this.GameReady));
        lobbyUI.KickPlayer.AddListener(new UnityAction<string>(this.KickPlayer));
        lobbyUI.AssignAttacker.AddListener(new UnityAction(this.AssignAttacker));
        lobbyUI.ChangeMissionRaidId.AddListener(new UnityAction<int>(this.ChangeMissionRaidId));
        lobbyUI.ChangeIncludeCPU.AddListener(new UnityAction<bool>(this.ChangeIncludeCPUs));

        startPopUpUI.ReturnToLobby.AddListener(new UnityAction(this.ReturnToLobby));
        startPopUpUI.StartGame.AddListener(new UnityAction(this.BeginGame));

        NetworkingControl.RelayInstance.OnRelayDetailsSet.AddListener(new UnityAction(this.OnRelayReady));
    }
    private void AddInitialPlayers()
    {
        foreach (Unity.Services.Lobbies.Models.Player player in NetworkingControl.LobbyInstance.currentLobby.Players)
        {
            string text = player.Data["PlayerName"].Value ?? "Player";
            if (player.Id.Equals(NetworkingControl.LobbyInstance.currentLobby.HostId))
            {
                text += " (Host)";
                this.OnModeChange((GameMode)int.Parse(player.Data["GameMode"].Value));
            }
            bool showKick = NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host) && !player.Id.Equals(NetworkingControl.AuthenticationInstance.playerId);
            this.lobbyUI.AddPlayerToList(player.Id, text, 1, showKick);
        }
    }
    private void SubscribeToLobbyEvents()
    {
        LobbyEventCallbacks lobbyEventCallbacks = new LobbyEventCallbacks();
        lobbyEventCallbacks.LobbyChanged += new System.Action<ILobbyChanges>(this.OnLobbyChanged);
        lobbyEventCallbacks.KickedFromLobby += new System.Action(this.OnKickedFromLobby);
        lobbyEventCallbacks.LobbyDeleted += new System.Action(this.OnLobbyDeleted);
        lobbyEventCallbacks.LobbyEventConnectionStateChanged += new System.Action<LobbyEventConnectionState>(this.OnLobbyEventConnectionStateChanged);
        NetworkingControl.LobbyInstance.SubscribeToLobbyEvents(lobbyEventCallbacks);
    }
    private void OnLobbyChanged(ILobbyChanges changes)
    {
        if (changes.PlayerLeft.Changed)
        {
            foreach (int num in changes.PlayerLeft.Value)
            {
                string id = NetworkingControl.LobbyInstance.currentLobby.Players[num].Id;
                lobbyUI.RemovePlayerFromList(id);
            }
        }
        changes.ApplyToLobby(NetworkingControl.LobbyInstance.currentLobby);
        this.UpdateUI();
        if (changes.PlayerJoined.Changed)
        {
            foreach (LobbyPlayerJoined lobbyPlayerJoined in changes.PlayerJoined.Value)
            {
                Unity.Services.Lobbies.Models.Player player = NetworkingControl.LobbyInstance.currentLobby.Players[lobbyPlayerJoined.PlayerIndex];
                string text = player.Data["PlayerName"].Value ?? "Player";
                bool showKick = NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host) && !player.Id.Equals(NetworkingControl.AuthenticationInstance.playerId);
                this.lobbyUI.AddPlayerToList(player.Id, text, 1, showKick);
            }
        }
        if (changes.PlayerData.Changed)
        {
            foreach (KeyValuePair<int, LobbyPlayerChanges> keyValuePair in changes.PlayerData.Value)
            {
                Unity.Services.Lobbies.Models.Player player2 = NetworkingControl.LobbyInstance.currentLobby.Players[keyValuePair.Key];
                string value = player2.Data["Ready"].Value;
                string value2 = player2.Data["Attacker"].Value;
                if (player2.Id.Equals(NetworkingControl.AuthenticationInstance.playerId))
                {
                    if (this.overwriteIsReady)
                    {
                        value = "True";
                    }
                    if (this.overwriteIsAttacker)
                    {
                        value2 = "True";
                    }
                }
                this.lobbyUI.UpdatePlayerInList(player2.Id, player2.Data["Team"].Value, value, value2);
            }
        }
        if (changes.IsLocked.Value && NetworkingControl.LobbyInstance.playerType == GameType.Client)
        {
            this.SetRelayConnection();
        }
    }
    private void UpdateLocalLobbyPlayerData()
    {
        foreach (Unity.Services.Lobbies.Models.Player player in NetworkingControl.LobbyInstance.currentLobby.Players)
        {
            string value = player.Data["Ready"].Value;
            string value2 = player.Data["Attacker"].Value;
            if (player.Id.Equals(NetworkingControl.AuthenticationInstance.playerId))
            {
                if (this.overwriteIsReady)
                {
                    value = "True";
                }
                if (this.overwriteIsAttacker)
                {
                    value2 = "True";
                }
            }
            this.lobbyUI.UpdatePlayerInList(player.Id, player.Data["Team"].Value, value, value2);
        }
    }
    private async void OnKickedFromLobby()
    {
        Debug.Log("You were kicked :(");
        await NetworkingControl.LobbyInstance.LeaveLobby();
        sceneHandler.OverlayUI("Lobby_DisconnectionOverlay");
    }
    private async void OnLobbyDeleted()
    {
        Debug.Log("Lobby was deleted :(");
        await NetworkingControl.LobbyInstance.LeaveLobby();
        sceneHandler.OverlayUI("Lobby_DisconnectionOverlay");
        FindFirstObjectByType<MenuPopUp>().EditLabelText("Lobby was deleted :(");
    }
    private void OnLobbyEventConnectionStateChanged(LobbyEventConnectionState state)
    {
        switch (state)
        {
            case LobbyEventConnectionState.Unsynced:
                Debug.Log("Unsynced");
                break;

            case LobbyEventConnectionState.Error:
                Debug.Log("Error");
                break;
        }
    }
    public async Task<string> ChangeLobbySize(int newLobbySize)
    {
        this.lobbyUI.DisableButtons();
        string text = this.ValidateLobbyCountInfo(newLobbySize);
        if (!string.IsNullOrEmpty(text))
        {
            this.lobbyUI.SetStatusLabelText(text);
            this.lobbyUI.EnableButtons();
            return text;
        }
        await NetworkingControl.LobbyInstance.ChangeLobbySize(newLobbySize);
        Lobby currentLobby = NetworkingControl.LobbyInstance.currentLobby;
        this.lobbyUI.UpdateConnectedPlayerCount(currentLobby.Players.Count, currentLobby.MaxPlayers);
        this.lobbyUI.EnableButtons();
        return "";
    }
    private string ValidateLobbyCountInfo(int newLobbySize)
    {
        string text = "";
        Lobby currentLobby = NetworkingControl.LobbyInstance.currentLobby;
        if (newLobbySize < currentLobby.Players.Count)
        {
            text = text + "Players Count in lobby is greater than new maximum player count- please kick players before changing this. \n";
        }
        if (newLobbySize > 8)
        {
            text += "The currently selected Game Mode does not support this Player Count. \n";
        }
        return text;
    }
    private void UpdateUI()
    {
        Lobby currentLobby = NetworkingControl.LobbyInstance.currentLobby;
        this.lobbyUI.SetLobbyName(currentLobby.Name);
        this.lobbyUI.SetLobbyCode(currentLobby.LobbyCode);
        this.lobbyUI.UpdateConnectedPlayerCount(currentLobby.Players.Count, currentLobby.MaxPlayers);
    }
    private async void ReturnToMainMenu()
    {
        await NetworkingControl.LobbyInstance.LeaveLobby();
        await NetworkingControl.Instance.StopActiveNetworking();
        sceneHandler.LoadSceneByName(sceneHandler.mainMenuSceneName);
    }
    private void OverlayPopup()
    {
        this.lobbyUI.DisableButtons();
        sceneHandler.OverlayUI("StartPopup");
    }
    private void ReturnToLobby()
    {
        this.lobbyUI.EnableButtons();
        sceneHandler.RemoveOverlayUI("StartPopup");
    }
    private async void UnallocatedAttacker()
    {
        List<Unity.Services.Lobbies.Models.Player> players = NetworkingControl.LobbyInstance.currentLobby.Players;
        foreach (Unity.Services.Lobbies.Models.Player player in players)
        {
            if (player.Data["Attacker"].Value.Equals("True"))
            {
                await NetworkingControl.LobbyInstance.UpdatePlayerData("Attacker", "False");
            }
        }
    }
    private async void ResetPlayerStatus()
    {
        List<Unity.Services.Lobbies.Models.Player> players = NetworkingControl.LobbyInstance.currentLobby.Players;
        foreach (Unity.Services.Lobbies.Models.Player player in players)
        {
            await NetworkingControl.LobbyInstance.UpdatePlayerData("Attacker", "False");
            if (player.Id != NetworkingControl.LobbyInstance.currentLobby.HostId)
            {
                await NetworkingControl.LobbyInstance.UpdatePlayerData("Ready", "False");
            }
        }
    }
    private async void BeginGame()
    {
        List<Unity.Services.Lobbies.Models.Player> players = (await LobbyService.Instance.GetLobbyAsync(NetworkingControl.LobbyInstance.currentLobby.Id)).Players;
        bool flag = false;
        foreach (Unity.Services.Lobbies.Models.Player player in players)
        {
            if (player.Data["Attacker"].Value.Equals("True"))
            {
                flag = true;
                break;
            }
        }
        if (!flag)
        {
            this.lobbyUI.SetStatusLabelText("The Attacker has not been assigned");
            this.ReturnToLobby();
            return;
        }
        this.lobbyUI.StartButtonEnable(false);
        this.SetRelayConnection();
    }
    private async void GameReady()
    {
        if (NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host))
        {
            List<Unity.Services.Lobbies.Models.Player> players = (await LobbyService.Instance.GetLobbyAsync(NetworkingControl.LobbyInstance.currentLobby.Id)).Players;
            bool flag = true;
            bool flag2 = false;
            foreach (Unity.Services.Lobbies.Models.Player player in players)
            {
                if (!player.Data["Ready"].Value.Equals("True") && player.Id != NetworkingControl.LobbyInstance.currentLobby.HostId)
                {
                    flag = false;
                    break;
                }
                if (player.Data["Attacker"].Value.Equals("True"))
                {
                    flag2 = true;
                }
            }
            if (!flag)
            {
                this.lobbyUI.SetStatusLabelText("Not all players are ready");
            }
            else if (!flag2)
            {
                this.lobbyUI.StartButtonEnable(false);
                int count = players.Count;
                int num = UnityEngine.Random.Range(0, count);
                for (int i = 0; i < count; i++)
                {
                    if (i == num)
                    {
                        await NetworkingControl.LobbyInstance.UpdatePlayerData("Attacker", "True", players[i].Id);
                        break;
                    }
                }
                this.OverlayPopup();
                this.lobbyUI.SetStatusLabelText("The Attacker has been assigned to Random");
            }
            else if (NetworkingControl.LobbyInstance.currentLobby.Players.Count < this.minimumPlayers)
            {
                this.lobbyUI.SetStatusLabelText("Not enough players to start game");
            }
            else
            {
                this.OverlayPopup();
            }
        }
        else
        {
            this.lobbyUI.StartButtonEnable(false);
            await NetworkingControl.LobbyInstance.UpdatePlayerData("Ready", "True");
            this.overwriteIsReady = true;
            this.UpdateLocalLobbyPlayerData();
        }
    }
    private async void AssignAttacker()
    {
        bool wasEnabled = this.lobbyUI.StartButtonIsEnabled();
        this.lobbyUI.StartButtonEnable(false);
        foreach (Unity.Services.Lobbies.Models.Player player in NetworkingControl.LobbyInstance.currentLobby.Players)
        {
            if (player.Data["Attacker"].Value.Equals("True"))
            {
                this.lobbyUI.StartButtonEnable(true);
                return;
            }
        }
        await NetworkingControl.LobbyInstance.UpdatePlayerData("Attacker", "True");
        this.overwriteIsAttacker = true;
        this.UpdateLocalLobbyPlayerData();
        if (wasEnabled)
        {
            this.lobbyUI.StartButtonEnable(true);
        }
    }
    private void SetRelayConnection()
    {
        if (NetworkingControl.LobbyInstance.playerType == GameType.Host)
        {
            NetworkingControl.RelayInstance.SetRelayHostData(NetworkingControl.LobbyInstance.currentLobby.MaxPlayers);
            return;
        }
        if (NetworkingControl.LobbyInstance.playerType == GameType.Client)
        {
            NetworkingControl.RelayInstance.SetRelayClientData(NetworkingControl.LobbyInstance.currentLobby.Data["RelayCode"].Value);
        }
    }
    private async void OnRelayReady()
    {
        if (NetworkingControl.LobbyInstance.playerType == GameType.Host)
        {
            await NetworkingControl.LobbyInstance.UpdateLobbyData("RelayCode", NetworkingControl.RelayInstance.relayJoinCode);
            await NetworkingControl.LobbyInstance.LockLobby(true);
        }
        sceneHandler.SwitchScene("Intermission");
    }
    private async void KickPlayer(string playerId)
    {
        await NetworkingControl.LobbyInstance.KickPlayerFromLobby(playerId);
    }
    private int minimumPlayers = 1;
    private enum AttackerAssignType
    {
        Rand,
        Claim,
        None
    }
    [System.Serializable]
    private struct LobbyGameData
    {
        public GameMode gameMode;

        public Mode modeData;

        public string gameScene;
    }
}
