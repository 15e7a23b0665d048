// Stand-in for the game Supermarket Simulator: the types that the mod uses, and its "Main Scene" built in code with
// only the objects that the mod looks up, under the game's names and paths. Patched methods are not inlined, so
// that the mod's Harmony patches always run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Computer : Singleton<Computer>
{
    // True while the player sits at the computer.
    public bool OpenPC;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class BaseWindow : MonoBehaviour
{
    public string WindowName;
}

public class AppWindow : BaseWindow
{
}

public class ComputerOperatingSystem : Singleton<ComputerOperatingSystem>
{
    private BaseWindow[] m_AppWindows;

    private void Awake() => m_AppWindows = Enumerable.Range(0, transform.childCount)
        .Select(i => transform.GetChild(i).GetComponent<BaseWindow>()).Where(w => w != null).ToArray();

    public void OpenApp(string appName) => ShowApp(appName, true);
    public void CloseApp(string appName) => ShowApp(appName, false);

    private void ShowApp(string appName, bool show)
    {
        foreach (var window in m_AppWindows.Where(w => w.WindowName == appName))
            window.gameObject.SetActive(show);
    }
}

public class ButtonHandler : MonoBehaviour
{
    private UnityEvent m_OnClick = new();

    // The player clicks the button.
    public void OnPointerClick() => m_OnClick.Invoke();
}

public class MouseClickSFX : MonoBehaviour
{
    // Plays the click sound in the game; there is no audio here.
    public void Click() => Debug.Log("MouseClickSFX: click");
}

public enum DisplayType
{
    Shelves,
    Fridge
}

public class Display : MonoBehaviour
{
    public DisplayType DisplayType;
}

public class DisplayManager : Singleton<DisplayManager>
{
    private List<Display> m_Displays = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => m_Displays = Object.FindObjectsOfType<Display>(true).ToList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddDisplay(Display display) => m_Displays.Add(display);
}

public class PlayerController : Singleton<PlayerController>
{
    public void EnableController(bool enable = true) => enabled = enable;
}

public interface IInteractable
{
    bool InstantInteract();
}

public enum InteractactableType
{
    Custom
}

public enum InteractionType
{
    Instant
}

public class SaveManager : Singleton<SaveManager>
{
    public ProgressionData Progression = new();
}

public class ProgressionData
{
    public int StoreUpgradeLevel;
}

public static class MainScene
{
    public static void Load(int storeUpgradeLevel) => SceneManager.LoadScene("Main Scene", () =>
    {
        Add<SaveManager>("---GAME---/Save Manager").Progression.StoreUpgradeLevel = storeUpgradeLevel;
        Add<PlayerController>("Player");
        Obj("Section 2/--- To be disabled --- ").SetActive(storeUpgradeLevel == 0);
        Obj("Section 2/--- To be enabled ---  ").SetActive(storeUpgradeLevel > 0);
        foreach (var sign in new[] { "Section 2/--- To be disabled --- /Table Canvas (1)", "Section 2/--- To be enabled ---  /Table Canvas" })
        {
            Add<Image>(sign + "/BG");
            Add<TextMeshProUGUI>(sign + "/Title").text = "Supermarket";
        }
        Add<Image>("---GAME---/Store/Storage/Table Canvas (2)/BG").enabled = false;
        Add<TextMeshProUGUI>("---GAME---/Store/Storage/Table Canvas (2)/Title");
        Add<LocalizeStringEvent>("---GAME---/Store/Storage/Table Canvas (2)/Title").StringReference = "Storage";

        Add<Computer>("---GAME---/Computer");
        foreach (var app in new[] { "Market", "Management", "Bank" })
        {
            Add<AppWindow>($"---GAME---/Computer/Screen/{app} App").WindowName = app;
            Obj($"---GAME---/Computer/Screen/{app} App").SetActive(false);
            Add<ButtonHandler>($"---GAME---/Computer/Screen/Desktop Canvas/App Shortcuts/{app}.Exe");
            Add<TextMeshProUGUI>($"---GAME---/Computer/Screen/Desktop Canvas/App Shortcuts/{app}.Exe/Name");
            Add<LocalizeStringEvent>($"---GAME---/Computer/Screen/Desktop Canvas/App Shortcuts/{app}.Exe/Name").StringReference = app;
        }
        Add<ComputerOperatingSystem>("---GAME---/Computer/Screen");

        Mesh("---GAME---/Store/Store/Walls/Wall_4m_01", "Plaster", "Wallpaper_01");
        Mesh("---GAME---/Store/Store/Walls/Wall_2m_01", "Plaster", "Wallpaper_01");
        Mesh("---GAME---/Store/Store/Walls/Showcase_Store_05_B", "Wallpaper_03_WithoutEdges");
        foreach (var part in new[] { "Store", "Storage" })
        {
            Mesh($"---GAME---/Store/{part}/Floors/Floor", "Floor");
            Mesh($"---GAME---/Store/{part}/Floors/Floor (1)", "Floor");
            Mesh($"---GAME---/Store/{part}/Ceiling/Ceiling", "Frame", "Ceiling");
        }

        Add<DisplayManager>("---GAME---/Display Manager");
        CreateDisplay(DisplayType.Shelves);
        CreateDisplay(DisplayType.Shelves);
        CreateDisplay(DisplayType.Fridge);
    });

    // A display as the player places it, named by its type and number; every kind has the same visuals.
    public static Display CreateDisplay(DisplayType type)
    {
        var path = $"---GAME---/Displays/{type} {Object.FindObjectsOfType<Display>(true).Length + 1}";
        Mesh(path + "/Visuals/Shelf_kicg9f", "Shelf");
        Mesh(path + "/Visuals/Shelf_kicg9f_shelf", "Slot");
        Mesh(path + "/Visuals/Shelf_kicg9f_shelf (1)", "Slot");
        var display = Add<Display>(path);
        display.DisplayType = type;
        return display;
    }

    private static GameObject Obj(string path)
    {
        GameObject go = null;
        foreach (var name in path.Split('/'))
        {
            var parent = go;
            go = (parent is null ? GameObject.Roots.FirstOrDefault(r => r.name == name) : parent.transform.Find(name)?.gameObject)
                 ?? new GameObject(name) { transform = { parent = parent?.transform } };
        }
        return go;
    }

    private static T Add<T>(string path) where T : Component => Obj(path).AddComponent<T>();

    private static void Mesh(string path, params string[] materials) =>
        Add<MeshRenderer>(path).sharedMaterials = materials.Select(m => new Material { name = m }).ToArray();
}
