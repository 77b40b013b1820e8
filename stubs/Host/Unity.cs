// Stand-in for the Unity engine as the mod sees it through Il2CppInterop. It holds state and no
// engine work: the host sets the time, the keys, the screen and the world, and the mod reads them.
// What the screen shows through GUI.Label is recorded in GUI.Drawn for the host to print.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        /// <summary>
        /// Unity destroys the object at the end of the frame; this stub only deactivates a
        /// GameObject and does nothing to any other object, such as a component.
        /// </summary>
        public static void Destroy(Object o) { if (o is GameObject g) g.SetActive(false); }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _parts = new();
        private bool _active = true;
        public GameObject(string name) { transform = new Transform { gameObject = this }; }
        public Transform transform { get; }
        /// <summary>
        /// Reads only this object's own flag; Unity's activeInHierarchy is also false when a parent
        /// is inactive.
        /// </summary>
        public bool activeInHierarchy => _active;
        public void SetActive(bool on) => _active = on;
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            _parts.Add(c);
            return c;
        }
        public T GetComponent<T>() where T : Component => (T)_parts.Find(p => p is T);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    // Positions are set by the host as they are; there is no hierarchy to work out.
    public sealed class Transform : Component
    {
        public Vector3 position, localPosition;
        public Vector3 forward = Vector3.forward;
        public Transform parent { get; private set; }
        public void SetParent(Transform p, bool worldPositionStays) => parent = p;
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public sealed class Camera : Behaviour
    {
        public static Camera main { get; set; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
        public static Vector3 operator /(Vector3 a, float k) => new(a.x / k, a.y / k, a.z / k);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Angle(Vector3 a, Vector3 b)
        {
            float d = a.magnitude * b.magnitude;
            if (d < 1e-15f) return 0f;
            return MathF.Acos(Math.Clamp((a.x * b.x + a.y * b.y + a.z * b.z) / d, -1f, 1f)) * 180f / MathF.PI;
        }
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public static class Mathf
    {
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Pow(float a, float p) => MathF.Pow(a, p);
        public static float Exp(float p) => MathF.Exp(p);
        public static int RoundToInt(float v) => (int)MathF.Round(v);
        public static int CeilToInt(float v) => (int)MathF.Ceiling(v);
    }

    // Set by the host loop every frame.
    public static class Time
    {
        public static float unscaledTime { get; set; }
        public static int frameCount { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 until the host sets them, where Unity reports the real window
        /// size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // The keys held and pressed this frame and the text typed, as the host sets them.
    public static class Input
    {
        public static readonly HashSet<KeyCode> Held = new(), Pressed = new();
        public static string inputString { get; set; } = "";
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Pressed.Contains(k);
    }

    // A..Z, Alpha0..Alpha9 and Mouse0..Mouse6 stay consecutive: the mod counts on it.
    public enum KeyCode
    {
        /// <summary>
        /// The names match Unity's but the numbers don't (Unity's Backspace is 8 and its A is 97).
        /// </summary>
        None, Backspace, Tab, Return, Escape, Space, Quote, Comma, Minus, Period, Slash,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon, Equals, LeftBracket, Backslash, RightBracket, BackQuote,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete, KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        CapsLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float yMax => y + height;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }

    public class Texture : Object { }
    public sealed class Texture2D : Texture { public static Texture2D whiteTexture { get; } = new(); }

    public sealed class GUIStyleState { public Color textColor; }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Unity's copy constructor copies the whole style, text colours included; this one copies
        /// four fields and starts with a fresh normal state, so a copied textColor is lost.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; clipping = other.clipping; }
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public TextClipping clipping;
        public GUIStyleState normal = new();
    }

    public sealed class GUISkin { public GUIStyle label = new(); }

    public static class GUI
    {
        // Every label drawn since the host last cleared it: what the screen shows this frame.
        public static readonly List<string> Drawn = new();
        public static GUISkin skin { get; } = new();
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Draws and records nothing, so filled rectangles never show in Drawn; only Label text
        /// does.
        /// </summary>
        public static void DrawTexture(Rect r, Texture t) { }
        public static void Label(Rect r, string text, GUIStyle style) => Drawn.Add(text);
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component { }

    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        // The stand-in world has no colliders, so nothing is ever hit.
        public static bool Raycast(Vector3 from, Vector3 dir, out RaycastHit hit, float max, int mask, QueryTriggerInteraction q)
        { hit = default; return false; }
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Ignores its arguments, and SetData ignores its samples and always returns true, where
        /// Unity builds and fills a real clip.
        /// </summary>
        public static AudioClip Create(string name, int frames, int channels, int frequency, bool stream) => new();
        public bool SetData(Il2CppStructArray<float> data, int offset) => true;
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioSource : Behaviour
    {
        public float pitch, volume, spatialBlend, dopplerLevel, minDistance, maxDistance;
        public bool playOnAwake, loop;
        public int priority;
        public AudioRolloffMode rolloffMode;
        public AudioClip clip;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public void Play() => Console.WriteLine("[sound] a voice plays from someone's head");
        public void Stop() { }
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new();
        public void AddListener(UnityAction a) => _calls.Add(a);
        public void Invoke() { foreach (var a in _calls.ToArray()) a(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        private static Scene _active;
        public static Scene GetActiveScene() => _active;
        // The host switches scenes; nothing is loaded.
        public static void LoadScene(string name) => _active = new Scene { name = name };
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class ButtonControl { public bool isPressed; }

    // No mouse device here: the mod only reads it when Input throws.
    public sealed class Mouse
    {
        public static Mouse current { get; set; }
        public ButtonControl leftButton = new(), rightButton = new(), middleButton = new(), backButton = new(), forwardButton = new();
    }
}
