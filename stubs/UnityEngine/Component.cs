// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the life cycle that
// Engine's frame loop drives (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// coroutines and Invoke. Message methods are found by reflection, private ones too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public bool CompareTag(string tag) { return owner.tag == tag; }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return owner.GetComponentsInParent<T>(); }
        public void SendMessage(string methodName, object value = null) { owner.SendMessage(methodName, value); }
        public void BroadcastMessage(string methodName, object value = null) { owner.BroadcastMessage(methodName, value); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole game object; Unity refuses to destroy
            // a Transform and logs an error instead.
            if (this is Transform) { owner.DestroyNow(); return; }
            if (this is MonoBehaviour mb) { mb.OnDeactivated(); mb.OnDestroyed(); }
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy)
                {
                    if (value) mb.OnActivated(); else mb.OnDeactivated();
                }
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && owner != null && owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool onEnabledCalled;
        [NonSerialized] internal bool started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Engine.Invocation> invocations = new List<Engine.Invocation>();

        public bool useGUILayout { get; set; }

        internal void OnActivated()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.Track(this);
                Engine.CallMessage(this, "Awake");
            }
            if (destroyed || !enabled || onEnabledCalled || !owner.activeInHierarchy) return;
            onEnabledCalled = true;
            Engine.CallMessage(this, "OnEnable");
        }

        internal void OnDeactivated()
        {
            if (!owner.activeInHierarchy) StopAllCoroutines();
            if (!onEnabledCalled) return;
            onEnabledCalled = false;
            Engine.CallMessage(this, "OnDisable");
        }

        internal void OnDestroyed()
        {
            StopAllCoroutines();
            invocations.Clear();
            if (awoken) Engine.CallMessage(this, "OnDestroy");
            Engine.Untrack(this);
        }

        // ---------------------------------------------------------------- coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!isActiveAndEnabled && owner != null && !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        /// <summary>
        /// The named method runs here whatever it returns, and a missing method or a result that
        /// isn't an IEnumerator gives null with nothing logged; Unity logs an error when it can't
        /// start the coroutine.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = Engine.CallMessage(this, methodName, value);
            return result is IEnumerator routine ? StartCoroutine(routine) : null;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.Where(c => c.Runs(routine)).ToList()) StopCoroutine(c);
        }
        public void StopCoroutine(string methodName)
        {
            // This matches every running coroutine by its method's name, however it was started;
            // Unity stops by name only the coroutines started with the string overload.
            foreach (Coroutine c in coroutines.Where(c => c.MethodName == methodName).ToList()) StopCoroutine(c);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList()) c.Stop();
            coroutines.Clear();
        }

        // ---------------------------------------------------------------- Invoke
        public void Invoke(string methodName, float time) { invocations.Add(new Engine.Invocation(methodName, Time.time + time, -1f)); }
        /// <summary>
        /// A repeat rate of zero or less makes a single call here, because Engine.Frame repeats
        /// only when the rate is above zero; Unity throws for such a rate.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) { invocations.Add(new Engine.Invocation(methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { invocations.Clear(); }
        public void CancelInvoke(string methodName) { invocations.RemoveAll(i => i.Method == methodName); }
        public bool IsInvoking() { return invocations.Count > 0; }
        public bool IsInvoking(string methodName) { return invocations.Any(i => i.Method == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
