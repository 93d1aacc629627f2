using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Unity.Netcode;
using static NetworkServer;

/// <summary>
/// Operator tile for one cabinet slot. It shows the station's name, IP and room, and lets staff
/// place it in a room.
/// </summary>
public class StationUI : MonoBehaviour
{
    public TMP_Text stationNameRoom;
    public TMP_Text stationInfo;
    public TMP_Dropdown joinRoom;

    public GameObject mainPanel;

    public ArcadeStation clientStation;

    void LateUpdate()
    {

        //Is it already a client?
        if (NetworkManager.Singleton.ConnectedClients.TryGetValue(clientStation.clientID, out var client))
        {
            if (!mainPanel.activeInHierarchy)
            {
                mainPanel.SetActive(true);
            }
            //Pass ip and name to station object, if it has changed
            string ip = client.PlayerObject.GetComponent<NetworkVariableTest>().ClientIPAddress.Value.ToString();
            string name = client.PlayerObject.GetComponent<NetworkVariableTest>().ClientComputerName.Value.ToString();
            string inRoom = clientStation.chosenRoomID == -1 ? "" : "\nRoom: " + clientStation.chosenRoomID.ToString();
            stationNameRoom.text = "Station: " + name + "\nIP: " + ip + inRoom;
            // These are copied every frame so RoomUI and StartGamePanel can read the name from the
            // station.
            clientStation.computerName = name;
            clientStation.ipaddress = ip;

            //If the dropdown is not set, when the client joins
            if (joinRoom.gameObject.activeInHierarchy)
            {
                // The list is rebuilt every frame while shown, always in this order: the basic
                // entry, one Join entry per joinable room, then Create Multiplayer and Create
                // Singleplayer. DropDownChanged depends on this order.
                List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

                //Basic option
                string basic = NetworkServer.instance.openRoomCount == 0 ? "Create Room" : "Join/Create Room";
                TMP_Dropdown.OptionData basicOption = new TMP_Dropdown.OptionData(basic);
                options.Add(basicOption);

                //Joinable Rooms - Not single player, has space and is created
                foreach (NetworkServer.Room room in NetworkServer.instance.rooms)
                {
                    // Only open multiplayer rooms with spare spots are listed. Single-station
                    // rooms never take joiners.
                    if (room.isCreated && room.open && room.maxStations != 1 && room.openSpots())
                    {
                        TMP_Dropdown.OptionData joinOption = new TMP_Dropdown.OptionData("Join Room " + room.roomID.ToString());
                        options.Add(joinOption);
                    }
                }


                //Create Multiplayer
                TMP_Dropdown.OptionData createMultiplayerOption = new TMP_Dropdown.OptionData("Create Multiplayer");
                options.Add(createMultiplayerOption);

                //Create singleplayer
                TMP_Dropdown.OptionData createSingleplayerOption = new TMP_Dropdown.OptionData("Create Singleplayer ");
                options.Add(createSingleplayerOption);

                joinRoom.options = options;

                //If joined a room, disable the dropdown
                if(clientStation.chosenRoomID != -1)
                {
                    joinRoom.gameObject.SetActive(false);
                }
            }
            else
            {
                //If not in a room, show options to join and the station is in stations list
                if(clientStation.chosenRoomID == -1)
                {
                    joinRoom.gameObject.SetActive(true);
                }

            }

        }
        //Not a client set default option on maniupator
        else
        {
            if (mainPanel.activeInHierarchy)
            {
                mainPanel.SetActive(false);
            }

            // accidentalDiscconected only chooses between the two messages here.
            if (clientStation.accidentalDiscconected)
            {
                stationInfo.text = "Disconnected\nWaiting to Reconnect...";
            }
            else
            {
                stationInfo.text = "No Station Connected";
            }
            


        }
    }

    public void DropDownChanged()
    {
        //If dropdown changed and a new room will be created


        int index = joinRoom.value;
        // This assumes openRoomCount equals the number of Join entries. With two, indices 1 and 2
        // join, 3 creates multiplayer and 4 singleplayer. Index 0, the basic entry, matches no
        // branch.
        TMP_Dropdown.OptionData selectedOption = joinRoom.options[index];

        //This means it fills up, so to find the create multiplayer, its the open room spots value
        if (index == NetworkServer.instance.openRoomCount + 1)
        {
            NetworkServer.instance.CreateRoom(clientStation,6);

        }

        //The next one after it to find the create singleplayer, so its the open room spot value +1
        if (index == NetworkServer.instance.openRoomCount + 2)
        {
            NetworkServer.instance.CreateRoom(clientStation, 1);
        }

        //Check if its the Join Room + Basic Options
        if (index < NetworkServer.instance.openRoomCount + 1 && index != 0)
        {
            // The entry text is compared against each list position, so the room at index i-1 must
            // carry roomID i.
            for (int i = 1; i <= NetworkServer.instance.rooms.Count; i++)
            {
                //Open Rooms
                if (selectedOption.text == "Join Room " + i)
                {
                    NetworkServer.instance.rooms[i-1].JoinRoom(clientStation);
                }
            }


        }

        //Resets dropdown back to start
        joinRoom.value = 0;

    }
}
