// Stand-in for the engine's player loop: the host-facing Engine class runs one frame at a time
// (Start, FixedUpdate with the physics step, Update, coroutines, LateUpdate, then destroys and a
// scene load), as shared/ENGINE.md describes. Also Time and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Host-facing: what the engine itself would do around the scripts.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Object> _destroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static float _fixedAccumulator;

        internal static IEnumerable<GameObject> Live() => _objects.Where(g => !g._destroyed && !g.transform.root.gameObject._isPrefab).ToArray();

        /// <summary>Host-facing: every object now in the scenes, active or not.</summary>
        public static GameObject[] Objects => Live().ToArray();

        /// <summary>Host-facing: makes the object a prefab, an asset outside every scene that is only cloned.</summary>
        public static void MakePrefab(GameObject go) => go._isPrefab = true;

        /// <summary>Destroys every object and clears time, input, tweens and the pending scene load.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects) MarkDestroyed(go);
            _objects.Clear(); _coroutines.Clear(); _destroys.Clear();
            _fixedAccumulator = 0;
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
            Physics._ignored.Clear();
            QualitySettings.Reset();
            AudioListener.volume = 1;
        }

        /// <summary>Runs one frame that lasted <paramref name="seconds"/> of real time.</summary>
        public static void Frame(float seconds)
        {
            Time.BeginFrame(seconds);
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb._started && Runs(mb)) { mb._started = true; Invoke(mb, "Start", null); }

            _fixedAccumulator += Time.deltaTime;
            // Nothing caps the steps in one frame: a 1-second frame runs 50 steps of 0.02, whereas
            // the engine first limits a frame's time to Time.maximumDeltaTime.
            while (Time.deltaTime > 0 && _fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                float step = Time.fixedDeltaTime;
                _fixedAccumulator -= step;
                Time._inFixed = true;
                foreach (MonoBehaviour mb in Behaviours()) if (mb._started && Runs(mb)) Invoke(mb, "FixedUpdate", null);
                Time._inFixed = false;
                foreach (GameObject go in Live())
                    if (go.activeInHierarchy)
                        foreach (Rigidbody rb in go.GetComponents<Rigidbody>()) rb.Step(step);
            }

            foreach (MonoBehaviour mb in Behaviours()) if (mb._started && Runs(mb)) Invoke(mb, "Update", null);
            ResumeCoroutines();
            foreach (MonoBehaviour mb in Behaviours()) if (mb._started && Runs(mb)) Invoke(mb, "LateUpdate", null);

            foreach (Object obj in _destroys.ToArray()) MarkDestroyed(obj);
            _destroys.Clear();
            _objects.RemoveAll(g => g._destroyed);
            Input.EndFrame();
            SceneManagement.SceneManager.EndFrame();
        }

        /// <summary>Runs frames of <paramref name="frameSeconds"/> until <paramref name="seconds"/> of real time have passed.</summary>
        public static void Run(float seconds, float frameSeconds = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += frameSeconds) Frame(frameSeconds);
        }

        static bool Runs(MonoBehaviour mb) => !mb._destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Live())
                foreach (Component c in go._components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed) list.Add(mb);
            return list;
        }

        /// <summary>Calls a message by name, public or private, with or without its one argument.</summary>
        internal static void Invoke(MonoBehaviour mb, string name, object arg)
        {
            Type type = mb.GetType();
            if (!_methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                        .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                _methods[(type, name)] = m;
            }
            if (m == null) return;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            // An exception from a message reaches the host and ends the frame there; the engine
            // logs a script's exception and goes on with the other scripts and the later steps.
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static void PendingDestroy(Object obj) => _destroys.Add(obj);

        static void MarkDestroyed(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go._destroyed) return;
                go._destroyed = true;
                foreach (Component c in go._components) c._destroyed = true;
                foreach (Transform child in go.transform._children.ToArray()) MarkDestroyed(child.gameObject);
                go.transform._parent?._children.Remove(go.transform);
            }
            else if (obj is Component c) { c._destroyed = true; c.gameObject._components.Remove(c); }
            else if (obj != null) obj._destroyed = true;
        }

        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in Live())
                if (go.transform.parent == null && !go._keptOnLoad) MarkDestroyed(go);
            _objects.RemoveAll(g => g._destroyed);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in _coroutines) if (co._owner == owner) co._stopped = true;
        }

        internal static void StopCoroutinesOfInactive()
        {
            foreach (Coroutine co in _coroutines)
                if (!co._owner._destroyed && !co._owner.gameObject.activeInHierarchy) co._stopped = true;
        }

        static void ResumeCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co._stopped || co._done || co._owner._destroyed || !co._owner.gameObject.activeInHierarchy) { co._stopped = true; continue; }
                bool ready = co._waitingOn switch
                {
                    float at => Time.time >= at - 1e-5f,
                    double realAt => Time.realtimeSinceStartup >= realAt - 1e-5f,
                    Coroutine inner => inner._done || inner._stopped,
                    _ => true,
                };
                if (ready) Step(co);
            }
            _coroutines.RemoveAll(c => c._stopped || c._done);
        }

        static void Step(Coroutine co)
        {
            while (co._stack.Count > 0)
            {
                if (co._stopped) return;
                IEnumerator top = co._stack.Peek();
                if (!top.MoveNext()) { co._stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: co._waitingOn = Time.time + w._seconds; return;
                    case WaitForSecondsRealtime w: co._waitingOn = (double)(Time.realtimeSinceStartup + w._seconds); return;
                    case Coroutine inner: co._waitingOn = inner; return;
                    case IEnumerator nested: co._stack.Push(nested); continue;
                    // Any other yielded value waits one frame; in the engine WaitForEndOfFrame
                    // resumes at the end of the same frame and WaitForFixedUpdate after the next
                    // physics step.
                    default: co._waitingOn = null; return;
                }
            }
            co._done = true;
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        static float _fixedDeltaTime = 0.02f;
        static float _deltaTime, _unscaledDeltaTime;
        internal static bool _inFixed;
        /// <summary>
        /// Stays the frame's time inside FixedUpdate too, where the engine returns Time.fixedTime
        /// instead.
        /// </summary>
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float deltaTime => _inFixed ? _fixedDeltaTime : _deltaTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        public static float fixedDeltaTime { get => _fixedDeltaTime; set => _fixedDeltaTime = value; }

        internal static void BeginFrame(float seconds)
        {
            _unscaledDeltaTime = seconds;
            _deltaTime = seconds * timeScale;
            time += _deltaTime;
            realtimeSinceStartup += seconds;
        }

        internal static void Reset() { timeScale = 1; _fixedDeltaTime = 0.02f; _deltaTime = _unscaledDeltaTime = 0; time = realtimeSinceStartup = 0; }
    }

    public static class Debug
    {
        /// <summary>Host-facing: every line logged, in order; the host may also print them as they come.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static Action<string> OnLog;
        public static void Log(object message)
        {
            string line = message?.ToString() ?? "Null";
            Lines.Add(line);
            OnLog?.Invoke(line);
        }
    }
}
