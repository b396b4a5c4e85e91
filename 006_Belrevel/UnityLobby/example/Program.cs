/*
 * Runs a scripted host session against the lobby scene and prints what its UI shows after each
 * step. Main signs in and creates the lobby, has LobbyHost build the scene and run the scripts'
 * lifecycle messages, then uses the lobby service to add a second, ready player and clicks the
 * host's buttons, calling Show after each step. Add, OpenLobbyScene and CloseScene share the
 * sceneObjects list. CreateLobby sets the lobby and the host role on
 * NetworkingControl.LobbyInstance before the scene is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GamePrefs;
using Generics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;

// Does the engine's part for the lobby scene: builds its objects, fills the serialized fields and calls the scripts' messages.
public static class LobbyHost
{
    /// <summary>
    /// Every object Add builds, in creation order; it is static, so it lasts across calls until
    /// CloseScene empties it.
    /// </summary>
    private static readonly List<GameObject> sceneObjects = new List<GameObject>();

    /// <summary>
    /// Five member-visible values a lobby player starts with: the name, the game mode as its
    /// integer text, Ready and Attacker as "False", and Team as "1". Both the host and the joining
    /// player in Main get them.
    /// </summary>
    public static Dictionary<string, PlayerDataObject> PlayerData(string playerName, GameMode mode)
    {
        Dictionary<string, PlayerDataObject> data = new Dictionary<string, PlayerDataObject>();
        foreach (var pair in new[] { ("PlayerName", playerName), ("GameMode", ((int)mode).ToString()), ("Ready", "False"), ("Attacker", "False"), ("Team", "1") })
            data[pair.Item1] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, pair.Item2);
        return data;
    }

    // What the main menu did before the lobby scene: sign in and create a lobby as its host.
    public static Lobby CreateLobby(string hostName, GameMode mode)
    {
        // Wait and Result block until each call completes, so PlayerId is set when the next line
        // reads it.
        AuthenticationService.Instance.SignInAnonymouslyAsync().Wait();
        Player host = new Player(AuthenticationService.Instance.PlayerId, PlayerData(hostName, mode));
        // A lobby of at most 4 players, with the host as its first player.
        Lobby lobby = LobbyService.Instance.CreateLobbyAsync(hostName + "'s lobby", 4, new CreateLobbyOptions { Player = host }).Result;
        NetworkingControl.LobbyInstance.currentLobby = lobby;
        NetworkingControl.LobbyInstance.playerType = GameType.Host;
        return lobby;
    }

    // Builds the scene, then calls Awake and OnEnable on each object and Start on all, in the engine's order.
    public static LobbyUI OpenLobbyScene()
    {
        SceneManager.LoadScene("Lobby");
        GameObject network = Add("NetworkManager");
        network.AddComponent<PersistentInfo>();
        network.AddComponent<UnityTransport>();
        Add("SceneHandler").AddComponent<SceneHandler>();
        Add("Lobby_DisconnectionOverlay", "MenuPopUp").AddComponent<MenuPopUp>();
        StartPopUpUI startPopUp = Add("StartPopup", "StartPopup").AddComponent<StartPopUpUI>();
        GameObject lobby = Add("Lobby", "LobbyUI");
        LobbyUI ui = lobby.AddComponent<LobbyUI>();
        LobbyControl control = lobby.AddComponent<LobbyControl>();
        // These private fields are filled before the Awake loop, so the scripts already have them
        // when their messages run.
        SetField(ui, "playerLobbyEntryUXML", Resources.Load<VisualTreeAsset>("PlayerLobbyEntry"));
        SetField(control, "startPopUpUI", startPopUp);
        // SendMessage calls the method on every component of the object. Each object gets Awake
        // and then OnEnable before the next object does.
        foreach (GameObject g in sceneObjects)
        {
            g.SendMessage("Awake");
            g.SendMessage("OnEnable");
        }
        // Start is sent only after every object has had Awake and OnEnable.
        foreach (GameObject g in sceneObjects) g.SendMessage("Start");
        return ui;
    }

    /// <summary>
    /// Destroys each recorded object and clears the list, so a later OpenLobbyScene starts empty.
    /// It also drops every listener on RelayInstance.OnRelayDetailsSet.
    /// </summary>
    public static void CloseScene()
    {
        foreach (GameObject g in sceneObjects) UnityEngine.Object.Destroy(g);
        sceneObjects.Clear();
        NetworkingControl.RelayInstance.OnRelayDetailsSet.RemoveAllListeners();
    }

    /// <summary>
    /// The component's object needs a UIDocument, as objects built by Add with a view have; without
    /// one GetComponent returns null and this line throws.
    /// </summary>
    public static VisualElement Root(Component c) { return c.GetComponent<UIDocument>().rootVisualElement; }

    public static void Click(VisualElement button) { button.SendEvent(new ClickEvent()); }

    /// <summary>
    /// View names a VisualTreeAsset loaded from Resources; when it is null the object gets no
    /// UIDocument.
    /// </summary>
    private static GameObject Add(string name, string view = null)
    {
        GameObject g = new GameObject(name);
        if (view != null) g.AddComponent<UIDocument>().visualTreeAsset = Resources.Load<VisualTreeAsset>(view);
        sceneObjects.Add(g);
        return g;
    }

    private static void SetField(object target, string field, object value)
    {
        // A field name that doesn't exist makes GetField return null, and the SetValue call then
        // throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}

public static class Program
{
    public static void Main()
    {
        Lobby lobby = LobbyHost.CreateLobby("Ann", GameMode.PvE);
        LobbyUI ui = LobbyHost.OpenLobbyScene();
        Show(ui, "Lobby open");

        // A second player joins from another machine and readies up.
        LobbyService.Instance.JoinLobbyByIdAsync(lobby.Id, new JoinLobbyByIdOptions { Player = new Player("bob", LobbyHost.PlayerData("Bob", GameMode.PvE)) }).Wait();
        UpdatePlayerOptions ready = new UpdatePlayerOptions { Data = new Dictionary<string, PlayerDataObject> { { "Ready", new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "True") } } };
        LobbyService.Instance.UpdatePlayerAsync(lobby.Id, "bob", ready).Wait();
        Show(ui, "Bob joined and is ready");

        LobbyHost.Click(LobbyHost.Root(ui).Q("StartReady_Btn", null));
        Show(ui, "Host clicked All Ready");

        // The StartPopUpUI that OpenLobbyScene added to the StartPopup object.
        LobbyHost.Click(LobbyHost.Root(UnityEngine.Object.FindFirstObjectByType<StartPopUpUI>()).Q("Start_Btn", null));
        Show(ui, "Host clicked Start in the popup");
    }

    /// <summary>
    /// Prints the step, the four header labels, and a row for each entry in the player list with
    /// its name and its Ready and IsCat toggles. It ends with the start button's text and enabled
    /// state, whether the StartPopup scene is loaded, and the active scene's name.
    /// </summary>
    private static void Show(LobbyUI ui, string step)
    {
        VisualElement root = LobbyHost.Root(ui);
        Console.WriteLine("== " + step);
        foreach (string label in new[] { "Name_Label", "Code_Label", "PlayerCount_Label", "Status_Label" })
            Console.WriteLine("  " + root.Q<Label>(label, null).text);
        // The first Label found in an entry is printed as the player's name.
        foreach (VisualElement entry in root.Q("PlayerList_ScrollView", null).Children())
            Console.WriteLine("  player: {0,-12} ready={1} attacker={2}", entry.Q<Label>(null, null).text, entry.Q<Toggle>("Ready_Tgl", null).value, entry.Q<Toggle>("IsCat_Tgl", null).value);
        Console.WriteLine("  [{0}] enabled={1}   start popup open={2}   scene={3}", root.Q<Button>("StartReady_Btn", null).text,
            root.Q("StartReady_Btn", null).enabledSelf, SceneManager.GetSceneByName("StartPopup").isLoaded, SceneManager.GetActiveScene().name);
    }
}
