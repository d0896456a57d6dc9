// A stand-in for the Unity engine's scene objects, not the engine itself: one static scene of
// game objects and their components, and transforms without parents. It holds only what the
// project's scripts, example and tests call.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        private static readonly List<GameObject> scene = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public string name;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        internal static IEnumerable<GameObject> Scene { get { return scene; } }

        internal IEnumerable<Component> Components { get { return components; } }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>The first active object of that name, or null.</summary>
        public static GameObject Find(string name)
        {
            return scene.Find(o => o.activeSelf && o.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)components.Find(c => c is T);
        }

        /// <summary>Calls the named method, private or public, on each component that has one.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                for (System.Type type = component.GetType(); type != null; type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                    if (method != null)
                    {
                        method.Invoke(component, null);
                        break;
                    }
                }
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position;

        public Quaternion rotation = Quaternion.identity;

        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>Transforms have no parents here, so the local rotation is the rotation.</summary>
        public Quaternion localRotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        /// <summary>Turns the transform by angle degrees about axis through point, moving it too.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }
}
