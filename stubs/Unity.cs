// Stand-in for the Unity engine, which is not on these machines: just enough of it to create, drive
// and destroy components as Unity does, calling their private Awake, Update and OnDestroy by name.
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = Interlocked.Increment(ref _lastId);

        public int GetInstanceID()
        {
            return _id;
        }

        public static void Destroy(Object obj)
        {
            Call(obj, "OnDestroy");
        }

        internal static void Call(object target, string methodName)
        {
            target.GetType()
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, null);
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public struct Vector3
    {
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public class GameObject : Object
    {
        private readonly List<MonoBehaviour> _components = new List<MonoBehaviour>();

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour component in _components)
            {
                Call(component, methodName);
            }
        }
    }
}
