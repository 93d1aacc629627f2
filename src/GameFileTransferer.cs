/*
 * Moves zip files between machines over plain TCP and unpacks what arrives. SendFile connects to a
 * peer's listening port, streams one whole file and closes, while StartReceiveStream's background
 * loop accepts one connection at a time, saves everything read until the sender closes as
 * package.zip in the working folder, then blocks on ParallelUnzip, which extracts it into an
 * Extraction folder. LateUpdate reports each unzip result on the main thread, and
 * OnApplicationQuit ends the loop by cancelling, which stops the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class GameFileTransferer : MonoBehaviour
{
    public NetworkServer networkServer;
    /// <summary>
    /// Sender and receiver must use the same value, since SendFile connects to this port on the
    /// remote machine.
    /// </summary>
    public int port = 12734;
    public bool isReceiving = true;
    /// <summary>
    /// Status text written from the receive thread; the main thread may read it at any step of the
    /// latest transfer.
    /// </summary>
    public string clientMessage = "";
    private TcpListener tcpListener;
    public static GameFileTransferer instance;

    private Task serverTask;
    private Task parallelUnzipTask;


    void OnEnable()
    {
        instance = this;
    }

    private void LateUpdate()
    {
        // The task is cleared after logging so each result is logged once.
        if (parallelUnzipTask != null && parallelUnzipTask.IsCompleted)
        {
            Debug.Log(parallelUnzipTask.IsFaulted ? "Unzip failed: " + parallelUnzipTask.Exception.GetBaseException().Message : "Unzipped Complete!!!");
            parallelUnzipTask = null;
        }
    }

    /// <summary>
    /// Fire-and-forget: the caller gets no task, and connection or send errors are only logged.
    /// There is no length header, so closing the connection at the end of the using block is what
    /// tells the receiver the file has ended.
    /// </summary>
    public void SendFile(string sendIPAddress, string fileFullName)
    {
        Task.Run(() =>
        {
            try
            {
                using (TcpClient client = new TcpClient(sendIPAddress, port))
                {
                    Debug.Log("Connected. Sending file.");
                    Debug.Log("Sending file: " + fileFullName);
                    client.Client.SendFile(fileFullName);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        });
    }

    public void StartReceiveStream()
    {
        // Listens on every local interface.
        tcpListener = new TcpListener(IPAddress.Any, port);
        tcpListener.Start();
        cancellationTokens = new CancellationTokenSource();
        CancellationToken token = cancellationTokens.Token;
        // Cancelling stops the listener, so a waiting accept returns and the loop ends.
        token.Register(tcpListener.Stop);

        clientMessage = "Receiving started";
        serverTask = Task.Run(() =>
        {
            clientMessage = "Waiting for a connection... ";
            while (!token.IsCancellationRequested)
            {
               
                try
                {
                    // Blocks until a peer connects; once the listener is stopped this throws, the
                    // catch records the message, and the loop test then sees the cancellation.
                    tcpClient = tcpListener.AcceptTcpClient();

                    clientMessage = "Receiving File...";

                    // Get a stream object for reading 				
                    using (NetworkStream stream = tcpClient.GetStream())
                    {
                        // A fixed relative name, so each transfer replaces the previous
                        // package.zip in the working folder.
                        using (FileStream fileStream = new FileStream("package.zip", FileMode.Create, FileAccess.ReadWrite))
                        {
                            // CopyTo reads until the sender closes its side, so the file holds
                            // exactly what was sent.
                            stream.CopyTo(fileStream);
                            stream.Flush();
                            stream.Close();
                        }
                        clientMessage = "File received and saved in " + Environment.CurrentDirectory;
                    }
                    tcpClient.Close();
                    // Reads the whole file only to report its size.
                    int bytes = File.ReadAllBytes("package.zip").Length;
                    clientMessage = "Extracting... " + bytes + " bytes";
                    // The next transfer waits until this one is extracted.
                    Task unzipTask = parallelUnzipTask = ParallelUnzip();
                    unzipTask.Wait();
                    clientMessage = "Extracted package.zip";
                }
                catch (Exception e)
                {
                    clientMessage = e.Message;
                    Debug.Log(e.Message);
                    Debug.Log(e.StackTrace);
                }
            }
        });
    }

    /// <summary>
    /// Cancelling runs the registered Stop, so the blocked accept fails and serverTask finishes;
    /// awaiting it lets the loop end before the token source is disposed.
    /// </summary>
    async void OnApplicationQuit()
    {
        if (cancellationTokens != null)
        {
            cancellationTokens.Cancel();
        }

        if (serverTask != null)
        {
            try
            {
                await serverTask;
            }
            catch (OperationCanceledException e)
            {
                clientMessage = $"{nameof(OperationCanceledException)} thrown with message: {e.Message}";
            }
            finally
            {
                cancellationTokens?.Dispose();
                serverTask?.Dispose();
            }
        }

        if (tcpListener != null)
        {
            tcpListener.Stop();
        }
    }

    private TcpClient tcpClient;
    private CancellationTokenSource cancellationTokens;

    public void ParallelUnzipTest()
    {
        parallelUnzipTask = ParallelUnzip();
    }

    /// <summary>
    /// Extracts package.zip into Extraction under the working folder. A first pass collects entry
    /// names; a second pass extracts entries in parallel, each iteration opening its own read-only
    /// ZipArchive because one archive object cannot be read from several threads at once.
    /// </summary>
    public async Task ParallelUnzip()
    {
        string zipPath = "package.zip";

        // If directory does not exist, create it.
        if (!Directory.Exists("Extraction"))
        {
            Directory.CreateDirectory("Extraction");
        }

        string extractPath = Path.Combine(Environment.CurrentDirectory, "Extraction");
        // The root gets a trailing separator so the prefix test below does not accept a sibling
        // folder such as Extraction2.
        string extractRoot = Path.GetFullPath(extractPath);
        if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            extractRoot += Path.DirectorySeparatorChar;
        }

        List<string> files = new List<string>();
        using (ZipArchive zipFile = ZipFile.OpenRead(zipPath))
        {
            var entries = zipFile.Entries;

            await Task.Run(() =>
            {

                // Names land in files in no fixed order, which does not matter since each entry is
                // extracted on its own.
                Parallel.For(0, entries.Count, (int x, ParallelLoopState state) =>
                {
                    string fileName = entries[x].FullName;

                    lock (files)
                    {
                        files.Add(fileName);
                    }
                });
            });
        }
        await Task.Run(() =>
        {

            Parallel.For(0, files.Count, (int x, ParallelLoopState state) =>
            {
                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Read))
                {
                    ZipArchiveEntry fileEntry = archive.GetEntry(files[x]);
                    // A name containing .. or a rooted path resolves outside extractRoot and is
                    // skipped instead of written.
                    string entryPath = Path.GetFullPath(Path.Combine(extractPath, fileEntry.FullName));
                    if (!entryPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.Log("Skipping entry outside of extraction folder: " + fileEntry.FullName);
                        return;
                    }

                    string entryFolder = Path.GetDirectoryName(entryPath);
                    if (!Directory.Exists(entryFolder))
                    {
                        Directory.CreateDirectory(entryFolder);
                    }

                    // A folder entry only makes its folder.
                    if (fileEntry.Name.Length > 0)
                    {
                        // Overwrites files left by an earlier package.
                        fileEntry.ExtractToFile(entryPath, true);
                    }
                };
            });
        });
        
    }
}
