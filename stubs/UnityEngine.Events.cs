// Stand-in for UnityEngine.Events: delegates and events with runtime listeners.
namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<in T0>(T0 arg0);

public delegate void UnityAction<in T0, in T1>(T0 arg0, T1 arg1);

public abstract class UnityEventBase
{
}

public class UnityEvent : UnityEventBase
{
    private UnityAction _listeners;
    /// <summary>
    /// Runtime listeners only; Unity also invokes Inspector-set persistent ones.
    /// </summary>
    public void AddListener(UnityAction call) => _listeners += call;
    public void Invoke() => _listeners?.Invoke();
}

public class UnityEvent<T0> : UnityEventBase
{
    private UnityAction<T0> _listeners;
    public void AddListener(UnityAction<T0> call) => _listeners += call;
    public void Invoke(T0 arg0) => _listeners?.Invoke(arg0);
}
