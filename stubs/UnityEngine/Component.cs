// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the messages, coroutines, Invoke and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public Renderer renderer { get { return gameObject.renderer; } }
        public Collider collider { get { return gameObject.collider; } }
        public Camera camera { get { return gameObject.camera; } }
        public Light light { get { return gameObject.light; } }
        public AudioSource audio { get { return gameObject.audio; } }
        public Animation animation { get { return gameObject.animation; } }
        public ParticleSystem particleSystem { get { return gameObject.particleSystem; } }

        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type) { return gameObject.GetComponentsInChildren(type); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObject.GetComponentsInChildren(type, includeInactive); }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { gameObject.SendMessageUpwards(methodName, options); }
        public void SendMessageUpwards(string methodName, object value) { gameObject.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { gameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, value, options); }

        /// <summary>A fresh instance (its field initialisers run) holding this one's serialized fields.</summary>
        internal virtual Component CopyComponent()
        {
            var copy = (Component)Activator.CreateInstance(GetType(), true);
            foreach (FieldInfo f in SerializedFields(GetType()))
            {
                object v = f.GetValue(this);
                if (v is Array a && !(v is Object)) v = a.Clone();
                else if (v is IList list && v.GetType().IsGenericType) v = Activator.CreateInstance(v.GetType(), list);
                f.SetValue(copy, v);
            }
            if (this is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
            return copy;
        }

        internal virtual void Remap(Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(GetType()))
            {
                object v = f.GetValue(this);
                if (v is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(this, mapped);
                else if (v is IList list && !(v is Object))
                    for (int i = 0; i < list.Count; i++)
                        if (list[i] is Object e && map.TryGetValue(e, out Object m)) list[i] = m;
            }
        }

        internal override void DestroyNow()
        {
            // A Transform stays; this returns silently, while Unity logs an error for it.
            if (destroyed || this is Transform) return;
            if (this is Behaviour b) b.Teardown();
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, enabledCalled, started;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) Activate();
                else Deactivate();
            }
        }

        /// <summary>Awake once, then OnEnable and a pending Start, as the object turns active.</summary>
        internal void Activate()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Engine.SendEvent(this, "Awake");
            }
            if (enabledFlag && !enabledCalled && !destroyed && gameObject.activeInHierarchy)
            {
                enabledCalled = true;
                Engine.SendEvent(this, "OnEnable");
                OnEnabled();
                Engine.QueueStart(this);
            }
        }

        internal virtual void OnEnabled() { }

        internal void Deactivate()
        {
            if (!enabledCalled) return;
            enabledCalled = false;
            Engine.SendEvent(this, "OnDisable");
            if (!gameObject.activeInHierarchy) Engine.StopCoroutines(this, null);
        }

        internal void Teardown()
        {
            if (enabledCalled) { enabledCalled = false; Engine.SendEvent(this, "OnDisable"); }
            Engine.StopCoroutines(this, null);
            Engine.CancelInvokes(this);
            if (awoken) Engine.SendEvent(this, "OnDestroy");
            destroyed = true;
        }

        internal bool IsRunning { get { return enabledCalled && !destroyed; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? -1 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Engine.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }

    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Jumps from 0 to 1 here; Unity reports values in between while loading.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }
}
