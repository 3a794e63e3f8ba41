// Stand-in for UnityEngine: the members the mod calls, and Engine, the host's frame loop.
// GUI keeps what was drawn in the last frame; nothing is rendered.
using System.Reflection;

namespace UnityEngine;

public class Object
{
    /// <summary>
    /// Only null is false here, while Unity also gives false for a destroyed object, so objects
    /// dropped by LoadLevel still test true.
    /// </summary>
    public static implicit operator bool(Object o) => o != null;
    public static T[] FindObjectsOfType<T>() => GameObject.Live.SelectMany(g => g.Components).OfType<T>().ToArray();
    /// <summary>
    /// A Component target throws here, while Unity keeps the component's GameObject.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
}

public class GameObject : Object
{
    internal static readonly List<GameObject> Live = new();
    internal readonly List<Component> Components = new();
    internal bool kept;

    /// <summary>
    /// The name is dropped here, while Unity keeps it as the object's name.
    /// </summary>
    public GameObject(string name) => Live.Add(this);
    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        Components.Add(c);
        c.Send("Awake");
        return c;
    }
    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class Behaviour : Component
{
    private bool _enabled = true;
    public bool enabled
    {
        get => _enabled;
        // Unity also calls OnEnable when a behaviour is switched back on, but this stub never
        // does.
        set { bool was = _enabled; _enabled = value; if (was && !value) Send("OnDisable"); }
    }
}

public class MonoBehaviour : Behaviour { }
public class Rigidbody : Component { }

// What the host does in Unity's place.
public static class Engine
{
    public static void Step(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.unscaledTime += deltaTime;
        GUI.Drawn.Clear();
        foreach (var message in new[] { "Update", "OnGUI" })
            foreach (var b in Object.FindObjectsOfType<Behaviour>()) if (b.enabled) b.Send(message);
        Input.Down.Clear();
    }

    // A fresh level: all but DontDestroyOnLoad objects are switched off and go.
    public static void LoadLevel()
    {
        foreach (var b in GameObject.Live.Where(g => !g.kept).SelectMany(g => g.Components).OfType<Behaviour>()) b.enabled = false;
        GameObject.Live.RemoveAll(g => !g.kept);
        Input.Held.Clear();
    }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Log(message);
}

public enum KeyCode { W, S, UpArrow, DownArrow, F8 }

public static class Input
{
    internal static readonly HashSet<KeyCode> Held = new(), Down = new();
    public static bool GetKey(KeyCode key) => Held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    public static void Hold(KeyCode key, bool held) { if (!held) Held.Remove(key); else if (Held.Add(key)) Down.Add(key); }
}

public static class Time { public static float deltaTime, unscaledTime; }

public record struct Rect(float x, float y, float width, float height);

public static class GUI
{
    public static readonly List<(string kind, Rect rect, string text)> Drawn = new();
    public static void Box(Rect position, string text) => Drawn.Add(("Box", position, text));
    public static void Label(Rect position, string text) => Drawn.Add(("Label", position, text));
}

public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
