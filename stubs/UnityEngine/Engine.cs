// Stand-in for the Unity engine's player loop, for the host program to drive: one frame at a
// fixed step (Time), Start before the first Update, FixedUpdate and 2D physics, Update,
// Invoke, coroutines, LateUpdate, end-of-frame destroys and scene loads. Not a Unity API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            public readonly string Method;
            public float Due;
            public readonly float Repeat;
            public Invocation(string method, float due, float repeat) { Method = method; Due = due; Repeat = repeat; }
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static string pendingScene;
        private static readonly List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();

        /// <summary>The host's builder for each scene name: creates that scene's root objects.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        /// <summary>Errors and exceptions logged since the last <see cref="Reset"/>.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>The folder that Resources reads (src/Resources copied beside the build).</summary>
        public static string ResourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static bool BuildingAsset;

        /// <summary>Registers a prefab: the builder runs once, on first load, outside any scene.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> builder) { prefabBuilders[path] = builder; prefabs.Remove(path); }

        internal static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject prefab)) return prefab;
            if (!prefabBuilders.TryGetValue(path, out Func<GameObject> builder)) return null;
            bool outer = BuildingAsset;
            BuildingAsset = true;
            try { prefab = builder(); }
            finally { BuildingAsset = outer; }
            prefab.name = path.Substring(path.LastIndexOf('/') + 1);
            return prefabs[path] = prefab;
        }

        /// <summary>Destroys every object and forgets prefabs and builders: a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); prefabs.Clear(); prefabBuilders.Clear(); later.Clear();
            SceneBuilders.Clear(); Errors.Clear(); pendingScene = null;
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        internal static void Track(MonoBehaviour mb) { behaviours.Add(mb); }
        internal static void Untrack(MonoBehaviour mb) { behaviours.Remove(mb); }
        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(o => !o.destroyed).ToArray(); }
        /// <summary>Every live scene component of the type, inactive ones too, in creation order.</summary>
        public static Component[] FindAll(Type type)
        {
            return LiveObjects().SelectMany(o => o.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }
        internal static IEnumerable<GameObject> RootObjects() { return LiveObjects().Where(o => o.transform.parent == null); }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void LoadScene(string name) { pendingScene = name; }

        /// <summary>Runs an outside service's callback after that much real time, in a frame.</summary>
        internal static void After(float seconds, Action action)
        {
            later.Add(new KeyValuePair<float, Action>(Time.realtimeSinceStartup + seconds, action));
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo method)) return method;
            for (Type t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                          .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                          .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = method;
        }

        /// <summary>Calls a message method (private too) if the behaviour has it; an exception is logged.</summary>
        internal static object CallMessage(MonoBehaviour target, string name, object argument = null)
        {
            MethodInfo method = FindMethod(target.GetType(), name);
            if (method == null) return null;
            try
            {
                object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
                if (result is System.Collections.IEnumerator routine && (name == "Start" || name == "OnCollisionEnter2D"))
                    return target.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
        internal static bool HasMessage(MonoBehaviour target, string name) { return FindMethod(target.GetType(), name) != null; }

        private static IEnumerable<MonoBehaviour> Running()
        {
            return behaviours.ToArray().Where(b => !b.destroyed && b.isActiveAndEnabled);
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            Time.Advance();

            foreach (MonoBehaviour mb in Running().Where(b => !b.started))
            {
                if (mb.destroyed || !mb.isActiveAndEnabled || mb.started) continue;
                mb.started = true;
                CallMessage(mb, "Start");
            }

            if (Time.timeScale > 0f)
            {
                foreach (MonoBehaviour mb in Running()) if (mb.started && !mb.destroyed) CallMessage(mb, "FixedUpdate");
                Physics2D.Step(Time.deltaTime);
            }

            foreach (MonoBehaviour mb in Running()) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) CallMessage(mb, "Update");

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.isActiveAndEnabled) continue;
                foreach (Invocation call in mb.invocations.Where(i => i.Due <= Time.time).ToArray())
                {
                    if (call.Repeat > 0f) call.Due += call.Repeat; else mb.invocations.Remove(call);
                    CallMessage(mb, call.Method);
                }
            }

            foreach (MonoBehaviour mb in behaviours.ToArray())
                foreach (Coroutine c in mb.coroutines.ToArray())
                    if (!mb.destroyed && c.Ready) c.Step();

            foreach (var call in later.Where(c => c.Key <= Time.realtimeSinceStartup).ToArray())
            {
                later.Remove(call);
                try { call.Value(); } catch (Exception e) { Debug.LogException(e); }
            }

            foreach (MonoBehaviour mb in Running()) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate");

            foreach (MonoBehaviour mb in behaviours.ToArray())
                foreach (Coroutine c in mb.coroutines.ToArray())
                    if (c.endOfFrame && !c.done) c.Step();

            foreach (var entry in destroyQueue.Where(e => e.Value <= Time.time).ToArray())
            {
                destroyQueue.Remove(entry);
                entry.Key.DestroyNow();
            }

            Input.EndFrame();
            if (pendingScene != null) LoadPendingScene();
        }

        private static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            if (!SceneBuilders.TryGetValue(name, out Action builder))
                throw new InvalidOperationException("Scene '" + name + "' has no builder: the host registers none for it.");
            foreach (GameObject root in RootObjects().Where(o => !o.keepOnLoad).ToArray()) root.DestroyNow();
            SceneManager.SetActive(name);
            Time.LevelLoaded();
            builder();
            SceneManager.RaiseLoaded();
        }

        /// <summary>Fills a behaviour's null serialized component fields with child objects carrying
        /// those components (what a scene file's wiring would hold), and the new children's own
        /// fields in turn, a few levels deep; returns the behaviour.</summary>
        public static T Wire<T>(T behaviour, int depth = 3) where T : Component
        {
            for (Type t = behaviour.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Object.IsSerialized(field) || field.GetValue(behaviour) is Object existing && existing != null) continue;
                    Type type = field.FieldType;
                    if (type == typeof(GameObject))
                        field.SetValue(behaviour, Child(behaviour, field.Name, typeof(Transform)).gameObject);
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != behaviour.GetType())
                    {
                        Component child = Child(behaviour, field.Name, type);
                        field.SetValue(behaviour, child);
                        if (depth > 1 && type.Assembly != typeof(Engine).Assembly) Wire(child, depth - 1);
                    }
                }
            return behaviour;
        }

        private static Component Child(Component parent, string name, Type type)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
        }
    }
}
