// Stand-in for Unity's core module (UnityEngine): the members that the mod calls, with Unity's semantics where the
// mod relies on them, plus the frame loop that the host runs. No rendering: positions, rotations and scales are
// plain stored values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

public class Object
{
    internal bool Destroyed;

    public virtual string name { get; set; }

    // Like Unity: a destroyed object compares equal to null.
    public static bool operator ==(Object x, Object y) =>
        x is null || x.Destroyed ? y is null || y.Destroyed : ReferenceEquals(x, y);

    public static bool operator !=(Object x, Object y) => !(x == y);
    public static implicit operator bool(Object o) => o != null;

    // Copies the object with its components and children; runtime listeners stay with the original.
    public static GameObject Instantiate(GameObject original, Transform parent = null, bool worldPositionStays = false)
    {
        // worldPositionStays is ignored, and unlike Unity no Awake runs on the copy's behaviours.
        // Their Start still runs on the next frame, because CopyTo clears Started.
        var copy = original.Copy(parent);
        copy.name += "(Clone)";
        return copy;
    }

    /// <summary>
    /// Unity destroys at the end of the frame and takes a GameObject's children and components with
    /// it. This marks only the given object, at once; a destroyed GameObject stays among its
    /// parent's children or in Roots, so FindObjectsOfType and Find still return it.
    /// </summary>
    public static void Destroy(Object obj)
    {
        obj.Destroyed = true;
        if (obj is Component component)
            component.gameObject.Components.Remove(component);
    }

    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
        GameObject.SceneObjects().Where(g => includeInactive || g.activeInHierarchy)
            .SelectMany(g => g.Components.Prepend<Object>(g)).OfType<T>().ToArray();
}

public class GameObject : Object
{
    // The loaded scene's root objects; asset objects are kept outside it.
    internal static readonly List<GameObject> Roots = new();
    internal readonly List<Component> Components = new();
    private bool _activeSelf = true;

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Roots.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Unlike Unity, activating an object never calls Awake or OnEnable on its behaviours; only
    /// AddComponent on an active object calls Awake.
    /// </summary>
    public void SetActive(bool value) => _activeSelf = value;
    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        Components.Add(component);
        if (activeInHierarchy)
            (component as MonoBehaviour)?.Call("Awake");
        return component;
    }

    // By name, or by a path whose last names are the object's and its parents'; active objects only, as in Unity
    // (includeInactive is for the host).
    public static GameObject Find(string name, bool includeInactive = false)
    {
        var names = name.Split('/');
        return SceneObjects().FirstOrDefault(g => (includeInactive || g.activeInHierarchy) && g.transform.EndsWith(names));
    }

    internal static IEnumerable<GameObject> SceneObjects() => Roots.ToList().SelectMany(r => r.transform.Tree());

    internal GameObject Copy(Transform parent)
    {
        var copy = new GameObject(name) { _activeSelf = _activeSelf, transform = { parent = parent } };
        var (to, from) = (copy.transform, transform);
        (to.position, to.localPosition, to.rotation, to.localScale) = (from.position, from.localPosition, from.rotation, from.localScale);
        foreach (var component in Components)
            copy.Components.Add(component.CopyTo(copy));
        foreach (var child in transform.Children.ToList())
            child.gameObject.Copy(copy.transform);
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component CopyTo(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType))
                field.SetValue(copy, Activator.CreateInstance(field.FieldType));
        if (copy is MonoBehaviour behaviour)
            behaviour.Started = false;
        return copy;
    }
}

public class Transform : Component
{
    private Transform _parent;
    internal readonly List<Transform> Children = new();
    public Vector3 position;
    public Vector3 localPosition;
    public Quaternion rotation;
    public Vector3 localScale = new(1, 1, 1);

    public Transform parent
    {
        get => _parent;
        set
        {
            if (_parent is null) GameObject.Roots.Remove(gameObject);
            else _parent.Children.Remove(this);
            _parent = value;
            if (value is null) GameObject.Roots.Add(gameObject);
            else value.Children.Add(this);
        }
    }

    public int childCount => Children.Count;
    public Transform GetChild(int index) => Children[index];

    // A path of child names below this transform, inactive children included.
    public Transform Find(string n) => n.Split('/').Aggregate(this, (t, name) => t?.Children.FirstOrDefault(c => c.name == name));

    internal IEnumerable<GameObject> Tree() => Children.ToList().SelectMany(c => c.Tree()).Prepend(gameObject);

