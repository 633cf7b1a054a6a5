// Stand-in for the engine's platform services: PlayerPrefs in a file under persistentDataPath,
// Application, Input (keys set by the host), Debug to the console, Mathf, and Android's Java
// bridge, which keeps what is put on an intent and prints what startActivity would share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;

        // Read on first use, and again whenever persistentDataPath changes.
        static Dictionary<string, string> Values
        {
            get
            {
                // Prefs are kept in PlayerPrefs.json under persistentDataPath, so a new folder
                // starts empty; Unity instead stores them per platform, such as the registry on
                // Windows, a plist on macOS and shared preferences on Android.
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != path)
                {
                    file = path;
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
        }

        public static void Save()
        {
            File.WriteAllText(file ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values));
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static string persistentDataPath = ".";
        public static int targetFrameRate;
        public static string loadedLevelName = string.Empty;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public enum KeyCode
    {
        Escape, Return, Space, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, F, G, H, I, J, K, L, N, Q, R, S, V, X, Z
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        // Called by the host for the player's keys; GetKeyDown holds for the next frame.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                down.Add(key);
            }
            else if (!pressed)
            {
                held.Remove(key);
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            LogError(exception);
        }
    }

    public static class Mathf
    {
        public static bool IsPowerOfTwo(int value)
        {
            return value > 0 && (value & (value - 1)) == 0;
        }

        public static int NextPowerOfTwo(int value)
        {
            int power = 1;
            while (power < value)
            {
                power <<= 1;
            }
            return power;
        }
    }

    public class AndroidJavaObject
    {
        readonly Dictionary<string, object> calls = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            // No Java code runs here: only the last argument is kept under the method name and
            // this same object is returned as T, whereas Unity calls the Java method and converts
            // its result.
            calls[methodName] = args.Last();
            return (T)(object)this;
        }

        public void Call(string methodName, params object[] args)
        {
            AndroidJavaObject intent = (AndroidJavaObject)args[0];
            Console.WriteLine(methodName + ": " + string.Join(" ", intent.calls.Values));
        }

        // A static string field reads as its own name; any other field as a new object.
        public T GetStatic<T>(string fieldName)
        {
            return typeof(T) == typeof(string) ? (T)(object)fieldName : (T)(object)new AndroidJavaObject(fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
