/*
 * Turns a build folder into a zip for sending to clients, and can unpack a gzipped copy again.
 * BeginCompression gzips every file of originalPath into a mirrored tree under copyPath, lists
 * that tree into allinfos, and Dothezip stores it uncompressed as copyPath plus ".zip".
 * CompressWholeDirectory zips the same allinfos list on a background task, and Update, on the main
 * thread, hands each finished zip to GameFileTransferer.SendFile. The recursive folder walks run
 * each folder's files and subfolders through Parallel.For, and fileCount is raised with
 * Interlocked because many threads add to it. allinfos must be filled by GetFilesInfo before
 * either zip method reads it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class GameFileHandler : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable to the last handler enabled.
    /// </summary>
    public static GameFileHandler instance;

    /// <summary>
    /// Counts files handled by the current gzip or gunzip walk; it is reset to zero before each
    /// walk and raised once per folder.
    /// </summary>
    public int fileCount;
    public string originalPath = @"C:\Users\BuildUser\Desktop\VR Store Builds\Client";
    public string copyPath = @"C:\Users\BuildUser\Desktop\VR Store Builds\Client Copy";
    public string copyPathUnzip = @"C:\Users\BuildUser\Desktop\VR Store Builds\Client Copy Unzip";

    /// <summary>
    /// Pairs of (full path of a file under copyPath, the same path relative to copyPath); the
    /// second item becomes the zip entry name.
    /// </summary>
    public List<Tuple<string, string>> allinfos = new List<Tuple<string, string>>();

    public bool isCompressing;
    public float time;
    public int originalPathFileCount;
    public float timeStarted;
    /// <summary>
    /// Zip jobs started by CompressWholeDirectory; Update polls them and sends each finished zip.
    /// Entries stay in the list after completion with a null task.
    /// </summary>
    public List<CompressingHandlerTask> CompressingTasks;
    /// <summary>
    /// Set true once GetAllFileInfos has listed and zipped copyPath.
    /// </summary>
    public bool cango;

    /// <summary>
    /// One pending zip: the task building it, the address to send it to, and the zip's path.
    /// </summary>
    [Serializable]
    public class CompressingHandlerTask
    {
        public Task compressingTask;
        public string ipaddress;
        public string fileFullName;
    }

    public void OnEnable()
    {
        instance = this;
        // Recreated on every enable, so jobs queued before the object was disabled are no longer
        // polled.
        CompressingTasks = new List<CompressingHandlerTask>();
    }

    /// <summary>
    /// async void, so callers get no task to await, and an exception after the first await is not
    /// passed back to the caller.
    /// </summary>
    public async void BeginCompression()
    {
        Debug.Log("doing thing");
        isCompressing = true;
        // Total file count of the source tree, taken once before the walk so fileCount can be
        // compared against it.
        originalPathFileCount = Directory.GetFiles(originalPath, "*.*", SearchOption.AllDirectories).Count();
        time = 0;
        timeStarted = Time.time;

        DirectoryInfo directorySelected = new DirectoryInfo(originalPath);
        if (!Directory.Exists(copyPath))
        {
            Directory.CreateDirectory(copyPath);
        }
        fileCount = 0;

        // The gzip walk must finish before GetFilesInfo lists copyPath, or the listing would miss
        // files still being written.
        await GZipDirectoryParallel(directorySelected, originalPath, copyPath);

        DirectoryInfo dir = new DirectoryInfo(copyPath);
        allinfos = new List<Tuple<string, string>>();
        await GetFilesInfo(dir, copyPath, allinfos);
        await Dothezip();

        time = Time.time - timeStarted;
        Debug.Log("Time: " + time);
    }

    public async void BeginDecompression()
    {
        DirectoryInfo directorySelected = new DirectoryInfo(copyPath);
        if (!Directory.Exists(copyPathUnzip))
        {
            Directory.CreateDirectory(copyPathUnzip);
        }
        fileCount = 0;

        Task decompressing = GUnZipDirectoryParallel(directorySelected, copyPath, copyPathUnzip);
        
        // Taken from copyPath here, so this counts the .gz files being unpacked.
        originalPathFileCount = Directory.GetFiles(copyPath, "*.*", SearchOption.AllDirectories).Count();
        time = 0;
        timeStarted = Time.time;
        isCompressing = true;

        await decompressing;
        time = Time.time - timeStarted;
        Debug.Log("Time: " + time);
    }

    public void Update()
    {
        // Runs on the main thread each frame, so SendFile is always started from there; jobs whose
        // task is already null are passed over.
        for (int i = 0; i < CompressingTasks.Count; i++)
        {
            if (CompressingTasks[i].compressingTask != null && CompressingTasks[i].compressingTask.IsCompleted)
            {
                // A zip that failed is not sent.
                if (CompressingTasks[i].compressingTask.IsFaulted)
                {
                    Debug.Log("Compressing failed: " + CompressingTasks[i].compressingTask.Exception.GetBaseException().Message);
                    CompressingTasks[i].compressingTask = null;
                    continue;
                }
                Debug.Log("Compressing is Done!  Sending File to Client.");
                // The task is cleared before sending so the same zip is not sent again on a later
                // frame.
                CompressingTasks[i].compressingTask.Dispose();
                CompressingTasks[i].compressingTask = null;
                GameFileTransferer.instance.SendFile(CompressingTasks[i].ipaddress, CompressingTasks[i].fileFullName);
            }
        }
    }

    /// <summary>
    /// Writes allinfos into copyPath plus ".zip" with no extra compression, since each file is
    /// already gzipped. The archive is disposed before the file stream, which writes the zip's
    /// central directory; errors are logged and rethrown to the awaiting caller.
    /// </summary>
    public async Task Dothezip()
    {
        Debug.Log("doing the thing");
        try
        {
            using (FileStream zipToOpen = new FileStream(copyPath + ".zip", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create, true))
                {
                    // The entry loop runs on a pool thread so the frame is not blocked, and stays
                    // sequential because a ZipArchive accepts one writer at a time.
                    await Task.Run(() =>
                    {
                        for (int i = 0; i < allinfos.Count; i++)
                        {
                            string value = allinfos[i].Item1.Substring(copyPath.Length + 1);
                            value = value.Substring(0, value.Length - allinfos[i].Item2.Length);

                            // create every subfolder from zip file
                            if (value.Length > 0)
                            {
                                archive.CreateEntry(value);
                            }

                            // Item2, the path relative to copyPath, keeps the folder structure in
                            // the entry name, for example sub\f.txt.gz.
                            archive.CreateEntryFromFile(allinfos[i].Item1, allinfos[i].Item2, System.IO.Compression.CompressionLevel.NoCompression);
                        }
                    });
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
            throw;
        }
        Debug.Log("thing done???");
    }

    // compress
    // PARALLEL
    public async Task GZipDirectoryParallel(DirectoryInfo directory, string originalPath, string copyPath)
    {
        // Mirrors directory under copyPath as gzipped files, recursing into subfolders; the
        // originalPath and copyPath parameters shadow the fields. One folder's files are
        // compressed in parallel, then each subfolder gets its own task and Task.WaitAll blocks
        // the pool thread until that subtree is done, so the returned task ends only after every
        // nested file.
        DirectoryInfo[] dirs = directory.GetDirectories();
        FileInfo[] files = directory.GetFiles();

        await Task.Run(() =>
        {
            // The bag ends with one item per file, so its count equals files.Length; it is added
            // to fileCount only after all of this folder's files finish.
            ConcurrentBag<int> fileCountBag = new ConcurrentBag<int>();
            Parallel.For(0, files.Length, (int x, ParallelLoopState state) =>
            {
                fileCountBag.Add(x);
                CompressFile(files[x], originalPath, copyPath);
            });

            Interlocked.Add(ref fileCount, fileCountBag.Count());
            Task[] subTasks = new Task[dirs.Length];
            // Parallel.For returns only after every iteration ran, so each slot of subTasks is set
            // before WaitAll reads it.
            Parallel.For(0, dirs.Length, (int x, ParallelLoopState state) =>
            {
               subTasks[x] = Task.Run(async () => { await GZipDirectoryParallel(dirs[x], originalPath, copyPath); });
            });
            Task.WaitAll(subTasks);
        });
    }

    /// <summary>
    /// Same walk as GZipDirectoryParallel but unzips each .gz back into a tree under copyPath; each
    /// subfolder is waited on with Wait inside Parallel.For, blocking that pool thread until the
    /// subtree is done.
    /// </summary>
    public Task GUnZipDirectoryParallel(DirectoryInfo directory, string originalPath, string copyPath)
    {
        DirectoryInfo[] directories = directory.GetDirectories();
        FileInfo[] files = directory.GetFiles();

        return Task.Run(() =>
        {
            ConcurrentBag<int> fileCountBag = new ConcurrentBag<int>();
            Parallel.For(0, files.Length, (int x, ParallelLoopState state) =>
            {
                fileCountBag.Add(x);
                DecompressFile(files[x], originalPath, copyPath);
            });
            Interlocked.Add(ref fileCount, fileCountBag.Count());
            Parallel.For(0, directories.Length, (int x, ParallelLoopState state) =>
            {
                GUnZipDirectoryParallel(directories[x], originalPath, copyPath).Wait();
            });
        });
    }

    /// <summary>
    /// Gzips one file into the same relative folder under copyToPath with ".gz" appended. Example:
    /// originalPath C:\A and file C:\A\sub\f.txt give the middle part \sub\, so the output is
    /// copyToPath\sub\f.txt.gz. The file must lie under originalPath for these substring lengths to
    /// hold.
    /// </summary>
    public void CompressFile(FileInfo fileInfo, string originalPath, string copyToPath)
    {
        string path = fileInfo.FullName;
        string folderPath = copyToPath + path.Substring(originalPath.Length, (path.Length - originalPath.Length) - fileInfo.Name.Length);

        string nameToCopy = fileInfo.Name + ".gz";
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        using (FileStream originFileStream = File.Open(path, FileMode.Open))
        {
            using (FileStream compressedFileStream = File.Create(folderPath + nameToCopy))
            {
                // The compressor is disposed first, writing the gzip trailer before the output
                // stream closes.
                using (GZipStream compressor = new GZipStream(compressedFileStream, CompressionMode.Compress))
                {
                    originFileStream.CopyTo(compressor);
                }
            }
        }
    }

    /// <summary>
    /// Reverse of CompressFile with the same folder mapping; the last three characters of the name
    /// are dropped, so f.txt.gz becomes f.txt, and a name shorter than three characters throws.
    /// </summary>
    public void DecompressFile(FileInfo fileInfo, string originalPath, string copyToPath)
    {
        string path = fileInfo.FullName;
        string folderPath = copyToPath + path.Substring(originalPath.Length, (path.Length - originalPath.Length) - fileInfo.Name.Length);
        string decompressFile = folderPath + fileInfo.Name.Substring(0, fileInfo.Name.Length - 3);

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        using (FileStream originFileStream = File.Open(path, FileMode.Open))
        {
            using (FileStream decompressedFileStream = File.Create(decompressFile))
            {
                using (GZipStream decompressor = new GZipStream(originFileStream, CompressionMode.Decompress))
                {
                    decompressor.CopyTo(decompressedFileStream);
                }
            }
        }
    }

    // so this is for whole directory
    public void CompressWholeDirectory(string filePath, string ipaddress, StationUI stationUI)
    {
        time = Time.time;
        // The job is recorded with its address and zip path so Update can send the zip to that
        // address once the task completes; this method returns without waiting.
        CompressingHandlerTask compressingHandlerTask = new CompressingHandlerTask();


        Debug.Log("Compressing File...");
        stationUI.stationInfo.text = "Compressing File...";
        compressingHandlerTask.compressingTask = Task.Run(() =>
        {
            using (FileStream zipToOpen = new FileStream(filePath + ".zip", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update, true))
                {
                    Parallel.For(0, allinfos.Count, (int i, ParallelLoopState state) =>
                    {
                        // Entries are added from many threads, but the lock lets only one write to
                        // the archive at a time; entry order follows whichever thread takes the
                        // lock first.
                        lock (archive)
                        {
                            archive.CreateEntryFromFile(allinfos[i].Item1, allinfos[i].Item2);
                        }
                    });
                }
            }
        });
        compressingHandlerTask.ipaddress = ipaddress;
        compressingHandlerTask.fileFullName = filePath + ".zip";
        CompressingTasks.Add(compressingHandlerTask);
    }

    /// <summary>
    /// Lists copyPath and zips it without redoing the gzip walk, then sets cango; copyPath must
    /// already hold the gzipped tree.
    /// </summary>
    public async void GetAllFileInfos()
    {
        DirectoryInfo dir = new DirectoryInfo(copyPath);
        allinfos = new List<Tuple<string, string>>();
        await GetFilesInfo(dir, copyPath, allinfos);
        await Dothezip();
        cango = true;
    }

    /// <summary>
    /// Adds a (full path, path relative to copyPath) pair for every file under directory into
    /// allinfos. Each folder's files are gathered into a bag in parallel and appended under a lock,
    /// since subfolder calls share the list; subfolders are then walked as separate tasks and
    /// awaited together, so the order of allinfos is not fixed.
    /// </summary>
    public async Task GetFilesInfo(DirectoryInfo directory, string path, List<Tuple<string, string>> allinfos)
    {
        ConcurrentBag<Tuple<string, string>> fileInfos = new ConcurrentBag<Tuple<string, string>>();
        DirectoryInfo[] dirs = directory.GetDirectories();
        FileInfo[] files = directory.GetFiles();

        await Task.Run(() =>
        {

            Parallel.For(0, files.Length, (int x, ParallelLoopState state) =>
            {
                // Example: with copyPath C:\C and file C:\C\sub\f.gz the relative name is
                // sub\f.gz; the +1 drops the separator.
                string crossPathPartialName = files[x].FullName.Substring(copyPath.Length + 1);
                Tuple<string, string> key = new Tuple<string, string>(files[x].FullName, crossPathPartialName);

                fileInfos.Add(key);
            });
        });

        lock (allinfos)
        {
            allinfos.AddRange(fileInfos);
        }
        fileInfos.Clear();


        Task[] subTasks = new Task[dirs.Length];
        Parallel.For(0, dirs.Length, (int x, ParallelLoopState state) =>
        {
            subTasks[x] = Task.Run(async () => { await GetFilesInfo(dirs[x], copyPath, allinfos); });
        });
        await Task.WhenAll(subTasks);
    }
}
