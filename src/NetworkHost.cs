/*
 * Starts this object's NetworkManager as host when enabled and shuts it down when disabled.
 */
using Unity.Netcode;
using UnityEngine;

public class NetworkHost : MonoBehaviour
{
    private NetworkManager networkManager;

    void OnEnable()
    {
        networkManager = GetComponent<NetworkManager>();
        networkManager.StartHost();
    }

    void Update()
    {
        if(networkManager.IsHost)
        {            
            _ = networkManager.ServerTime.FixedTime % 2;
        }
    }

    void OnDisable()
    {
        networkManager.Shutdown();
    }
}
