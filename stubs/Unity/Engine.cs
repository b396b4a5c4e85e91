// Plain stand-in for the Unity engine (UnityEngine, Events, SceneManagement): only the members the lobby scripts and their host use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        // Every live component of every game object, in creation order.
        public static T FindFirstObjectByType<T>() where T : Object
        {
            return GameObject.all.SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }
        public static void Destroy(Object obj)
        {
            // A component passed here stays in place, and a game object leaves the list at once
            // without OnDestroy; Unity also destroys components, and does so later in the frame.
            GameObject.all.Remove(obj as GameObject);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public GameObject(string name) { all.Add(this); }

        // Like the engine's deserializer, fills the event fields the inspector would have created.
        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable runs here, so they have to be sent with SendMessage; Unity
            // calls them as soon as a component is added to an active game object.
            T component = new T { gameObject = this };
            for (Type t = typeof(T); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null)
                        f.SetValue(component, Activator.CreateInstance(f.FieldType));
            components.Add(component);
            return component;
        }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        // Calls the named message (Awake, OnEnable, Start...) on every component, private or not.
        public void SendMessage(string methodName)
        {
            foreach (Component c in components.ToList())
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) { m.Invoke(c, null); break; }
                }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) { return random.Next(minInclusive, maxExclusive); }
    }

    // Loads assets from the Resources folder beside the program; UXML files become visual tree assets.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path + ".uxml");
            // Only UXML is read, so any T other than VisualTreeAsset gives null here even when the
            // file exists; Unity loads any asset type.
            return File.Exists(file) ? new VisualTreeAsset(File.ReadAllText(file)) as T : null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke() { foreach (UnityAction call in calls.ToList()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
        public bool isLoaded;
    }

    // Keeps the names of the loaded scenes; there are no scene files, so loading builds nothing.
    public static class SceneManager
    {
        private static readonly List<string> loaded = new List<string>();
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single) loaded.Clear();
            loaded.Add(sceneName);
        }
        public static void UnloadSceneAsync(string sceneName) { loaded.Remove(sceneName); }
        public static Scene GetActiveScene() { return GetSceneByName(loaded.FirstOrDefault()); }
        public static Scene GetSceneByName(string name) { return new Scene { name = name, isLoaded = name != null && loaded.Contains(name) }; }
    }
}