    internal bool EndsWith(string[] names)
    {
        var t = this;
        for (var i = names.Length - 1; i >= 0; i--, t = t._parent)
            if (t is null || t.name != names[i])
                return false;
        return true;
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// A plain field here: unlike Unity, changing it calls neither OnEnable nor OnDisable.
    /// PlayerLoop only skips behaviours that are disabled.
    /// </summary>
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool Started;

    internal void Call(string method) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

// The host's frame: Start once, then Update, on every enabled behaviour of an active object.
public static class PlayerLoop
{
    public static void RunFrame()
    {
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>(false).Where(b => b.enabled))
        {
            if (!behaviour.Started)
            {
                behaviour.Started = true;
                behaviour.Call("Start");
            }
            behaviour.Call("Update");
        }
        Input.KeysDown.Clear();
    }
}

public static class Input
{
    internal static readonly HashSet<KeyCode> KeysDown = new();

    public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);

    // The host: the player presses the key in this frame.
    public static void PressKey(KeyCode key) => KeysDown.Add(key);
}

public enum KeyCode
{
    Escape = 27
}

public static class Cursor
{
    public static bool visible = true;
    public static CursorLockMode lockState;
}

public enum CursorLockMode
{
    None,
    Locked
}

public static class Debug
{
    /// <summary>
    /// Unity writes to its own log; here messages go to Console.Out, which can be redirected.
    /// </summary>
    public static void Log(object message) => Console.WriteLine(message);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

    public static Color black => new(0, 0, 0);
    public static Color gray => new(0.5f, 0.5f, 0.5f);
    public static Color red => new(1, 0, 0);
    public static Color green => new(0, 1, 0);
    public static Color blue => new(0, 0, 1);
    public static Color white => new(1, 1, 1);
    public static Color yellow => new(1, 0.92156863f, 0.015686275f);
    public static Color cyan => new(0, 1, 1);
    public static Color magenta => new(1, 0, 1);

    // Like Unity: equal when the squared distance is below 1e-10.
    public static bool operator ==(Color x, Color y) =>
        (x.r - y.r) * (x.r - y.r) + (x.g - y.g) * (x.g - y.g) + (x.b - y.b) * (x.b - y.b) + (x.a - y.a) * (x.a - y.a) < 9.99999944E-11f;

    public static bool operator !=(Color x, Color y) => !(x == y);
    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}

public struct Color32
{
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

    public static implicit operator Color32(Color c) => new(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
    private static byte Byte(float f) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f);
}

public static class ColorUtility
{
    // "#RRGGBB" or "#RRGGBBAA".
    public static bool TryParseHtmlString(string htmlString, out Color color)
    {
        // Unity also accepts "#RGB", "#RGBA" and colour names such as "red"; this stub returns
        // false for those.
        color = default;
        if (htmlString?.StartsWith("#") != true || (htmlString.Length != 7 && htmlString.Length != 9)
            || !uint.TryParse(htmlString.Substring(1), NumberStyles.AllowHexSpecifier, null, out var v))
            return false;
        if (htmlString.Length == 7)
            v = v << 8 | 0xFF;
        color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        return true;
    }

    public static string ToHtmlStringRGBA(Color color)
    {
        Color32 c = color;
        return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
    }
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) => (this.x, this.y) = (x, y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 one => new Vector3(1, 1, 1);
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
}

public class Texture2D : Object
{
    private Color[] _pixels;

    public Texture2D(int width, int height) => (this.width, this.height, _pixels) = (width, height, new Color[width * height]);

    public int width { get; }
    public int height { get; }
    public Color[] GetPixels() => (Color[])_pixels.Clone();
    public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

    // Uploads the pixels to the GPU in Unity; there is nothing to upload here.
    public void Apply() { }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    /// <summary>
    /// rect and pivot are ignored; the sprite keeps only the texture.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}

public class Material : Object
{
    public Color color = Color.white;
}

public class MeshRenderer : Component
{
    private Material[] _materials;
    public Material[] sharedMaterials;

    // Like Unity: the first read gives this renderer its own copies of its materials, named "<name> (Instance)".
    public Material[] materials => _materials ??= sharedMaterials.Select(m => new Material { name = m.name + " (Instance)", color = m.color }).ToArray();
    public Material material => materials[0];
}

// Reads the mod's UI view: one object a line by its path, then ':' and the full names of its components.
public class AssetBundle : Object
{
    private readonly Dictionary<string, GameObject> _objects = new();

    public static AssetBundle LoadFromStream(Stream stream)
    {
        var bundle = new AssetBundle();
        foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n').Where(l => l.Trim() != ""))
        {
            var parts = line.Split(':');
            var path = parts[0].Trim();
            var slash = path.LastIndexOf('/');
            var go = new GameObject(path.Substring(slash + 1));
            if (slash < 0) GameObject.Roots.Remove(go);
            else go.transform.parent = bundle._objects[path.Substring(0, slash)].transform;
            bundle._objects[path] = go;
            foreach (var type in parts.Skip(1).SelectMany(p => p.Split(',')).Select(t => t.Trim()))
                go.AddComponent(typeof(AssetBundle).Assembly.GetType(type, true));
        }
        return bundle;
    }

    public T LoadAsset<T>(string name) where T : Object => _objects.TryGetValue(name, out var go) ? go as T : null;
}
