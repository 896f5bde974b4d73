// Stand-in for the Unity engine: the frame loop and the lifecycle of components. This part is the
// stand-in's own API (not the engine's): a host runs frames with Engine.Frame and ends with
// Engine.Quit; tests call Engine.Reset between runs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> _components = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Tuple<Component, string, float>> _invokes = new List<Tuple<Component, string, float>>();
        static readonly List<Action> _later = new List<Action>();
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        static int _order;

        /// <summary>Errors thrown by scripts; logged and kept, as the engine goes on after them.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        /// <summary>Set once the program has quit (Application.Quit at the end of a frame, or Quit).</summary>
        public static bool hasQuit { get; private set; }

        internal static bool quitRequested;

        /// <summary>The key that is down during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }

        /// <summary>The mouse button (0: a tap) that is down during the next frame.</summary>
        public static void PressMouseButton(int button) { Input.buttonsDown.Add(button); }

        /// <summary>Runs one frame of the given length in real seconds.</summary>
        public static void Frame(float seconds) {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            var later = _later.ToArray();
            _later.Clear();
            foreach (var a in later) Guard(a);
            var snapshot = _components.ToArray();
            foreach (var c in snapshot) {
                if (c is MonoBehaviour && !c.started && IsLive(c)) {
                    c.started = true;
                    Call(c, "Start");
                }
            }
            foreach (var c in snapshot) {
                if (c.started && IsLive(c)) Call(c, "Update");
            }
            foreach (var inv in _invokes.ToArray()) {
                if (inv.Item3 > Time.time) continue;
                _invokes.Remove(inv);
                if (!inv.Item1.destroyed) Call(inv.Item1, inv.Item2);
            }
            LeanTween.Update();
            foreach (var c in _components.ToArray()) {
                if (IsLive(c)) c.EngineStep(Time.deltaTime);
            }
            foreach (var d in _destroys.ToArray()) {
                if (d.Value > Time.time) continue;
                _destroys.Remove(d);
                DestroyNow(d.Key);
            }
            Input.keysDown.Clear();
            Input.buttonsDown.Clear();
            if (quitRequested) Quit();
        }

        /// <summary>Ends the program the way the engine does: OnApplicationQuit to every active script.</summary>
        public static void Quit() {
            if (hasQuit) return;
            hasQuit = true;
            foreach (var c in _components.ToArray()) {
                if (IsLive(c)) Call(c, "OnApplicationQuit");
            }
        }

        /// <summary>Forgets every object and all of the stand-ins' state, for a new run in the same process.</summary>
        public static void Reset() {
            objects.Clear();
            _components.Clear();
            _destroys.Clear();
            _invokes.Clear();
            _later.Clear();
            errors.Clear();
            hasQuit = false;
            quitRequested = false;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            AudioListener.volume = 1;
            Input.keysDown.Clear();
            Input.buttonsDown.Clear();
            LeanTween.Reset();
            Everyplay.Reset();
            ChartboostSDK.Chartboost.Reset();
            AdColony.Reset();
            OnePF.OpenIAB.Reset();
            Social.Reset();
        }

        /// <summary>Runs an outside service's answer on the next frame.</summary>
        internal static void Later(Action a) { _later.Add(a); }

        internal static void Register(Component c) {
            c.order = ++_order;
            _components.Add(c);
            Sync(c.gameObject);
        }

        static bool IsLive(Component c) {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return false;
            var b = c as Behaviour;
            return b is null || b.enabled;
        }

        static void Collect(GameObject go, List<Component> into) {
            into.AddRange(go.components);
            foreach (Transform child in go.transform) Collect(child.gameObject, into);
        }

        // Awake and OnEnable for what has become active, OnDisable for what has not, in creation order.
        internal static void Sync(GameObject go) {
            var list = new List<Component>();
            Collect(go, list);
            list.Sort((a, b) => a.order.CompareTo(b.order));
            foreach (var c in list) {
                if (IsLive(c) && !c.onEnabled) {
                    if (!c.awoken) {
                        c.awoken = true;
                        Call(c, "Awake");
                    }
                    if (IsLive(c) && !c.onEnabled) {
                        c.onEnabled = true;
                        Call(c, "OnEnable");
                    }
                }
                else if (!IsLive(c) && c.onEnabled && !c.destroyed) {
                    c.onEnabled = false;
                    Call(c, "OnDisable");
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float time) {
            _destroys.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void ScheduleInvoke(Component c, string method, float time) {
            _invokes.Add(Tuple.Create(c, method, time));
        }

        static void DestroyNow(Object obj) {
            if (obj.destroyed) return;
            var list = new List<Component>();
            var go = obj as GameObject;
            if (go is null) {
                list.Add((Component)obj);
            }
            else {
                Collect(go, list);
            }
            foreach (var c in list) {
                if (c.onEnabled) {
                    c.onEnabled = false;
                    Call(c, "OnDisable");
                }
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                _components.Remove(c);
            }
            if (go is null) return;
            var parent = go.transform.parent;
            if (!(parent is null)) parent.children.Remove(go.transform);
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go) {
            go.destroyed = true;
            go.transform.destroyed = true;
            objects.Remove(go);
            foreach (Transform child in go.transform) MarkDestroyed(child.gameObject);
        }

        // Calls a script's method by name, private ones too; a value is passed when it takes one.
        internal static void Call(Component c, string name, object arg = null) {
            var type = c.GetType();
            var key = type.FullName + ":" + name;
            MethodInfo m;
            if (!_methods.TryGetValue(key, out m)) {
                for (var t = type; t != null && m == null; t = t.BaseType) {
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (mi.Name == name && mi.GetParameters().Length <= 1) {
                            m = mi;
                            break;
                        }
                    }
                }
                _methods[key] = m;
            }
            if (m == null) return;
            var args = m.GetParameters().Length == 0 ? null : new object[] { arg };
            Guard(() => m.Invoke(c, args));
        }

        static void Guard(Action a) {
            try {
                a();
            }
            catch (Exception e) {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                errors.Add(inner);
                Debug.LogError(inner.ToString());
            }
        }
    }
}
