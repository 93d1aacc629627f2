/*
 * Keeps race launch options in one object and stores them as JSON in gamesettings.json.
 * SetDownshiftLaunchSettings builds a fresh set from its arguments and writes it under a given
 * folder, NextRaceSettings advances the saved file by one race and one track, and each Change
 * method rewrites one field. The Change methods for player name, mode and vehicle write the copy
 * held in memory, while the others reload the file first, so the order of calls decides which
 * values survive.
 */
using System;
using System.IO;
using Unity.Netcode;
using UnityEngine;

public class GameLauncherSettings : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the last instance awakened; Instance is null before any Awake runs.
    /// </summary>
    private static GameLauncherSettings _instance;

    public static GameLauncherSettings Instance
    {
        get { return _instance; }
    }


    /// <summary>
    /// JsonUtility writes these public fields as the file's keys; maxRaceTime is never set by
    /// SetDownshiftLaunchSettings, so a new file carries its default of 10.
    /// </summary>
    [Serializable]
    public class DownshiftLaunchSettings
    {
        public int barriers;
        public int raceAmount = -1;
        public string playerName = "";
        public int modeSelection = -1;
        public int vehicleSelection = -1;
        public int trackSelection = -1;
        public int transmissionType = 1;
        public string session = "uniqueSessionID";
        public int nitros = 1;
        public int maxRaceTime = 10;
    }

    public DownshiftLaunchSettings downshiftLaunchSettings;

    private void Awake()
    {
        _instance = this;
    }
    public void SetDownshiftLaunchSettings(string path, string sessionID, int races, int mode, int barriers, int nitros, int track, int transmission, int vehicle)
    {
        Debug.Log("boop!!!");
        // path is joined by plain concatenation, so it must end with a separator or be empty; an
        // empty path gives the same working-folder file the other methods use.
        string settingsPath = path + "gamesettings.json";
        downshiftLaunchSettings = new DownshiftLaunchSettings();
        // Built from the local Netcode client id, for example "Player: 3";
        // NetworkManager.Singleton must exist when this runs.
        downshiftLaunchSettings.playerName = "Player: " + NetworkManager.Singleton.LocalClientId;
        downshiftLaunchSettings.session = sessionID;
        downshiftLaunchSettings.raceAmount = races;
        downshiftLaunchSettings.modeSelection = mode;
        downshiftLaunchSettings.barriers = barriers;
        downshiftLaunchSettings.nitros = nitros;
        downshiftLaunchSettings.vehicleSelection = vehicle;
        downshiftLaunchSettings.trackSelection = track;
        downshiftLaunchSettings.transmissionType = transmission;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }

    public void NextRaceSettings()
    {
        // Works from the file rather than the in-memory copy, then keeps the result in memory and
        // writes it back.
        string json = File.ReadAllText("gamesettings.json");
        downshiftLaunchSettings = JsonUtility.FromJson<DownshiftLaunchSettings>(json);

        // Counts remaining races down to zero and stops there.
        if (downshiftLaunchSettings.raceAmount > 0)
        {
            downshiftLaunchSettings.raceAmount = downshiftLaunchSettings.raceAmount - 1;
        }

        // Track -1 is left alone. Other values cycle through 0 to 4: 3 becomes 4, 4 or anything
        // higher becomes 0, and a value below -1 is first set to 0 and then becomes 1.
        if (downshiftLaunchSettings.trackSelection != -1)
        {
            if (downshiftLaunchSettings.trackSelection < -1)
            {
                downshiftLaunchSettings.trackSelection = 0;
            }

            if (downshiftLaunchSettings.trackSelection < 4)
            {
                downshiftLaunchSettings.trackSelection = downshiftLaunchSettings.trackSelection + 1;
            }
            else
            {
                downshiftLaunchSettings.trackSelection = 0;
            }
        }

        // downshiftLaunchSettings.transmissionType always remains the same
        // same with downshiftLaunchSettings.modeSelection,

        File.WriteAllText("gamesettings.json", JsonUtility.ToJson(downshiftLaunchSettings));
    }


    public void ChangePlayerName(string value)
    {
        string settingsPath = "gamesettings.json";
        // Changes the in-memory settings without reloading, so downshiftLaunchSettings must
        // already hold values, and anything written to the file since then is overwritten.
        downshiftLaunchSettings.playerName = value;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }
    public void ChangeModeSelection(int value)
    {
        string settingsPath = "gamesettings.json";
        downshiftLaunchSettings.modeSelection = value;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }
    public void ChangeVehicleSelection(int value)
    {
        string settingsPath = "gamesettings.json";
        downshiftLaunchSettings.vehicleSelection = value;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }
    public void ChangeTransmission(int value)
    {
        // Reloads the file first so values saved by other methods are kept, then changes this one
        // field.
        string json = File.ReadAllText("gamesettings.json");
        downshiftLaunchSettings = JsonUtility.FromJson<DownshiftLaunchSettings>(json);
        string settingsPath = "gamesettings.json";
        downshiftLaunchSettings.transmissionType = value;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }

    public void ChangeBarrier(int value)
    {
        string json = File.ReadAllText("gamesettings.json");
        downshiftLaunchSettings = JsonUtility.FromJson<DownshiftLaunchSettings>(json);
        string settingsPath = "gamesettings.json";
        downshiftLaunchSettings.barriers = value;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }

    public void ChangeNitros(int value)
    {
        string json = File.ReadAllText("gamesettings.json");
        downshiftLaunchSettings = JsonUtility.FromJson<DownshiftLaunchSettings>(json);
        string settingsPath = "gamesettings.json";
        downshiftLaunchSettings.nitros = value;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }

    public void ChangeMaxRaceTime(int value)
    {
        string json = File.ReadAllText("gamesettings.json");
        downshiftLaunchSettings = JsonUtility.FromJson<DownshiftLaunchSettings>(json);
        string settingsPath = "gamesettings.json";
        downshiftLaunchSettings.maxRaceTime = value;
        File.WriteAllText(settingsPath, JsonUtility.ToJson(downshiftLaunchSettings));
    }
}
