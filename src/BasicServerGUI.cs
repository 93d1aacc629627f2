/*
 * Draws an immediate-mode GUI with two views: a station and room manager when this instance is the
 * server or host, and a connection summary otherwise. In server mode the left column lists each
 * station in NetworkServer.instance.stations, and each room in NetworkServer.instance.rooms gets
 * its own column to the right. Stations not in a room can create a room or join one with free
 * space. Open rooms show setting grids that write straight into the room and station objects, plus
 * a launch button. The launch button reserves a random room ID, closes the room and sends a start
 * RPC to each connected station in it. Closed rooms offer a quit button that reopens the room and
 * sends a quit RPC. Every button that changes rooms or stations ends the GUI pass at once with
 * GUIUtility.ExitGUI.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;
using System;
using System.Collections.Generic;
public class BasicServerGUI : MonoBehaviour
{
    public Color backgroundColor;
    /// <summary>
    /// BeginScrollView returns the scrolled offset, so it must be stored back here to survive
    /// between OnGUI calls.
    /// </summary>
    private Vector2 stationScrollPosition;
    /// <summary>
    /// Keyed by the room's position in the rooms list, not by roomID, so an offset follows the
    /// index if the list changes; an unseen index starts at a zero offset.
    /// </summary>
    private Dictionary<int, Vector2> roomScrollPositions = new Dictionary<int, Vector2>();

    private void OnGUI()
    {
        NetworkManager networkManager = NetworkManager.Singleton;
        // Styles are rebuilt from the current skin on every OnGUI call, which Unity makes several
        // times per frame, once for each GUI event.
        GUIStyle optionButtons = new GUIStyle(GUI.skin.button);
        optionButtons.active.textColor = Color.white;
        optionButtons.normal.textColor = Color.white;
        optionButtons.onNormal.textColor = Color.green;
        optionButtons.hover.textColor = Color.green;
        optionButtons.fontSize = 16;

        GUIStyle stationButton = new GUIStyle(GUI.skin.button);
        stationButton.active.textColor = Color.white;
        stationButton.normal.textColor = Color.white;
        stationButton.onNormal.textColor = Color.green;
        stationButton.hover.textColor = Color.green;
        stationButton.fontSize = 20;
        stationButton.fontStyle = FontStyle.Bold;

        GUIStyle stationText = new GUIStyle(GUI.skin.label);
        stationText.fontSize = 18;
        stationText.normal.textColor = Color.white;
        stationText.fontStyle = FontStyle.BoldAndItalic;
        // IsServer is also true on a host, so both host and dedicated server get the management
        // view.
        if (networkManager.IsServer)
        {

            GUILayout.BeginArea(new Rect(10, 10, 300, 1200));
            GUILayout.Label($"Mode: {(networkManager.IsHost ? "Host" : networkManager.IsServer ? "Server" : "Client")}", stationText);
            stationScrollPosition = GUILayout.BeginScrollView(stationScrollPosition, GUILayout.Width(280), GUILayout.Height(1000));

            foreach (NetworkServer.ArcadeStation station in NetworkServer.instance.stations)
            {
                GUILayout.BeginVertical("box");
                // Falls back to the numeric client ID when the station's client is not in
                // ConnectedClients.
                string stationName = station.clientID.ToString();
                if (networkManager.ConnectedClients.TryGetValue(station.clientID, out var networkClient))
                {
                    // Replaces the ID with the computer name held in the NetworkVariableTest
                    // component on the client's player object.
                    stationName = networkClient.PlayerObject.GetComponent<NetworkVariableTest>().ClientComputerName.Value.ToString();
                }
                GUILayout.Label($"Station: {stationName}", stationText);
                // A chosenRoomID of -1 marks a station that is in no room; any other value is
                // shown as the room it belongs to.
                switch (station.chosenRoomID)
                {
                    case -1:
                        if (GUILayout.Button("Multiplayer Room", optionButtons))
                        {
                            // Passes 6 as the second argument, where the single-player button
                            // passes 1; at launch, a room whose maxStations is 1 is sent
                            // multiplayer 0.
                            NetworkServer.instance.CreateRoom(station, 6);
                            // Aborts the rest of this GUI pass, so the station loop does not keep
                            // enumerating or drawing after CreateRoom has run; the next event
                            // redraws from the new state.
                            GUIUtility.ExitGUI();
                        }
                        if (GUILayout.Button("Single Player w/ AI Room", optionButtons))
                        {
                            NetworkServer.instance.CreateRoom(station, 1);
                            GUIUtility.ExitGUI();
                        }
                        foreach (NetworkServer.Room room in NetworkServer.instance.rooms)
                        {
                            // Only rooms below capacity get a join button, so a 1-station room
                            // that already holds its station is not listed.
                            if (room.stations.Count < room.maxStations)
                            {
                                if (GUILayout.Button("Join Room: " + room.roomID, optionButtons))
                                {
                                    // JoinRoom can change the station and room lists being
                                    // enumerated, which is why ExitGUI follows immediately.
                                    room.JoinRoom(station);
                                    GUIUtility.ExitGUI();
                                }
                            }

                        }
                        break;
                    default:
                        GUILayout.Label("In Room: " + station.chosenRoomID, stationText);
                        break;

                }

                GUILayout.EndVertical();
                GUILayout.Space(10);


            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            // Room i's column starts at x = 315 + i * 560 and is 550 wide, so room 0 sits at 315,
            // room 1 at 875, with a 10-pixel gap between columns.
            for (int i = 0; i < NetworkServer.instance.rooms.Count; i++)
            {
                GUILayout.BeginArea(new Rect(315 + i * 560, 10f, 550, 1200f));
                // GUI.backgroundColor is global GUI state that later controls inherit; it is reset
                // to yellow at the start of each room column.
                GUI.backgroundColor = Color.yellow;

                // A room stays open while it is being set up; launching sets open to false, and
                // the quit button sets it back to true.
                if (NetworkServer.instance.rooms[i].open == true)
                {

                    GUILayout.Label($"Rooms: {NetworkServer.instance.rooms[i].roomID} is Open", stationText);

                    GUILayout.Label("Nitros:", stationText);
                    string[] nitroLabels = { "Off", "On" };
                    // SelectionGrid returns the chosen index, and that index is written straight
                    // into the room each pass: 0 is Off and 1 is On.
                    NetworkServer.instance.rooms[i].nitros = GUILayout.SelectionGrid(NetworkServer.instance.rooms[i].nitros, nitroLabels, 2, optionButtons);


                    GUILayout.Label("Barriers:", stationText);
                    string[] barrierLabels = { "Off", "On" };
                    NetworkServer.instance.rooms[i].barriers = GUILayout.SelectionGrid(NetworkServer.instance.rooms[i].barriers, barrierLabels, 2, optionButtons);

                    GUILayout.Label("Races:", stationText);
                    string[] raceLabels = { "Unlimited", "1 Race", "2 Races", "3 Races", "4 Races", "5 Races ", "6 Races" };
                    // Index 0 means Unlimited; indices 1 to 6 equal the race count.
                    NetworkServer.instance.rooms[i].maxRaces = GUILayout.SelectionGrid(NetworkServer.instance.rooms[i].maxRaces, raceLabels, 4, optionButtons);

                    GUILayout.Label("First Track:", stationText);
                    string[] trackLabels = { "Choose in Game", "Tri-Pines", "Red Dunes", "Coastal Cruise", "Arctic Circle", "Highland Hills" };
                    // Index 0 means choose in game; launch subtracts 1, so 0 is sent as -1 and the
                    // first named track as 0.
                    NetworkServer.instance.rooms[i].trackSelection = GUILayout.SelectionGrid(NetworkServer.instance.rooms[i].trackSelection, trackLabels, 4, optionButtons);

                    GUILayout.Space(5);

                    if (GUILayout.Button("Launch Room", stationButton, GUILayout.Height(50)))
                    {
                        // Random.Range with int bounds excludes the maximum, so IDs fall between
                        // 11111111 and 99999998 and always have eight digits.
                        int roomID = UnityEngine.Random.Range(11111111, 99999999);
                        // Draws again until the ID is not in roomIDs, then records it so later
                        // launches cannot reuse it.
                        while (NetworkServer.instance.roomIDs.Contains(roomID))
                        {
                            roomID = UnityEngine.Random.Range(11111111, 99999999);
                        }
                        NetworkServer.instance.roomIDs.Add(roomID);

                        // The same ID string stored in roomPUNID is sent to every station in the
                        // room.
                        NetworkServer.instance.rooms[i].roomPUNID = roomID.ToString();
                        NetworkServer.instance.rooms[i].open = false;
                        // The multiplayer flag is 0 only when the room's capacity is 1; otherwise
                        // it is 1.
                        int multiplayer = NetworkServer.instance.rooms[i].maxStations == 1 ? 0 : 1;
                        foreach (NetworkServer.ArcadeStation station in NetworkServer.instance.rooms[i].stations)
                        {
                            // Only stations whose client is still in ConnectedClients receive the
                            // start RPC, but the room is marked closed either way.
                            if (networkManager.ConnectedClients.TryGetValue(station.clientID, out var networkClient))
                            {
                                int barriers = NetworkServer.instance.rooms[i].barriers;
                                int nitros = NetworkServer.instance.rooms[i].nitros;
                                int trackchoice = NetworkServer.instance.rooms[i].trackSelection - 1;
                                // Unlimited (0) is sent as 99999; any other choice, for example 3,
                                // is sent unchanged.
                                int raceCount = NetworkServer.instance.rooms[i].maxRaces == 0 ? 99999 : NetworkServer.instance.rooms[i].maxRaces;
                                // Shifts the vehicle index down by one, so choose in game (0) is
                                // sent as -1 and grid index 2 as 1.
                                int vehicleChoice = station.vehicleSelection - 1;
                                // freeCam is the reverse of the transmission choice: Automatic (0)
                                // sends 1 and Manual (1) sends 0.
                                int freeCam = station.transmissionType == 0 ? 1 : 0;
                                networkClient.PlayerObject.GetComponent<NetworkVariableTest>().StartDownshiftClientRpc(station.clientID, roomID.ToString(), multiplayer, raceCount, barriers, nitros, trackchoice, freeCam, vehicleChoice);
                            }
                        }
                        GUIUtility.ExitGUI();
                    }
                    GUILayout.Space(5);
                    // TryGetValue leaves a zero vector for an index not seen before; the scrolled
                    // result is then stored under i.
                    roomScrollPositions.TryGetValue(i, out Vector2 roomScrollPosition);
                    roomScrollPositions[i] = GUILayout.BeginScrollView(roomScrollPosition, GUILayout.Width(530), GUILayout.Height(1000));
                    foreach (NetworkServer.ArcadeStation station in NetworkServer.instance.rooms[i].stations)
                    {
                        GUILayout.BeginVertical("box");
                        // Switches to blue inside the room column so the station boxes and their
                        // controls differ from the yellow room settings.
                        GUI.backgroundColor = Color.blue;
                        string stationName = station.clientID.ToString();
                        if (networkManager.ConnectedClients.TryGetValue(station.clientID, out var networkClient))
                        {
                            stationName = networkClient.PlayerObject.GetComponent<NetworkVariableTest>().ClientComputerName.Value.ToString();
                        }
                        GUILayout.Label($"-------- Station: {stationName} --------", stationText);
                        GUILayout.Label($"Transmission Type:", stationText);
                        string[] transmissionLabels = { "Automatic", "Manual" };
                        // Transmission and vehicle choices are stored on the station itself and
                        // read when the room launches.
                        station.transmissionType = GUILayout.SelectionGrid(station.transmissionType, transmissionLabels, 2, optionButtons);

                        GUILayout.Label($"Vehicle:", stationText);
                        string[] vehicleLabels = { "Choose in Game", "'76 Competitor", "GT-400F", "Hakosuka R", "Stuttgart119", "Takumi 86", "V10 Hurricane" };
                        station.vehicleSelection = GUILayout.SelectionGrid(station.vehicleSelection, vehicleLabels, 4, optionButtons);

                        if (GUILayout.Button($"Station: {stationName} -- Leave Room", stationButton, GUILayout.Height(50)))
                        {
                            // LeaveRoom can modify rooms[i].stations while this foreach enumerates
                            // it, so ExitGUI ends the pass before the next iteration.
                            NetworkServer.instance.rooms[i].LeaveRoom(station);
                            GUIUtility.ExitGUI();
                        }

                        GUILayout.EndVertical();
                        GUILayout.Space(10);
                    }
                    GUILayout.EndScrollView();
                }
                else
                {
                    GUI.backgroundColor = Color.yellow;
                    GUILayout.Label($"Room: {NetworkServer.instance.rooms[i].roomID} is Closed", stationText);
                    if (GUILayout.Button("Quit Downshift", optionButtons))
                    {
                        // Reopening the room brings back its setting grids and launch button on
                        // the next pass.
                        NetworkServer.instance.rooms[i].open = true;
                        foreach (NetworkServer.ArcadeStation station in NetworkServer.instance.rooms[i].stations)
                        {

                            if (networkManager.ConnectedClients.TryGetValue(station.clientID, out var networkClient))
                            {
                                // As with launch, only clients still connected receive the quit
                                // RPC.
                                networkClient.PlayerObject.GetComponent<NetworkVariableTest>().QuitDownshiftClientRpc(station.clientID);
                            }
                        }
                        GUIUtility.ExitGUI();
                    }
                    GUI.backgroundColor = Color.blue;
                    GUILayout.Label($"Stations In Room: ", stationText);
                    foreach (NetworkServer.ArcadeStation station in NetworkServer.instance.rooms[i].stations)
                    {
                        string stationName = station.clientID.ToString();
                        if (networkManager.ConnectedClients.TryGetValue(station.clientID, out var networkClient))
                        {
                            stationName = networkClient.PlayerObject.GetComponent<NetworkVariableTest>().ClientComputerName.Value.ToString();
                        }
                        GUILayout.Label($"Station: {stationName}", stationText);
                    }

                }
                GUILayout.EndArea();
            }
        }
        else
        {
            // In the client view, mode, connection address and in-game state come from
            // NetworkManager.Singleton and NetworkClient.instance.
            GUILayout.BeginArea(new Rect(10, 10, 500, 800));
            GUILayout.Label($"Computer Name: " + Environment.MachineName, stationText);
            GUILayout.Label($"Mode: {(networkManager.IsHost ? "Host" : networkManager.IsServer ? "Server" : "Client")}", stationText);
            GUILayout.Label(NetworkManager.Singleton.IsConnectedClient ? $"Connected to IP Address: {NetworkClient.instance.ipaddress}" : $"Connecting...", stationText);
            GUILayout.Label($"In Game: {NetworkClient.instance.inGame.ToString()}", stationText);
            GUILayout.EndArea();
        }
    }


}
