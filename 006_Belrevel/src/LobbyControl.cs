/*
 * Runs the lobby scene once a lobby exists: it mirrors the cached lobby held by
 * NetworkingControl.LobbyInstance into LobbyUI, turns LobbyUI and start-popup events into lobby
 * data writes, and reacts to lobby service callbacks. Start wires the UI and lobby event handlers
 * and then fills the player list, and OnLobbyChanged keeps that list and the counts in step
 * afterwards. Player state travels as strings in per-player data ("Ready", "Attacker", "Team",
 * "PlayerName"), and the checks here compare against "True". Starting goes host first: the host
 * builds relay data, publishes its join code and locks the lobby. Clients answer the lock by
 * joining the relay, and both sides then switch to the Intermission scene.
 */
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
    /// <summary>
    /// Found on the same GameObject in OnEnable, which Unity runs before Start, so it is set when
    /// Start and its callees use it.
    /// </summary>
    private LobbyUI lobbyUI;
    [SerializeField]
    private StartPopUpUI startPopUpUI;
    private SceneHandler sceneHandler;
    private AttackerAssignType attackerAssignType;
    private GameMode assignedGameMode;
    [SerializeField]
    private LobbyGameData[] lobbyGameData;
    /// <summary>
    /// When true, the local player's row is shown as ready whatever the cached lobby data says;
    /// GameReady sets it after this client writes its own "Ready" flag.
    /// </summary>
    private bool overwriteIsReady;
    /// <summary>
    /// When true, the local player's row is shown with "Attacker" set whatever the cached data
    /// says; AssignAttacker sets it after claiming.
    /// </summary>
    private bool overwriteIsAttacker;
    /// <summary>
    /// Applies the host's chosen mode by picking the assignment type for it; for Mission and Raid
    /// it also resets the level id to 0 and shows the matching dropdown. AddInitialPlayers calls it
    /// with the integer parsed from the host's "GameMode" data.
    /// </summary>
    private void OnModeChange(GameMode toAssignGameMode)
    {

        // A None left over from Mission or Raid becomes Rand first, so a mode that no case below
        // handles does not keep None.
        if (this.attackerAssignType == AttackerAssignType.None)
        {
            this.attackerAssignType = AttackerAssignType.Rand;
        }
        switch (toAssignGameMode)
        {
            case GameMode.PvE:
                this.ChangeAttackerAssignType(AttackerAssignType.Rand, false);
                break;

            case GameMode.PvP:
                this.ChangeAttackerAssignType(AttackerAssignType.Claim, false);
                break;

            case GameMode.Team:
                this.ChangeAttackerAssignType(AttackerAssignType.Claim, true);
                break;

            // The level id is reset before the dropdown is shown, so it starts at 0 whenever
            // Mission or Raid is picked.
            case GameMode.Mission:
                this.EnableMissionSelect();
                this.ChangeAttackerAssignType(AttackerAssignType.None, true);
                break;

            case GameMode.Raid:
                this.EnableRaidSelect();
                this.ChangeAttackerAssignType(AttackerAssignType.None, true);
                break;
        }
        this.assignedGameMode = toAssignGameMode;
    }
    private void EnableRaidSelect()
    {
        ChangeMissionRaidId(0);
        this.lobbyUI.RaidVisible(true);
    }
    private void EnableMissionSelect()
    {
        ChangeMissionRaidId(0);
        this.lobbyUI.MissionVisible(true);
    }
    private void ChangeMissionRaidId(int missionRaidId)
    {
        // The level id lives on the NetworkManager singleton cast to PersistentInfo. Values also
        // arrive from LobbyUI as dropdown indexes, so -1 can arrive when the picked value is not
        // among the choices.
        var persistentData = NetworkManager.Singleton as PersistentInfo;
        persistentData.levelID.Value = missionRaidId;
    }
    private void ChangeAttackerAssignType(AttackerAssignType attackerAssignType, bool limited)
    {
        switch (attackerAssignType)
        {
            case AttackerAssignType.Rand:
                break;

            case AttackerAssignType.Claim:
                break;

            case AttackerAssignType.None:
                break;
        }
        this.attackerAssignType = attackerAssignType;
    }
    /// <summary>
    /// If no lobbyGameData entry matches, FirstOrDefault returns a default struct, so the result is
    /// null instead of an exception.
    /// </summary>
    private string GetGameSceneName(GameMode mode)
    {
        return this.lobbyGameData.FirstOrDefault(data => data.gameMode == mode).gameScene;
    }
    private void OnEnable()
    {
        sceneHandler = FindFirstObjectByType<SceneHandler>();
        lobbyUI = GetComponent<LobbyUI>();
    }

    /// <summary>
    /// ResetPlayerStatus is async void, so Start continues after its first await while the
    /// remaining writes finish. The start button reads "All Ready" for the host and "Ready" for
    /// clients.
    /// </summary>
    private void Start()
    {
        LobbyService.Instance.ReconnectToLobbyAsync(NetworkingControl.LobbyInstance.currentLobby.Id);
        string startButtonText = NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host) ? "All Ready" : "Ready";
        this.lobbyUI.SetStartButtonText(startButtonText);
        ResetPlayerStatus();
        RegisterEvents();
        SubscribeToLobbyEvents();
        UpdateUI();
        AddInitialPlayers();
    }
    /// <summary>
    /// OnRelayReady is hooked to the relay's OnRelayDetailsSet here, which makes it the
    /// continuation of SetRelayConnection.
    /// </summary>
    private void RegisterEvents()
    {
        lobbyUI.ReturnToMainMenu.AddListener(this.ReturnToMainMenu);
        lobbyUI.GameReady.AddListener(this.GameReady);
        lobbyUI.KickPlayer.AddListener(this.KickPlayer);
        lobbyUI.AssignAttacker.AddListener(this.AssignAttacker);
        lobbyUI.ChangeMissionRaidId.AddListener(this.ChangeMissionRaidId);
        lobbyUI.ChangeIncludeCPU.AddListener(this.ChangeIncludeCPUs);

        startPopUpUI.ReturnToLobby.AddListener(this.ReturnToLobby);
        startPopUpUI.StartGame.AddListener(this.BeginGame);

        NetworkingControl.RelayInstance.OnRelayDetailsSet.AddListener(this.OnRelayReady);
    }
    /// <summary>
    /// Builds one row per current member. A null name becomes "Player", and the host's row gets "
    /// (Host)" and supplies the game mode. Kick buttons appear only on the host's screen and only
    /// on other players' rows. Every row starts on team 1.
    /// </summary>
    private void AddInitialPlayers()
    {
        foreach (Unity.Services.Lobbies.Models.Player player in NetworkingControl.LobbyInstance.currentLobby.Players)
        {
            string playerName = player.Data["PlayerName"].Value ?? "Player";
            if (player.Id.Equals(NetworkingControl.LobbyInstance.currentLobby.HostId))
            {
                playerName += " (Host)";
                this.OnModeChange((GameMode)int.Parse(player.Data["GameMode"].Value));
            }
            bool showKick = NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host) && !player.Id.Equals(NetworkingControl.AuthenticationInstance.playerId);
            this.lobbyUI.AddPlayerToList(player.Id, playerName, 1, showKick);
        }
    }
    private void SubscribeToLobbyEvents()
    {
        LobbyEventCallbacks lobbyEventCallbacks = new LobbyEventCallbacks();
        lobbyEventCallbacks.LobbyChanged += this.OnLobbyChanged;
        lobbyEventCallbacks.KickedFromLobby += this.OnKickedFromLobby;
        lobbyEventCallbacks.LobbyDeleted += this.OnLobbyDeleted;
        lobbyEventCallbacks.LobbyEventConnectionStateChanged += this.OnLobbyEventConnectionStateChanged;
        NetworkingControl.LobbyInstance.SubscribeToLobbyEvents(lobbyEventCallbacks);
    }
    /// <summary>
    /// Applies a lobby delta to the cached lobby and the UI. For clients, it also starts the relay
    /// join once the lobby reports being locked.
    /// </summary>
    private void OnLobbyChanged(ILobbyChanges changes)
    {
        // Departures are handled before ApplyToLobby because PlayerLeft holds indexes into the
        // pre-change player list. After applying, those indexes would point at other players or
        // past the end. Joined and PlayerData indexes are read afterwards, against the updated
        // list.
        if (changes.PlayerLeft.Changed)
        {
            foreach (int playerIndex in changes.PlayerLeft.Value)
            {
                string id = NetworkingControl.LobbyInstance.currentLobby.Players[playerIndex].Id;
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
                string playerName = player.Data["PlayerName"].Value ?? "Player";
                bool showKick = NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host) && !player.Id.Equals(NetworkingControl.AuthenticationInstance.playerId);
                this.lobbyUI.AddPlayerToList(player.Id, playerName, 1, showKick);
            }
        }
        // Only changed players are refreshed. The overwrite flags can force the local row on; for
        // example, after GameReady a client still shows ready even if this delta carries "False".
        if (changes.PlayerData.Changed)
        {
            foreach (KeyValuePair<int, LobbyPlayerChanges> keyValuePair in changes.PlayerData.Value)
            {
                Unity.Services.Lobbies.Models.Player player = NetworkingControl.LobbyInstance.currentLobby.Players[keyValuePair.Key];
                string isReady = player.Data["Ready"].Value;
                string isAttacker = player.Data["Attacker"].Value;
                if (player.Id.Equals(NetworkingControl.AuthenticationInstance.playerId))
                {
                    if (this.overwriteIsReady)
                    {
                        isReady = "True";
                    }
                    if (this.overwriteIsAttacker)
                    {
                        isAttacker = "True";
                    }
                }
                this.lobbyUI.UpdatePlayerInList(player.Id, player.Data["Team"].Value, isReady, isAttacker);
            }
        }
        // The host writes "RelayCode" before locking (see OnRelayReady), and the delta was applied
        // above, so the client finds the code in lobby data when SetRelayConnection reads it.
        if (changes.IsLocked.Value && NetworkingControl.LobbyInstance.playerType == GameType.Client)
        {
            this.SetRelayConnection();
        }
    }
    /// <summary>
    /// Does the same row refresh as the PlayerData branch of OnLobbyChanged, but for every member
    /// of the cached lobby. GameReady and AssignAttacker call it right after a local write, so the
    /// screen does not wait for a lobby event.
    /// </summary>
    private void UpdateLocalLobbyPlayerData()
    {
        foreach (Unity.Services.Lobbies.Models.Player player in NetworkingControl.LobbyInstance.currentLobby.Players)
        {
            string isReady = player.Data["Ready"].Value;
            string isAttacker = player.Data["Attacker"].Value;
            if (player.Id.Equals(NetworkingControl.AuthenticationInstance.playerId))
            {
                if (this.overwriteIsReady)
                {
                    isReady = "True";
                }
                if (this.overwriteIsAttacker)
                {
                    isAttacker = "True";
                }
            }
            this.lobbyUI.UpdatePlayerInList(player.Id, player.Data["Team"].Value, isReady, isAttacker);
        }
    }
    /// <summary>
    /// The lobby is left before the disconnection overlay is shown.
    /// </summary>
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
    /// <summary>
    /// Only Unsynced and Error are logged; other states fall through without action.
    /// </summary>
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
    /// <summary>
    /// Buttons stay disabled for the whole call and are re-enabled on both paths. It returns the
    /// validation text on rejection, or "" after the service change and the count refresh.
    /// </summary>
    public async Task<string> ChangeLobbySize(int newLobbySize)
    {
        this.lobbyUI.DisableButtons();
        string validationMessage = this.ValidateLobbyCountInfo(newLobbySize);
        if (!string.IsNullOrEmpty(validationMessage))
        {
            this.lobbyUI.SetStatusLabelText(validationMessage);
            this.lobbyUI.EnableButtons();
            return validationMessage;
        }
        await NetworkingControl.LobbyInstance.ChangeLobbySize(newLobbySize);
        Lobby currentLobby = NetworkingControl.LobbyInstance.currentLobby;
        this.lobbyUI.UpdateConnectedPlayerCount(currentLobby.Players.Count, currentLobby.MaxPlayers);
        this.lobbyUI.EnableButtons();
        return "";
    }
    /// <summary>
    /// An empty result means valid, and each failed check appends one line. With 3 players, size 2
    /// fails the first check; size 9 fails the second, since 8 is the cap.
    /// </summary>
    private string ValidateLobbyCountInfo(int newLobbySize)
    {
        string validationMessage = "";
        Lobby currentLobby = NetworkingControl.LobbyInstance.currentLobby;
        if (newLobbySize < currentLobby.Players.Count)
        {
            validationMessage = validationMessage + "Players Count in lobby is greater than new maximum player count- please kick players before changing this. \n";
        }
        if (newLobbySize > 8)
        {
            validationMessage += "The currently selected Game Mode does not support this Player Count. \n";
        }
        return validationMessage;
    }
    private void UpdateUI()
    {
        Lobby currentLobby = NetworkingControl.LobbyInstance.currentLobby;
        this.lobbyUI.SetLobbyName(currentLobby.Name);
        this.lobbyUI.SetLobbyCode(currentLobby.LobbyCode);
        this.lobbyUI.UpdateConnectedPlayerCount(currentLobby.Players.Count, currentLobby.MaxPlayers);
    }
    /// <summary>
    /// Each step is awaited in turn, so the main menu loads only after the lobby is left and
    /// networking has stopped.
    /// </summary>
    private async void ReturnToMainMenu()
    {
        await NetworkingControl.LobbyInstance.LeaveLobby();
        await NetworkingControl.Instance.StopActiveNetworking();
        sceneHandler.LoadSceneByName(sceneHandler.mainMenuSceneName);
    }
    /// <summary>
    /// Pairs with ReturnToLobby: the buttons are disabled while the StartPopup overlay is up and
    /// re-enabled when it is removed.
    /// </summary>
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
    /// <summary>
    /// Bound to the popup's StartGame. It reads a fresh lobby from the service instead of the cache
    /// and refuses to start until some member has "Attacker" set to "True". On refusal it closes
    /// the popup so the host can act.
    /// </summary>
    private async void BeginGame()
    {
        List<Unity.Services.Lobbies.Models.Player> players = (await LobbyService.Instance.GetLobbyAsync(NetworkingControl.LobbyInstance.currentLobby.Id)).Players;
        bool attackerAssigned = false;
        foreach (Unity.Services.Lobbies.Models.Player player in players)
        {
            if (player.Data["Attacker"].Value.Equals("True"))
            {
                attackerAssigned = true;
                break;
            }
        }
        if (!attackerAssigned)
        {
            this.lobbyUI.SetStatusLabelText("The Attacker has not been assigned");
            this.ReturnToLobby();
            return;
        }
        this.lobbyUI.StartButtonEnable(false);
        // This is the host side of SetRelayConnection; OnRelayReady carries on once the relay
        // details are set.
        this.SetRelayConnection();
    }
    /// <summary>
    /// The host checks a fresh lobby in this order: every non-host member is ready, then an
    /// "Attacker" is set (otherwise one is picked at random), then the minimumPlayers count; only
    /// then does the popup open. A client instead marks itself ready and refreshes its rows
    /// locally.
    /// </summary>
    private async void GameReady()
    {
        if (NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host))
        {
            List<Unity.Services.Lobbies.Models.Player> players = (await LobbyService.Instance.GetLobbyAsync(NetworkingControl.LobbyInstance.currentLobby.Id)).Players;
            bool allReady = true;
            bool attackerAssigned = false;
            foreach (Unity.Services.Lobbies.Models.Player player in players)
            {
                // The host is exempt from the ready check. The loop stops at the first unready
                // member, so attackerAssigned can miss later members, but it is read only when
                // allReady stays true.
                if (!player.Data["Ready"].Value.Equals("True") && player.Id != NetworkingControl.LobbyInstance.currentLobby.HostId)
                {
                    allReady = false;
                    break;
                }
                if (player.Data["Attacker"].Value.Equals("True"))
                {
                    attackerAssigned = true;
                }
            }
            if (!allReady)
            {
                this.lobbyUI.SetStatusLabelText("Not all players are ready");
            }
            else if (!attackerAssigned)
            {
                this.lobbyUI.StartButtonEnable(false);
                int count = players.Count;
                // Random.Range on ints excludes the upper bound, so with 4 players attackerIndex
                // is 0 to 3. The loop then writes the flag under exactly that player's id.
                int attackerIndex = UnityEngine.Random.Range(0, count);
                for (int i = 0; i < count; i++)
                {
                    if (i == attackerIndex)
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
                // With minimumPlayers at 1, this branch is reached only when the cached lobby
                // lists no players.
                this.lobbyUI.SetStatusLabelText("Not enough players to start game");
            }
            else
            {
                this.OverlayPopup();
            }
        }
        else
        {
            // The button stays disabled after readying up, and the overwrite flag keeps the local
            // row shown as ready.
            this.lobbyUI.StartButtonEnable(false);
            await NetworkingControl.LobbyInstance.UpdatePlayerData("Ready", "True");
            this.overwriteIsReady = true;
            this.UpdateLocalLobbyPlayerData();
        }
    }
    /// <summary>
    /// Claims the "Attacker" flag for the local player if no member of the cached lobby holds it.
    /// If someone already does, the start button is re-enabled and nothing is written. Otherwise
    /// the button returns to whatever state it had before the call.
    /// </summary>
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
    /// <summary>
    /// The host reserves relay space for the lobby's MaxPlayers, while a client joins with the
    /// "RelayCode" the host stored in lobby data.
    /// </summary>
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
            // The code is written before the lock because clients react to the lock by reading it
            // (see OnLobbyChanged).
            await NetworkingControl.LobbyInstance.UpdateLobbyData("RelayCode", NetworkingControl.RelayInstance.relayJoinCode);
            await NetworkingControl.LobbyInstance.LockLobby(true);
        }
        // Host and client both move to Intermission from here once their relay details are set.
        sceneHandler.SwitchScene("Intermission");
    }
    /// <summary>
    /// This only requests the kick; the row is removed when OnLobbyChanged reports the player as
    /// left.
    /// </summary>
    private async void KickPlayer(string playerId)
    {
        await NetworkingControl.LobbyInstance.KickPlayerFromLobby(playerId);
    }
    /// <summary>
    /// The lowest member count GameReady accepts before opening the start popup.
    /// </summary>
    private int minimumPlayers = 1;
    /// <summary>
    /// Chosen per mode in OnModeChange: Rand for PvE, Claim for PvP and Team, None for Mission and
    /// Raid.
    /// </summary>
    private enum AttackerAssignType
    {
        Rand,
        Claim,
        None
    }
    /// <summary>
    /// Inspector entries that map a GameMode to its scene name; GetGameSceneName searches them.
    /// </summary>
    [System.Serializable]
    private struct LobbyGameData
    {
        public GameMode gameMode;

        public Mode modeData;

        public string gameScene;
    }
}
