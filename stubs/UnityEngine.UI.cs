// Stand-in for Unity UI (UnityEngine.UI): Image and Slider as the mod uses them. No rendering.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Image : MonoBehaviour
{
    public Color color = Color.white;
}

public class Slider : MonoBehaviour
{
    private float _value;
    public UnityEvent<float> onValueChanged = new();

    public float value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            _value = value;
            onValueChanged.Invoke(value);
        }
    }
}
