/*
 * Each player's spawned object carries this behaviour, which lets the server tell one client to
 * start or close a game executable found on a local drive. Each client RPC carries a target client
 * ID, and only the copy owned by that client, running as owner, acts on it. The launched process
 * sits in one field shared by the start, quit, exit-handler and application-quit paths, and a new
 * launch kills any running game first. Server RPCs let the owner push its in-game flag, machine
 * name and address into server-written network variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class NetworkVariableTest : NetworkBehaviour
{
    public NetworkVariable<float> ServerNetworkVariable = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<float> ClientNetworkVariable = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    public NetworkVariable<FixedString32Bytes> ClientComputerName = new NetworkVariable<FixedString32Bytes>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<FixedString32Bytes> ClientIPAddress = new NetworkVariable<FixedString32Bytes>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<bool> inGame = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    /// <summary>
    /// Holds the launched game; it is null until the first launch and goes back to null when the
    /// current process exits.
    /// </summary>
    private Process process;

    private Rigidbody rb;
    /// <summary>
    /// Runs after spawn on each peer. It caches the Rigidbody that the torque methods need and
    /// renames the object with the local and owner client IDs. On a host, both the server branch
    /// and a client branch run.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        rb = GetComponent<Rigidbody>();
        
        if (IsServer)
        {
            name = "Cube is client: " + NetworkManager.LocalClientId + " owned by: " + OwnerClientId;
        }

        if (IsClient && IsOwner)
        {
            ClientNetworkVariable.Value = 0;
            name = "Cube is client: " + NetworkManager.LocalClientId + " owned by: " + OwnerClientId;
        }
        else if (IsClient)
        {
            name = "Cube is client: " + NetworkManager.LocalClientId + " owned by: " + OwnerClientId;
        }
    }

    private void OnDisable()
    {
        ServerNetworkVariable.Dispose();
        ClientNetworkVariable.Dispose();
    }

    [ClientRpc]
    public void QuitDownshiftClientRpc(ulong id)
    {
        // A client RPC reaches every client's copy of this object, so the owner-ID and IsOwner
        // checks make only the addressed client's own player object act.
        if (OwnerClientId == id)
        {
            if (IsOwner)
            {
                // The null and HasExited checks make sure only a game that is still running gets
                // killed.
                if (process is not null && !process.HasExited)
                {
                    process.Kill();
                }
            }    
        }
    }

    [ClientRpc]
    public void StartDownshiftClientRpc(ulong id, string sessionID, int mode, int races, int barriers, int nitros, int track, int transmission, int vehicle)
    {
        if (OwnerClientId == id)
        {
            if (IsOwner)
            {
                bool isFound = false;
                string appFileName = "Down Shift.exe";
                string NetworkFilepath = "ZalriNia Exclusive Content\\6931\\";
                string NetworkPath = "";
                // Drives are tried in the order GetDrives returns them, and the first root that
                // holds the executable under the fixed relative folder wins. For example, if both
                // C:\ and D:\ hold it, C:\ is used. If no drive holds it, nothing starts.
                var drives = DriveInfo.GetDrives();
                for(int i = 0; i < drives.Length; i++)
                {
                    string path = drives[i].Name + NetworkFilepath + appFileName;
                    UnityEngine.Debug.Log(path);
                    if (File.Exists(path))
                    {
                        NetworkPath = drives[i].Name + NetworkFilepath;
                        isFound = true;
                        break;
                    }
                }
                if (isFound)
                {    
                    // A game that still runs is closed, so only one runs and it can be stopped.
                    if (process is not null && !process.HasExited)
                    {
                        process.Kill();
                    }
                    //Create and start data process
                    process = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = appFileName,
                            CreateNoWindow = false,
                            UseShellExecute = true,
                            WorkingDirectory = NetworkPath,
                            WindowStyle = ProcessWindowStyle.Maximized
                        },
                    };

                    // The local client's in-game flag is set before the launch and cleared by
                    // Process_Exited.
                    NetworkClient.instance.inGame = true;

                    // Exited fires only with EnableRaisingEvents set. The handler is attached
                    // before Start so even a very short-lived game reports its exit.
                    process.EnableRaisingEvents = true;
                    process.Exited += new EventHandler(Process_Exited);
                    // FileName is only the executable name; with UseShellExecute, it is looked up
                    // in the WorkingDirectory set to the found folder.
                    process.Start();

                    // The session settings are passed after Start, and here races comes before
                    // mode, unlike the RPC's parameter order.
                    GameLauncherSettings.Instance.SetDownshiftLaunchSettings(NetworkPath, sessionID, races, mode, barriers, nitros,
                        track, transmission, vehicle);
                }
            }
        }
    }

    private void Process_Exited(object sender, EventArgs e)
    {
        // A game that a later start replaced is only released.
        if (sender != process)
        {
            ((Process)sender).Dispose();
            return;
        }
        // Only the exit of the current process clears the flag and the field, so a game replaced
        // by a later launch leaves the flag set.
        NetworkClient.instance.inGame = false;
        process.Dispose();
        process = null;
    }

    [ClientRpc]
    public void TestClientRpc(ulong id)
    {
        if (OwnerClientId == id)
        {
            if (IsOwner)
            {
                UnityEngine.Debug.Log("test client rpc");
                // The path is relative, so it resolves against the current directory. Both
                // branches write the same text, for example "testing 3" for ID 3, but a failure is
                // caught and logged only when the file already exists.
                TestDisconnectServerRpc(id);
                string path = "testing.json";
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, "testing " + id);
                }
                else
                {
                    try
                    {
                        File.WriteAllText(path, "testing " + id);
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.Log(ex);
                    }
                }
            }
        }
    }

    [ServerRpc]
    public void TestDisconnectServerRpc(ulong id)
    {
        UnityEngine.Debug.Log("closing client: " + id);
    }

    [ServerRpc]
    public void ChangeInGameServerRpc(bool value)
    {
        // The ServerRpc runs on the server, where the server-only write is allowed, and the new
        // value then replicates to every peer.
        inGame.Value = value;
    }

    [ServerRpc]
    public void SendClientComputerNameServerRpc(FixedString32Bytes computerName, FixedString32Bytes ipAddress)
    {
        ClientComputerName.Value = computerName;
        ClientIPAddress.Value = ipAddress;
    }

    [ServerRpc]
    public void TestServerWriteToJSONServerRpc(float value)
    {
        // Each torque component is drawn separately from -2 to 2 and applied as an impulse, using
        // the Rigidbody cached in OnNetworkSpawn.
        float randx = UnityEngine.Random.Range(-2f, 2f);
        float randy = UnityEngine.Random.Range(-2f, 2f);
        float randz = UnityEngine.Random.Range(-2f, 2f);
        rb.AddTorque(new Vector3(randx, randy, randz), ForceMode.Impulse);
        UnityEngine.Debug.Log("writing to json");
    }

    public void TestServerWriteToJSON(float value)
    {
        float randx = UnityEngine.Random.Range(-2f, 2f);
        float randy = UnityEngine.Random.Range(-2f, 2f);
        float randz = UnityEngine.Random.Range(-2f, 2f);
        rb.AddTorque(new Vector3(randx, randy, randz), ForceMode.Impulse);
        UnityEngine.Debug.Log("writing to json");
    }

    public void OnApplicationQuit()
    {
        // The running game is killed on quit so it does not outlive the client.
        if (process is not null && !process.HasExited)
        {
            process.Kill();
            process.Dispose();
        }
    }
}
