// Stand-in for the Unity engine, which this machine lacks. It holds only the parts of UnityEngine
// that the package calls, and Player, with which a host (example/, tests/) does what the Unity
// player does between a game's scripts: runs frames, pauses and resumes, and sees that it stopped.
// Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void DontDestroyOnLoad(Object target)
        {
            // No scene is ever unloaded here, so every object is kept
        }
    }

    public class GameObject : Object
    {
        private readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Player.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Returns nothing, unlike Unity, whose StartCoroutine hands back a Coroutine that can be
        /// stopped later; as in Unity, the routine runs up to its first yield at once.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Player.StartCoroutine(routine);
        }
    }

    public class AsyncOperation
    {
        private readonly Task task;

        internal AsyncOperation(Task task)
        {
            this.task = task;
        }

        public bool isDone
        {
            get { return task.IsCompleted; }
        }
    }

    /* The host's side of the player */
    public static class Player
    {
        /* Runs continuations of awaited tasks on the frame loop, as Unity's synchronization context does */
        private class FrameContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> posted = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(callback, state));
            }
        }

        private class Coroutine
        {
            public readonly Stack<IEnumerator> nested = new Stack<IEnumerator>();
            public AsyncOperation waitingFor;
        }

        private static FrameContext context;
        private static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static bool stopped { get; private set; }

        /* Starts a fresh player on this thread, with no objects; PlayerPrefs stay as they were saved */
        public static void Launch()
        {
            live.Clear();
            unstarted.Clear();
            coroutines.Clear();
            Application.ForgetQuitHandlers();
            stopped = false;
            context = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void RunFrame()
        {
            while (!stopped && context.posted.TryDequeue(out var post))
            {
                post.Key(post.Value);
            }

            var starting = unstarted.ToArray();
            unstarted.Clear();
            var running = coroutines.ToArray();
            foreach (var component in starting)
            {
                if (!stopped && Send(component, "Start") is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
            foreach (var coroutine in running)
            {
                if (!stopped && !Step(coroutine))
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        public static void Pause(bool pause)
        {
            SendToAll("OnApplicationPause", pause);
        }

        internal static void Add(MonoBehaviour component)
        {
            live.Add(component);
            unstarted.Add(component);
            Send(component, "Awake");
        }

        internal static void Stop()
        {
            SendToAll("OnApplicationQuit");
            SendToAll("OnDestroy");
            stopped = true;
        }

        internal static void StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine();
            coroutine.nested.Push(routine);
            if (Step(coroutine))
            {
                coroutines.Add(coroutine);
            }
        }

        /* Runs a coroutine up to its next wait; false when it has ended */
        private static bool Step(Coroutine coroutine)
        {
            while (coroutine.waitingFor == null || coroutine.waitingFor.isDone)
            {
                coroutine.waitingFor = null;
                var routine = coroutine.nested.Peek();
                if (!routine.MoveNext())
                {
                    coroutine.nested.Pop();
                    if (coroutine.nested.Count == 0)
                    {
                        return false;
                    }
                }
                else if (routine.Current is IEnumerator inner)
                {
                    coroutine.nested.Push(inner);
                }
                else if (routine.Current is AsyncOperation operation)
                {
                    coroutine.waitingFor = operation;
                }
                else
                {
                    return true;
                }
            }
            return true;
        }

        private static void SendToAll(string message, params object[] args)
        {
            foreach (var component in live.ToArray())
            {
                Send(component, message, args);
            }
        }

        private static object Send(MonoBehaviour component, string message, params object[] args)
        {
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method == null ? null : method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer
    }

    public static class Application
    {
        public static event Func<bool> wantsToQuit;

        /// <summary>
        /// Always false here, as in a built player; Unity gives true when running in the editor.
        /// </summary>
        public static bool isEditor
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
        }

        public static void Quit()
        {
            var quit = true;
            foreach (Func<bool> handler in wantsToQuit?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                quit &= handler();
            }
            if (quit)
            {
                Player.Stop();
            }
        }

        internal static void ForgetQuitHandlers()
        {
            wantsToQuit = null;
        }
    }

    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch sinceStart = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// Read live from a stopwatch started when Time is first used, so it changes within a
        /// frame, unlike Unity, where it stays fixed for the whole frame.
        /// </summary>
        public static float unscaledTime
        {
            get { return (float)sinceStart.Elapsed.TotalSeconds; }
        }
    }

    public static class Random
    {
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive comes out only through float rounding, while
        /// Unity's float Range includes both ends.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)System.Random.Shared.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    public interface ILogger
    {
        void Log(object message);
    }

    public static class Debug
    {
        private class ConsoleLogger : ILogger
        {
            public void Log(object message)
            {
                Console.WriteLine(message);
            }
        }

        public static ILogger unityLogger { get; } = new ConsoleLogger();

        public static void Log(object message)
        {
            unityLogger.Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        /// <summary>
        /// The level shows only as a text prefix on the console, unlike Unity, which records the
        /// message with its own log type.
        /// </summary>
        public static void LogWarningFormat(string format, params object[] args)
        {
            Log("Warning: " + string.Format(format, args));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Log("Error: " + string.Format(format, args));
        }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class SystemInfo
    {
        private const string productNameFile = "/sys/devices/virtual/dmi/id/product_name";

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static DeviceType deviceType
        {
            // Fixed at Desktop, whereas Unity reports the actual kind of device.
            get { return DeviceType.Desktop; }
        }

        /* What Unity reports when it renders nothing */
        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static string deviceModel
        {
            get { return File.Exists(productNameFile) ? File.ReadAllText(productNameFile).Trim() : Environment.MachineName; }
        }
    }

    /* Kept in memory, written by Save to a file beside the program and read back at first use */
    public static class PlayerPrefs
    {
        private static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        private static readonly Dictionary<string, string> values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        /// <summary>
        /// Every value is kept as text, so an int also answers GetString and a parsable string
        /// answers GetInt, unlike Unity, where each key has one type and the other getters give the
        /// default.
        /// </summary>
        public static int GetInt(string key, int defaultValue)
        {
            return int.TryParse(GetString(key, null), out var value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString();
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        /// <summary>
        /// Only this writes the file, and Player.Stop doesn't call it, unlike Unity, which also
        /// saves PlayerPrefs when the application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private readonly byte[] data;
        private Task<HttpResponseMessage> response;

        private UnityWebRequest(string url, byte[] data)
        {
            this.url = url;
            this.data = data;
        }

        /* 0 until an answer came, and when the server can't be reached */
        public long responseCode
        {
            get { return response != null && response.IsCompletedSuccessfully ? (long)response.Result.StatusCode : 0; }
        }

        public static UnityWebRequest Put(string url, byte[] data)
        {
            return new UnityWebRequest(url, data);
        }

        public AsyncOperation SendWebRequest()
        {
            response = client.PutAsync(url, new ByteArrayContent(data));
            return new AsyncOperation(response);
        }

        public void Dispose()
        {
            if (response != null && response.IsCompletedSuccessfully)
            {
                response.Result.Dispose();
            }
        }
    }
}
