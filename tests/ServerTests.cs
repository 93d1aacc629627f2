/*
 * Tests the arcade server scene, where connected stations fill tiles and are grouped into rooms
 * that can be launched, quit, kicked, closed and timed. Each test builds the "server" scene, feeds
 * typed actions such as "connect", "drop", "set", "click" and "press" through Scene.Do, and checks
 * NetworkServer.instance's state and the texts shown. The stub network manager hands out client
 * ids 1, 2, 3 in connect order, and the drop actions and asserted clientID values follow that
 * order.
 */
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;

public class ServerTests
{
    static NetworkServer Server => NetworkServer.instance;

    static void TwoStations()
    {
        Scene.Build("server");
        // After this, PC-1 holds the first station tile and PC-2 the second.
        Scene.Do("connect PC-1 127.0.0.11", "connect PC-2 127.0.0.12");
    }

    [Fact]
    public void StartsAServerWithSixStationsAndSixBoundRooms()
    {
        Scene.Build("server");
        Assert.True(NetworkManager.Singleton.IsServer);
        UnityTransport.ConnectionAddressData address = NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData;
        Assert.Equal(("127.0.0.1", (ushort)12732), (address.Address, address.Port));
        Assert.Equal(6, Server.stations.Count);
        Assert.Equal(6, Server.rooms.Count);
        for (int i = 0; i < 6; i++)
        {
            // Each room panel must be bound to the very room object at its own index, not to an
            // equal copy.
            Assert.Same(Server.rooms[i], Server.roomUIs[i].room);
        }
    }

    [Fact]
    public void ConnectedStationsShowTheirNameAndIpOnTheFirstFreeTiles()
    {
        TwoStations();
        Assert.Equal("Station: PC-1\nIP: 127.0.0.11", Scene.Text("Station1.Name"));
        Assert.Equal("Station: PC-2\nIP: 127.0.0.12", Scene.Text("Station2.Name"));
        Assert.Equal("No Station Connected", Scene.Text("Station3.Info"));
    }

    [Fact]
    public void DropdownsCreateAndJoinRooms()
    {
        TwoStations();
        // Picking option 1 on the first station puts it in rooms[0], and the second station then
        // joins that room, which allows six stations.
        Scene.Do("set Station1.JoinRoom 1", "set Station2.JoinRoom 1");
        Assert.Equal(new[] { Server.stations[0], Server.stations[1] }, Server.rooms[0].stations);
        Assert.Equal(6, Server.rooms[0].maxStations);
        Assert.EndsWith("Room: 1", Scene.Text("Station2.Name"));

        // Join/Create Room, Join Room 1, Create Multiplayer, Create Singleplayer
        Scene.Do("connect PC-3 127.0.0.13", "set Station3.JoinRoom 3");
        // rooms[0] is taken, so the single-player room lands in rooms[1] and has room for just one
        // station.
        Assert.Equal(new[] { Server.stations[2] }, Server.rooms[1].stations);
        Assert.Equal(1, Server.rooms[1].maxStations);
    }

    [Fact]
    public void RoomPanelQuitsKicksAndCloses()
    {
        TwoStations();
        // The first station chooses vehicle 2 before launch, and the check after Quit shows that
        // the reset reaches it as well as the station that chose nothing.
        Scene.Do("set Station1.JoinRoom 1", "set Station2.JoinRoom 1", "click Room1.Start", "set StartGame.Station1.Vehicle 2", "click StartGame.Launch");
        NetworkServer.Room room = Server.rooms[0];
        Assert.False(room.open);

        Scene.Do("click Room1.Quit");
        Assert.True(room.open);
        Assert.All(room.stations, station => Assert.Equal((1, -1), (station.transmissionType, station.vehicleSelection)));

        Scene.Do("click Room1.Station2.Kick");
        Assert.Equal(new[] { Server.stations[0] }, room.stations);
        // A kicked station stays connected but belongs to no room, shown by a chosen room id of
        // -1.
        Assert.Equal(-1, Server.stations[1].chosenRoomID);

        Scene.Do("click Room1.Close");
        // Closing empties the room and frees its last station too.
        Assert.False(room.isCreated);
        Assert.Empty(room.stations);
        Assert.Equal(-1, Server.stations[0].chosenRoomID);
    }

    [Fact]
    public void TimedSessionShowsItsBarAndEndsItselfAtItsEndTime()
    {
        TwoStations();
        // Races option 0 sets a 15-minute session, 900 seconds from start to end.
        Scene.Do("set Station1.JoinRoom 1", "click Room1.Start", "set StartGame.Races 0", "click StartGame.Launch");
        NetworkServer.Room room = Server.rooms[0];
        float start = room.startTime;
        Scene.At(start + 450);
        // Halfway through, 450 of 900 seconds have passed, so the label reads 07:30 of 15:00 and
        // the bar fill is 0.5.
        Assert.Equal("Time: 07:30 / 15:00", Scene.Text("Room1.Time"));
        Assert.Equal(0.5f, Server.roomUIs[0].timeBar.timeProgress.fillAmount);

        // At the end time the server closes the session by itself, with no click, and the room is
        // open again.
        Scene.At(start + 900);
        Assert.True(room.open);
        Assert.False(room.sessionStarted);
    }

