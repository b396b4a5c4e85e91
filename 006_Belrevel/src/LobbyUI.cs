/*
 * Wraps the lobby screen's UI Toolkit document. Awake looks up elements by name, and user input
 * leaves as UnityEvents that LobbyControl subscribes to, while LobbyControl calls the public
 * setters to show lobby state. Player rows are instantiated from a UXML template and tracked in
 * playerEntries by player id, so updates and removals find a row without searching the list. Start
 * and return click callbacks are registered in OnEnable and removed in OnDisable. The mission,
 * raid and allocation dropdowns are disabled for anyone who is not the host.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Events;
using Unity.Services.Lobbies.Models;

public class LobbyUI : MonoBehaviour
{
    private Label lobbyNameLabel;
    private Label lobbyCodeLabel;
    private Label playerCountLabel;
    private Label statusLabel;
    private DropdownField raidField;
    private DropdownField missionField;
    private DropdownField catAllocationField;
    private ScrollView playerList;
    private Toggle cpus;
    private Button startButton;
    private Button returnButton;
    private Button claimAttackerButton;

    /// <summary>
    /// Holds one row per player id. Add throws on a repeated id, and the indexer in
    /// RemovePlayerFromList throws on an unknown one.
    /// </summary>
    private Dictionary<string, VisualElement> playerEntries = new Dictionary<string, VisualElement>();

    /// <summary>
    /// Mirrors the start button state as last set through StartButtonEnable; DisableButtons and
    /// EnableButtons leave it unchanged.
    /// </summary>
    private bool enabledStart = true;

    [SerializeField]
    private VisualTreeAsset playerLobbyEntryUXML;
    public UnityEvent<string> KickPlayer;
    public UnityEvent GameReady;
    public UnityEvent AssignAttacker;
    public UnityEvent ReturnToMainMenu;
    public UnityEvent<int> ChangeMissionRaidId;
    public UnityEvent<bool> ChangeIncludeCPU;

    /// <summary>
    /// Awake runs before OnEnable, so these fields are set before OnEnable registers click
    /// callbacks on them. A name that is not found leaves its field null.
    /// </summary>
    private void Awake()
    {
        VisualElement rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
        this.lobbyNameLabel = rootVisualElement.Q("Name_Label", null) as Label;
        this.raidField = rootVisualElement.Q("Raid_Drp", null) as DropdownField;
        this.missionField = rootVisualElement.Q("Mission_Drp", null) as DropdownField;
        this.catAllocationField = rootVisualElement.Q("CatAllocation_Drp", null) as DropdownField;
        this.lobbyCodeLabel = rootVisualElement.Q("Code_Label", null) as Label;
        this.playerCountLabel = rootVisualElement.Q("PlayerCount_Label", null) as Label;
        this.statusLabel = rootVisualElement.Q("Status_Label", null) as Label;
        this.playerList = rootVisualElement.Q("PlayerList_ScrollView", null) as ScrollView;
        this.startButton = rootVisualElement.Q("StartReady_Btn", null) as Button;
        this.returnButton = rootVisualElement.Q("Return_Btn", null) as Button;
        this.claimAttackerButton = rootVisualElement.Q("ClaimAttacker_Btn", null) as Button;
        this.cpus = rootVisualElement.Q("CPU_Tgl", null) as Toggle;
        this.missionField.RegisterValueChangedCallback(this.ChangeMission);
        this.raidField.RegisterValueChangedCallback(this.ChangeRaid);
        this.cpus.RegisterValueChangedCallback(this.ChangeUseCPU);
    }
    private void OnEnable()
    {
        this.startButton.RegisterCallback<ClickEvent>(this.OnStartClicked, TrickleDown.NoTrickleDown);
        this.returnButton.RegisterCallback<ClickEvent>(this.OnReturnClicked, TrickleDown.NoTrickleDown);
        this.claimAttackerButton.RegisterCallback<ClickEvent>(new EventCallback<ClickEvent>(delegate (ClickEvent x)
        {
            this.AssignAttacker.Invoke();
        }), TrickleDown.NoTrickleDown);
        this.SetStatusLabelText("");
        if (!NetworkingControl.LobbyInstance.playerType.Equals(GameType.Host))
        {
            this.raidField.SetEnabled(false);
            this.missionField.SetEnabled(false);
            this.catAllocationField.SetEnabled(false);
        }
    }
    private void OnDisable()
    {
        this.startButton.UnregisterCallback<ClickEvent>(this.OnStartClicked, TrickleDown.NoTrickleDown);
        this.returnButton.UnregisterCallback<ClickEvent>(this.OnReturnClicked, TrickleDown.NoTrickleDown);
    }
    private void OnStartClicked(ClickEvent x)
    {
        this.GameReady.Invoke();
    }
    private void OnReturnClicked(ClickEvent x)
    {
        this.ReturnToMainMenu.Invoke();
    }
    /// <summary>
    /// Toggles display rather than visibility, so a hidden dropdown also takes no layout space.
    /// </summary>
    public void RaidVisible(bool visible)
    {
        this.raidField.style.display = (visible ? DisplayStyle.Flex : DisplayStyle.None);
    }
    public void MissionVisible(bool visible)
    {
        this.missionField.style.display = (visible ? DisplayStyle.Flex : DisplayStyle.None);
    }
    private void ChangeUseCPU(ChangeEvent<bool> changeEvent)
    {
        ChangeIncludeCPU.Invoke(changeEvent.newValue);
    }
    /// <summary>
    /// Sends the index of the picked entry within choices, so the third option gives 2.
    /// List.IndexOf gives -1 for a value that is not in the list.
    /// </summary>
    private void ChangeRaid(ChangeEvent<string> changeEvent)
    {
        ChangeMissionRaidId.Invoke(raidField.choices.IndexOf(changeEvent.newValue));
    }
    private void ChangeMission(ChangeEvent<string> changeEvent)
    {
        ChangeMissionRaidId.Invoke(missionField.choices.IndexOf(changeEvent.newValue));
    }
    public void SetLobbyName(string lobbyName)
    {
        this.lobbyNameLabel.text = "Lobby Name: " + lobbyName;
    }
    public void SetLobbyCode(string lobbyCode)
    {
        this.lobbyCodeLabel.text = "Lobby Code: " + lobbyCode;
    }
    public void UpdateConnectedPlayerCount(int current, int max)
    {
        this.playerCountLabel.text = string.Format("Connected: {0}/{1}", current, max);
    }
    /// <summary>
    /// Children() on a ScrollView lists its contentContainer, so Last() is the entry just added.
    /// The ready and IsCat toggles are disabled so they only display state. The row's first Button
    /// is the kick button: it is wired to KickPlayer with this player's id, or removed when
    /// showKick is false.
    /// </summary>
    public void AddPlayerToList(string playerID, string playerName, int teamNumber, bool showKick)
    {
        this.playerList.contentContainer.Add(this.playerLobbyEntryUXML.Instantiate());
        VisualElement visualElement = this.playerList.Children().Last();
        visualElement.Q<Toggle>("Ready_Tgl", null).SetEnabled(false);
        visualElement.Q<Toggle>("IsCat_Tgl", null).SetEnabled(false);
        this.playerEntries.Add(playerID, visualElement);
        if (visualElement != null)
        {
            if (showKick)
            {
                visualElement.Query<Button>(null, null).First().clickable.clicked += delegate ()
                {
                    this.KickPlayer.Invoke(playerID);
                };
            }
            else
            {
                visualElement.Query<Button>(null, null).First().RemoveFromHierarchy();
            }
            visualElement.Query<Label>(null, null).First().text = playerName;
            // The team dropdown receives the number as a string, so 1 becomes "1".
            visualElement.Query<DropdownField>(null, null).First().value = teamNumber.ToString();
        }
    }
    public void DisableButtons()
    {
        this.startButton.SetEnabled(false);
        this.returnButton.SetEnabled(false);
    }
    public void EnableButtons()
    {
        this.startButton.SetEnabled(true);
        this.returnButton.SetEnabled(true);
    }
    /// <summary>
    /// Ignores ids that have no row. isReady and isCat go through bool.Parse, so they must read
    /// "True" or "False" in any letter case. Any row with isCat true disables the claim button, and
    /// nothing here enables it again.
    /// </summary>
    public void UpdatePlayerInList(string playerID, string teamNumber, string isReady, string isCat)
    {
        if (this.playerEntries.ContainsKey(playerID))
        {
            VisualElement visualElement = this.playerEntries[playerID];
            visualElement.Query<DropdownField>(null, null).First().value = teamNumber;
            visualElement.Query<Toggle>("Ready_Tgl", null).First().value = bool.Parse(isReady);
            visualElement.Query<Toggle>("IsCat_Tgl", null).First().value = bool.Parse(isCat);
            if (bool.Parse(isCat))
            {
                this.AssignAttackerButtonEnable(false);
            }
        }
    }
    public void SetStatusLabelText(string text)
    {
        this.statusLabel.text = text;
    }
    public void SetStartButtonText(string buttonText)
    {
        this.startButton.text = buttonText;
    }
    public void AssignAttackerButtonEnable(bool interactable)
    {
        this.claimAttackerButton.SetEnabled(interactable);
    }
    public void StartButtonEnable(bool interactable)
    {
        // Record the state first so StartButtonIsEnabled can report it, since AssignAttacker reads
        // that value to restore the button afterwards.
        this.enabledStart = interactable;
        this.startButton.SetEnabled(interactable);
    }
    public bool StartButtonIsEnabled()
    {
        return this.enabledStart;
    }
    public void RemovePlayerFromList(string playerId)
    {
        playerEntries[playerId].RemoveFromHierarchy();
        playerEntries.Remove(playerId);
    }
}
