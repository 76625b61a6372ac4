// Stands in for the Unity engine: its objects, components and behaviours, with the members that the scripts call.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceID;

        int instanceID = ++nextInstanceID;
        internal bool destroyed;
        internal bool dontDestroyOnLoad;

        public override int GetHashCode() => instanceID;

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public static bool operator ==(Object x, Object y)
        {
            bool xIsNull = (object)x == null || x.destroyed;
            bool yIsNull = (object)y == null || y.destroyed;
            return xIsNull || yIsNull ? xIsNull && yIsNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        /// <summary>
        /// The object counts as null at once and leaves the live list at the next frame, unlike
        /// Unity, which destroys it after the current update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.components) component.destroyed = true;
                foreach (var child in gameObject.transform.children) Destroy(child.gameObject);
            }
        }

        public static void DestroyObject(Object obj) => Destroy(obj);

        public static void DontDestroyOnLoad(Object target) => target.dontDestroyOnLoad = true;

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, (original as Component).transform.position, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var template = (original as Component).gameObject;
            var copy = new GameObject(template.name);
            copy.transform.position = position;
            copy.transform.localScale = template.transform.localScale;
            // Only the template's own components are copied, shallowly, and not its children,
            // unlike Unity, which clones the whole hierarchy; reference fields of a clone share
            // their targets with the template.
            foreach (var component in template.components.Skip(1))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.instanceID = ++nextInstanceID;
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            Engine.Awake(copy);
            return (T)(object)copy.components[template.components.IndexOf(original as Component)];
        }
    }

    public sealed class GameObject : Object
    {
        public string name;
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeSelf && !o.destroyed);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public sealed class Transform : Component
    {
        Transform parent;
        Vector3 localPosition;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public void SetParent(Transform parent)
        {
            var worldPosition = position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            position = worldPosition;
        }

        public Transform Find(string n) => children.FirstOrDefault(child => child.gameObject.name == n);
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class SpriteRenderer : Component
    {
        public Color color { get; set; }
    }

    /// <summary>
    /// Unlike Unity, where touching comes from the physics contacts after a simulation step, this
    /// stub compares boxes directly and ignores the enabled flag.
    /// </summary>
    public sealed class Collider2D : Behaviour
    {
        // A box the size of its transform's scale around its position.
        public bool IsTouching(Collider2D collider)
        {
            var distance = transform.position - collider.transform.position;
            var reach = transform.localScale + collider.transform.localScale;
            return Math.Abs(distance.x) * 2 <= reach.x && Math.Abs(distance.y) * 2 <= reach.y;
        }
    }
}
