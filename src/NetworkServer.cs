/*
 * Runs the Netcode server and keeps a table of arcade stations and rooms, paired by index with UI
 * entries. When a client connects, it waits until the client's player object reports a computer
 * name or IP address, then gives the client a station. A disconnect only marks the station; Update
 * frees it about five seconds later and takes it out of its room. Until then, a client reporting
 * the same name and address can reclaim the station and is sent its room's settings by RPC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Unity.Mathematics;
using TMPro;

public class NetworkServer : MonoBehaviour
{
    [SerializeField]
    public string ipaddress = "127.0.0.1";

    [SerializeField]
    public ushort port = 12732;

    public Transform uiCanvas;
    public int testSpawnRate = 32;

    public GameObject m_networkObjectToSpawn;

    public NetworkObject[] m_networkObjects;

    NetworkManager networkManager;

    /// <summary>
    /// Counts rooms that are created, open and below maxStations. It reads instance.rooms rather
    /// than this object's list, so OnEnable must have set instance first.
    /// </summary>
    public int openRoomCount
    {
        get
        {
            int total = 0;
            List<NetworkServer.Room> list = instance.rooms;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].isCreated && list[i].open && list[i].openSpots())
                {
                    total++;
                }
            }
            return total;
        }
    }

    public List<StationUI> stationUIs = new List<StationUI>();
    public List<RoomUI> roomUIs = new List<RoomUI>();
    public List<ArcadeStation> stations = new List<ArcadeStation>();
    public List<Room> rooms = new List<Room>();
    public List<int> roomIDs = new List<int>();
    public List<string> ipAddressesConneected = new List<string>();
    public static NetworkServer instance;

    /// <summary>
    /// Rooms are reusable slots: CloseRoom resets a room instead of removing it, and CreateRoom
    /// claims the first slot whose isCreated is false. roomID is one-based, so a room sits at index
    /// roomID - 1 in rooms.
    /// </summary>
    [Serializable]
    public class Room
    {
        public bool isCreated;
        public int roomID;
        public string roomName;
        public string roomPUNID;
        public RoomUI roomUI;
        public int maxRaces;
        public int barriers;
        public int trackSelection;
        public List<ArcadeStation> stations = new List<ArcadeStation>();
        public bool open = true;
        public int maxStations = 1;
        public int nitros = 1;

        public bool sessionStarted;
        public float startTime;
        public float endTime;

        /// <summary>
        /// Room capacity is left to callers, who can check openSpots; this only records the room on
        /// the station and adds the station.
        /// </summary>
        public void JoinRoom(ArcadeStation station)
        {
            station.chosenRoomID = roomID;
            stations.Add(station);
        }

        /// <summary>
        /// Taking out the last station closes the room. The count check runs even when the station
        /// was not in the list, so calling this on a created but empty room also closes it.
        /// </summary>
        public void LeaveRoom(ArcadeStation station)
        {
            station.chosenRoomID = -1;
            stations.Remove(station);
            if (stations.Count <= 0)
            {
                CloseRoom();
            }
        }

        public void CloseRoom()
        {
            // When reached through LeaveRoom the list is already empty, so these resets only touch
            // stations when CloseRoom is called directly.
            foreach (ArcadeStation station in stations)
            {
                station.transmissionType = 1;
                station.vehicleSelection = -1;
                station.chosenRoomID = -1;
            }

            // reset room to defualt if its fully empty
            trackSelection = 0;
            nitros = 1;
            barriers = 0;
            maxRaces = 0;
            stations.Clear();
            open = false;
            isCreated = false;
            sessionStarted = false;
            startTime = 0f;
            endTime = 0f;
        }

        /// <summary>
        /// With maxStations 2, one station gives true and two give false.
        /// </summary>
        public bool openSpots()
        {
            if (stations.Count < maxStations)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// chosenRoomID holds a one-based room ID, or -1 for none. ipaddress and computerName are
    /// compared when a client reconnects, and clientID is the Netcode client currently holding the
    /// station.
    /// </summary>
    [Serializable]
    public class ArcadeStation
    {
        public bool isConnected;
        public bool accidentalDiscconected;
        public float timeToReconnect;
        public string roomID;
        public ulong clientID;
        public string computerName = "";
        public string ipaddress = "";

        public int chosenRoomID = -1;
        public int transmissionType;
        public int vehicleSelection;
        public StationUI stationUI;
    }

    private void OnEnable()
    {
        // The stations and rooms are made once; enabling again keeps them.
        for(int i = rooms.Count; i < 6; i++)
        {
            ArcadeStation newStation = new ArcadeStation();
            newStation.stationUI = stationUIs[i];

            Room newRoom = new Room();
            int roomID = i + 1;
            newRoom.roomID = roomID;
            newRoom.roomName = "Room " + roomID.ToString();
            newRoom.roomUI = roomUIs[i];
            newRoom.roomUI.roomUIID = roomID - 1;

            stations.Add(newStation);
            rooms.Add(newRoom);
        }

        // localIP is only logged. ipaddress is set by a second lookup whose First throws if the
        // host has no IPv4 address.
        if(IsAllLocal)
        {
            string localIP = "0.0.0.0";
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }
            UnityEngine.Debug.Log(localIP);
            ipaddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(
            f => f.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
            ).ToString();
        }
        instance = this;
        networkManager = GetComponent<NetworkManager>();
        // Connection data uses ipaddress and port with a listen address of 0.0.0.0. The callbacks
        // are attached before StartServer.
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData(ipaddress, port, "0.0.0.0");
        networkManager.OnClientConnectedCallback += NetworkManager_OnClientConnectedCallback;
        networkManager.OnClientDisconnectCallback += NetworkManager_OnClientDisconnectCallback;
        networkManager.StartServer();
    }

    private void NetworkManager_OnClientConnectedCallback(ulong clientID)
    {
        UnityEngine.Debug.Log("client connected!");
        // Assigning a station needs the client's name or address, which may not have arrived yet,
        // so the work moves to a coroutine.
        StartCoroutine(WaitForNetworkObject(clientID));
    }

    private void NetworkManager_OnClientDisconnectCallback(ulong clientID)
    {
        ArcadeStation station = null;
        for(int i = 0; i < stations.Count; i++)
        {
            if(stations[i].clientID == clientID)
            {
                station = stations[i];
                break;
            }
        }
        if (station != null)
        {
            // From here, Update frees the station once Time.time passes this deadline, unless
            // CreateArcadeStation reclaims it first.
            station.timeToReconnect = Time.time + 5f; // give at time for reconnect
            station.accidentalDiscconected = true;
        }
        UnityEngine.Debug.Log("client disconnected!");
    }

    public double last_Time;
    public bool IsAllLocal;
    private void Update()
    {
        if (networkManager.IsServer)
        {
            // The sweep runs at most once per second of server time. The break below frees at most
            // one expired station per sweep, so three expired stations take three sweeps.
            if (networkManager.NetworkTimeSystem.ServerTime - last_Time >= 1)
            {
                last_Time = networkManager.NetworkTimeSystem.ServerTime;
                for (int i = 0; i < stations.Count; i++)
                {
                    var station = stations[i];

                    if (station.accidentalDiscconected)
                    {                
                        if (station.timeToReconnect <= Time.time)
                        {
                            // Room IDs are one-based: a station in room 3 leaves rooms[2].
                            if (station.chosenRoomID != -1)
                            {
                                // leave the room
                                rooms[station.chosenRoomID - 1].LeaveRoom(station);
                            }

                            // These defaults (transmission 0, vehicle 0) differ from CloseRoom's
                            // (1 and -1) and overwrite them when LeaveRoom has just closed the
                            // room.
                            station.isConnected = false;
                            station.accidentalDiscconected = false;
                            station.timeToReconnect = 0f;
                            station.computerName = "";
                            station.ipaddress = "";
                            station.chosenRoomID = -1;
                            station.transmissionType = 0;
                            station.vehicleSelection = 0;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Polls every 0.1 s. The loop stops as soon as either the computer name or the IP address is
    /// non-empty.
    /// </summary>
    public IEnumerator WaitForNetworkObject(ulong clientID)
    {
        NetworkVariableTest networkVariableTest = null;
        if (NetworkManager.Singleton.ConnectedClients.TryGetValue(clientID, out var networkClient))
        {
            networkVariableTest = networkClient.PlayerObject.GetComponent<NetworkVariableTest>();
        }
        while (networkVariableTest.ClientComputerName.Value.ToString().Length == 0 && networkVariableTest.ClientIPAddress.Value.ToString().Length == 0)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log(networkVariableTest.ClientComputerName.Value.ToString());
        Debug.Log(networkVariableTest.ClientIPAddress.Value.ToString());
        Debug.Log("Found network!");
        CreateArcadeStation(clientID);
    }

    /// <summary>
    /// The first pass reclaims a station flagged accidentalDiscconected whose ipaddress and
    /// computerName match the client's values. Failing that, the second pass takes the first
    /// station that is not isConnected. If every station is taken, the client gets none.
    /// </summary>
    public void CreateArcadeStation(ulong clientID)
    {
        // first check if they were connected from the start then we can reconnect them.
        ArcadeStation stationFound = null;
        if (NetworkManager.Singleton.ConnectedClients.TryGetValue(clientID, out var networkClient))
        {
            var ip = networkClient.PlayerObject.GetComponent<NetworkVariableTest>().ClientIPAddress.Value.ToString();
            var compName = networkClient.PlayerObject.GetComponent<NetworkVariableTest>().ClientComputerName.Value.ToString();
            UnityEngine.Debug.Log("Checking ip and computername: " + ip + " " + compName);
            for(int i = 0; i<stations.Count; i++)
            {
                if(stations[i].ipaddress == ip && stations[i].computerName == compName && stations[i].accidentalDiscconected)
                {
                    // match found
                    UnityEngine.Debug.Log("found match");
                    stations[i].accidentalDiscconected = false;
                    stationFound = stations[i];
                    stationFound.clientID = clientID;
                    stationFound.stationUI.clientStation = stationFound;

                    // send them back into the room they were originally in, if they were in one
                    int roomID = stationFound.chosenRoomID; // selected room id
                    if (roomID == -1)
                    {
                        break;
                    }
                    UnityEngine.Debug.Log("reentering room: " + roomID);
                    int barr = rooms[roomID - 1].barriers;
                    int nitro = rooms[roomID - 1].nitros;
                    // Before the RPC, track and vehicle are shifted down by one and transmission
                    // is flipped (0 sends 1, anything else sends 0). multiPlayer is 0 only when
                    // maxStations is 1.
                    int track = rooms[roomID - 1].trackSelection - 1;
                    int maxrace = rooms[roomID - 1].maxRaces;
                    int vehicle = stationFound.vehicleSelection - 1;
                    int trans = (stationFound.transmissionType == 0) ? 1 : 0;
                    string pid = rooms[roomID - 1].roomPUNID;
                    int multiPlayer = (rooms[roomID - 1].maxStations == 1) ? 0 : 1;
                    networkClient.PlayerObject.GetComponent<NetworkVariableTest>().StartDownshiftClientRpc(stationFound.clientID, pid, multiPlayer, maxrace, barr, nitro, track, trans, vehicle);
                    break;
                }
            }
        }

        if(stationFound == null)
        {
            for (int i = 0; i < stations.Count; i++)
            {
                if (!stations[i].isConnected)
                {
                    stationFound = stations[i];
                    stationFound.isConnected = true;
                    stationFound.clientID = clientID;
                    stationFound.stationUI.clientStation = stationFound;
                    break;
                }
            }
        }        
    }

    /// <summary>
    /// Claims the first slot not yet created, resets its session fields and adds the station
    /// directly. If every slot is created, nothing changes, including station.chosenRoomID.
    /// </summary>
    public void CreateRoom(ArcadeStation station, int maxStations)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            if (!rooms[i].isCreated)
            {
                rooms[i].isCreated = true;
                rooms[i].open = true;
                rooms[i].startTime = 0f;
                rooms[i].endTime = 0f;
                rooms[i].sessionStarted = false;
                rooms[i].maxStations = maxStations;
                rooms[i].stations.Add(station);
                station.chosenRoomID = rooms[i].roomID; // placed station into the room
                UnityEngine.Debug.Log("got room");
                break;
            }
        }
    }

    /// <summary>
    /// Finds the first station with this clientID and calls LeaveRoom on every room. This sets
    /// chosenRoomID to -1 and closes any created room left empty. The station is then taken off the
    /// list.
    /// </summary>
    public void DisconnectingClient(ulong clientID)
    {
        ArcadeStation station = null;
        Room room = null;
        for(int i = 0; i<stations.Count; i++)
        {
            if(stations[i].clientID == clientID)
            {
                station = stations[i];
                break;
            }
        }
        if(station != null)
        {
            for (int i = 0; i < rooms.Count; i++)
            {
                rooms[i].LeaveRoom(station);
            }
            stations.Remove(station);

            if (room != null)
            {
                rooms.Remove(room);
            }
        }
        UnityEngine.Debug.Log("client disconnected!");
    }

    private void OnDisable()
    {
        // Detaching the handlers keeps a later re-enable, which attaches them again, from
        // registering each one twice.
        networkManager.OnClientConnectedCallback -= NetworkManager_OnClientConnectedCallback;
        networkManager.OnClientDisconnectCallback -= NetworkManager_OnClientDisconnectCallback;
        networkManager.Shutdown();
    }
}
