using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GamePrefs;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Xunit;

// The lobby scene as LobbyHost (the example's engine part) builds it, driven through its clicks and the lobby service.
public class LobbyTests : IDisposable
{
    public void Dispose() { LobbyHost.CloseScene(); }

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
        Assert.Equal("Connected: 2/4", LobbyHost.Root(ui).Q<Label>("PlayerCount_Label", null).text);
        var ready = new Dictionary<string, PlayerDataObject> { { "Ready", new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "True") } };
        await LobbyService.Instance.UpdatePlayerAsync(lobby.Id, "Bob", new UpdatePlayerOptions { Data = ready });
        Assert.True(Entries(ui)[1].Q<Toggle>("Ready_Tgl", null).value);

        LobbyHost.Click(LobbyHost.Root(ui).Q("StartReady_Btn", null));
        Assert.True(SceneManager.GetSceneByName("StartPopup").isLoaded);
        Assert.True(Entries(ui)[0].Q<Toggle>("IsCat_Tgl", null).value);
        LobbyHost.Click(LobbyHost.Root(UnityEngine.Object.FindFirstObjectByType<StartPopUpUI>()).Q("Start_Btn", null));

        Assert.Equal("Intermission", SceneManager.GetActiveScene().name);
        Lobby after = await LobbyService.Instance.GetLobbyAsync(lobby.Id);
        Assert.True(after.IsLocked);
        Assert.Equal(after.Data["RelayCode"].Value, codeSeenAtLock);
    }

    [Theory]
    [InlineData(GameMode.PvE, "Rand")]
    [InlineData(GameMode.PvP, "Claim")]
    [InlineData(GameMode.Raid, "None")]
    public void HostModeSetsTheAttackerAssignment(GameMode mode, string assignment)
    {
        LobbyHost.CreateLobby("Ann", mode);
        LobbyUI ui = LobbyHost.OpenLobbyScene();
        object assigned = typeof(LobbyControl).GetField("attackerAssignType", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.GetComponent<LobbyControl>());
        Assert.Equal(assignment, assigned.ToString());
        DropdownField raids = LobbyHost.Root(ui).Q<DropdownField>("Raid_Drp", null);
        Assert.Equal(mode == GameMode.Raid ? DisplayStyle.Flex : DisplayStyle.None, raids.style.display);
        if (mode == GameMode.Raid)
        {
            raids.value = raids.choices[2];
            Assert.Equal(2, ((PersistentInfo)Unity.Netcode.NetworkManager.Singleton).levelID.Value);
        }
    }

    [Fact]
    public async Task HostKicksAPlayer()
    {
        Lobby lobby = LobbyHost.CreateLobby("Ann", GameMode.PvE);
        LobbyUI ui = LobbyHost.OpenLobbyScene();
        await Join(lobby, "Bob");
        Assert.Null(Entries(ui)[0].Q<Button>(null, null));
        LobbyHost.Click(Entries(ui)[1].Q<Button>(null, null));
        Assert.Single(Entries(ui));
        Assert.Single((await LobbyService.Instance.GetLobbyAsync(lobby.Id)).Players);
        Assert.Equal("Connected: 1/4", LobbyHost.Root(ui).Q<Label>("PlayerCount_Label", null).text);
    }

    [Fact]
    public async Task DeletedLobbyShowsTheDisconnectionOverlay()
    {
        Lobby lobby = LobbyHost.CreateLobby("Ann", GameMode.PvE);
        LobbyHost.OpenLobbyScene();
        await LobbyService.Instance.DeleteLobbyAsync(lobby.Id);
        Assert.True(SceneManager.GetSceneByName("Lobby_DisconnectionOverlay").isLoaded);
        Assert.Equal("Lobby was deleted :(", LobbyHost.Root(UnityEngine.Object.FindFirstObjectByType<Generics.MenuPopUp>()).Q<Label>(null, null).text);
        Assert.Null(NetworkingControl.LobbyInstance.currentLobby);
    }
}
