// Stand-in for the Unity engine: objects, game objects and components. The engine itself is not
// rebuilt; this keeps its lifecycle rules (see Engine.cs) so that the game's scripts run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string _name = string.Empty;
        internal bool destroyed;

        public string name {
            get { var c = this as Component; return c is null ? _name : c.gameObject._name; }
            set { var c = this as Component; if (c is null) { _name = value; } else { c.gameObject._name = value; } }
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t) {
            if (obj is null) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }

        public static Object Instantiate(Object original) {
            // Only a GameObject can be cloned: passing a component throws an invalid cast here,
            // whereas Unity clones the component's game object and returns the copy of that
            // component.
            return ((GameObject)original).Clone();
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Instantiate((Object)original);
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
    }

    public class GameObject : Object {
        bool _activeSelf = true;
        internal Transform _transform;
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";

        public GameObject() : this("New Game Object") {}

        public GameObject(string name, params Type[] types) {
            this.name = name;
            bool rect = Array.IndexOf(types, typeof(RectTransform)) >= 0;
            _transform = rect ? new RectTransform() : new Transform();
            _transform.gameObject = this;
            Engine.objects.Add(this);
            foreach (var t in types) {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy {
            get {
                if (!_activeSelf || destroyed) return false;
                var p = _transform.parent;
                return p is null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value) {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform)) MakeRectTransform();
                return _transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                if (req.m_Type0 == typeof(RectTransform)) {
                    MakeRectTransform();
                }
                else if (GetComponent(req.m_Type0) == null) {
                    AddComponent(req.m_Type0);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Register(c);
            return c;
        }

        void MakeRectTransform() {
            if (_transform is RectTransform) return;
            var old = _transform;
            var rt = new RectTransform();
            rt.gameObject = this;
            rt.CopyFrom(old);
            _transform = rt;
        }

        public Component GetComponent(Type type) {
            if (type.IsInstanceOfType(_transform)) return _transform;
            foreach (var c in components) {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>() {
            var list = new List<T>();
            foreach (var c in components) {
                if (!c.destroyed && c is T) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value) {
            foreach (var c in components.ToArray()) {
                // No error is raised when no component has the method, whereas Unity's default
                // SendMessage logs one for a missing receiver.
                if (!c.destroyed) Engine.Call(c, methodName, value);
            }
        }

        public static GameObject Find(string name) {
            foreach (var go in Engine.objects) {
                // Matches the whole name only, whereas Unity's Find also follows a path of names
                // separated by slashes.
                if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) {
            var list = new List<GameObject>();
            foreach (var go in Engine.objects) {
                if (go.tag == tag && go.activeInHierarchy) list.Add(go);
            }
            return list.ToArray();
        }

        // Clones this object with its children and components as a new root; references among the
        // cloned parts point at the clones.
        internal GameObject Clone() {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(this, null, map);
            foreach (var pair in map) {
                var c = pair.Value as Component;
                if (c is null || c is Transform) continue;
                for (var t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType) {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        var v = f.GetValue(c);
                        object mapped;
                        if (v != null && map.TryGetValue(v, out mapped)) f.SetValue(c, mapped);
                    }
                }
            }
            root.SetActive(_activeSelf);
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map) {
            // Every clone keeps its source's name, whereas Unity adds (Clone) to the name of the
            // new root.
            var go = new GameObject(src.name, src._transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.tag = src.tag;
            go._activeSelf = parent is null ? false : src._activeSelf;
            go._transform.CopyFrom(src._transform);
            go._transform.SetParent(parent, false);
            map[src] = go;
            map[src._transform] = go._transform;
            foreach (var c in src.components) {
                if (c.destroyed) continue;
                // Every field is copied, including private and unserialized ones, whereas Unity
                // copies only serialized fields.
                var copy = (Component)c.ShallowCopy();
                copy.gameObject = go;
                copy.ResetState();
                go.components.Add(copy);
                Engine.Register(copy);
                map[c] = copy;
            }
            foreach (Transform child in src._transform) {
                CloneTree(child.gameObject, go._transform, map);
            }
            return go;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        internal int order;
        internal bool awoken, started, onEnabled;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal void ResetState() {
            awoken = false;
            started = false;
            onEnabled = false;
            destroyed = false;
        }

        // The engine's own per-frame work for built-in components (physics).
        internal virtual void EngineStep(float dt) {}
    }

    public class Behaviour : Component {
        bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                _enabled = value;
                Engine.Sync(gameObject);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        public static void print(object message) { Debug.Log(message); }

        public void Invoke(string methodName, float time) {
            Engine.ScheduleInvoke(this, methodName, Time.time + time);
        }
    }

    public class Transform : Component, IEnumerable {
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Transform parent {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        internal Quaternion rotation {
            get { return _parent is null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 lossyScale {
            get { return _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 position {
            get { return _parent is null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        internal Vector3 TransformPoint(Vector3 p) {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        internal Vector3 InverseTransformPoint(Vector3 p) {
            var s = lossyScale;
            var q = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : q.x / s.x, s.y == 0 ? 0 : q.y / s.y, s.z == 0 ? 0 : q.z / s.z);
        }

        public void SetParent(Transform parent, bool worldPositionStays) {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            if (!(_parent is null)) _parent.children.Remove(this);
            _parent = parent;
            if (!(parent is null)) parent.children.Add(this);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                var s = parent is null ? Vector3.one : parent.lossyScale;
                _localScale = new Vector3(s.x == 0 ? 0 : scale.x / s.x, s.y == 0 ? 0 : scale.y / s.y, s.z == 0 ? 0 : scale.z / s.z);
            }
            Engine.Sync(gameObject);
        }

        internal void CopyFrom(Transform other) {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
            var rtOther = other as RectTransform;
            var rt = this as RectTransform;
            if (!(rtOther is null) && !(rt is null)) rt.sizeDelta = rtOther.sizeDelta;
            if (ReferenceEquals(other.gameObject, gameObject)) {
                _parent = other._parent;
                if (!(_parent is null)) _parent.children[_parent.children.IndexOf(other)] = this;
                children.AddRange(other.children);
                foreach (var c in children) c._parent = this;
            }
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform {
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// Centred on the origin with sizeDelta as its size, as with Unity's default middle pivot
        /// and anchors that meet; this stub keeps no pivot or anchors.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }
}
