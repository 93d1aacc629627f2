// The start: it does the engine's part of loading each scene. It builds the scene's objects and
// components, names them so that an action can reach them, sets the references and inspector values
// that the scene would hold, binds the UI events to the handlers, loads the scene and runs the player
// loop on standard input until it ends.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Mathematics;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Only an ArgumentException from Build becomes exit code 1, with its message printed, such as
    /// the usage text for a missing or unknown scene name; in that case the player loop never
    /// starts. Otherwise the loop runs until standard input ends and the exit code is 0.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            Scenes.Build(args);
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        EngineLoop.Run(Console.In);
        return 0;
    }
}

public static class Scenes
{
    /// <summary>
    /// Clear runs first, so a scene that is already loaded gets OnApplicationQuit and OnDisable and
    /// its objects and actions are dropped before the new ones are made. Load comes last, so the
    /// builders below only create objects and set fields. No Awake or OnEnable runs until every
    /// reference is in place.
    /// </summary>
    public static void Build(params string[] args)
    {
        EngineLoop.Clear();
        // With no arguments FirstOrDefault gives null, which matches no case and reaches the usage
        // error.
        switch (args.FirstOrDefault())
        {
            case "server": Server(); break;
            case "station": Station(); break;
            case "files": Files(args); break;
            case "host": Host(); break;
            // The guard needs the scene name and two numbers: "grid 4 3" calls Grid(4, 3), while
            // "grid 4" fails the guard and falls to the usage error.
            case "grid" when args.Length > 2: Grid(int.Parse(args[1]), int.Parse(args[2])); break;
            case "dropdown": Dropdown(); break;
            default: throw new ArgumentException("usage: Example.exe server | station | files [<original> <copy> <unzip>] | host | grid <x> <y> | dropdown");
        }
        EngineLoop.Load();
    }

    /// <summary>
    /// Dropdown values are indexes into these lists, so "set StartGame.Track 2" picks Red Dunes,
    /// and index 0 of Tracks or Vehicles is Choose in Game.
    /// </summary>
    static readonly string[] Tracks = { "Choose in Game", "Tri-Pines", "Red Dunes", "Coastal Cruise", "Arctic Circle", "Highland Hills" };
    static readonly string[] RaceAmounts = { "15 Minutes", "30 Minutes", "45 Minutes", "60 Minutes", "Unlimited", "1 Race", "2 Races", "3 Races", "4 Races", "5 Races", "6 Races" };
    static readonly string[] Vehicles = { "Choose in Game", "'76 Competitor", "GT-400F", "Hakosuka R", "Stuttgart119", "Takumi 86", "V10 Hurricane" };

