/*
 * Wraps Unity's authentication, Lobby, Relay and Netcode calls behind static handlers shared for
 * the life of the program. LobbyHandler keeps currentLobby and replaces it with the service's
 * reply after each update, so later calls use the latest copy. Every LobbyHandler call needs
 * currentLobby to be set first. RelayHandler creates or joins a relay allocation, points the Unity
 * transport at it, starts Netcode as host or client, and then fires OnRelayDetailsSet.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Events;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Networking.Transport.Relay;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;

// The game's link to the lobby, relay and sign-in services, kept across scenes.
public class NetworkingControl
{
    /// <summary>
    /// Created once, when the type is first used, and shared by every caller.
    /// </summary>
    public static NetworkingControl Instance { get; } = new NetworkingControl();
    public static LobbyHandler LobbyInstance { get; } = new LobbyHandler();
    public static RelayHandler RelayInstance { get; } = new RelayHandler();
    public static AuthenticationHandler AuthenticationInstance { get; } = new AuthenticationHandler();

    public Task StopActiveNetworking()
    {
        // Shutdown runs synchronously; the task only lets callers await this call like the others.
        NetworkManager.Singleton.Shutdown();
        return Task.CompletedTask;
    }

    public class AuthenticationHandler
    {
        public string playerId => AuthenticationService.Instance.PlayerId;
    }

    public class LobbyHandler
    {
        public GameType playerType;
        public Lobby currentLobby;
        private ILobbyEvents lobbyEvents;

        public async Task SubscribeToLobbyEvents(LobbyEventCallbacks callbacks)
        {
            // Kept so LeaveLobby can unsubscribe later.
            lobbyEvents = await LobbyService.Instance.SubscribeToLobbyEventsAsync(currentLobby.Id, callbacks);
        }

        // Also called after a kick or a deletion, when the service no longer knows this player.
        public async Task LeaveLobby()
        {
            // Unsubscribes before leaving, so no lobby events arrive for a lobby this player has
            // left.
            if (lobbyEvents != null) await lobbyEvents.UnsubscribeAsync();
            lobbyEvents = null;
            try
            {
                // A failure from the service is ignored, so currentLobby is still cleared below.
                await LobbyService.Instance.RemovePlayerAsync(currentLobby.Id, AuthenticationInstance.playerId);
            }
            catch (LobbyServiceException) { }
            currentLobby = null;
        }

        public async Task ChangeLobbySize(int maxPlayers)
        {
            // Each update stores the returned lobby, keeping currentLobby current for the next
            // call.
            currentLobby = await LobbyService.Instance.UpdateLobbyAsync(currentLobby.Id, new UpdateLobbyOptions { MaxPlayers = maxPlayers });
        }

        // Updates the data of the local player, or of the player given.
        public async Task UpdatePlayerData(string key, string value, string playerId = null)
        {
            // Member visibility: only players in the lobby can read the value.
            UpdatePlayerOptions options = new UpdatePlayerOptions { Data = new Dictionary<string, PlayerDataObject> { { key, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, value) } } };
            // A null playerId means the signed-in player.
            currentLobby = await LobbyService.Instance.UpdatePlayerAsync(currentLobby.Id, playerId ?? AuthenticationInstance.playerId, options);
        }

        public async Task UpdateLobbyData(string key, string value)
        {
            UpdateLobbyOptions options = new UpdateLobbyOptions { Data = new Dictionary<string, DataObject> { { key, new DataObject(DataObject.VisibilityOptions.Member, value) } } };
            currentLobby = await LobbyService.Instance.UpdateLobbyAsync(currentLobby.Id, options);
        }

        public async Task LockLobby(bool locked)
        {
            currentLobby = await LobbyService.Instance.UpdateLobbyAsync(currentLobby.Id, new UpdateLobbyOptions { IsLocked = locked });
        }

        public async Task KickPlayerFromLobby(string playerId)
        {
            // currentLobby is not refreshed here, so it still lists the removed player until the
            // next update.
            await LobbyService.Instance.RemovePlayerAsync(currentLobby.Id, playerId);
        }
    }

    public class RelayHandler
    {
        public UnityEvent OnRelayDetailsSet = new UnityEvent();
        public string relayJoinCode;

        // The host does not count as one of the relay's connections.
        public async void SetRelayHostData(int maxPlayers)
        {
            // With maxPlayers 4, the allocation asks for 3 connections.
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxPlayers - 1);
            // The join code is what clients pass to SetRelayClientData.
            relayJoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            // The transport must point at the relay before Netcode starts; "dtls" selects the
            // encrypted connection type.
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(new RelayServerData(allocation, "dtls"));
            NetworkManager.Singleton.StartHost();
            // Callers cannot await this async void method, so this event is the only sign it
            // finished, and relayJoinCode is already set when it fires.
            OnRelayDetailsSet.Invoke();
        }

        public async void SetRelayClientData(string joinCode)
        {
            JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(new RelayServerData(allocation, "dtls"));
            // Stored to match the host side, so relayJoinCode holds the code in either role.
            relayJoinCode = joinCode;
            NetworkManager.Singleton.StartClient();
            OnRelayDetailsSet.Invoke();
        }
    }
}
