using Microsoft.Win32;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the per-user Windows Run entry in line with the toggle and a PlayerPrefs flag. In the
/// editor, nothing is changed.
/// </summary>
public class LoadOnStartup : MonoBehaviour
{
    public GameObject text;
    public Toggle toggle;

    // Start is called before the first frame update
    void Start()
    {
        if (!Application.isEditor)
        {
            // With no saved flag, start-up is on by default.
            bool startup = PlayerPrefs.GetInt("OnStartup", 1) == 1;
            toggle.isOn = startup;
            text.SetActive(true);
            toggle.gameObject.SetActive(true);
            // Reapplying on each launch keeps the Run entry pointing at the current executable.
            if (toggle.isOn)
            {
                AddToStartup();
            }
            else
            {
                RemoveFromStartup();
            }
        }
        else
        {
            text.SetActive(false);
            toggle.gameObject.SetActive(false);
        }
    }
    public void StartupToggle()
    {
        if (toggle.isOn)
        {
            AddToStartup();
        }
        else
        {
            RemoveFromStartup();
        }
    }

    /// <summary>
    /// Values under the current user's Run key start with that user's sign-in. The flag is saved
    /// only if the registry write succeeds.
    /// </summary>
    public void AddToStartup()
    {
        if (!Application.isEditor)
        {
            try
            {
                // Define the path to the registry key
                string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

                // Define the name of the value to be added
                string valueName = "DownshiftLauncher";

                // Define the path to the executable
                string appPath = System.Windows.Forms.Application.ExecutablePath;


                // Open the registry key
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey, true))
                {
                    // Set the value of the registry key to the path of the executable
                    key.SetValue(valueName, appPath);

                }
                PlayerPrefs.SetInt("OnStartup", 1);
                PlayerPrefs.Save();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e.Message);
            }
        }
    }

    /// <summary>
    /// DeleteValue with false does not throw when the value is absent.
    /// </summary>
    public void RemoveFromStartup()
    {
        if (!Application.isEditor)
        {
            try
            {
                // Define the path to the registry key
                string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

                // Define the name of the value to be deleted
                string valueName = "DownshiftLauncher";

                // Open the registry key
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey, true))
                {
                    // Delete the value from the registry key
                    key.DeleteValue(valueName, false);
                }
                PlayerPrefs.SetInt("OnStartup", 0);
                PlayerPrefs.Save();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e.Message);
            }
        }
    }
}
