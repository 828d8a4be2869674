// Stand-in for the Unity engine's GameObject: name, tag, layer, active state, Find, and the
// components it carries. Awake/OnEnable run when a component is added to an active object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        internal bool keepOnLoad;
        internal bool isAsset;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] types) : this(name, types.Contains(typeof(RectTransform)))
        {
            foreach (Type type in types)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset;
            Attach(rect ? new RectTransform() : new Transform());
            if (!isAsset) Engine.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        /// <summary>
        /// This stub always gives the active scene, whereas Unity gives the scene the object
        /// belongs to, and that can differ when several scenes are loaded.
        /// </summary>
        public Scene scene { get { return SceneManager.GetActiveScene(); } }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (!wasActive && activeInHierarchy) Activate();
            else if (wasActive && !activeInHierarchy) Deactivate();
        }
        internal void SetActiveQuiet(bool value) { active = value; }

        /// <summary>Runs Awake/OnEnable on this hierarchy's behaviours now active.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component component in components.ToArray())
                if (component is MonoBehaviour mb && !mb.destroyed && activeInHierarchy) mb.OnActivated();
            foreach (Transform child in transform.Children())
                child.gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (Component component in components.ToArray())
                if (component is MonoBehaviour mb) mb.OnDeactivated();
            foreach (Transform child in transform.Children())
                if (child.gameObject.activeSelf) child.gameObject.Deactivate();
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            if (component is Transform && components.Count > 0) components[0] = component;
            else components.Add(component);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform) return transform;
                var rect = new RectTransform();
                Transform.CopyLocal(transform, rect);
                transform.MoveChildrenTo(rect);
                components[0] = rect;
                rect.owner = this;
                return rect;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour mb && activeInHierarchy) mb.OnActivated();
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
                if (!component.destroyed && type.IsInstanceOfType(component)) return component;
            return null;
        }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        internal List<Component> GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            if (!includeInactive && !activeInHierarchy && !isAsset) return found;
            found.AddRange(components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
            foreach (Transform child in transform.Children())
                if (includeInactive || child.gameObject.activeSelf)
                    found.AddRange(child.gameObject.GetComponentsInChildren(type, includeInactive));
            return found;
        }

        /// <summary>
        /// This stub walks every ancestor whatever its active state, while Unity's parameterless
        /// GetComponentInParent skips inactive objects, because its includeInactive defaults to
        /// false.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
        /// <summary>
        /// This stub collects from every ancestor, inactive ones included, while Unity's
        /// parameterless GetComponentsInParent leaves inactive objects out, because its
        /// includeInactive defaults to false.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
                if (component is MonoBehaviour mb) Engine.CallMessage(mb, methodName, value);
        }
        public void BroadcastMessage(string methodName, object value = null)
        {
            SendMessage(methodName, value);
            foreach (Transform child in transform.Children()) child.gameObject.BroadcastMessage(methodName, value);
        }

        // ---------------------------------------------------------------- Find
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in Engine.LiveObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform found = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (Transform child in transform.Children()) child.gameObject.DestroyNow();
            foreach (Component component in components.ToArray())
                if (component is MonoBehaviour mb) mb.OnDestroyed();
            foreach (Component component in components) component.destroyed = true;
            destroyed = true;
            if (transform.parent != null) transform.parent.RemoveChild(transform);
            Engine.Unregister(this);
        }
    }
}
