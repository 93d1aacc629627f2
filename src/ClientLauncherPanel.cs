/*
 * Start loads the saved computer name, defaulting to the machine name, and the saved expanded
 * state from PlayerPrefs, then applies them to the panel. LateUpdate rewrites the connection and
 * in-game status each frame. Expand and ComputerNameChange are public handlers that toggle the
 * panel and store the name.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;
using System;
public class ClientLauncherPanel : MonoBehaviour
{
    public TMP_Text clientInfoText;
    public TMP_Text expandText;
    public TMP_InputField computerNameInputField;
    public GameObject clientOptionPanel;
    // Start is called before the first frame update
    void Start()
    {
        string envComputername = Environment.MachineName;
        string playerPrefCompName = PlayerPrefs.GetString("ComputerName", envComputername);
        computerNameInputField.text = playerPrefCompName;
        // The expanded state is stored as an int where 1 means expanded; the default of 1 shows
        // the panel open on first run.
        bool expanded = PlayerPrefs.GetInt("Expanded", 1) == 1;
        clientOptionPanel.SetActive(expanded);
        expandText.text = expanded ? "<" : ">";
    }

    // Update is called once per frame
    public void LateUpdate()
    {
        string connection = NetworkManager.Singleton.IsConnectedClient ? $"Connected to IP Address: {NetworkClient.instance.ipaddress}" : $"Connecting...";
        string inGame = $"In Game: {NetworkClient.instance.inGame}";
        clientInfoText.text = connection + "\n" + inGame;
    }

    public void Expand()
    {
        // The current visibility is read before toggling, so a visible panel is hidden, its arrow
        // becomes ">" and 0 is saved.
        bool expanded = clientOptionPanel.activeInHierarchy;
        clientOptionPanel.SetActive(!expanded);
        expandText.text = expanded ? ">" : "<";
        PlayerPrefs.SetInt("Expanded", expanded ? 0 : 1);
    }

    public void ComputerNameChange()
    {
        // Every call overwrites the stored name with the current field text, and Start reads it
        // back on the next launch.
        PlayerPrefs.SetString("ComputerName", computerNameInputField.text);
    }
}
