/*
 * Finds a host on the local network, joins it as a Netcode client and keeps reporting this
 * computer's name and address. While not connected, Update takes one queued address every four
 * seconds and restarts the client against it; ParallelPing fills that queue by pinging the local
 * /24 subnet. Once connected and the local player object exists, Update sends the computer name
 * and IPv4 address through a server RPC every quarter second. The address list is shared with
 * other threads, so every access here holds its lock.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

public class NetworkClient : MonoBehaviour
{
    public ClientLauncherPanel launcherPanel;
    private NetworkManager networkManager;

    /// <summary>
    /// Number of host numbers tried in the subnet scan, from 0 up to ipLimit minus 1; 255 covers .0
    /// to .254.
    /// </summary>
    public int ipLimit = 255;
    public string ipaddress = "127.0.0.1";
    public string thisIPAddress = "";
    public ushort port = 12732;
    public Transform playerObject;

    /// <summary>
    /// Candidate host addresses, taken from the front by Update.
    /// </summary>
    public List<string> ipAddressesConneected = new List<string>();
    public List<Coroutine> coroutines = new List<Coroutine>();

    public bool canTryToConnect = true;
    private float last_Time;
    public bool IsAllLocal;
    public bool pinging = false;
    public bool inGame = false;

    public static NetworkClient instance;

    private void OnEnable()
    {
        // thisIPAddress stays empty unless IsAllLocal is set; First throws if the machine has no
        // IPv4 address, and the hostIPAddress loop only feeds the log.
        if (IsAllLocal)
        {
            string hostIPAddress = "0.0.0.0";
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    hostIPAddress = ip.ToString();
                    break;
                }
            }
            Debug.Log(hostIPAddress);
            thisIPAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(f => f.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToString();
        }

        last_Time = Time.time;
        networkManager = GetComponent<NetworkManager>();
        networkManager.OnClientConnectedCallback += NetworkManager_OnClientConnectedCallback;
        networkManager.OnClientDisconnectCallback += NetworkManager_OnClientDisconnectCallback;
        instance = this;
    }


    private void NetworkManager_OnClientConnectedCallback(ulong obj)
    {
    }
    private void NetworkManager_OnClientDisconnectCallback(ulong obj)
    {
    }

    void Update()
    {
        if (networkManager.IsConnectedClient)
        {
            if (networkManager.LocalClient != null && networkManager.LocalClient.PlayerObject != null)
            {
                // Limits the RPC to one every 0.25 seconds; at 60 frames per second that is about
                // one frame in fifteen.
                if ((Time.time - last_Time) >= 0.25f)
                {
                    last_Time = Time.time;
                    if (networkManager.LocalClient.PlayerObject.TryGetComponent<NetworkVariableTest>(out NetworkVariableTest networkVariableTest))
                    {

                        if (playerObject == null)
                        {
                            playerObject = networkVariableTest.transform;
                        }
                        string name = launcherPanel.computerNameInputField.text;
                        networkVariableTest.SendClientComputerNameServerRpc(name, thisIPAddress);
                    }
                }
            }
        }
        else
        {
            // every 4 seconds, it will try to connect to a host that it had received.
            if ((Time.time - last_Time) >= 4f)
            {
                // NetworkFinder fills the list from its receiving thread.
                lock (ipAddressesConneected)
                {
                    if(ipAddressesConneected.Count > 0)
                    {
                        last_Time = Time.time;
                        // Shutdown ends any earlier attempt before the transport gets the new
                        // address; if the shutdown is still in progress, the address stays at the
                        // front and is tried again four seconds later, since last_Time was already
                        // reset.
                        networkManager.Shutdown();
                        ipaddress = ipAddressesConneected[0];
                        networkManager.GetComponent<UnityTransport>().SetConnectionData(ipaddress, port, "0.0.0.0");
                        if (!networkManager.ShutdownInProgress)
                        {
                            ipAddressesConneected.RemoveAt(0);
                            Debug.Log("Try Connecting: " + ipaddress);
                            networkManager.StartClient();
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Stops each coroutine kept in the list, empties it and clears the pinging flag.
    /// </summary>
    public void NetworkStopPing()
    {
        foreach (Coroutine coroutine in coroutines)
        {
            StopCoroutine(coroutine);
        }
        coroutines.Clear();
        pinging = false;
    }

    private void OnDisable()
    {
        // Disabling ends the Netcode session along with this component.
        networkManager.Shutdown();
    }

    /// <summary>
    /// Blocks the caller until every ping finishes, up to two seconds per address, with
    /// Parallel.For running several at once. Only the first three parts of the first IPv4 address
    /// are kept, so the scan covers a /24 network.
    /// </summary>
    public void ParallelPing()
    {
        ConcurrentBag<string> addresses = new ConcurrentBag<string>();
        pinging = true;
        // Cleared before scanning so only addresses that answer this scan are tried; any still
        // queued are dropped.
        lock (ipAddressesConneected) { ipAddressesConneected.Clear(); }

        string hostIPAddress = "0.0.0.0";
        IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (IPAddress ip in host.AddressList)
        {
            if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                hostIPAddress = ip.ToString();
                break;
            }
        }

        string[] splitIP = hostIPAddress.Split(".");
        Parallel.For(0, ipLimit, (int i, ParallelLoopState state) =>
        {
            string lookup = $"{splitIP[0]}.{splitIP[1]}.{splitIP[2]}.{i}";
            using Ping p = new Ping();//we want to ping
            PingOptions pingOps = new PingOptions();

            pingOps.DontFragment = true;//asking system to not split the data between more datagrams when it travels throug nodes(routers and switches)
            int timeout = 2000;

            PingReply result = p.Send(lookup, timeout);//performs the ping 
            if (result.Status == IPStatus.Success)
            {
                Debug.Log("pinged");
                addresses.Add(lookup);
            }
        });

        // Answering addresses are added in no fixed order, since the bag is filled by parallel
        // pings.
        lock (ipAddressesConneected) { ipAddressesConneected.AddRange(addresses); }
        addresses.Clear();
        pinging = false;
        Debug.Log("Network Pinged");
    }
}