    /// <summary>The operator console. The actions `connect <name> <ip>` (a station connects with its
    /// player object, then its name and IP arrive) and `drop <client id>` play the network's part.</summary>
    static void Server()
    {
        NetworkManager networkManager = NetworkManagerObject(out NetworkServer server, out _);
        networkManager.GetComponent<NetworkFinder>().isServer = true;
        // Six stations and six rooms are numbered from 1, so their objects are named Station1 to
        // Station6 and Room1 to Room6. An action such as "click Room2.Start" reaches the second
        // room.
        for (int i = 1; i <= 6; i++)
        {
            StationUI station = Add<StationUI>("Station" + i);
            station.stationNameRoom = Add<TextMeshProUGUI>($"Station{i}.Name");
            station.stationInfo = Add<TextMeshProUGUI>($"Station{i}.Info");
            station.mainPanel = new GameObject($"Station{i}.Panel");
            station.joinRoom = Add<TMP_Dropdown>($"Station{i}.JoinRoom");
            // The listener drops the new index and calls DropDownChanged with no argument. It
            // captures station, which is a fresh variable on each pass, so each dropdown calls its
            // own StationUI.
            station.joinRoom.onValueChanged.AddListener(_ => station.DropDownChanged());
            server.stationUIs.Add(station);

            RoomUI room = Add<RoomUI>("Room" + i);
            room.statusText = Add<TextMeshProUGUI>($"Room{i}.Status");
            room.timeBar = Add<TimeBar>($"Room{i}.TimeBar");
            room.timeBar.timeText = Add<TextMeshProUGUI>($"Room{i}.Time");
            room.timeBar.timeProgress = Add<Image>($"Room{i}.Progress");
            // Gives the progress image a RectTransform whose rect is 600 wide and 20 high, as the
            // scene layout sets it.
            room.timeBar.timeProgress.gameObject.AddComponent<RectTransform>().rect = new Rect(0, 0, 600, 20);
            room.timeBar.icon = Add<RectTransform>($"Room{i}.Icon");
            room.roomCreatedPanel = new GameObject($"Room{i}.Created");
            room.roomNotCreatedPanel = new GameObject($"Room{i}.NotCreated");
            room.startGameButton = Button($"Room{i}.Start", room.StartGame);
            room.quitGameButton = Button($"Room{i}.Quit", room.QuitDownshift);
            room.closeRoomButton = Button($"Room{i}.Close", room.CloseRoom);
            // ToList runs the query at once, while i still holds this room's number; a query left
            // lazy would read i after the loop, when it is 7. Each room gets six slot objects, 36
            // in all, named like Room3.Station5.
            room.roomStations = Enumerable.Range(1, 6).Select(j =>
            {
                RoomStationUI slot = Add<RoomStationUI>($"Room{i}.Station{j}");
                slot.stationName = Add<TextMeshProUGUI>($"Room{i}.Station{j}.Name");
                slot.kickButton = Add<Button>($"Room{i}.Station{j}.Kick");
                slot.offOverlay = new GameObject($"Room{i}.Station{j}.Off");
                return slot;
            }).ToList();
            server.roomUIs.Add(room);
        }

        StartGamePanel panel = Add<StartGamePanel>("StartGame");
        panel.startGameUI = new GameObject("StartGame.Panel");
        panel.closeButton = Button("StartGame.Close", panel.CloseStartGamePanel);
        // The launch button is kept in no field; only "click StartGame.Launch" reaches it.
        Button("StartGame.Launch", panel.LaunchDownshift);
        panel.trackDD = Options(Add<TMP_Dropdown>("StartGame.Track"), Tracks);
        panel.raceAmountDD = Options(Add<TMP_Dropdown>("StartGame.Races"), RaceAmounts);
        panel.nitroToggle = Add<Toggle>("StartGame.Nitros");
        panel.barriersToggle = Add<Toggle>("StartGame.Barriers");
        // Barriers start off; the nitro toggle keeps the Toggle's own initial value.
        panel.barriersToggle.isOn = false;
        panel.roomStationOptions = Enumerable.Range(1, 6).Select(j =>
        {
            RoomStationOptions options = Add<RoomStationOptions>($"StartGame.Station{j}");
            options.overlay = new GameObject($"StartGame.Station{j}.Overlay");
            options.stationText = Add<TextMeshProUGUI>($"StartGame.Station{j}.Name");
            // Index 0 is Automatic and index 1 is Manual.
            options.transmission = Options(Add<TMP_Dropdown>($"StartGame.Station{j}.Transmission"), "Automatic", "Manual");
            options.vehicle = Options(Add<TMP_Dropdown>($"StartGame.Station{j}.Vehicle"), Vehicles);
            return options;
        }).ToList();
        Add<BasicServerGUI>("ServerGUI");

        // "connect <name> <ip>" makes a new player object and connects it as a client, and only
        // then sends the name and IP through that object's server RPC. With fewer than two words
        // this throws IndexOutOfRangeException inside Act, which logs it and goes on.
        EngineLoop.actions["connect"] = words =>
        {
            GameObject player = Player();
            networkManager.ConnectClient(player);
            player.GetComponent<NetworkVariableTest>().SendClientComputerNameServerRpc(words[0], words[1]);
        };
        // A client id that is not a number throws FormatException, which Act logs.
        EngineLoop.actions["drop"] = words => networkManager.DisconnectClient(ulong.Parse(words[0]));
    }

