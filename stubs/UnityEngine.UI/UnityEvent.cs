// Stand-in for UnityEngine.Events' UnityEvent types (Unity is not on this machine): listeners added at
// run time are called in order on Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventCalls<TAction> : UnityEventBase where TAction : System.Delegate
    {
        protected readonly List<TAction> calls = new List<TAction>();

        public void AddListener(TAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
    }

    [System.Serializable]
    public class UnityEvent : UnityEventCalls<UnityAction>
    {
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public abstract class UnityEvent<T0> : UnityEventCalls<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}
