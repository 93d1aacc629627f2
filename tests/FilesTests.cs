/*
 * Tests the file handler scene against a real folder tree in the temp directory, which holds one
 * text file and one 5000-byte binary in a subfolder. Each test rebuilds that tree, points the
 * scene at the original, copy and unzip paths, and clicks the scene's buttons. Scene.Until then
 * waits on background work, judged by "Time: " lines in the console output or by state that is
 * read back. Last, the tests check what is on disk: per-file gzip and a zip of the copy, a
 * byte-exact round trip, failures that are logged and not acted on, a zip sent over TCP and
 * extracted into "Extraction" under the current directory, and entries that would land outside
 * that folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

public class FilesTests
{
    /// <summary>
    /// Build deletes and recreates this folder, so each test starts from the same tree, whatever an
    /// earlier test left there.
    /// </summary>
    static readonly string Root = Path.Combine(Path.GetTempPath(), "files-tests");
    static readonly string Original = Path.Combine(Root, "original"), Copy = Path.Combine(Root, "copy"), Unzip = Path.Combine(Root, "unzip");

    /// <summary>A folder with a nested file, and the scene pointed at it.</summary>
    static void Build()
    {
        if (Directory.Exists(Root)) { Directory.Delete(Root, true); }
        Directory.CreateDirectory(Path.Combine(Original, "sub"));
        File.WriteAllText(Path.Combine(Original, "a.txt"), "first");
        // The byte cast wraps modulo 256, so the content cycles through varied values rather than
        // text; for example i = 37 gives 259, which is stored as 3.
        File.WriteAllBytes(Path.Combine(Original, "sub", "b.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
        Scene.Build("files", Original, Copy, Unzip);
    }

    static bool SameBytes(string a, string b)
    {
        // A missing file or folder raises an IOException subclass, so a run that produced nothing
        // makes the comparison false instead of throwing out of the test.
        try { return File.ReadAllBytes(a).SequenceEqual(File.ReadAllBytes(b)); }
        catch (IOException) { return false; }
    }

    /// <summary>How often the handler has logged the time a compression or decompression took.</summary>
    static int Timed() => Scene.Output.Split('\n').Count(line => line.StartsWith("Time: "));

    static void ExtractionDone()
    {
        // Reads the private field by reflection, so renaming or retyping the field in
        // GameFileTransferer breaks this helper.
        FieldInfo task = typeof(GameFileTransferer).GetField("parallelUnzipTask", BindingFlags.Instance | BindingFlags.NonPublic);
        // The wait counts as done only when the unzip task field is back to null and the folder
        // exists; Until fails the test after 400 polls.
        Scene.Until(() => task.GetValue(GameFileTransferer.instance) == null && Directory.Exists("Extraction"));
    }

    [Fact]
    public void CompressionGzipsEveryFileIntoTheCopyAndZipsTheCopy()
    {
        Build();
        Scene.Do("click Files.BeginCompression");
        Scene.Until(() => Timed() == 1);
        Assert.True(File.Exists(Path.Combine(Copy, "sub", "b.bin.gz")));
        using (ZipArchive zip = ZipFile.OpenRead(Copy + ".zip"))
        {
            // Zip entry names use forward slashes and are relative to the copy folder, and sorting
            // makes the check independent of entry order.
            Assert.Equal(new[] { "a.txt.gz", "sub/b.bin.gz" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
        }
    }

    [Fact]
    public void DecompressionGivesBackTheOriginalBytes()
    {
        Build();
        Scene.Do("click Files.BeginCompression");
        Scene.Until(() => Timed() == 1);
        Scene.Do("click Files.BeginDecompression");
        Scene.Until(() => Timed() == 2);
        Assert.True(SameBytes(Path.Combine(Original, "sub", "b.bin"), Path.Combine(Unzip, "sub", "b.bin")));
        Assert.Equal("first", File.ReadAllText(Path.Combine(Unzip, "a.txt")));

        // A .gz file that is not gzip data makes the next decompression log an exception, and the
        // count staying at 2 shows that a failed run logs no time.
        File.WriteAllText(Path.Combine(Copy, "sub", "bad.gz"), "not gzip");
        Scene.Do("click Files.BeginDecompression");
        Scene.Until(() => Scene.Output.Contains("Exception:"));
        Assert.Equal(2, Timed());
    }

    [Fact]
    public void AZipThatFailsIsNeitherMarkedReadyNorSent()
    {
        Build();
        Directory.CreateDirectory(Copy);
        File.Copy(Path.Combine(Original, "a.txt"), Path.Combine(Copy, "a.txt"));
        // A directory that sits where the zip file should be written makes creating the zip fail,
        // so the handler must not set cango.
        Directory.CreateDirectory(Copy + ".zip");
        Scene.Do("click Files.GetAllFileInfos");
        Scene.Until(() => GameFileHandler.instance.cango || Scene.Output.Contains("Exception:"));
        Assert.False(GameFileHandler.instance.cango);

        Scene.Do("send 127.0.0.1");
        // Waits until the first compressing task field is cleared, and then checks that no send
        // was started for the failed zip.
        Scene.Until(() => GameFileHandler.instance.CompressingTasks[0].compressingTask == null);
        Assert.DoesNotContain("Sending File", Scene.Output);
    }

    [Fact]
    public void SentZipIsReceivedExtractedAndShownByTheGui()
    {
        Build();
        Directory.CreateDirectory(Copy);
        File.Copy(Path.Combine(Original, "a.txt"), Path.Combine(Copy, "a.txt"));
        // "Extraction" is relative to the current directory, and it is removed so that
        // ExtractionDone waits on this run's extraction and not on an older one.
        if (Directory.Exists("Extraction")) { Directory.Delete("Extraction", true); }
        // The receiver is started before the file infos are gathered, so it is already listening
        // when "send" runs.
        Scene.Do("click Files.StartReceiveStream", "click Files.GetAllFileInfos");
        Scene.Until(() => GameFileHandler.instance.cango);
        Scene.Do("send 127.0.0.1");
        Scene.Until(() => GameFileTransferer.instance.clientMessage == "Extracted package.zip");
        ExtractionDone();
        Assert.Equal("first", File.ReadAllText(Path.Combine("Extraction", "a.txt")));
        Assert.Equal("Compressing File...", Scene.Text("Station.Info"));
        Assert.Equal($"File Handler\nCurrent Directory: {Environment.CurrentDirectory}\nExtracted package.zip", Scene.Text("Files.Info"));

        // Quitting stops the receiver and frees its port.
        EngineLoop.Quit();
        TcpListener listener = new TcpListener(IPAddress.Any, 12734);
        // Start throws a SocketException if the port is still bound, so the test fails unless
        // quitting released port 12734.
        listener.Start();
        listener.Stop();
    }

    [Fact]
    public void ExtractionSkipsEntriesThatClimbOutOfItsFolder()
    {
        Build();
        if (Directory.Exists("Extraction")) { Directory.Delete("Extraction", true); }
        // File.Delete does not throw for a missing file, so these lines only clear what an earlier
        // run left behind.
        File.Delete("evil.txt");
        File.Delete("package.zip");
        using (ZipArchive zip = ZipFile.Open("package.zip", ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(Path.Combine(Original, "a.txt"), "good.txt");
            // Without the check this entry would land in the current directory, the parent of
            // Extraction, which the last assertion looks for.
            zip.CreateEntryFromFile(Path.Combine(Original, "a.txt"), "../evil.txt");
            // A directory entry with a trailing slash, followed by a file inside it, checks that
            // nested paths are still extracted.
            zip.CreateEntry("sub/");
            zip.CreateEntryFromFile(Path.Combine(Original, "a.txt"), "sub/good.txt");
        }
        Scene.Do("click Files.ParallelUnzipTest");
        ExtractionDone();
        Assert.Contains("Unzipped Complete!!!", Scene.Output);
        Assert.True(File.Exists(Path.Combine("Extraction", "good.txt")));
        Assert.True(File.Exists(Path.Combine("Extraction", "sub", "good.txt")));
        Assert.False(File.Exists("evil.txt"));
    }
}
