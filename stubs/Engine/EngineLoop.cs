// Stand-in for the engine's player loop (UnityEngine), which is not here. It loads a scene that the
// example built, sends the MonoBehaviour messages in the engine's order (Awake and OnEnable for the
// whole scene before any Start; each frame Start, Update, coroutines, LateUpdate, OnGUI; at the end
// OnApplicationQuit and OnDisable), logs an exception in a message and goes on, and reads the input
// actions (the engine's mouse and keyboard) one a line. Also Time, Debug, Application, PlayerPrefs
// (kept in PlayerPrefs.json in the current folder), JsonUtility (through Newtonsoft.Json), Random,
// Mathf and the value types that src/ uses.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        /// <summary>Actions that a scene adds beside click, set, press and wait, by their first word.</summary>
        public static readonly Dictionary<string, Action<string[]>> actions = new Dictionary<string, Action<string[]>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        static bool loaded;
        static int frameCount;

        /// <summary>Ends the scene that runs, if any, and forgets its objects.</summary>
        public static void Clear()
        {
            if (loaded) { Quit(); }
            objects.Clear();
            coroutines.Clear();
            actions.Clear();
        }

        /// <summary>Loads the objects made since Clear as one scene, at time 0.</summary>
        public static void Load()
        {
            loaded = true;
            Time.time = 0;
            Within(() =>
            {
                foreach (MonoBehaviour behaviour in Behaviours(objects.ToList()))
                {
                    Wake(behaviour);
                }
            });
        }

        /// <summary>One frame, at the given time.</summary>
        public static void Frame(float time)
        {
            Within(() =>
            {
                Time.time = time;
                frameCount++;
                context.Drain();
                Send(Live().Where(b => !b.started).ToList(), "Start", b => b.started = true);
                Send(Live().Where(b => b.started).ToList(), "Update", null);
                foreach (Coroutine routine in coroutines.ToList())
                {
                    if (coroutines.Contains(routine) && frameCount >= routine.resumeFrame && time >= routine.resumeAt)
                    {
                        Step(routine);
                    }
                }
                Send(Live().Where(b => b.started).ToList(), "LateUpdate", null);
                GUI.BeginPass();
                Send(Live().Where(b => b.started).ToList(), "OnGUI", null);
                GUI.EndPass();
                objects.SelectMany(o => o.components.OfType<TMP_Text>()).ToList().ForEach(text => text.Show());
            });
        }

        /// <summary>Runs frames in real time, applying each line of input as an action before the next
        /// frame, until the input ends; then the program quits.</summary>
        public static void Run(TextReader input)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = input.ReadLine()) != null;) { lines.Add(line); }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Stopwatch clock = Stopwatch.StartNew();
            float waitUntil = 0;
            while (true)
            {
                float now = (float)clock.Elapsed.TotalSeconds;
                if (now >= waitUntil && lines.TryTake(out string line))
                {
                    string[] words = line.Trim().Split(' ');
                    if (words[0] == "wait" && words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    {
                        waitUntil = now + seconds;
                    }
                    else
                    {
                        Act(line);
                    }
                }
                else if (now >= waitUntil && lines.IsCompleted)
                {
                    break;
                }
                Frame(now);
                Thread.Sleep(10);
            }
            Frame((float)clock.Elapsed.TotalSeconds);
            Quit();
        }

        /// <summary>Applies one input action: click, set, press, or an action of the scene.</summary>
        public static void Act(string line)
        {
            string verb = line.Trim().Split(' ')[0];
            string rest = line.Trim().Substring(verb.Length).Trim();
            string target = rest.Split(' ')[0];
            string value = rest.Substring(target.Length).Trim();
            Within(() =>
            {
                try
                {
                    if (verb == "click" || verb == "set")
                    {
                        GameObject found = GameObject.Find(target);
                        if (found == null || !found.activeInHierarchy)
                        {
                            Debug.Log("No active object named " + target);
                        }
                        else if (verb == "click")
                        {
                            found.GetComponent<Button>().onClick.Invoke();
                        }
                        else if (found.TryGetComponent(out TMP_Dropdown dropdown))
                        {
                            dropdown.value = int.Parse(value);
                        }
                        else if (found.TryGetComponent(out Toggle toggle))
                        {
                            toggle.isOn = bool.Parse(value);
                        }
                        else
                        {
                            found.GetComponent<TMP_InputField>().text = value;
                        }
                    }
                    else if (verb == "press")
                    {
                        GUI.Press(rest);
                    }
                    else if (actions.TryGetValue(verb, out Action<string[]> action))
                    {
                        action(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    else if (verb != "wait")
                    {
                        Debug.Log("Unknown action: " + line);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }

        /// <summary>Ends the scene: OnApplicationQuit, then OnDisable.</summary>
        public static void Quit()
        {
            Within(() =>
            {
                // Quit sends OnApplicationQuit and OnDisable but no OnDestroy here, whereas the
                // engine also destroys the scene's objects when the application quits.
                List<MonoBehaviour> all = Behaviours(objects.ToList()).Where(b => b.awoken && b.gameObject.activeSelf).ToList();
                Send(all, "OnApplicationQuit", null);
                Send(all.Where(b => b.live).ToList(), "OnDisable", b => b.live = false);
            });
            loaded = false;
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            bool active = behaviour.gameObject.activeSelf;
            if (!loaded) { return; }
            if (active && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            bool live = behaviour.awoken && behaviour.enabled && active;
            if (live != behaviour.live)
            {
                behaviour.live = live;
                Send(behaviour, live ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>Fills the serializable class fields (public or [SerializeField]) that are still
        /// null with new instances, as the engine's serializer does.</summary>
        internal static void Serialize(object target, int depth)
        {
            for (Type type = target.GetType(); depth < 8 && type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.IsInitOnly || field.GetValue(target) != null) { continue; }
                    if (fieldType.IsArray)
                    {
                        field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (fieldType.IsClass && fieldType.IsSerializable && !fieldType.IsAbstract && fieldType != typeof(string)
                        && !typeof(Delegate).IsAssignableFrom(fieldType) && fieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object value = Activator.CreateInstance(fieldType);
                        field.SetValue(target, value);
                        Serialize(value, depth + 1);
                    }
                }
            }
        }

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            try
            {
                if (coroutine.routine.MoveNext())
                {
                    coroutine.resumeFrame = frameCount + 1;
                    // Only WaitForSeconds delays a coroutine in this stub; any other yielded
                    // value, a nested coroutine or IEnumerator included, resumes it on the next
                    // frame. The engine instead waits for a nested coroutine to finish.
                    coroutine.resumeAt = Time.time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0);
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            coroutines.Remove(coroutine);
        }

        static IEnumerable<MonoBehaviour> Behaviours(List<GameObject> all) => all.SelectMany(o => o.components.OfType<MonoBehaviour>().ToList());

        static IEnumerable<MonoBehaviour> Live() => Behaviours(objects.ToList()).Where(b => b.live);

        static void Send(List<MonoBehaviour> behaviours, string message, Action<MonoBehaviour> before)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                before?.Invoke(behaviour);
                Send(behaviour, message);
            }
        }

        static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            string key = type.FullName + "." + message;
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                // GUIUtility.ExitGUI ends an OnGUI pass on purpose; the engine logs nothing for it.
                if (!(e.InnerException is ExitGUIException)) { Debug.LogException(e.InnerException); }
            }
        }

        static void Within(Action work)
        {
            SynchronizationContext before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { work(); }
            finally { SynchronizationContext.SetSynchronizationContext(before); }
        }

        /// <summary>As the engine's own context: what awaits on the main thread goes on in a later frame.</summary>
        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state) => queue.Enqueue(() => callback(state));

            public void Drain()
            {
                while (queue.TryDequeue(out Action work))
                {
                    try { work(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        /// <summary>
        /// Always false in this stub, whereas the engine's Application.isEditor is true inside the
        /// editor.
        /// </summary>
        public static bool isEditor => false;
    }

    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        /// <summary>
        /// Every Get reads PlayerPrefs.json again and every Set rewrites it at once. The engine
        /// instead keeps prefs in memory and writes them on Save or on quit.
        /// </summary>
        static Dictionary<string, string> Read() => File.Exists(FileName)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        static void Write(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            File.WriteAllText(FileName, JsonConvert.SerializeObject(prefs));
        }

        public static string GetString(string key, string defaultValue) => Read().TryGetValue(key, out string value) ? value : defaultValue;
        public static int GetInt(string key, int defaultValue) => int.Parse(GetString(key, defaultValue.ToString()));
        public static void SetString(string key, string value) => Write(key, value);
        public static void SetInt(string key, int value) => Write(key, value.ToString());
        /// <summary>
        /// Empty in this stub, since each Set has already written the file.
        /// </summary>
        public static void Save() { }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft writes public properties as well as public fields and skips private
        /// [SerializeField] fields, whereas the engine's JsonUtility writes only public and
        /// [SerializeField] fields.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so this float Range never returns maxInclusive, which the
        /// engine's float version can return.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color green => new Color(0, 1, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color blue => new Color(0, 0, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
