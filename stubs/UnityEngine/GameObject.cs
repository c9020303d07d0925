// Stand-in for UnityEngine.GameObject: holds components, activation, tag, layer and its scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        bool _activeSelf = true;
        internal Scene _scene;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components) AddComponent(type);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            var transform = new Transform();
            transform._gameObject = this;
            _components.Add(transform);
            if (register)
            {
                _scene = SceneManager.GetActiveScene();
                EngineLoop.Register(this);
            }
        }

        public Transform transform { get { return (Transform)_components[0]; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        /// <summary>
        /// Any string is kept, and null turns into Untagged; Unity throws when set to a tag not
        /// defined in its tag manager.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }

        public bool CompareTag(string tag) { return _tag == tag; }

        public Scene scene { get { return transform.root.gameObject._scene; } }

        public bool activeSelf { get { return _activeSelf; } }

        [System.Obsolete("Use activeSelf or activeInHierarchy")]
        public bool active { get { return _activeSelf; } set { SetActive(value); } }

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_activeSelf || !EngineLoop.IsRegistered(this)) return false;
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        internal bool ParentActiveInHierarchy
        {
            get { Transform parent = transform.parent; return parent == null || parent.gameObject.activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (now && !was) Activate();
            else if (was && !now) Deactivate();
        }

        // Awake then OnEnable for every component of this object and its active children.
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (var c in _components.ToArray())
            {
                if (c._destroyed || c.gameObject != this) continue;
                c.OnBecameActive();
                if (!activeInHierarchy) return;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i).gameObject;
                if (child.activeSelf) child.Activate();
            }
        }

        internal void Deactivate()
        {
            foreach (var c in _components.ToArray()) if (!c._destroyed) c.OnBecameInactive();
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i).gameObject;
                if (child.activeSelf) child.Deactivate();
            }
        }

        internal void MoveToScene(Scene scene)
        {
            _scene = scene;
        }

        internal void ActivateAfterClone()
        {
            foreach (var t in transform.GetComponentsInChildren<Transform>(true)) EngineLoop.Register(t.gameObject);
            if (activeInHierarchy) Activate();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsInstanceOfType(transform)) return transform;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                var replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement._gameObject = this;
                transform.HandPlaceTo(replacement);
                _components[0] = replacement;
                return replacement;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            }
            if (activeInHierarchy) component.OnBecameActive();
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour mb) EngineLoop.Register(mb);
        }

        internal void RemoveComponent(Component component) { _components.Remove(component); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in _components) if (!c._destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && (!(component is Object o) || o != null);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in _components) if (!c._destroyed && c is T t) results.Add(t);
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var own = GetComponent(type);
            if (own != null) return own;
            for (int i = 0; i < transform.childCount; i++)
            {
                var found = transform.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in _components) if (!c._destroyed && c is T t) results.Add(t);
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.CollectInChildren(includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(includeInactive, list);
            return list.FindAll(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject._components) if (!c._destroyed && c is T x) list.Add(x);
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in _components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed) received |= EngineLoop.SendMessageTo(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// The options argument is ignored, so no error is logged when nothing receives; Unity logs
        /// one under RequireReceiver.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

        /// <summary>
        /// Options are ignored here too, unlike Unity, which logs an error under RequireReceiver
        /// when no receiver is found.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var t in GetComponentsInChildren<Transform>()) t.gameObject.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            bool wasActive = activeInHierarchy;
            Transform t = transform; // held: the transform leaves the component list below
            for (int i = t.childCount - 1; i >= 0; i--) t.GetChild(i).gameObject.DestroyNow();
            // The transform goes last, so the others' OnDisable and OnDestroy still reach it.
            foreach (var c in _components.ToArray())
            {
                if (c._destroyed || c == t) continue;
                if (wasActive) c.OnBecameInactive();
                c.DestroyComponent();
            }
            t.DestroyComponent();
            t.DetachFromParent();
            _destroyed = true;
            EngineLoop.Unregister(this);
        }

        // A shape object: a mesh filter and renderer and the matching collider (no mesh data is made).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<MeshCollider>();
            return go;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    string[] parts = path.Split('/');
                    if (go.transform.parent != null || go.name != parts[0]) continue;
                    if (parts.Length == 1) return go;
                    var found = go.transform.Find(path.Substring(parts[0].Length + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that is not defined just finds nothing here and gives null; Unity throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineLoop.AllGameObjects()) if (go.activeInHierarchy && go.CompareTag(tag)) return go;
            return null;
        }

        /// <summary>
        /// Gives an empty array for a tag that is not defined, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in EngineLoop.AllGameObjects()) if (go.activeInHierarchy && go.CompareTag(tag)) list.Add(go);
            return list.ToArray();
        }
    }
}
