// Stand-in for the Unity engine's object model (UnityEngine), which is not here: game objects with
// components, MonoBehaviour with enabled and coroutines, transforms, and meshes and rigidbodies that
// only hold what they are given (no renderer, no physics). Written from what src/ and example/ call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only null converts to false here; Unity's Object also converts to false once it has been
        /// destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf;
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            AddComponent<Transform>();
            EngineLoop.objects.Add(this);
        }

        /// <summary>
        /// Inactive objects are found too, whereas Unity's GameObject.Find returns only active
        /// ones.
        /// </summary>
        public static GameObject Find(string name) => EngineLoop.objects.FirstOrDefault(o => o.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshFilter>().mesh = new Mesh();
            primitive.AddComponent<MeshRenderer>();
            return primitive;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            if (component is Transform newTransform)
            {
                components.Remove(transform);
                transform = newTransform;
            }
            components.Add(component);
            EngineLoop.Serialize(component, 0);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.Wake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) { return; }
            activeSelf = value;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                EngineLoop.Wake(behaviour);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
    }

    public class RectTransform : Transform
    {
        public Rect rect;
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, live, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                EngineLoop.Wake(this);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(routine);

        public void StopCoroutine(Coroutine routine) => EngineLoop.coroutines.Remove(routine);
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal int resumeFrame;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class SerializeField : System.Attribute { }

    public abstract class PropertyAttribute : System.Attribute { }

    public class Sprite : Object { }

    public enum PrimitiveType { Sphere, Cube }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;

        public void MarkDynamic() { }
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = inTriangles;
        /// <summary>
        /// This stub computes no normals, tangents or bounds, unlike Unity's Mesh.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component { }

    public class Rigidbody : Component
    {
        Vector3 force, torque;

        /// <summary>
        /// The mode is ignored and the sum is never cleared, while Unity scales the value by the
        /// mode and applies and clears the accumulated force on each physics step.
        /// </summary>
        public void AddForce(Vector3 value, ForceMode mode = ForceMode.Force) => force = force + value;
        public void AddTorque(Vector3 value, ForceMode mode = ForceMode.Force) => torque = torque + value;
        public Vector3 GetAccumulatedForce() => force;
        public Vector3 GetAccumulatedTorque() => torque;
    }
}
