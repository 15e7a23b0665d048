// Stand-in for MyBox's Singleton<T>: Instance is the component of type T that was created last.
using UnityEngine;

namespace MyBox;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected Singleton() => Instance = this as T;

    public static T Instance { get; private set; }
}
