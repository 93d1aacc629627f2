using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Unity.Netcode;
using static NetworkServer;


/// <summary>
/// Launch options for one room. The panel stays open while roomIDKey holds a one-based room ID and
/// closes at -1.
/// </summary>
public class StartGamePanel : MonoBehaviour
{
    public GameObject startGameUI;

    public Button closeButton;
    public TMP_Dropdown trackDD;
    public TMP_Dropdown raceAmountDD;
    public Toggle nitroToggle;
    public Toggle barriersToggle;
    public GameObject offOverlay;
    public List<RoomStationOptions> roomStationOptions;

    public int roomIDKey = -1;

    public static StartGamePanel instance;

    void Start()
    {
        // Other panels reach this panel through instance, which is set only once Start has run.
        instance = this;
    }
    // Update is called once per frame
    void LateUpdate()
    {

        if (roomIDKey != -1)
        {


            //Turn on the UI panel, if its not on
            if (!startGameUI.activeInHierarchy)
            {
                startGameUI.SetActive(true);
            }



            //Set the rooms values to the dropdowns

            NetworkServer.Room chosenRoom = NetworkServer.instance.rooms[roomIDKey - 1];

            // This is written every frame, so the room always holds whatever the controls show at
            // the moment Launch is pressed.
            chosenRoom.trackSelection = trackDD.value;



            // Values 0 to 3 are timed sessions, and both they and 4 leave the count at 99999. From
            // 5 up the count is value - 4, so 5 gives one race and 6 gives two.
            int raceAmount = raceAmountDD.value <= 4 ? 99999 : raceAmountDD.value - 4;
            chosenRoom.maxRaces = raceAmount;


            chosenRoom.nitros = nitroToggle.isOn ? 1 : 0;
            chosenRoom.barriers = barriersToggle.isOn ? 1 : 0;

            //Set the individual station values to the dropdowns


            for (int i = 0; i < roomStationOptions.Count; i++)
            {
                // Option row i is paired with server station i; a row with no such station is hidden.
                NetworkServer.ArcadeStation station = i < NetworkServer.instance.stations.Count ? NetworkServer.instance.stations[i] : null;
                RoomStationOptions stationOptions = roomStationOptions[i];

                if (station != null && station.chosenRoomID == roomIDKey)
                {
                    if (!roomStationOptions[i].overlay.activeInHierarchy)
                    {
                        roomStationOptions[i].overlay.SetActive(true);
                    }

                    stationOptions.stationText.text = "Station: " + station.computerName;

                    // This overwrites the values QuitDownshift leaves on a station with the
                    // current dropdown choices.
                    station.transmissionType = stationOptions.transmission.value;
                    station.vehicleSelection = stationOptions.vehicle.value;
                }
                else
                {
                    if (roomStationOptions[i].overlay.activeInHierarchy)
                    {
                        roomStationOptions[i].overlay.SetActive(false);
                    }
                }
            }


        }
        else
        {

            //Disable the UI options panel if no rooms are selected
            if (startGameUI.activeInHierarchy)
            {
                startGameUI.SetActive(false);
            }
        }
    }

    public void CloseStartGamePanel()
    {
        roomIDKey = -1;
    }



    public void LaunchDownshift()
    {
        //Generate a PUN room id
        Debug.Log(roomIDKey);
        //1. ROOM DETAILS


        //1. Generate a random integer after 127323954
        int randomint = UnityEngine.Random.Range(127323954, 999999999);

        //2. Keep recalulating the random until found a unique one
        while (NetworkServer.instance.roomIDs.Contains(randomint)){
            // The int overload of Random.Range excludes its upper bound, so 999999999 itself is
            // never drawn.
            randomint = UnityEngine.Random.Range(127323954, 999999999);
        }

        //3. Add the random int to the room id 
        NetworkServer.instance.roomIDs.Add(randomint);

        //4. Generate a GUID taken from the previous
        string UIDRoomPun = randomint.ToString() + System.Guid.NewGuid().ToString();
            
        //5. Give the PUN ID to the room
        NetworkServer.instance.rooms[roomIDKey - 1].roomPUNID = UIDRoomPun;
        //ROOM CONTROLS
        //Closes the room so no one can join
        NetworkServer.instance.rooms[roomIDKey - 1].open = false;
        //If only one station in room, its singleplayer, else multiplayer
        int multiplayer = NetworkServer.instance.rooms[roomIDKey - 1].maxStations == 1 ? 0 : 1;

        // Only choices 0 to 3 start a timer. For example, value 2 gives 45 minutes, so endTime is
        // startTime + 2700 s.
        if (raceAmountDD.value <= 3) {


            //Calculate minute amount 0-3
            float minutes = 15 * (raceAmountDD.value + 1);


            float startTime = Time.time;
            float endTime = startTime + (minutes * 60);

            NetworkServer.instance.rooms[roomIDKey - 1].startTime = startTime;
            NetworkServer.instance.rooms[roomIDKey - 1].endTime = endTime;
            NetworkServer.instance.rooms[roomIDKey - 1].sessionStarted = true;

        }

        // Only stations with a live client get the start RPC. A disconnected member is skipped,
        // but the room stays closed.
        foreach (NetworkServer.ArcadeStation station in NetworkServer.instance.rooms[roomIDKey - 1].stations)
        {
            if (NetworkManager.Singleton.ConnectedClients.TryGetValue(station.clientID, out var client))
            {




                //Race Checkpoints
                int barriers = NetworkServer.instance.rooms[roomIDKey - 1].barriers;
                //NITROOOOOOOO
                int nitros = NetworkServer.instance.rooms[roomIDKey - 1].nitros;
                // Dropdown indices are shifted down by one, so index 0 is sent as -1.
                int trackSelection = NetworkServer.instance.rooms[roomIDKey - 1].trackSelection - 1;
                int maxRaces = NetworkServer.instance.rooms[roomIDKey - 1].maxRaces;
                int vehicleSelection = station.vehicleSelection - 1;
                // The value is inverted: dropdown 0 sends 1, and any other value sends 0.
                int transmissionType = station.transmissionType == 0 ? 1 : 0;
                //What am i passsing through rpcs? ID Room PUN, Multiplayer or singleplayer, toggles, track, sliders.
                client.PlayerObject.GetComponent<NetworkVariableTest>().StartDownshiftClientRpc(station.clientID, UIDRoomPun, multiplayer, maxRaces, barriers, nitros, trackSelection, transmissionType,vehicleSelection);
            }
        }

        // Clearing the key hides the panel on the next LateUpdate.
        roomIDKey = -1;
    }
}
