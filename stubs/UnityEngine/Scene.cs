// The engine's plain stand-in, not the engine: only what src/, the example and the tests call. Its
// physics is a small 2D step with boxes and unit masses.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of what a scene holds; it tests false once destroyed. A copy is deep, its body at rest.
    /// </summary>
    public class Object
    {
        public string name;
        private bool destroyed;

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = Copy((GameObject)original, null);
            copy.name += "(Clone)";
            copy.transform.position = position;
            if (copy.rigidbody2D != null)
            {
                copy.rigidbody2D.velocity = copy.rigidbody2D.force = default;
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject && GameObject.scene.Remove(gameObject))
            {
                foreach (Transform child in gameObject.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        private static GameObject Copy(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            foreach (var component in source.components.Skip(1))
            {
                copy.Add(component.Clone());
            }
            foreach (Transform child in source.transform)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }
    }

    /// <summary>
    /// An object of the scene, the live ones in order in scene; its first component is its Transform.
    /// SendMessage calls the named method, private or public, on each of its MonoBehaviours.
    /// </summary>
    public class GameObject : Object
    {
        public static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
        public Renderer renderer => GetComponent<Renderer>();
        public Collider2D collider2D => GetComponent<Collider2D>();

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => scene.Find(g => g.name == name);
        public static GameObject FindGameObjectWithTag(string tag) => scene.Find(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g.tag == tag).ToArray();

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                var method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
    }

    /// <summary>
    /// A part of a GameObject; it reaches its siblings through the object.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Rigidbody2D rigidbody2D => gameObject.rigidbody2D;
        public Renderer renderer => gameObject.renderer;
        public Camera camera => GetComponent<Camera>();

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        internal Component Clone() => (Component)MemberwiseClone();
    }

    /// <summary>
    /// Base of the scripts.
    /// </summary>
    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// Position: the parent's position plus the local offset. It enumerates its children.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion rotation;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    /// <summary>
    /// A 2D vector.
    /// </summary>
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);

        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 right => new Vector2(1, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    /// <summary>
    /// A 3D vector.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 up => new Vector3(0, 1, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    /// <summary>
    /// A rotation; the stand-in has none.
    /// </summary>
    public struct Quaternion
    {
    }

    /// <summary>
    /// A body moved by its velocity, which gravity and the forces added change unless it is kinematic.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        internal Vector2 force;

        public void AddForce(Vector2 force) => this.force += force;
    }

    /// <summary>
    /// A box of size around the transform, moved by offset; a trigger touches nothing.
    /// </summary>
    public class Collider2D : Component
    {
        public bool isTrigger;
        public Vector2 size, offset;

        internal Rect box => Rect.Around(transform.position + (Vector3)offset, size);
    }

    /// <summary>
    /// A box collider.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
    }

    /// <summary>
    /// A circle collider, tested as the box around it.
    /// </summary>
    public class CircleCollider2D : Collider2D
    {
    }

    /// <summary>
    /// The other object of a collision and its collider.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider;
        public GameObject gameObject => collider.gameObject;
    }

    /// <summary>
    /// Simulate moves the bodies, tells both objects of each new contact of a dynamic body and sets
    /// one that fell onto a static or kinematic collider on top of it. OverlapCircle tests a square.
    /// </summary>
    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        public static Collider2D OverlapCircle(Vector2 point, float radius, LayerMask layerMask)
        {
            var square = Rect.Around(point, new Vector2(2 * radius, 2 * radius));
            return GameObject.scene.Where(g => (layerMask.value & 1 << g.layer) != 0)
                .SelectMany(g => g.GetComponents<Collider2D>()).FirstOrDefault(c => c.box.Overlaps(square));
        }

        public static void Simulate(float step)
        {
            var objects = GameObject.scene.ToArray();
            foreach (var body in objects.Select(g => g.rigidbody2D).Where(b => b != null))
            {
                if (!body.isKinematic)
                {
                    body.velocity += (gravity + body.force) * step;
                }
                body.force = default;
                body.transform.position += (Vector3)(body.velocity * step);
            }
            var colliders = objects.SelectMany(g => g.GetComponents<Collider2D>()).ToArray();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            foreach (var a in colliders.Where(c => c.rigidbody2D != null && !c.rigidbody2D.isKinematic))
            {
                var body = a.rigidbody2D;
                foreach (var b in colliders)
                {
                    if (a.isTrigger || b.isTrigger || a.gameObject == b.gameObject || !a.box.Overlaps(b.box)
                        || !touching.Add((a, b)) || !touching.Add((b, a)))
                    {
                        continue;
                    }
                    if (!contacts.Contains((a, b)))
                    {
                        a.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = b });
                        b.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = a });
                    }
                    var depth = b.box.yMax - a.box.y;
                    var other = b.rigidbody2D;
                    if (body.velocity.y < 0 && (other == null || other.isKinematic) && depth <= 0.001f - body.velocity.y * step)
                    {
                        body.transform.position += new Vector3(0, depth, 0);
                        body.velocity.y = 0;
                    }
                }
            }
            contacts = touching;
        }
    }

    /// <summary>
    /// The physics step's length.
    /// </summary>
    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    /// <summary>
    /// A set of layers, one bit each.
    /// </summary>
    public struct LayerMask
    {
        public int value;
    }

    /// <summary>
    /// A rectangle from its lowest corner (on screen, its top left).
    /// </summary>
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);

        public float xMax => x + width;
        public float yMax => y + height;

        public bool Overlaps(Rect other) => x < other.xMax && other.x < xMax && y < other.yMax && other.y < yMax;

        internal static Rect Around(Vector2 centre, Vector2 size) => new Rect(centre.x - size.x / 2, centre.y - size.y / 2, size.x, size.y);
    }
}
