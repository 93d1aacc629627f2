/*
 * Each LateUpdate rebuilds a status label from the process working directory plus, when a
 * GameFileTransferer instance exists, its client message, then copies the directory field into the
 * input box.
 */
using UnityEngine;
using TMPro;
using System;
using System.IO.Compression;
using System.IO;
public class BasicFileHandlerGUI : MonoBehaviour
{
    public TMP_Text systemInfoText;
    public string directory = "";
    public TMP_InputField directoryText;

    void LateUpdate()
    {
        string basicFileHandlerText = "File Handler";
        basicFileHandlerText += $"\nCurrent Directory: {Environment.CurrentDirectory}";
        basicFileHandlerText += (GameFileTransferer.instance) ? $"\n{GameFileTransferer.instance.clientMessage}" : "";
        systemInfoText.text = basicFileHandlerText;
        directoryText.text = directory;
    }

    
}
