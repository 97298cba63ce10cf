// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): only the members the
// scripts call. The player loop that drives them is in Player.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    // Each object of a scene is its own GameObject, so a component answers for the object.
    public class Component
    {
        public T GetComponent<T>()
        {
            return (T)(object)this;
        }
    }

    public class MonoBehaviour : Component
    {
        internal readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public void StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        // Runs the routine to its first yield at once; the player resumes it once a frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (Resume(routine)) coroutines.Add(routine);
        }

        internal static bool Resume(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return false;
            }
        }
    }

    // Kept in memory and in PlayerPrefs.json in the working folder, read at first use and written
    // on every Set, so the settings survive a restart.
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        const string FileName = "PlayerPrefs.json";
        static Store store;

        static Store Prefs
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FileName) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FileName)) : new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Prefs.Ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Prefs.Strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Prefs.Ints[key] = value;
            File.WriteAllText(FileName, JsonSerializer.Serialize(store));
        }

        public static void SetString(string key, string value)
        {
            Prefs.Strings[key] = value;
            File.WriteAllText(FileName, JsonSerializer.Serialize(store));
        }
    }

    public static class Screen
    {
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Time
    {
        internal static readonly Stopwatch clock = new Stopwatch();

        // Seconds since the player started.
        public static float time
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Player.Current.Ended = true;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f, 1f); }
        }

        public override string ToString()
        {
            return "#" + ((int)Math.Round(r * 255)).ToString("X2") + ((int)Math.Round(g * 255)).ToString("X2") + ((int)Math.Round(b * 255)).ToString("X2");
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    // The fields of a form, in the order they were added.
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Carried out by the player at the end of the frame.
        public static void LoadScene(string sceneName)
        {
            Player.Current.sceneToLoad = sceneName;
        }
    }
}
