// Stand-in for the engine's packages Netcode for GameObjects (Unity.Netcode, its UnityTransport),
// Unity.Collections and Unity.Mathematics, which are not here. There is no wire: an RPC is a plain
// local call, and the example or a test plays the network's part through ConnectClient and
// DisconnectClient on the server; a client that starts is connected at once and gets its own spawned
// player object (NetworkConfig.PlayerPrefab).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();
        public readonly NetworkTimeSystem NetworkTimeSystem = new NetworkTimeSystem();
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsConnectedClient { get; private set; }
        /// <summary>
        /// Always false in this stub; in Netcode this is true while a shutdown started by Shutdown
        /// is still under way.
        /// </summary>
        public bool ShutdownInProgress => false;
        public ulong LocalClientId { get; private set; }
        public NetworkClient LocalClient { get; private set; }
        public NetworkTime ServerTime => new NetworkTime(NetworkTimeSystem.ServerTime);
        ulong nextClientId = 1;

        void Awake() => Singleton = this;

        public bool StartServer()
        {
            IsServer = true;
            LocalClientId = 0;
            NetworkTimeSystem.startedAt = Time.time;
            return true;
        }

        public bool StartHost()
        {
            StartServer();
            IsClient = IsConnectedClient = true;
            LocalClient = Connect(0, NetworkConfig.PlayerPrefab);
            return true;
        }

        public bool StartClient()
        {
            IsClient = IsConnectedClient = true;
            // A client always takes id 1 here, whereas in Netcode the server assigns the id while
            // the client connects.
            LocalClientId = 1;
            NetworkTimeSystem.startedAt = Time.time;
            LocalClient = new NetworkClient { ClientId = 1, PlayerObject = Spawn(NetworkConfig.PlayerPrefab, 1) };
            return true;
        }

        public void Shutdown()
        {
            if (LocalClient != null) { LocalClient.PlayerObject.gameObject.SetActive(false); }
            IsServer = IsClient = IsConnectedClient = false;
            LocalClient = null;
            ConnectedClients.Clear();
        }

        /// <summary>The network's part on a server: a client connects with its player object.</summary>
        public ulong ConnectClient(GameObject playerObject)
        {
            ulong clientId = nextClientId++;
            Connect(clientId, playerObject);
            return clientId;
        }

        /// <summary>A client drops: the server forgets it.</summary>
        public void DisconnectClient(ulong clientId)
        {
            if (ConnectedClients.Remove(clientId)) { OnClientDisconnectCallback?.Invoke(clientId); }
        }

        NetworkClient Connect(ulong clientId, GameObject playerObject)
        {
            NetworkClient client = new NetworkClient { ClientId = clientId, PlayerObject = Spawn(playerObject, clientId) };
            ConnectedClients[clientId] = client;
            OnClientConnectedCallback?.Invoke(clientId);
            return client;
        }

        static NetworkObject Spawn(GameObject playerObject, ulong owner)
        {
            playerObject.SetActive(true);
            NetworkObject networkObject = playerObject.GetComponent<NetworkObject>();
            networkObject.OwnerClientId = owner;
            foreach (NetworkBehaviour behaviour in playerObject.components.OfType<NetworkBehaviour>())
            {
                behaviour.OnNetworkSpawn();
            }
            return networkObject;
        }
    }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkClient
    {
        public ulong ClientId { get; internal set; }
        public NetworkObject PlayerObject { get; internal set; }
    }

    public class NetworkTimeSystem
    {
        internal float startedAt;
        public double ServerTime => Time.time - startedAt;
    }

    public struct NetworkTime
    {
        public NetworkTime(double time) { FixedTime = time; }
        public double FixedTime { get; }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; internal set; }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager.IsServer;
        public bool IsClient => NetworkManager.IsClient;
        public bool IsOwner => OwnerClientId == NetworkManager.LocalClientId;
        public ulong OwnerClientId => GetComponent<NetworkObject>().OwnerClientId;

        public virtual void OnNetworkSpawn() { }
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }

    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T> : IDisposable
    {
        /// <summary>
        /// The read and write permissions are ignored, and a new Value reaches no other peer;
        /// Netcode's NetworkVariable checks who may write and sends a server-written value on to
        /// clients.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            Value = value;
        }

        public T Value { get; set; }

        public void Dispose() { }
    }

    public class ClientRpcAttribute : Attribute { }

    public class ServerRpcAttribute : Attribute { }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData;

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };
        }
    }
}

namespace Unity.Collections
{
    /// <summary>Text of up to 32 bytes of UTF-8.</summary>
    public struct FixedString32Bytes
    {
        readonly string value;

        public FixedString32Bytes(string source)
        {
            // This stub allows up to 32 bytes of UTF-8, while the real FixedString32Bytes holds at
            // most 29 because it keeps its length and a terminator in the same 32 bytes.
            if (Encoding.UTF8.GetByteCount(source) > 32) { throw new ArgumentException("More than 32 bytes: " + source); }
            value = source;
        }

        public static implicit operator FixedString32Bytes(string source) => new FixedString32Bytes(source);

        public override string ToString() => value ?? "";
    }
}

namespace Unity.Mathematics
{
    public struct int2
    {
        public int x, y;

        public int2(int x, int y) { this.x = x; this.y = y; }
    }
}
