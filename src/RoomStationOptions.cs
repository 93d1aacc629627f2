using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds the references for one station's options panel: overlay, label and transmission and
/// vehicle dropdowns.
/// </summary>
public class RoomStationOptions : MonoBehaviour
{
    public GameObject overlay;
    public TMP_Text stationText;
    public TMP_Dropdown transmission;
    public TMP_Dropdown vehicle;

    public NetworkServer.ArcadeStation station;
    // Start is called before the first frame update
    void Start()
    {

    }

    void LateUpdate()
    {

    }
}
