// Plain stand-in for the UnityEngine API the library touches; the engine itself is not rebuilt.
// A host (a test or the example) does the scene's part: it creates GameObjects and adds components.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch SinceStartup = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)SinceStartup.Elapsed.TotalSeconds;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class MonoBehaviour
    {
    }

    public sealed class GameObject
    {
        private readonly List<MonoBehaviour> _components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public string name { get; set; }

        public T AddComponent<T>()
            where T : MonoBehaviour, new()
        {
            var component = new T();
            _components.Add(component);
            return component;
        }

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
    }
}
