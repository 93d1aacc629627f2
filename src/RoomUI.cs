/*
 * Drives one room's panel on the server screen. Start binds it to the server room whose roomID is
 * roomUIID + 1 and gives that room to every station slot. Each LateUpdate then reads the shared
 * NetworkServer lists to switch panels, fill station slots, choose the buttons and advance the
 * session time bar. When the end time passes, or QuitDownshift is called, the room reopens and its
 * connected clients are told by RPC to quit.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Unity.Netcode;
using static NetworkServer;

public class RoomUI : MonoBehaviour
{
    public TMP_Text statusText;
    public TimeBar timeBar;

    public GameObject roomCreatedPanel;
    public GameObject roomNotCreatedPanel;

    public List<RoomStationUI> roomStations;

    /// <summary>
    /// Zero-based panel index, while rooms are one-based: panel 0 shows room 1, and station
    /// chosenRoomID values are compared with roomUIID + 1.
    /// </summary>
    public int roomUIID;
    // A room shell that hasn't been created yet is the default, this sets it to the actually 
    // made room
    public Room room;

    public Button startGameButton;
    public Button quitGameButton;
    public Button closeRoomButton;
    public Button createRoomButton;

    public int roomState;

    /// <summary>
    /// Linear search for the matching room; if none matches, room keeps its default and the station
    /// slots stay unassigned.
    /// </summary>
    void Start(){
        for (int x = 0; x < NetworkServer.instance.rooms.Count; x++)
        {
            if (roomUIID == NetworkServer.instance.rooms[x].roomID - 1)
            {

                room = NetworkServer.instance.rooms[x];
                // Every station slot of this panel belongs to its room.
                foreach (RoomStationUI roomStation in roomStations)
                {
                    roomStation.room = room;
                }

                return;
            }
        }
    }


    void LateUpdate()
    {
        if (room.isCreated)
        {


            //1. Status Text ROOM INFO AT TOP
            statusText.text = "Room: " + (roomUIID + 1);
            statusText.text += "\nStations: " + room.stations.Count + " / " + room.maxStations;


            //2. Stations Panel bottom left
            for (int x = 0; x < roomStations.Count; x++)
            {

                // Slot x shows server station x; a slot with no such station stays empty.
                if (x < NetworkServer.instance.stations.Count && NetworkServer.instance.stations[x].chosenRoomID == roomUIID + 1)
                {
                    roomStations[x].stationName.text = "Station: " + NetworkServer.instance.stations[x].computerName;
                    roomStations[x].station = NetworkServer.instance.stations[x];
                    if (roomStations[x].offOverlay.activeInHierarchy)
                    {
                        roomStations[x].offOverlay.SetActive(false);
                    }




                }
                else
                {
                    roomStations[x].stationName.text = "";
                    if (!roomStations[x].offOverlay.activeInHierarchy)
                    {
                        roomStations[x].offOverlay.SetActive(true);
                    }
                }
            }

            //Enable the created room panel, if its not
            if (!roomCreatedPanel.activeInHierarchy)
            {
                roomCreatedPanel.SetActive(true);
            }

            // LaunchDownshift sets open to false, so a closed room offers only quit; QuitDownshift
            // sets it back to true, which brings back start and close.
            if (!room.open)
            {
                startGameButton.gameObject.SetActive(false);
                closeRoomButton.gameObject.SetActive(false);
                quitGameButton.gameObject.SetActive(true);
            }
            else
            {
                startGameButton.gameObject.SetActive(true);
                closeRoomButton.gameObject.SetActive(true);
                quitGameButton.gameObject.SetActive(false);
            }

            if (roomNotCreatedPanel.activeInHierarchy)
            {
                roomNotCreatedPanel.SetActive(false);
            }

            //Calc progress bar
            if (room.sessionStarted)
            {


                if (!timeBar.gameObject.activeInHierarchy)
                {
                    timeBar.gameObject.SetActive(true);
                }
                //Step 1: Set the time and progress

                float currentTime = Time.time;
                // Both values are Time.time seconds, because LaunchDownshift takes startTime from
                // Time.time.
                float elapsed = currentTime - room.startTime;

                // Example: an elapsed time of 125.4 gives 2 minutes and 5 seconds, formatted as
                // 02:05.
                int elapsedMinutes = Mathf.FloorToInt(elapsed / 60f);
                int elapsedSeconds = Mathf.FloorToInt(elapsed % 60f);
                string elapsedString = string.Format("{0:00}:{1:00}", elapsedMinutes, elapsedSeconds);

                // A 15-minute session spans 900 seconds and shows as 15:00.
                float totalDuration = room.endTime - room.startTime;
                int totalMinutes = Mathf.FloorToInt(totalDuration / 60f);
                int totalSeconds = Mathf.FloorToInt(totalDuration % 60f);
                string totalString = string.Format("{0:00}:{1:00}", totalMinutes, totalSeconds);

                timeBar.timeText.text = "Time: " + elapsedString + " / " + totalString;

                // Clamping keeps the fill between empty and full, so a frame that runs past
                // endTime still shows a full bar.
                float progress = elapsed / totalDuration;
                progress = Mathf.Clamp(progress, 0f, 1f);
                timeBar.timeProgress.fillAmount = progress;

                // The icon slides along the bar: a fill of 0.5 with a cached width of 400 puts it
                // at x = 200, and its y stays the same.
                float newXPos = (timeBar.timeProgress.fillAmount * timeBar.timeProgressWidth);

                Vector2 newPosition = new Vector2(newXPos, timeBar.icon.anchoredPosition.y);

                timeBar.icon.anchoredPosition = newPosition;






                //Step 2: Evaluate Cut off
                if (currentTime >= room.endTime)
                {
                    // This runs once per session, because clearing sessionStarted keeps later
                    // frames out of this block.
                    room.sessionStarted = false;
                    QuitDownshift();
                    room.startTime = 0;
                    room.endTime = 0;
                }

            }
            //If the session didnt start, however the object is still active, lock it up
            else
            {
                // The bar is hidden when no timed session runs, for example after a launch whose
                // race option is not one of the first four, since that launch never sets
                // sessionStarted.
                if (timeBar.gameObject.activeInHierarchy)
                {
                    timeBar.gameObject.SetActive(false);
                }
            }

        }
        else
        {
            if (roomCreatedPanel.activeInHierarchy)
            {
                roomCreatedPanel.SetActive(false);
            }

            if (!roomNotCreatedPanel.activeInHierarchy)
            {
                roomNotCreatedPanel.SetActive(true);
            }
        }
    }

    public void CloseRoom()
    {
        room.CloseRoom();
    }

    /// <summary>
    /// Reopens the room and clears the session. Then, for each server station that is also in this
    /// room, it restores transmission 1 and vehicle -1 and sends QuitDownshiftClientRpc if the
    /// client is still connected.
    /// </summary>
    public void QuitDownshift()
    {
        room.open = true;
        room.sessionStarted = false;
        room.startTime = 0;
        room.endTime = 0;

        for (int y = 0; y < NetworkServer.instance.stations.Count; y++)
        {
            NetworkServer.ArcadeStation serverStation = NetworkServer.instance.stations[y];

            for (int i = 0; i < room.stations.Count; i++)
            {
               
                ArcadeStation station = room.stations[i];
                // Use reference comparison instead of ID
                if (serverStation == station)
                {
                    serverStation.transmissionType = 1;
                    serverStation.vehicleSelection = -1;
                    // A station whose client has disconnected keeps the reset values but gets no
                    // RPC.
                    if (NetworkManager.Singleton.ConnectedClients.TryGetValue(serverStation.clientID, out var client))
                    {
                        client.PlayerObject.GetComponent<NetworkVariableTest>().QuitDownshiftClientRpc(serverStation.clientID);
                    }
                }
            }
        }
    }

    public void StartGame()
    {
        // Setting roomIDKey to anything other than -1 makes StartGamePanel show its options for
        // this room, which it finds at rooms[roomIDKey - 1].
        StartGamePanel.instance.roomIDKey = room.roomID;
    }
}
