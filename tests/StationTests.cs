/*
 * Tests for a networked launcher station. Each test builds the "station" scene, drives it through
 * Scene commands, network RPCs or direct calls, and then checks the results in the transport, the
 * player's network variables, saved preferences, the settings JSON, child processes and the
 * registry Run key. The static constructor prepares the file system, PATH and registry once,
 * before any test runs. Connect is the shared step that joins the local client and returns its
 * player component.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;

public class StationTests
{
    const string GameFolder = "/ZalriNia Exclusive Content/6931";
    const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>As the README's setup: the game stand-in where the launcher looks for it, its folder
    /// on PATH, and the Run key that every Windows machine has.</summary>
    static StationTests()
    {
        // WaitForExit keeps tests from starting before the folder, the executable with mode 755
        // and the link exist. The link is named with trailing backslashes and points back at the
        // folder, so a path ending in a backslash reaches the same files.
        Process.Start("sh", $"-c \"mkdir -p '{GameFolder}' && install -m 755 'Down Shift.exe' '{GameFolder}/' && ln -sfn 6931 '{GameFolder}\\\\'\"").WaitForExit();
        // The ':' separator puts the game folder first on a Unix-style PATH.
        Environment.SetEnvironmentVariable("PATH", GameFolder + ":" + Environment.GetEnvironmentVariable("PATH"));
        // Creating the key here means the OpenSubKey calls in the startup test return a key rather
        // than null.
        Registry.CurrentUser.CreateSubKey(RunKey).Dispose();
    }

    /// <summary>
    /// Needs a built scene. If the client has not joined within the wait, PlayerObject is null and
    /// GetComponent throws.
    /// </summary>
    static NetworkVariableTest Connect()
    {
        NetworkManager.Singleton.StartClient();
        Scene.Frames(0.3f);
        return NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<NetworkVariableTest>();
    }

    [Fact]
    public void ADatagramOnTheFinderPortMakesTheClientStartToItsAddress()
    {
        Scene.Build("station");
        using (UdpClient sender = new UdpClient())
        {
            // The 9-byte payload is resent on each check until the client connects, so the test
            // does not depend on when the finder starts listening on port 12733.
            Scene.Until(() => sender.Send(Encoding.ASCII.GetBytes("127.0.0.1"), 9, "127.0.0.1", 12733) > 0 && NetworkManager.Singleton.IsConnectedClient);
        }
        // The transport address must come from the datagram's text.
        Assert.Equal("127.0.0.1", NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Address);
    }

    [Fact]
    public void ConnectedStationSendsItsNameAndThisMachinesAddress()
    {
        Scene.Build("station");
        Scene.Do("set Launcher.ComputerName ARCADE-7");
        NetworkVariableTest player = Connect();
        // Takes the first IPv4 address of this host. First throws if the host has none.
        string address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        Assert.Equal(("ARCADE-7", address), (player.ClientComputerName.Value.ToString(), player.ClientIPAddress.Value.ToString()));
    }

    [Fact]
    public void LauncherPanelKeepsTheComputerNameAndExpandStateForTheNextStart()
    {
        // Deleting the saved preferences makes the first build show the defaults: the machine name
        // and the disconnected info text.
        File.Delete("PlayerPrefs.json");
        Scene.Build("station");
        Assert.Equal(Environment.MachineName, GameObject.Find("Launcher.ComputerName").GetComponent<TMP_InputField>().text);
        Assert.Equal("Connecting...\nIn Game: False", Scene.Text("Launcher.Info"));
        Scene.Do("set Launcher.ComputerName ARCADE-7", "click Launcher.Expand");

        // The rebuild must read back the name and the panel state saved by the previous build,
        // with the options hidden and the arrow showing ">".
        Scene.Build("station");
        Assert.Equal("ARCADE-7", GameObject.Find("Launcher.ComputerName").GetComponent<TMP_InputField>().text);
        Assert.False(GameObject.Find("Launcher.Options").activeSelf);
        Assert.Equal(">", Scene.Text("Launcher.Arrow"));
    }

    static bool Gone(int id)
    {
        // GetProcessById throws ArgumentException when no process has that id, which also counts
        // as gone.
        try { return Process.GetProcessById(id).HasExited; }
        catch (ArgumentException) { return true; }
    }

    [Fact]
    public void StartOrderRunsTheGameWithItsSettingsAndQuitOrderClosesIt()
    {
        Scene.Build("station");
        NetworkVariableTest player = Connect();
        // Reads the player's private process field to see which game process is held.
        FieldInfo game = typeof(NetworkVariableTest).GetField("process", BindingFlags.Instance | BindingFlags.NonPublic);
        // With the executable renamed, the start fails. inGame must stay false and no process may
        // be kept. The name is restored before the next start.
        File.Move(GameFolder + "/Down Shift.exe", GameFolder + "/Down Shift.away");
        Scene.Do("start 4242 1 3 0 1 2 1 4");
        File.Move(GameFolder + "/Down Shift.away", GameFolder + "/Down Shift.exe");
        Assert.False(NetworkClient.instance.inGame);
        Assert.Null(game.GetValue(player));

        // Deleting the settings file proves the start writes it anew.
        File.Delete(GameFolder + "/gamesettings.json");
        Scene.Do("start 4242 1 3 0 1 2 1 4");
        Assert.True(NetworkClient.instance.inGame);
        Assert.False(((Process)game.GetValue(player)).HasExited);
        GameLauncherSettings.DownshiftLaunchSettings settings = JsonUtility.FromJson<GameLauncherSettings.DownshiftLaunchSettings>(File.ReadAllText(GameFolder + "/gamesettings.json"));
        // The arguments map in order to session, mode, race amount, barriers, nitros, track,
        // transmission and vehicle, for example 4242 becomes session "4242".
        Assert.Equal(("4242", 1, 3, 0, 1, 2, 1, 4, "Player: 1"), (settings.session, settings.modeSelection, settings.raceAmount, settings.barriers,
            settings.nitros, settings.trackSelection, settings.transmissionType, settings.vehicleSelection, settings.playerName));

        // A second start closes the first game, whose end leaves the second one in place.
        int first = ((Process)game.GetValue(player)).Id;
        Scene.Do("start 4243 1 3 0 1 2 1 4");
        Process second = (Process)game.GetValue(player);
        Scene.Until(() => Gone(first));
        // The pause gives the first game's exit handling time to run, so the checks that follow
        // would catch it clearing or replacing the second process.
        Thread.Sleep(500);
        Assert.Same(second, game.GetValue(player));
        Assert.True(NetworkClient.instance.inGame);

        Scene.Do("quit");
        // Quit ends the game asynchronously, so the test waits for inGame to drop before checking
        // that the field was cleared.
        Scene.Until(() => !NetworkClient.instance.inGame);
        Assert.Null(game.GetValue(player));
    }

    [Fact]
    public void StartupToggleAddsAndRemovesTheRunValue()
    {
        Scene.Build("station");
        Scene.Do("set Startup.Toggle true");
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
        {
            Assert.NotNull(key.GetValue("DownshiftLauncher"));
        }
        Scene.Do("set Startup.Toggle false");
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
        {
            Assert.Null(key.GetValue("DownshiftLauncher"));
        }
    }

    [Fact]
    public void NextRaceSettingsCountsRacesDownAndMovesTheTrackRound()
    {
        Scene.Build("station");
        GameLauncherSettings launcher = GameLauncherSettings.Instance;
        launcher.SetDownshiftLaunchSettings("", "s", 2, 1, 0, 1, 4, 1, 2);
        // From these values, three next-race calls must leave the race amount at 0 and the track
        // at 2.
        for (int i = 0; i < 3; i++) { launcher.NextRaceSettings(); }
        GameLauncherSettings.DownshiftLaunchSettings settings = JsonUtility.FromJson<GameLauncherSettings.DownshiftLaunchSettings>(File.ReadAllText("gamesettings.json"));
        Assert.Equal((0, 2), (settings.raceAmount, settings.trackSelection));

        launcher.SetDownshiftLaunchSettings("", "s", 2, 1, 0, 1, -1, 1, 2);
        launcher.NextRaceSettings();
        // A track of -1 stays -1 after a race. The file is read only after ChangeNitros, so that
        // call must also write the settings with nitros 0.
        launcher.ChangeNitros(0);
        settings = JsonUtility.FromJson<GameLauncherSettings.DownshiftLaunchSettings>(File.ReadAllText("gamesettings.json"));
        Assert.Equal((1, -1, 0), (settings.raceAmount, settings.trackSelection, settings.nitros));
    }

    [Fact]
    public void OtherRpcsWriteTestingJsonSetInGameAndPushTheBody()
    {
        Scene.Build("station");
        NetworkVariableTest player = Connect();
        player.TestClientRpc(1);
        player.ChangeInGameServerRpc(true);
        player.TestServerWriteToJSONServerRpc(0);
        Assert.Equal("testing 1", File.ReadAllText("testing.json"));
        Assert.True(player.inGame.Value);
        // Checks the torque accumulated on the Rigidbody before a physics step applies it, so the
        // push is seen as a nonzero vector.
        Assert.NotEqual(default(Vector3), player.GetComponent<Rigidbody>().GetAccumulatedTorque());
    }
}
