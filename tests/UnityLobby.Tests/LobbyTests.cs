/*
 * These tests drive the lobby scene end to end: each test creates a lobby through LobbyHost, opens
 * the scene, then acts through the lobby service, the relay service or simulated clicks. Each test
 * then asserts on the scene's UI elements, the loaded scenes and the transport's relay data.
 * Entries reads the player rows from the scroll view and Join adds a player with PvE data. Dispose
 * closes the scene after every test, so no test sees another test's scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GamePrefs;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Xunit;

// The lobby scene as LobbyHost (the example's engine part) builds it, driven through its clicks and the lobby service.
public class LobbyTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so this teardown runs
    /// once per test.
    /// </summary>
    public void Dispose() { LobbyHost.CloseScene(); }

    /// <summary>
    /// The rows are listed in player order, so index 0 is the host and index 1 is the first player
    /// who joined.
    /// </summary>
    private static List<VisualElement> Entries(LobbyUI ui) { return LobbyHost.Root(ui).Q("PlayerList_ScrollView", null).Children().ToList(); }

    private static Task Join(Lobby lobby, string id)
    {
        return LobbyService.Instance.JoinLobbyByIdAsync(lobby.Id, new JoinLobbyByIdOptions { Player = new Player(id, LobbyHost.PlayerData(id, GameMode.PvE)) });
    }

    [Fact]
    public async Task SecondPlayerJoinsReadiesAndHostStartsTheGame()
    {
        Lobby lobby = LobbyHost.CreateLobby("Ann", GameMode.PvE);
        LobbyUI ui = LobbyHost.OpenLobbyScene();
        string codeSeenAtLock = null;
        LobbyEventCallbacks client = new LobbyEventCallbacks();
        client.LobbyChanged += c => { Lobby l = new Lobby(); c.ApplyToLobby(l); if (c.IsLocked.Value) codeSeenAtLock = l.Data["RelayCode"].Value; };
        await LobbyService.Instance.SubscribeToLobbyEventsAsync(lobby.Id, client);

        await Join(lobby, "Bob");
        Assert.Equal("Bob", Entries(ui)[1].Q<Label>(null, null).text);
        // Two players, Ann and Bob, out of the lobby's capacity of 4.
        Assert.Equal("Connected: 2/4", LobbyHost.Root(ui).Q<Label>("PlayerCount_Label", null).text);
        // Member visibility with the value "True" is what the row's Ready_Tgl reflects once the
        // update's event reaches the scene.
        var ready = new Dictionary<string, PlayerDataObject> { { "Ready", new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "True") } };
        await LobbyService.Instance.UpdatePlayerAsync(lobby.Id, "Bob", new UpdatePlayerOptions { Data = ready });
        Assert.True(Entries(ui)[1].Q<Toggle>("Ready_Tgl", null).value);

        LobbyHost.Click(LobbyHost.Root(ui).Q("StartReady_Btn", null));
        Assert.True(SceneManager.GetSceneByName("StartPopup").isLoaded);
        // The attacker is drawn at random among the players.
        Assert.Single(Entries(ui), e => e.Q<Toggle>("IsCat_Tgl", null).value);
        // The Start button sits in the StartPopup scene that was just loaded, so its root comes
        // from that scene's StartPopUpUI component.
        LobbyHost.Click(LobbyHost.Root(UnityEngine.Object.FindFirstObjectByType<StartPopUpUI>()).Q("Start_Btn", null));

        Assert.Equal("Intermission", SceneManager.GetActiveScene().name);
        Lobby after = await LobbyService.Instance.GetLobbyAsync(lobby.Id);
        Assert.True(after.IsLocked);
        Assert.Equal(after.Data["RelayCode"].Value, codeSeenAtLock);
        // The host's transport holds the allocation that the lobby's code joins.
        Guid allocation = (await RelayService.Instance.JoinAllocationAsync(codeSeenAtLock)).AllocationId;
        // Joining by the code must resolve to the very allocation that the host's UnityTransport
        // was configured with.
        Assert.Equal(allocation, NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.AllocationId);
    }

    [Fact]
    public async Task AClientJoinsTheRelayByTheLobbysCodeWhenTheHostLocks()
    {
        Lobby lobby = LobbyHost.CreateLobby("Ann", GameMode.PvE);
        // A maximum of 3 connections, matching a four-player lobby that includes the host.
        Allocation host = await RelayService.Instance.CreateAllocationAsync(3);
        string code = await RelayService.Instance.GetJoinCodeAsync(host.AllocationId);
        await Join(lobby, "Bob");
        // Setting the current lobby and the Client type before the scene opens makes the scene
        // react to the lock as a joining client, not as the host.
        NetworkingControl.LobbyInstance.currentLobby = await LobbyService.Instance.GetLobbyAsync(lobby.Id);
        NetworkingControl.LobbyInstance.playerType = GameType.Client;
        LobbyHost.OpenLobbyScene();

        // As the host's start does: the code goes into the lobby, then the lobby is locked.
        var data = new Dictionary<string, DataObject> { { "RelayCode", new DataObject(DataObject.VisibilityOptions.Member, code) } };
        await LobbyService.Instance.UpdateLobbyAsync(lobby.Id, new UpdateLobbyOptions { Data = data, IsLocked = true });
        // After the locking update, the client's transport must point at the host's allocation,
        // which it found through the code.
        Assert.Equal(host.AllocationId, NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.AllocationId);
    }

    [Theory]
    [InlineData(GameMode.PvE, "Rand")]
    [InlineData(GameMode.PvP, "Claim")]
    [InlineData(GameMode.Raid, "None")]
    public void HostModeSetsTheAttackerAssignment(GameMode mode, string assignment)
    {
        LobbyHost.CreateLobby("Ann", mode);
        LobbyUI ui = LobbyHost.OpenLobbyScene();
        // The field is private, so it is read by reflection; ToString gives the enum member's
        // name, such as "Rand".
        object assigned = typeof(LobbyControl).GetField("attackerAssignType", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.GetComponent<LobbyControl>());
        Assert.Equal(assignment, assigned.ToString());
        DropdownField raids = LobbyHost.Root(ui).Q<DropdownField>("Raid_Drp", null);
        // The raid dropdown is shown only in Raid mode and is hidden in every other mode.
        Assert.Equal(mode == GameMode.Raid ? DisplayStyle.Flex : DisplayStyle.None, raids.style.display);
        if (mode == GameMode.Raid)
        {
            // Picking the third choice, at index 2, must write 2 into levelID on the
            // PersistentInfo that serves as the NetworkManager singleton.
            raids.value = raids.choices[2];
            Assert.Equal(2, ((PersistentInfo)Unity.Netcode.NetworkManager.Singleton).levelID.Value);
        }
    }

    [Fact]
    public async Task HostKicksAPlayerAndResizesTheLobby()
    {
        Lobby lobby = LobbyHost.CreateLobby("Ann", GameMode.PvE);
        LobbyUI ui = LobbyHost.OpenLobbyScene();
        await Join(lobby, "Bob");
        // The host's own row has no kick button, so a Button lookup on row 0 returns null.
        Assert.Null(Entries(ui)[0].Q<Button>(null, null));
        // Kicking Bob removes him from both the UI and the service's player list, and the count
        // drops to 1/4.
        LobbyHost.Click(Entries(ui)[1].Q<Button>(null, null));
        Assert.Single(Entries(ui));
        Assert.Single((await LobbyService.Instance.GetLobbyAsync(lobby.Id)).Players);
        Assert.Equal("Connected: 1/4", LobbyHost.Root(ui).Q<Label>("PlayerCount_Label", null).text);

        // An empty string signals that the resize succeeded, after which the label shows the new
        // maximum of 3.
        Assert.Equal("", await ui.GetComponent<LobbyControl>().ChangeLobbySize(3));
        Assert.Equal("Connected: 1/3", LobbyHost.Root(ui).Q<Label>("PlayerCount_Label", null).text);
        Assert.True(LobbyHost.Root(ui).Q("Return_Btn", null).enabledSelf);
    }

    [Fact]
    public async Task DeletedLobbyShowsTheDisconnectionOverlay()
    {
        Lobby lobby = LobbyHost.CreateLobby("Ann", GameMode.PvE);
        LobbyHost.OpenLobbyScene();
        await LobbyService.Instance.DeleteLobbyAsync(lobby.Id);
        // Deleting the lobby from the service side must load the overlay, show the deletion
        // message and clear the current lobby.
        Assert.True(SceneManager.GetSceneByName("Lobby_DisconnectionOverlay").isLoaded);
        Assert.Equal("Lobby was deleted :(", LobbyHost.Root(UnityEngine.Object.FindFirstObjectByType<Generics.MenuPopUp>()).Q<Label>(null, null).text);
        Assert.Null(NetworkingControl.LobbyInstance.currentLobby);
    }
}
