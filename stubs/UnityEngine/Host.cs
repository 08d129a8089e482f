// The engine's plain stand-in, not the engine: only what src/, the example and the tests call.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic view of the tagged main camera, orthographicSize above and below its centre.
    /// </summary>
    public class Camera : Component
    {
        public float orthographicSize = 5;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

        internal Rect view => Rect.Around(transform.position, new Vector2(2f * orthographicSize * Screen.width / Screen.height, 2 * orthographicSize));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = view;
            return new Vector3((position.x - v.x) / v.width * Screen.width, (position.y - v.y) / v.height * Screen.height, position.z - transform.position.z);
        }
    }

    /// <summary>
    /// The screen's size in pixels.
    /// </summary>
    public static class Screen
    {
        public static int width = 800, height = 480;
    }

    /// <summary>
    /// A box of size centred on the transform, visible while the main camera's view overlaps it.
    /// </summary>
    public class Renderer : Component
    {
        public Vector2 size;

        public Bounds bounds => new Bounds { size = size };
        public bool isVisible => Camera.main.view.Overlaps(Rect.Around(transform.position, size));
    }

    /// <summary>
    /// A renderer's size.
    /// </summary>
    public struct Bounds
    {
        public Vector3 size;
    }

    /// <summary>
    /// Keeps the animation parameters set.
    /// </summary>
    public class Animator : Component
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var value) && (bool)value;
    }

    /// <summary>
    /// The input state the host sets for a frame; a key in keys is pressed and held that frame.
    /// </summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static bool mouseButton;
        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseButton;
        public static Touch GetTouch(int index) => touches[index];
    }

    /// <summary>
    /// The keys the scripts read.
    /// </summary>
    public enum KeyCode
    {
        Space,
        Escape
    }

    /// <summary>
    /// One touch on the screen.
    /// </summary>
    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>
    /// Quit raises quitting; LoadLevel destroys every object and has the host's levelBuilder build the level again.
    /// </summary>
    public static class Application
    {
        public static string loadedLevelName;
        public static Action levelBuilder;
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();

        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
            foreach (var gameObject in GameObject.scene.ToArray())
            {
                Object.Destroy(gameObject);
            }
            levelBuilder();
        }
    }

    /// <summary>
    /// Records what is drawn this frame, text or texture name with its rect, for the host to read.
    /// </summary>
    public static class GUI
    {
        public static readonly List<(string what, Rect where)> drawn = new List<(string what, Rect where)>();

        public static void Label(Rect position, string text) => drawn.Add((text, position));
        public static void DrawTexture(Rect position, Texture2D image) => drawn.Add((image.name, position));
    }

    /// <summary>
    /// An image, known by its name.
    /// </summary>
    public class Texture2D : Object
    {
    }

    /// <summary>
    /// Loads a Texture2D from Resources/&lt;path&gt;.png beside the running program.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance)
        {
            var found = systemTypeInstance == typeof(Texture2D) && File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png"));
            return found ? new Texture2D { name = path } : null;
        }
    }

    /// <summary>
    /// Writes log lines to the console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
