// Stand-in for TextMeshPro (TMPro): text, dropdown and input field as the mod uses them. No rendering.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public class TextMeshProUGUI : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}

public class TMP_Dropdown : MonoBehaviour
{
    private int _value;
    public List<OptionData> options = new();
    public Image captionImage;
    public UnityEvent<int> onValueChanged = new();

    public int value
    {
        get => _value;
        set => SetValue(value, true);
    }

    public void SetValueWithoutNotify(int input) => SetValue(input, false);

    // Like TextMeshPro: the value is kept within the options.
    private void SetValue(int input, bool notify)
    {
        input = Math.Max(0, Math.Min(input, options.Count - 1));
        if (input == _value) return;
        _value = input;
        if (notify) onValueChanged.Invoke(input);
    }

    public class OptionData
    {
        public OptionData(string text, Sprite image) => (this.text, this.image) = (text, image);
        public string text;
        public Sprite image;
    }
}

public class TMP_InputField : MonoBehaviour
{
    public delegate char OnValidateInput(string text, int charIndex, char addedChar);

    private string _text = "";
    private bool _allSelected;
    public OnValidateInput onValidateInput;
    public bool restoreOriginalTextOnEscape = true;
    public UnityEvent<string> onValueChanged = new();

    public string text
    {
        get => _text;
        set
        {
            if (_text == value) return;
            _text = value;
            onValueChanged.Invoke(value);
        }
    }

    // The player selects the field: its whole text is selected, and the next key typed replaces it.
    public void ActivateInputField() => _allSelected = true;

    // The player types one key; onValidateInput refuses it by returning '\0'.
    public void Append(char input)
    {
        var kept = _allSelected ? "" : _text;
        if (onValidateInput != null) input = onValidateInput(_text, kept.Length, input);
        if (input == '\0') return;
        _allSelected = false;
        text = kept + input;
    }
}
