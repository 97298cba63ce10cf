// Stand-in for the Unity engine's player loop: it loads a scene (one object holding that scene's
// script, each public field a fresh UI object), calls Start, then every frame Update and each
// coroutine once, carries out a LoadScene at the end of the frame, and passes what a person types on
// standard input to the screen: FIELD=TEXT types into an input field or moves a slider, METHOD or
// METHOD N presses the button that calls it, an empty line prints the screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Player
    {
        public static Player Current { get; private set; }

        readonly IDictionary<string, Type> scenes;
        readonly TextWriter screen;
        readonly ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
        internal string sceneToLoad;
        int framesToShow;

        public string SceneName { get; private set; }
        public MonoBehaviour Script { get; private set; }
        public bool Ended { get; internal set; }

        public Player(IDictionary<string, Type> scenes, TextWriter screen)
        {
            this.scenes = scenes;
            this.screen = screen;
            Current = this;
            // The scripts are written for a Japanese system.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
            Time.clock.Restart();
        }

        // Runs about 30 frames a second until Application.Quit or the end of standard input.
        public static void Run(IDictionary<string, Type> scenes, string firstScene)
        {
            var player = new Player(scenes, Console.Out);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) player.typed.Enqueue(line);
                player.typed.Enqueue(null);
            }) { IsBackground = true }.Start();
            player.Load(firstScene);
            while (!player.Ended)
            {
                player.Frame();
                Thread.Sleep(33);
            }
        }

        public void Load(string name)
        {
            if (!scenes.TryGetValue(name, out Type type))
            {
                Debug.Log("Scene '" + name + "' couldn't be loaded because it is not in the build settings.");
                return;
            }
            Script = (MonoBehaviour)Activator.CreateInstance(type);
            SceneName = name;
            foreach (FieldInfo field in type.GetFields())
            {
                Type objectType = field.FieldType;
                if (objectType.IsArray)
                {
                    // Seat arrays (c...) hold 49 objects, behaviour arrays (b...) 12.
                    Array objects = Array.CreateInstance(objectType.GetElementType(), field.Name.StartsWith("c") ? 49 : 12);
                    for (int i = 0; i < objects.Length; i++) objects.SetValue(Activator.CreateInstance(objectType.GetElementType()), i);
                    field.SetValue(Script, objects);
                }
                else field.SetValue(Script, Activator.CreateInstance(objectType));
            }
            Call("Start");
            framesToShow = 1;
        }

        public void Frame()
        {
            IEnumerator[] running = Script.coroutines.ToArray();
            // A typed line waits until the screen for the one before it is shown.
            if (framesToShow == 0 && typed.TryDequeue(out string line))
            {
                if (line == null) Ended = true; else Type(line);
            }
            Call("Update");
            foreach (IEnumerator routine in running)
            {
                if (!MonoBehaviour.Resume(routine)) Script.coroutines.Remove(routine);
            }
            // The screen is shown once what was typed or loaded has had a frame to answer.
            if (framesToShow > 0 && --framesToShow == 0 && sceneToLoad == null) Show();
            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                Load(name);
            }
        }

        public void Type(string line)
        {
            framesToShow = line == "" ? 1 : 2;
            int equals = line.IndexOf('=');
            try
            {
                if (equals > 0)
                {
                    object target = Script.GetType().GetField(line.Substring(0, equals))?.GetValue(Script);
                    string text = line.Substring(equals + 1);
                    if (target is TMP_InputField input) input.text = text;
                    else if (target is Slider slider) slider.value = float.Parse(text);
                    else Debug.Log("No input field or slider " + line.Substring(0, equals));
                }
                else if (line != "")
                {
                    string[] words = line.Split(' ');
                    MethodInfo method = Script.GetType().GetMethod(words[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (method == null) Debug.Log("No button calls " + words[0]);
                    else method.Invoke(Script, words.Length > 1 ? new object[] { int.Parse(words[1]) } : null);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.InnerException ?? e);
            }
        }

        void Call(string name)
        {
            try
            {
                Script.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(Script, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        void Show()
        {
            screen.WriteLine("== " + SceneName);
            foreach (FieldInfo field in Script.GetType().GetFields())
            {
                object value = field.GetValue(Script);
                screen.WriteLine(field.Name + ": " + (value is Array objects ? string.Join(" | ", objects.Cast<object>().Select(Describe)) : Describe(value)));
            }
        }

        static string Describe(object uiObject)
        {
            return uiObject switch
            {
                Button button => button.image.color + (button.interactable ? "" : " (off)"),
                Image image => image.color.ToString(),
                Slider slider => slider.value.ToString(),
                TMP_InputField input => input.text,
                TextMeshProUGUI text => text.text,
                Text text => text.text,
                _ => "",
            };
        }
    }
}
