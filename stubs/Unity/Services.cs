// Plain stand-in for Unity Gaming Services Relay and Authentication, and for Unity Netcode and its transport: in memory, no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public string PlayerId { get; private set; }
        public Task SignInAnonymouslyAsync()
        {
            // Each call makes a new player id here; the real anonymous sign-in reuses a cached
            // session, so the same device keeps its player id.
            PlayerId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation { public Guid AllocationId { get; internal set; } }
    public class JoinAllocation { public Guid AllocationId { get; internal set; } }
}

namespace Unity.Services.Relay
{
    using Unity.Services.Relay.Models;

    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public class RelayService
    {
        private readonly Dictionary<string, Guid> joinCodes = new Dictionary<string, Guid>();
        private readonly System.Random random = new System.Random();
        public static RelayService Instance { get; } = new RelayService();

        /// <summary>
        /// maxConnections is ignored and nothing is reserved here; the real service rejects counts
        /// outside its limits.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            return Task.FromResult(new Allocation { AllocationId = Guid.NewGuid() });
        }
        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            string code = new string(Enumerable.Range(0, 6).Select(i => (char)('A' + random.Next(26))).ToArray());
            joinCodes[code] = allocationId;
            return Task.FromResult(code);
        }
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (joinCode == null || !joinCodes.TryGetValue(joinCode, out Guid id)) throw new RelayServiceException("Join code not found");
            return Task.FromResult(new JoinAllocation { AllocationId = id });
        }
    }
}

namespace Unity.Networking.Transport.Relay
{
    using Unity.Services.Relay.Models;

    // What a transport needs to reach the relay: here the allocation's id, whatever the connection type.
    public struct RelayServerData
    {
        public RelayServerData(Allocation allocation, string connectionType) { AllocationId = allocation.AllocationId; }
        public RelayServerData(JoinAllocation allocation, string connectionType) { AllocationId = allocation.AllocationId; }
        public Guid AllocationId { get; }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    using Unity.Networking.Transport.Relay;

    // Keeps the relay it was given; the stand-in lets it be read back.
    public class UnityTransport : MonoBehaviour
    {
        public RelayServerData RelayServerData { get; private set; }
        public void SetRelayServerData(RelayServerData serverData) { RelayServerData = serverData; }
    }
}

namespace Unity.Netcode
{
    public class NetworkVariable<T>
    {
        public T Value { get; set; }
    }

    // The host loads the scene; with no network here, clients do not follow.
    public class NetworkSceneManager
    {
        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode) { UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode); }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public NetworkSceneManager SceneManager { get; } = new NetworkSceneManager();

        private void Awake() { Singleton = this; }
        /// <summary>
        /// Only IsServer is set here; nothing listens, and none of Netcode's callbacks or spawning
        /// happen.
        /// </summary>
        public bool StartHost() { IsServer = true; return true; }
        public bool StartClient() { return true; }
        public void Shutdown() { IsServer = false; }
    }
}