    /// <summary>The launcher on a station. The actions `start <session> <mode> <races> <barriers>
    /// <nitros> <track> <transmission> <vehicle>` and `quit` bring the server's orders to the
    /// station's own player object, as Netcode does when they arrive.</summary>
    static void Station()
    {
        NetworkManager networkManager = NetworkManagerObject(out _, out NetworkClient client);
        // The player prefab is deactivated at once, so the template itself is never woken: Wake
        // sends Awake only to active objects.
        networkManager.NetworkConfig.PlayerPrefab = Player();
        networkManager.NetworkConfig.PlayerPrefab.SetActive(false);
        client.IsAllLocal = true;
        ClientLauncherPanel launcher = client.launcherPanel = Add<ClientLauncherPanel>("Launcher");
        launcher.clientInfoText = Add<TextMeshProUGUI>("Launcher.Info");
        launcher.expandText = Add<TextMeshProUGUI>("Launcher.Arrow");
        launcher.computerNameInputField = Add<TMP_InputField>("Launcher.ComputerName");
        launcher.computerNameInputField.onValueChanged.AddListener(_ => launcher.ComputerNameChange());
        launcher.clientOptionPanel = new GameObject("Launcher.Options");
        Button("Launcher.Expand", launcher.Expand);
        LoadOnStartup startup = Add<LoadOnStartup>("Startup");
        startup.text = new GameObject("Startup.Text");
        startup.toggle = Add<Toggle>("Startup.Toggle");
        startup.toggle.onValueChanged.AddListener(_ => startup.StartupToggle());
        Add<GameLauncherSettings>("GameLauncherSettings");
        Add<BasicServerGUI>("ServerGUI");

        // A local function rather than a stored value, so the local client's player object is
        // looked up each time an action runs, from the NetworkManager as it is at that moment.
        NetworkVariableTest Own() => networkManager.LocalClient.PlayerObject.GetComponent<NetworkVariableTest>();
        EngineLoop.actions["start"] = words =>
        {
            // words[0] is the session, and the other seven words are parsed as ints in the order
            // mode, races, barriers, nitros, track, transmission, vehicle. For "start s1 0 5 0 1 2
            // 1 3", races is 5, nitros 1, track 2, transmission 1 and vehicle 3. Fewer than eight
            // words, or any later word that is not an int, throws, and Act logs the exception.
            int[] n = words.Skip(1).Select(int.Parse).ToArray();
            Own().StartDownshiftClientRpc(networkManager.LocalClientId, words[0], n[0], n[1], n[2], n[3], n[4], n[5], n[6]);
        };
        EngineLoop.actions["quit"] = words => Own().QuitDownshiftClientRpc(networkManager.LocalClientId);
    }

    /// <summary>The file packer and sender, its three folders given as arguments (else the code's
    /// own). The action `send <address>` has CompressWholeDirectory zip the listed files of the copy
    /// folder and send them to the station at that address.</summary>
    static void Files(string[] args)
    {
        GameFileHandler handler = Add<GameFileHandler>("GameFileHandler");
        // The three folders are replaced only when all three are given: "files a b c" has four
        // arguments, while "files a b" keeps all three of the handler's own paths.
        if (args.Length > 3)
        {
            handler.originalPath = args[1];
            handler.copyPath = args[2];
            handler.copyPathUnzip = args[3];
        }
        GameFileTransferer transferer = Add<GameFileTransferer>("GameFileTransferer");
        BasicFileHandlerGUI gui = Add<BasicFileHandlerGUI>("BasicFileHandlerGUI");
        gui.systemInfoText = Add<TextMeshProUGUI>("Files.Info");
        gui.directoryText = Add<TMP_InputField>("Files.Directory");
        Button("Files.BeginCompression", handler.BeginCompression);
        Button("Files.BeginDecompression", handler.BeginDecompression);
        Button("Files.GetAllFileInfos", handler.GetAllFileInfos);
        Button("Files.StartReceiveStream", transferer.StartReceiveStream);
        Button("Files.ParallelUnzipTest", transferer.ParallelUnzipTest);
        StationUI station = Add<StationUI>("Station");
        // Disabled before Load, so Wake sends it Awake but never makes it live: it gets no
        // OnEnable, Start or Update. It serves as the StationUI that "send" hands to
        // CompressWholeDirectory.
        station.enabled = false;
        station.stationInfo = Add<TextMeshProUGUI>("Station.Info");
        // copyPath is read when the action runs, so the folder used is whatever the handler holds
        // at that moment.
        EngineLoop.actions["send"] = words => handler.CompressWholeDirectory(handler.copyPath, words[0], station);
    }

