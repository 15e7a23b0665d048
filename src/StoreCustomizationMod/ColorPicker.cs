/*
 * Lets the player tint a shelf's first material with three RGB sliders. Awake finds the sliders
 * and preview image by scene object name and takes the parent object as the canvas. Setting
 * CurrentShelf finds the shelf mesh and loads its current color into the sliders. Update then
 * rebuilds the color from the sliders every frame, shows it on the preview and writes it to that
 * material. Open frees the cursor and stops player control; Escape hides the canvas and calls
 * Close to undo that.
 */
using MyBox;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneRel.SIMFirstMod;

public class ColorPicker : MonoBehaviour
{
    private GameObject _scCanvas;
    private Color _color;
    private GameObject _colorObject;
    private Slider _redSlider;
    private Slider _blueSlider;
    private Slider _greenSlider;
    private Image _image;
    /// <summary>
    /// Stays true until a shelf with a mesh renderer is assigned, and while true Update only
    /// updates the preview.
    /// </summary>
    private bool _isMeshRendererNull = true;
    private Display _display;
    private GameObject _currentShelf;
    private MeshRenderer _meshRenderer;

    public Display CurrentDisplay
    {
        get => _display;
        set => _display = value;
    }

    public GameObject CurrentShelf
    {
        get => _currentShelf;
        set
        {
            _currentShelf = value;
            // The sliders use a 0–255 scale, so each 0–1 channel is multiplied by 255; a red of
            // 0.5 gives 127.5.
            _meshRenderer = _currentShelf.transform.Find("Visuals").Find("Shelf_kicg9f")
                .GetComponent<MeshRenderer>();
            _isMeshRendererNull = _meshRenderer == null;
            if (_isMeshRendererNull)
                return;
            var materials = _meshRenderer.materials;
            _redSlider.value = materials[0].color.r * 255;
            _greenSlider.value = materials[0].color.g * 255;
            _blueSlider.value = materials[0].color.b * 255;
        }
    }

    public void Open()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        PlayerController.Instance.EnableController(false);
    }

    public void Close()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        PlayerController.Instance.EnableController();
    }

    private void Awake()
    {
        _color = new Color32(0, 0, 0, 255);
        _colorObject = GameObject.Find("Color Image");
        _redSlider = GameObject.Find("Slider Red").transform.Find("Slider").GetComponent<Slider>();
        _blueSlider = GameObject.Find("Slider Blue").transform.Find("Slider").GetComponent<Slider>();
        _greenSlider = GameObject.Find("Slider Green").transform.Find("Slider").GetComponent<Slider>();
        _image = _colorObject.GetComponent<Image>();
        // The canvas that Escape hides is this object's parent, so the picker has to sit directly
        // under it.
        _scCanvas = transform.parent.gameObject;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            _scCanvas.SetActive(false);
            Close();
        }

        // Casting to byte truncates, so 127.5 becomes 127; alpha is always fully opaque.
        _color = new Color32((byte)_redSlider.value, (byte)_greenSlider.value, (byte)_blueSlider.value, 255);
        _image.color = _color;
        if (_isMeshRendererNull)
            return;
        _meshRenderer.materials[0].color = _color;
    }
}
