/*
 * Shows one arcade station in a room, with a kick button that removes the station from its room
 * and tells that station's client to close its game.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RoomStationUI : MonoBehaviour
{
    public TMP_Text stationName;
    public Button kickButton;
    public NetworkServer.Room room;
    public NetworkServer.ArcadeStation station;
    public GameObject offOverlay;

    // Start is called before the first frame update
    void Start()
    {
        kickButton.onClick.AddListener(Kick);
    }

    public void Kick()
    {
        // chosenRoomID is treated as 1-based, so room ID 1 maps to rooms[0].
        NetworkServer.instance.rooms[station.chosenRoomID - 1].LeaveRoom(station);
        if (NetworkManager.Singleton.ConnectedClients.TryGetValue(station.clientID, out var networkedClient))
        {
            networkedClient.PlayerObject.GetComponent<NetworkVariableTest>().QuitDownshiftClientRpc(station.clientID);
        }
    }

}
