// Stand-in for Unity Localization's LocalizeStringEvent: at Start it writes its localised string into the text.
using TMPro;

namespace UnityEngine.Localization.Components;

public class LocalizeStringEvent : MonoBehaviour
{
    public string StringReference;

    private void Start() => GetComponent<TextMeshProUGUI>().text = StringReference;
}