    [Fact]
    public void LaunchGivesAUniqueIdAndTheChosenOptions()
    {
        Scene.Build("server");
        Scene.Do("connect PC-1 127.0.0.11", "set Station1.JoinRoom 1", "click Room1.Start",
            "set StartGame.Track 3", "set StartGame.Barriers true", "set StartGame.Station1.Transmission 1", "click StartGame.Launch");
        NetworkServer.Room room = Server.rooms[0];
        // The barriers toggle set to true is stored as 1, and nitros comes out as 1 with no action
        // setting it.
        Assert.Equal((3, 1, 1), (room.trackSelection, room.barriers, room.nitros));
        Assert.Equal(1, Server.stations[0].transmissionType);

        HashSet<string> ids = new HashSet<string> { room.roomPUNID };
        for (int value = 0; value <= 10; value++)
        {
            // Each pass quits the running session, picks a race setting, and launches again, so
            // the checks below cover options 0 to 10.
            Scene.Do("click Room1.Quit", "set StartGame.Races " + value, "click Room1.Start", "click StartGame.Launch");
            Assert.False(room.open);
            // Every launch must give a fresh room id, so the set takes all 12 ids without a
            // repeat.
            Assert.True(ids.Add(room.roomPUNID));
            // Options 0 to 3 set sessions of 15 to 60 minutes, for example 2 gives 15 × 3 × 60 =
            // 2700 seconds, and higher options leave no time limit.
            Assert.Equal(value <= 3 ? 15 * (value + 1) * 60 : 0, room.endTime - room.startTime);
            // Options up to 4 set no race limit (99999), and above that the limit is value − 4, so
            // option 7 allows 3 races.
            Assert.Equal(value <= 4 ? 99999 : value - 4, room.maxRaces);
        }
    }

    [Fact]
    public void DroppedStationIsRestoredWithinFiveSecondsAndResetAfter()
    {
        Scene.Build("server");
        Scene.Do("connect PC-1 127.0.0.11", "set Station1.JoinRoom 1", "drop 1");
        Assert.Equal("Disconnected\nWaiting to Reconnect...", Scene.Text("Station1.Info"));
        Scene.Do("connect PC-1 127.0.0.11");
        NetworkServer.ArcadeStation station = Server.stations[0];
        // Reconnecting from the same name and IP fills the old slot with the new client id 2,
        // clears the dropped flag and keeps the room.
        Assert.Equal((2ul, false, 1), (station.clientID, station.accidentalDiscconected, station.chosenRoomID));

        Scene.Do("drop 2");
        // Six seconds pass the five-second grace period, so the station is wiped and its now-empty
        // room is removed.
        Scene.Frames(6);
        Assert.Equal(("", -1, false), (station.computerName, station.chosenRoomID, station.isConnected));
        Assert.False(Server.rooms[0].isCreated);

        // A station in no room is restored the same way.
        Scene.Do("connect PC-2 127.0.0.12", "drop 3", "connect PC-2 127.0.0.12");
        Assert.Equal((4ul, false, -1), (station.clientID, station.accidentalDiscconected, station.chosenRoomID));
        Assert.DoesNotContain("Exception", Scene.Output);
    }

    [Fact]
    public void ImguiConsoleCreatesJoinsLaunchesAndQuitsRooms()
    {
        TwoStations();
        // IMGUI buttons are pressed by their label, and a launch gives an 8-character room id.
        Scene.Do("press Multiplayer Room", "press Join Room: 1", "press Launch Room");
        NetworkServer.Room room = Server.rooms[0];
        Assert.Equal(new[] { Server.stations[0], Server.stations[1] }, room.stations);
        Assert.False(room.open);
        Assert.Equal(8, room.roomPUNID.Length);

        Scene.Do("press Quit Downshift", "connect PC-3 127.0.0.13", "press Single Player w/ AI Room");
        Assert.True(room.open);
        Assert.Equal(new[] { Server.stations[2] }, Server.rooms[1].stations);
        Assert.Equal(1, Server.rooms[1].maxStations);
        Scene.Do("press Launch Room 2");
        Assert.False(Server.rooms[1].open);
        Assert.DoesNotContain("GUI Error", Scene.Output);
    }

    [Fact]
    public void DisconnectingClientRemovesTheStationFromRoomsAndList()
    {
        TwoStations();
        Scene.Do("set Station1.JoinRoom 1", "set Station2.JoinRoom 1");
        NetworkServer.ArcadeStation station = Server.stations[1];
        // Called directly on the server instead of through a "drop", and the station leaves the
        // list altogether, which shifts the second room seat away.
        Server.DisconnectingClient(station.clientID);
        Assert.DoesNotContain(station, Server.stations);
        Assert.Equal(new[] { Server.stations[0] }, Server.rooms[0].stations);

        // The room's panels go on with one station fewer in the list.
        Scene.Do("click Room1.Start", "click StartGame.Launch");
        // The room's Quit button shows after a launch with the smaller station list, so the panels
        // did not fail on the removed entry.
        Assert.True(GameObject.Find("Room1.Quit").activeInHierarchy);
        Assert.DoesNotContain("Exception", Scene.Output);
    }
}
