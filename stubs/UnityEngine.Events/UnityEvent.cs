// Stand-in for the engine's UnityEngine.Events: UnityAction and UnityEvent (a Button's onClick, an InputField's onEndEdit).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Unlike the engine's UnityEvent, it has no RemoveListener and no listeners set in the editor.
    /// </summary>
    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
        internal UnityEvent Copy() { var e = (UnityEvent)System.Activator.CreateInstance(GetType()); e._listeners.AddRange(_listeners); return e; }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0); }
    }
}
