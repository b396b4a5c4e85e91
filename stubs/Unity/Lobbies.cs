// Plain stand-in for Unity Gaming Services Lobby (Unity.Services.Lobbies): keeps lobbies in memory and raises their change events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies.Models
{
    public class DataObject
    {
        public enum VisibilityOptions { Public, Member, Private }
        /// <summary>
        /// The visibility is dropped, so anyone holding the lobby can read every value here; the
        /// real service hides Member values from non-members and Private values from all but their
        /// owner.
        /// </summary>
        public DataObject(VisibilityOptions visibility, string value = null) { Value = value; }
        public string Value { get; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions { Public, Member, Private }
        public PlayerDataObject(VisibilityOptions visibility, string value = null) { Value = value; }
        public string Value { get; }
    }

    public class Player
    {
        public Player(string id = null, Dictionary<string, PlayerDataObject> data = null)
        {
            Id = id;
            Data = data ?? new Dictionary<string, PlayerDataObject>();
        }
        public string Id { get; }
        public Dictionary<string, PlayerDataObject> Data { get; }
        internal Player Copy() { return new Player(Id, new Dictionary<string, PlayerDataObject>(Data)); }
    }

    public class Lobby
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string LobbyCode { get; internal set; }
        public string HostId { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsLocked { get; internal set; }
        public List<Player> Players { get; internal set; } = new List<Player>();
        public Dictionary<string, DataObject> Data { get; internal set; } = new Dictionary<string, DataObject>();

        internal void CopyFrom(Lobby l)
        {
            Id = l.Id; Name = l.Name; LobbyCode = l.LobbyCode; HostId = l.HostId; MaxPlayers = l.MaxPlayers; IsLocked = l.IsLocked;
            Players = l.Players.Select(p => p.Copy()).ToList();
            Data = new Dictionary<string, DataObject>(l.Data);
        }
        internal Lobby Copy() { Lobby l = new Lobby(); l.CopyFrom(this); return l; }
    }
}

namespace Unity.Services.Lobbies
{
    public class CreateLobbyOptions
    {
        public Player Player { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }
    public class JoinLobbyByIdOptions { public Player Player { get; set; } }
    public class UpdatePlayerOptions { public Dictionary<string, PlayerDataObject> Data { get; set; } }
    public class UpdateLobbyOptions
    {
        public int? MaxPlayers { get; set; }
        public bool? IsLocked { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class LobbyServiceException : Exception
    {
        /// <summary>
        /// Only a message is set here; the real exception also carries a Reason code, such as
        /// LobbyFull or LobbyNotFound.
        /// </summary>
        public LobbyServiceException(string message) : base(message) { }
    }

    public enum LobbyEventConnectionState { Unsynced, Error }

    public class LobbyEventCallbacks
    {
        public event Action<ILobbyChanges> LobbyChanged;
        public event Action KickedFromLobby;
        public event Action LobbyDeleted;
        /// <summary>
        /// This stub never raises it; the real service reports changes in the event connection's
        /// state here.
        /// </summary>
        public event Action<LobbyEventConnectionState> LobbyEventConnectionStateChanged;
        internal void Changed(ILobbyChanges changes) { LobbyChanged?.Invoke(changes); }
        internal void Kicked() { KickedFromLobby?.Invoke(); }
        internal void Deleted() { LobbyDeleted?.Invoke(); }
    }

    public interface ILobbyEvents { Task UnsubscribeAsync(); }

    public class ChangedLobbyValue<T>
    {
        public bool Changed { get; internal set; }
        public T Value { get; internal set; }
    }

    public class LobbyPlayerJoined
    {
        public int PlayerIndex { get; internal set; }
    }

    public class LobbyPlayerChanges { }

    public interface ILobbyChanges
    {
        ChangedLobbyValue<List<int>> PlayerLeft { get; }
        ChangedLobbyValue<List<LobbyPlayerJoined>> PlayerJoined { get; }
        ChangedLobbyValue<Dictionary<int, LobbyPlayerChanges>> PlayerData { get; }
        ChangedLobbyValue<bool> IsLocked { get; }
        void ApplyToLobby(Lobby lobby);
    }

    // Indices of left players refer to the lobby before the change, all others to the lobby after it.
    internal class LobbyChanges : ILobbyChanges
    {
        private readonly Lobby after;
        public LobbyChanges(Lobby after) { this.after = after.Copy(); }
        public ChangedLobbyValue<List<int>> PlayerLeft { get; } = new ChangedLobbyValue<List<int>>();
        public ChangedLobbyValue<List<LobbyPlayerJoined>> PlayerJoined { get; } = new ChangedLobbyValue<List<LobbyPlayerJoined>>();
        public ChangedLobbyValue<Dictionary<int, LobbyPlayerChanges>> PlayerData { get; } = new ChangedLobbyValue<Dictionary<int, LobbyPlayerChanges>>();
        public ChangedLobbyValue<bool> IsLocked { get; } = new ChangedLobbyValue<bool>();
        public void ApplyToLobby(Lobby lobby) { lobby.CopyFrom(after); }
    }

    public class LobbyService
    {
        private class Subscription : ILobbyEvents
        {
            public string LobbyId, PlayerId;
            public LobbyEventCallbacks Callbacks;
            public Task UnsubscribeAsync() { Instance.subscriptions.Remove(this); return Task.CompletedTask; }
        }

        private readonly Dictionary<string, Lobby> lobbies = new Dictionary<string, Lobby>();
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly Random random = new Random();
        public static LobbyService Instance { get; } = new LobbyService();

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            Lobby lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"), Name = lobbyName, MaxPlayers = maxPlayers, HostId = options.Player.Id,
                LobbyCode = new string(Enumerable.Range(0, 6).Select(i => (char)('A' + random.Next(26))).ToArray()),
                Data = options.Data ?? new Dictionary<string, DataObject>()
            };
            lobby.Players.Add(options.Player.Copy());
            lobbies[lobby.Id] = lobby;
            return Task.FromResult(lobby.Copy());
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId) { return Task.FromResult(Find(lobbyId).Copy()); }
        public Task<Lobby> ReconnectToLobbyAsync(string lobbyId) { return GetLobbyAsync(lobbyId); }

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options)
        {
            Lobby lobby = Find(lobbyId);
            if (lobby.IsLocked || lobby.Players.Count >= lobby.MaxPlayers) throw new LobbyServiceException("Lobby is locked or full");
            lobby.Players.Add(options.Player.Copy());
            LobbyChanges changes = new LobbyChanges(lobby);
            changes.PlayerJoined.Changed = true;
            changes.PlayerJoined.Value = new List<LobbyPlayerJoined> { new LobbyPlayerJoined { PlayerIndex = lobby.Players.Count - 1 } };
            return Raise(lobby, changes);
        }

        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options)
        {
            Lobby lobby = Find(lobbyId);
            int index = lobby.Players.FindIndex(p => p.Id == playerId);
            if (index < 0) throw new LobbyServiceException("Player not found");
            foreach (KeyValuePair<string, PlayerDataObject> pair in options.Data) lobby.Players[index].Data[pair.Key] = pair.Value;
            LobbyChanges changes = new LobbyChanges(lobby);
            changes.PlayerData.Changed = true;
            // The LobbyPlayerChanges given here is empty; the real one describes which of the
            // player's data changed.
            changes.PlayerData.Value = new Dictionary<int, LobbyPlayerChanges> { { index, new LobbyPlayerChanges() } };
            return Raise(lobby, changes);
        }

        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            // There is no host check here or in DeleteLobbyAsync, so any caller may change or
            // delete the lobby; the real service allows this only to the host.
            Lobby lobby = Find(lobbyId);
            lobby.MaxPlayers = options.MaxPlayers ?? lobby.MaxPlayers;
            foreach (KeyValuePair<string, DataObject> pair in options.Data ?? new Dictionary<string, DataObject>()) lobby.Data[pair.Key] = pair.Value;
            bool locked = options.IsLocked ?? lobby.IsLocked;
            bool lockChanged = locked != lobby.IsLocked;
            lobby.IsLocked = locked;
            LobbyChanges changes = new LobbyChanges(lobby);
            changes.IsLocked.Changed = lockChanged;
            changes.IsLocked.Value = lockChanged && locked;
            return Raise(lobby, changes);
        }

        // A player removed by someone else is told that it was kicked.
        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            Lobby lobby = Find(lobbyId);
            int index = lobby.Players.FindIndex(p => p.Id == playerId);
            if (index < 0) throw new LobbyServiceException("Player not found");
            lobby.Players.RemoveAt(index);
            foreach (Subscription s in subscriptions.Where(s => s.LobbyId == lobbyId && s.PlayerId == playerId).ToList())
            {
                subscriptions.Remove(s);
                if (playerId != AuthenticationService.Instance.PlayerId) s.Callbacks.Kicked();
            }
            LobbyChanges changes = new LobbyChanges(lobby);
            changes.PlayerLeft.Changed = true;
            changes.PlayerLeft.Value = new List<int> { index };
            return Raise(lobby, changes);
        }

        public Task DeleteLobbyAsync(string lobbyId)
        {
            Find(lobbyId);
            lobbies.Remove(lobbyId);
            foreach (Subscription s in subscriptions.Where(s => s.LobbyId == lobbyId).ToList())
            {
                subscriptions.Remove(s);
                s.Callbacks.Deleted();
            }
            return Task.CompletedTask;
        }

        public Task<ILobbyEvents> SubscribeToLobbyEventsAsync(string lobbyId, LobbyEventCallbacks callbacks)
        {
            Find(lobbyId);
            Subscription s = new Subscription { LobbyId = lobbyId, PlayerId = AuthenticationService.Instance.PlayerId, Callbacks = callbacks };
            subscriptions.Add(s);
            return Task.FromResult<ILobbyEvents>(s);
        }

        private Lobby Find(string lobbyId)
        {
            if (lobbyId == null || !lobbies.TryGetValue(lobbyId, out Lobby lobby)) throw new LobbyServiceException("Lobby not found");
            return lobby;
        }

        private Task<Lobby> Raise(Lobby lobby, LobbyChanges changes)
        {
            // Callbacks run synchronously inside the call, before its task completes; the real
            // service delivers lobby events later over its event connection.
            foreach (Subscription s in subscriptions.Where(s => s.LobbyId == lobby.Id).ToList()) s.Callbacks.Changed(changes);
            return Task.FromResult(lobby.Copy());
        }
    }
}