    /// <summary>A host started by NetworkHost; its own client's player object pushes its body.</summary>
    static void Host()
    {
        GameObject managerObject = new GameObject("NetworkManager");
        NetworkManager networkManager = managerObject.AddComponent<NetworkManager>();
        managerObject.AddComponent<UnityTransport>();
        // The same object is both the prefab and the local player. It gets RandomForceTick and is
        // then deactivated, so the template itself receives no Awake.
        GameObject player = networkManager.NetworkConfig.PlayerPrefab = Player();
        player.AddComponent<RandomForceTick>();
        player.SetActive(false);
        managerObject.AddComponent<NetworkHost>();
    }

    static void Grid(int x, int y)
    {
        FloorGrid grid = Add<FloorGrid>("FloorGrid");
        grid.gameObject.AddComponent<MeshFilter>();
        grid.gameObject.AddComponent<MeshRenderer>();
        // "grid 4 3" gives gridSquares (4, 3). The MeshFilter and MeshRenderer sit on the same
        // object as FloorGrid.
        grid.gridSquares = new int2(x, y);
    }

    /// <summary>The NetworkManager object of the server and station scenes: NetworkServer and
    /// NetworkClient start disabled, and NetworkFinder enables the right one.</summary>
    static NetworkManager NetworkManagerObject(out NetworkServer server, out NetworkClient client)
    {
        // NetworkServer and NetworkClient are both disabled before Load, so neither is live when
        // the scene loads. NetworkFinder receives the manager reference here.
        GameObject managerObject = new GameObject("NetworkManager");
        NetworkManager networkManager = managerObject.AddComponent<NetworkManager>();
        managerObject.AddComponent<UnityTransport>();
        server = managerObject.AddComponent<NetworkServer>();
        server.enabled = false;
        client = managerObject.AddComponent<NetworkClient>();
        client.enabled = false;
        managerObject.AddComponent<NetworkFinder>().networkManager = networkManager;
        return networkManager;
    }

    /// <summary>A station's player object, as its prefab holds it.</summary>
    static GameObject Player()
    {
        // Each call makes a separate object with NetworkObject, NetworkVariableTest and Rigidbody,
        // so every "connect" gets its own player.
        GameObject player = new GameObject("Player");
        player.AddComponent<NetworkObject>();
        player.AddComponent<NetworkVariableTest>();
        player.AddComponent<Rigidbody>();
        return player;
    }

    static Button Button(string name, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Add<Button>(name);
        // The handler is added as an onClick listener, so "click <name>" runs it through
        // onClick.Invoke.
        button.onClick.AddListener(onClick);
        return button;
    }

    static void Dropdown()
    {
        DropdownSample sample = Add<DropdownSample>("DropdownSample");
        TMP_Dropdown placeholder = Options(Add<TMP_Dropdown>("Dropdown.Placeholder"), "Option A", "Option B", "Option C");
        // The placeholder dropdown starts at value -1, an index that matches none of its three
        // options.
        placeholder.value = -1;
        // Inspect looks the field up by name among the private instance fields declared on
        // DropdownSample's own type. For a name not found there, GetField gives null and SetValue
        // throws NullReferenceException, which Main does not catch.
        Inspect(sample, "text", Add<TextMeshProUGUI>("Dropdown.Text"));
        Inspect(sample, "dropdownWithoutPlaceholder", Options(Add<TMP_Dropdown>("Dropdown.Plain"), "Option A", "Option B", "Option C"));
        Inspect(sample, "dropdownWithPlaceholder", placeholder);
        Button("Dropdown.Button", sample.OnButtonClick);
    }

    /// <summary>
    /// Each call makes its own GameObject holding one component of type T. Within a scene the names
    /// passed here are distinct, so click and set, which find objects by name, reach the intended
    /// object.
    /// </summary>
    static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    static TMP_Dropdown Options(TMP_Dropdown dropdown, params string[] options)
    {
        // Replaces the whole option list, so option i becomes dropdown value i.
        dropdown.options = options.Select(option => new TMP_Dropdown.OptionData(option)).ToList();
        return dropdown;
    }

    /// <summary>Sets a private [SerializeField] field, as the scene's inspector values do.</summary>
    static void Inspect(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
