using System;
using System.IO;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

// The engine stand-in holds one scene at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds a scene through the example and steps its frames at chosen times.</summary>
static class Scene
{
    static float now;
    static TextWriter output;
    static StringWriter written;

    public static void Build(params string[] args)
    {
        // What the scene writes to the console, the engine's log among it, is kept for Output.
        written = new StringWriter();
        output = TextWriter.Synchronized(written);
        Console.SetOut(output);
        Console.SetError(output);
        Scenes.Build(args);
        now = 0;
        Frames(0.1f);
    }

    /// <summary>Applies each action as typed input, with frames after it.</summary>
    public static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            EngineLoop.Act(action);
            Frames(0.2f);
        }
    }

    public static void Frames(float seconds)
    {
        for (float end = now + seconds; now < end - 0.001f;)
        {
            EngineLoop.Frame(now += 0.05f);
        }
    }

    public static void At(float time) => EngineLoop.Frame(now = time);

    /// <summary>Steps frames in real time until work on other threads is done.</summary>
    public static void Until(Func<bool> done)
    {
        for (int i = 0; i < 400 && !done(); i++)
        {
            Frames(0.05f);
            Thread.Sleep(25);
        }
        Assert.True(done());
    }

    /// <summary>What the scene has written to the console so far.</summary>
    public static string Output
    {
        get { lock (output) { return written.ToString(); } }
    }

    public static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;
}
