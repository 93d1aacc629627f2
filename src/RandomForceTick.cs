/*
 * On the server only, pushes this object's Rigidbody with a small random force at most once per
 * two seconds of server time.
 */
using Unity.Netcode;
using UnityEngine;

public class RandomForceTick : NetworkBehaviour
{
    private Rigidbody rb;
    /// <summary>
    /// Starts at 0, so the first push comes once server time reaches 2.
    /// </summary>
    private double last_Time = 0;
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (IsServer && NetworkManager.Singleton.NetworkTimeSystem.ServerTime - last_Time >= 2)
        {
            // Set to the current time, so a late frame shifts every later push.
            last_Time = NetworkManager.Singleton.NetworkTimeSystem.ServerTime;

            float randomX = UnityEngine.Random.Range(-2f, 2f);
            // Vertical range is 0 to 1, so the force never points downward.
            float randomY = UnityEngine.Random.Range(0f, 1f);
            float randomZ = UnityEngine.Random.Range(-2f, 2f);
            rb.AddForce(new Vector3(randomX, randomY, randomZ));
        }
    }
}
