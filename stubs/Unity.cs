// Stand-in for the Unity engine's core (UnityEngine): game objects with their components and
// a frame loop that calls each behaviour's Awake, OnEnable, Start and Update by name, as Unity
// does; screen rectangles for the UI. No rendering: a camera is only a name here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class GameObject
    {
        public string name;
        public Transform transform { get; }
        readonly List<Component> _components = new List<Component>();

        // A RectTransform among the components makes it a UI object, as in Unity.
        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
                behaviour.Added();
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        public Transform parent;
    }

    // A rectangle on the screen, in pixels from the bottom left.
    public class RectTransform : Transform
    {
        public Vector2 min, max;
    }

    public class MonoBehaviour : Component
    {
        static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        public bool enabled = true;
        bool _started;

        internal void Added()
        {
            Live.Add(this);
            Send("Awake");
            Send("OnEnable");
        }

        // The message as a method of the behaviour's own class or a base class, of any access.
        void Send(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }

        // One frame of the game: Start once on each enabled behaviour that hasn't started, then
        // Update on each enabled one.
        public static void RunFrame(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            MonoBehaviour[] live = Live.Where(b => b.enabled).ToArray();
            foreach (MonoBehaviour behaviour in live.Where(b => !b._started))
            {
                behaviour._started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in live)
                behaviour.Send("Update");
        }
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Component { }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public Camera worldCamera;

        // The outermost canvas above this one, or this one.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public static class RectTransformUtility
    {
        // Screen and rectangle share one space here, so the camera changes nothing.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            screenPoint.x >= rect.min.x && screenPoint.x <= rect.max.x &&
            screenPoint.y >= rect.min.y && screenPoint.y <= rect.max.y;
    }
}
