/*
 * Lets a server and its clients find each other on the local network using plain UDP datagrams. On
 * enable it switches on either the NetworkServer or the NetworkClient component on the referenced
 * NetworkManager, depending on isServer. Once every checkTime seconds, a server sends its own IPv4
 * address as ASCII text to every host from .2 to .254 on its subnet. A client that is not yet
 * connected instead starts a background listener, which writes each address it hears into the
 * NetworkClient's ipAddressesConneected list.
 */
using System;
using UnityEngine;
using Unity.Netcode;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Text;

public class NetworkFinder : MonoBehaviour
{

    public bool isServer = false;

    public float lastTime = 0f;
    /// <summary>
    /// Sender and receiver must agree on this port: the server sends to it and clients bind their
    /// listener to it.
    /// </summary>
    public int port = 12733;
    public float checkTime = 1.0f;
    public string receivedIP = "";
    public NetworkManager networkManager;
    NetworkClient networkClient;
    NetworkServer networkServer;

    public static NetworkFinder instance;
    Task receiveTask;

    private void OnEnable()
    {
        instance = this;
        lastTime = Time.time;
        networkClient = networkManager.GetComponent<NetworkClient>();
        networkServer = networkManager.GetComponent<NetworkServer>();
        if (isServer)
        {
            networkClient.enabled = false;
            networkServer.enabled = true;
        }
        else
        {
            networkServer.enabled = false;
            networkClient.enabled = true;
        }
    }

    private void Update()
    {
        // Throttle example: with checkTime 1.0 and lastTime 2.9, a frame at 3.4 s returns early,
        // while a frame at 3.9 s goes on and resets lastTime.
        if (Time.time - lastTime < checkTime) { return; }
        lastTime = Time.time;
        // use a timer to find the server here!
        if (isServer)
        {
            SendUDPParallel(); // find clients!
        }
        else
        {
            if (!networkManager.IsConnectedClient)
            {
                ReceiveUDP();
            }
        }
    }

    public void ReceiveUDP()
    {
        // One receiver at a time; it closes its port once the client is connected.
        if (receiveTask != null && !receiveTask.IsCompleted) { return; }
        Task task = receiveTask = Task.Run(async () =>
        {
            using (var client = new UdpClient(port))
            {
                while (!networkManager.IsConnectedClient)
                {
                    // ReceiveAsync waits on the background task until a datagram arrives, so the
                    // connection check in the while loop only runs again after each packet.
                    UdpReceiveResult result = await client.ReceiveAsync();
                    receivedIP = Encoding.ASCII.GetString(result.Buffer);
                    if(receivedIP != "")
                    {
                        // The list is filled from a worker thread, so the lock on the list object
                        // is the guard shared with any code that takes the same lock.
                        lock (networkClient.ipAddressesConneected)
                        {
                            // Clearing first leaves only the most recently announced address in
                            // the list.
                            networkClient.ipAddressesConneected.Clear();
                            networkClient.ipAddressesConneected.Add(receivedIP);
                        }
                    }
                }
            }
        });
        if(task.IsCompleted)
        {
            task.Dispose();
        }
    }

    public void SendUDP(string serverAddress, string clientAddress)
    {
        using UdpClient client = new UdpClient();
        Byte[] sendBytes = Encoding.ASCII.GetBytes(serverAddress);

        try
        {
            client.Send(sendBytes, sendBytes.Length, clientAddress, port);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log(e.ToString());
        }
    }

    public void SendUDPParallel()
    {
        string localIP = "0.0.0.0";

        foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                localIP = ip.ToString();
                break;
            }
        }
        string[] splitIP = localIP.Split(".");
        // split out last part and create new ip with better format

        using UdpClient client = new UdpClient();
        // The upper bound of Parallel.For is exclusive, so a host at A.B.C.7 sends "A.B.C.7" to
        // A.B.C.2 through A.B.C.254, its own address included.
        Parallel.For(2, 255, (i) =>
        {
            string sendingIP = splitIP[0] + "." + splitIP[1] + "." + splitIP[2] + "." + i.ToString();
            Byte[] sendBytes = Encoding.ASCII.GetBytes(localIP);
            try
            {
                client.Send(sendBytes, sendBytes.Length, sendingIP, port);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.Log(e.ToString());
            }
        });
    }
}
