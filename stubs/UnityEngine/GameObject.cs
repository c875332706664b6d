// Stand-in for Unity's GameObject: components, activation, finding by name, and copying for Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        /// <summary>An asset (a loaded prefab) lives outside the scene: nothing on it runs.</summary>
        internal bool isAsset;
        /// <summary>
        /// No range check here; Unity's layer setter rejects a value outside 0..31 with an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string can be assigned here, while Unity's tag setter throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public bool isStatic;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.buildingAssets > 0;
            Attach(new Transform());
            Engine.Register(this);
            foreach (Type t in components) AddComponent(t);
        }
        private GameObject(bool bare) { }

        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value) { SetActive(value, false); }
        public void SetActiveRecursively(bool state) { SetActive(state, true); }

        void SetActive(bool value, bool recursively)
        {
            var before = new List<(GameObject, bool)>();
            foreach (Transform t in transform.Hierarchy()) before.Add((t.gameObject, t.gameObject.activeInHierarchy));
            if (recursively) foreach (var (go, _) in before) go.activeSelfFlag = value;
            else activeSelfFlag = value;
            foreach (var (go, was) in before) go.SendActivation(was);
        }

        /// <summary>Calls Awake, OnEnable or OnDisable as the object's activity changed from <paramref name="was"/>.</summary>
        internal void SendActivation(bool was)
        {
            bool now = activeInHierarchy;
            if (was == now) return;
            foreach (Component c in components.ToArray())
                if (c is Behaviour b)
                {
                    if (now) b.Activate();
                    else b.Deactivate();
                }
        }

        /// <summary>Wakes every component of a new hierarchy (after Instantiate).</summary>
        internal void Activate()
        {
            foreach (Transform t in transform.Hierarchy())
                foreach (Component c in t.gameObject.components.ToArray())
                    if (c is Behaviour b && t.gameObject.activeInHierarchy) b.Activate();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(string className)
        {
            Type type = Engine.FindType(className);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: no component class named " + className);
                return null;
            }
            return AddComponent(type);
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is BoxCollider box) box.FitMesh();
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T[] GetComponents<T>() where T : class { return ToArray<T>(Collect(typeof(T), false, true)); }
        public T GetComponentInChildren<T>() where T : class
        {
            List<Component> all = Collect(typeof(T), true, false);
            return all.Count > 0 ? all[0] as T : null;
        }
        public T[] GetComponentsInChildren<T>() where T : class { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return ToArray<T>(Collect(typeof(T), true, includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = Collect(type, true, includeInactive);
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Component[])result;
        }

        static T[] ToArray<T>(List<Component> list) where T : class
        {
            T[] result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = list[i] as T;
            return result;
        }

        List<Component> Collect(Type type, bool children, bool includeInactive)
        {
            var found = new List<Component>();
            IEnumerable<Transform> all = children ? transform.Hierarchy() : new[] { transform };
            foreach (Transform t in all)
            {
                if (!includeInactive && children && !t.gameObject.activeInHierarchy && !isAsset) continue;
                foreach (Component c in t.gameObject.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
            }
            return found;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Message(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = transform; t != null; t = t.parent) received |= t.gameObject.Message(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in transform.Hierarchy())
                if (t.gameObject.activeInHierarchy) received |= t.gameObject.Message(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        /// <summary>Calls the named method, of any access, on every script of this object.</summary>
        internal bool Message(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName, value == null ? -1 : 1);
                if (m == null) continue;
                received = true;
                Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return received;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                string first = path.Split('/')[0];
                foreach (GameObject go in Engine.SceneObjects())
                    if (go.transform.parent == null && go.name == first && go.activeInHierarchy)
                    {
                        Transform found = path == first ? go.transform : go.transform.Find(path.Substring(first.Length + 1));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
                return null;
            }
            foreach (GameObject go in Engine.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        protected override Object CloneObject(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(false);
            copy.name = name;
            copy.layer = layer;
            copy.tag = tag;
            copy.isStatic = isStatic;
            copy.activeSelfFlag = activeSelfFlag;
            map[this] = copy;
            foreach (Component c in components)
            {
                Component cc = c.CopyComponent();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            Engine.Register(copy);
            foreach (Transform child in transform.children)
            {
                GameObject childCopy = (GameObject)child.gameObject.CloneObject(map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>Points the copied components' references to the original hierarchy at their copies.</summary>
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            foreach (Transform t in transform.Hierarchy())
                foreach (Component c in t.gameObject.components)
                    if (!(c is Transform)) c.Remap(map);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray())
                if (c is Behaviour b) b.Teardown();
            if (transform.parent != null) transform.parent.children.Remove(transform);
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
            Engine.Unregister(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, with no Awake or OnEnable call, unlike Unity's
        /// CreateInstance, which runs both on the new instance; a type that is not a
        /// ScriptableObject throws an InvalidCastException from the cast.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }
}
