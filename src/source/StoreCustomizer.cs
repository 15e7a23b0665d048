/*
 * Recolors and relabels the store and storage signs, walls, floors, ceilings and shelves of the
 * game scene from MelonLoader preferences, and adds an in-game computer app for editing them.
 * OnInitializeMelon computes the default colors, creates the preference entries, loads or first
 * writes the config file, then loads an embedded asset bundle. When the scene named "Main Scene"
 * loads, OnSceneLoaded takes a snapshot of all GameObjects, finds the sign, computer and room
 * objects by name and path, builds the app window and its desktop shortcut from the bundle, and
 * applies the stored values. Dropdowns and text inputs in the app change the scene objects and
 * write back into the static preference entries, which are saved on quit. Colors are kept in the
 * config as "#RRGGBBAA" strings and converted with ColorUtility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: MelonLoader.MelonInfo(typeof(ZenneRel.SIMFirstMod.StoreCustomizationMod), "StoreCustomizer", "1.0.0", "ZenneRel")]

namespace ZenneRel.SIMFirstMod;

/// <summary>
/// Instance fields hold scene lookups that are refilled on each Main Scene load, while the
/// preference entries, the app window, the canvas and the furniture list are static so the static
/// helpers and other classes can reach them.
/// </summary>
public class StoreCustomizationMod : MelonLoader.MelonMod
{

    #region configFields

    /// <summary>
    /// Category "Store Colors" that owns every entry below; its file path is pointed at
    /// configFilePath before any load or save.
    /// </summary>
    private MelonLoader.MelonPreferences_Category _storeColorsCustomizer;
    
    /// <summary>
    /// These default strings are filled by InitializeDefaultColors, which OnInitializeMelon runs
    /// before creating the entries so that CreateEntry receives real defaults instead of null.
    /// </summary>
    private string _defaultStoreSignTextColor;
    private string _defaultStorageSignTextColor;
    private string _defaultStoreSignBackgroundColor;
    private string _defaultStorageSignBackgroundColor;
    private string _defaultStoreWallsColor;
    private string _defaultStoreFloorColor;
    private string _defaultStoreCeilingColor;
    private string _defaultStorageFloorColor;
    private string _defaultStorageCeilingColor;
    private string _defaultStoreShelvesColor;
    private string _defaultStoreShelvesSlotsColor;

    /// <summary>
    /// Each label is the key under which its entry is stored in the config file, so renaming one
    /// changes which key an existing file is read by.
    /// </summary>
    private readonly string _storeSignTextLabel = "store_sign_text";
    private readonly string _defaultStoreSignText = "Supermarket";
    private readonly string _storageSignTextLabel = "storage_sign_text";
    private readonly string _defaultStorageSignText = "Storage";
    
    private readonly string _storeSignTextColorLabel = "store_sign_text_color";
    private readonly string _storageSignTextColorLabel = "storage_sign_text_color";
    private readonly string _storeSignBackgroundColorLabel = "store_sign_bg_color";
    private readonly string _storageSignBackgroundColorLabel = "storage_sign_bg_color";
    private readonly string _storeWallsColorLabel = "store_walls_color";
    private readonly string _storeFloorColorLabel = "store_floor_color";
    private readonly string _storeCeilingColorLabel = "store_ceiling_color";
    private readonly string _storageFloorColorLabel = "storage_floor_color";
    private readonly string _storageCeilingColorLabel = "storage_ceiling_color";
    private readonly string _storeShelvesColorLabel = "store_shelves_color";
    private readonly string _storeShelvesSlotsColorLabel = "store_shelves_slots_color";
    
    /// <summary>
    /// Entries are null until OnInitializeMelon creates them, so reading .Value through any of them
    /// before that point fails with a null reference.
    /// </summary>
    private static MelonLoader.MelonPreferences_Entry<string> _storeSignTextEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storageSignTextEntry;
    
    private static MelonLoader.MelonPreferences_Entry<string> _storeSignTextColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storageSignTextColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storeSignBackgroundColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storageSignBackgroundColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storeWallsColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storeShelvesColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storeShelvesSlotsColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storeFloorColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storeCeilingColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storageFloorColorEntry;
    private static MelonLoader.MelonPreferences_Entry<string> _storageCeilingColorEntry;
    
    /// <summary>
    /// Read-only accessors let static code and other classes use the entries without being able to
    /// replace them.
    /// </summary>
    public static MelonLoader.MelonPreferences_Entry<string> StoreSignTextEntry => _storeSignTextEntry;
    public static MelonLoader.MelonPreferences_Entry<string> StorageSignTextEntry => _storageSignTextEntry;
    public static MelonLoader.MelonPreferences_Entry<string> StoreSignTextColorEntry => _storeSignTextColorEntry;

    public static MelonLoader.MelonPreferences_Entry<string> StorageSignTextColorEntry => _storageSignTextColorEntry;

    public static MelonLoader.MelonPreferences_Entry<string> StoreSignBackgroundColorEntry =>
        _storeSignBackgroundColorEntry;

    public static MelonLoader.MelonPreferences_Entry<string> StorageSignBackgroundColorEntry =>
        _storageSignBackgroundColorEntry;

    public static MelonLoader.MelonPreferences_Entry<string> StoreWallsColorEntry => _storeWallsColorEntry;
    public static MelonLoader.MelonPreferences_Entry<string> StoreShelvesColorEntry => _storeShelvesColorEntry;
    public static MelonLoader.MelonPreferences_Entry<string> StoreShelvesSlotsColorEntry => _storeShelvesSlotsColorEntry;

    public static MelonLoader.MelonPreferences_Entry<string> StoreFloorColorEntry => _storeFloorColorEntry;
    public static MelonLoader.MelonPreferences_Entry<string> StoreCeilingColorEntry => _storeCeilingColorEntry;
    public static MelonLoader.MelonPreferences_Entry<string> StorageFloorColorEntry => _storageFloorColorEntry;
    public static MelonLoader.MelonPreferences_Entry<string> StorageCeilingColorEntry => _storageCeilingColorEntry;
    
    /// <summary>
    /// Resolved once in MelonLoader's UserData directory; OnInitializeMelon also checks it to
    /// choose between loading the file and a first-time save.
    /// </summary>
    private static string configFilePath = Path.Combine(MelonLoader.MelonUtils.UserDataDirectory, "store_customizer.cfg");
    
    
    /// <summary>
    /// Options for every room and shelf dropdown, 18 entries: five as float RGBA, four parsed from
    /// hex through ColorFromHexString and nine as Unity's named constants. "White" and "White1"
    /// hold the same value, so a stored white preselects the first one, index 3.
    /// </summary>
    private static readonly IDictionary<string, UnityEngine.Color> _wallColorsNames =
        new Dictionary<string, UnityEngine.Color>
        {
            { "Yellow", new UnityEngine.Color(1f, 0.8527f, 0.5708f, 1f) },
            { "Blue", new UnityEngine.Color(0f, 0.2075f, 0.2075f, 1f) },
            { "Magenta", new UnityEngine.Color(0.68f, 0.14f, 0.4475f, 1f) },
            { "White", new UnityEngine.Color(1f, 1f, 1f, 1f) },
            { "Green", new UnityEngine.Color(0.54f, 0.8527f, 0.5708f, 1f) },
            {"Blue2", ColorFromHexString("#5356FF")},
            {"Cold", ColorFromHexString("#378CE7")},
            {"Winter", ColorFromHexString("#67C6E3")},
            {"Almost white", ColorFromHexString("#DFF5FF")}
            ,{"Black", UnityEngine.Color.black}, 
                {"Gray", UnityEngine.Color.gray},
                {"Red", UnityEngine.Color.red},
                {"Green1", UnityEngine.Color.green},
                {"Blue1", UnityEngine.Color.blue},
                {"White1", UnityEngine.Color.white}, 
                {"Yellow1", UnityEngine.Color.yellow},
                {"Cyan", UnityEngine.Color.cyan},
                {"Magenta1", UnityEngine.Color.magenta}
        };

    /// <summary>
    /// Nine Unity named colors offered by the four sign dropdowns and used for most defaults; for
    /// example "Red" is stored as "#FF0000FF" for the store sign background.
    /// </summary>
    private static readonly IDictionary<string, UnityEngine.Color> _colorNames =
        new Dictionary<string, UnityEngine.Color>
        {
            {"Black", UnityEngine.Color.black}, 
            {"Gray", UnityEngine.Color.gray},
            {"Red", UnityEngine.Color.red},
            {"Green", UnityEngine.Color.green},
            {"Blue", UnityEngine.Color.blue},
            {"White", UnityEngine.Color.white}, 
            {"Yellow", UnityEngine.Color.yellow},
            {"Cyan", UnityEngine.Color.cyan},
            {"Magenta", UnityEngine.Color.magenta}
        };
    
    /// <summary>
    /// These views return the tables themselves, so a dictionary stays mutable through them; the
    /// dropdown option indexes depend on the order in which these tables enumerate.
    /// </summary>
    public static IDictionary<string, UnityEngine.Color> WallColorsNames => _wallColorsNames;
    public static IDictionary<string, UnityEngine.Color> ColorNames => _colorNames;
    #endregion
    

    #region seenGameObjects

    /// <summary>
    /// Set by LoadComputerObjects; _screenObject becomes the parent of the instantiated app,
    /// _bankApp and _bankExe supply its placement, and _managementExe supplies the shortcut
    /// spacing.
    /// </summary>
    private GameObject _computerObject;
    private GameObject _screenObject;

    private GameObject _storeBg;
    /// <summary>
    /// Sign components are written by LoadDataFromConfig and by the app controls; the text inputs
    /// keep the component instance passed at build time, so these must be resolved before
    /// LoadStoreCustomizerAppUI runs.
    /// </summary>
    private Image _storeBgComponent;
    private GameObject _storeTitle;
    private TextMeshProUGUI _storeTitleComponent;
    
    private GameObject _storageBg;
    private Image _storageBgComponent;
    private GameObject _storageTitle;
    private TextMeshProUGUI _storageTitleComponent;
    
    private GameObject _desktopCanvas;
    private GameObject _marketApp;
    private GameObject _managementApp;
    private GameObject _bankApp;
    private GameObject _managementExe;
    private GameObject _bankExe;
    private TextMeshProUGUI _nameComponent;
   
    private GameObject _appShortcuts;

    #endregion

    #region objectsGameObjects

    
    /// <summary>
    /// Snapshot of every GameObject, inactive ones included, taken at each Main Scene load;
    /// LoadComputerObjects and LoadWallObjects query it, so objects created later are not in it.
    /// </summary>
    private GameObject[] _allObjectsAndInactive;
    
    /// <summary>
    /// Each room list is rebuilt on every Main Scene load and walked by its matching Set*Color
    /// method; all are null before the first such load.
    /// </summary>
    private List<GameObject> _wallsObjects;
    
    private List<GameObject> _storeFloors;
    
    private List<GameObject> _storeCeilings;
    
    private List<GameObject> _storageFloors;

    private List<GameObject> _storageCeilings;

    /// <summary>
    /// Static so the static shelf painters can iterate it; the Furnitures setter repaints whenever
    /// it is given a non-null list.
    /// </summary>
    private static List<GameObject> _furnitures;

    
    // gameobjects to instantiate
    private static BaseWindow _scAppWindow;

    #endregion

    #region UI

    private GameObject _uiContainer;
    /// <summary>
    /// Hidden instance of the bundle's "StoreCustomizer Canvas", with a ColorPicker on its first
    /// child, exposed through ScCanvas.
    /// </summary>
    private static GameObject _scCanvas;
    private TextMeshProUGUI _textFurnitureComponent;


    /// <summary>
    /// Bundle read from the embedded resource in OnInitializeMelon; the app prefab and the canvas
    /// prefab are both loaded from it on each Main Scene load, and it is not unloaded anywhere
    /// here.
    /// </summary>
    private AssetBundle _asset;

    #endregion

    #region UiObjects

    /// <summary>
    /// Most recent scene passed to OnSceneLoaded, whatever its name.
    /// </summary>
    private Scene? _currentScene;


    #endregion

    /// <summary>
    /// Assigning a non-null list immediately repaints shelf frames and slot pieces from the stored
    /// entries; both helpers run with runAtInitialization false, so each assignment also rewrites
    /// both entries with the re-encoded color. Assigning null only clears the list.
    /// </summary>
    public static List<GameObject> Furnitures
    {
        get => _furnitures;
        set {
            _furnitures = value;
            
            if(_furnitures != null)
            {
                SetShelvesColor(ColorFromHexString(StoreShelvesColorEntry.Value));
                SetShelvesSlotsColor(ColorFromHexString(StoreShelvesSlotsColorEntry.Value));
            }
        }
    }

    public static BaseWindow ScAppWindow => _scAppWindow;
    public static GameObject ScCanvas => _scCanvas;

    /// <summary>
    /// ColorUtility accepts "#RRGGBB", "#RRGGBBAA" and color names; the success flag is ignored and
    /// the out value is returned as it is.
    /// </summary>
    public static UnityEngine.Color ColorFromHexString(string hex)
    {
        ColorUtility.TryParseHtmlString(hex, out var c);
        return c;
    }

    /// <summary>
    /// Always yields "#" plus eight hex digits including alpha, each channel rounded to a byte:
    /// Color.yellow (1, 0.92, 0.016, 1) becomes "#FFEB04FF", so a color reparsed from the config
    /// can differ slightly from its float original.
    /// </summary>
    public static string ColorToHexString(UnityEngine.Color c)
    {
        return "#"+ColorUtility.ToHtmlStringRGBA(c);
    }

    /// <summary>
    /// Defaults are derived from the color tables rather than literals: white sign text, a red
    /// store sign background, a black storage sign background, the wall table's "Yellow" for walls
    /// and white for everything else.
    /// </summary>
    private void InitializeDefaultColors()
    {
        _defaultStoreSignTextColor = ColorToHexString(ColorNames["White"]);
        _defaultStorageSignTextColor = ColorToHexString(ColorNames["White"]);
        
        _defaultStoreSignBackgroundColor = ColorToHexString(ColorNames["Red"]);
        _defaultStorageSignBackgroundColor = ColorToHexString(ColorNames["Black"]);
        
        _defaultStoreWallsColor = ColorToHexString(WallColorsNames["Yellow"]);

        _defaultStoreShelvesColor = ColorToHexString(ColorNames["White"]);
        _defaultStoreShelvesSlotsColor = ColorToHexString(ColorNames["White"]);

        _defaultStoreFloorColor = ColorToHexString(ColorNames["White"]);
        _defaultStoreCeilingColor = ColorToHexString(ColorNames["White"]);

        _defaultStorageFloorColor = ColorToHexString(ColorNames["White"]);
        _defaultStorageCeilingColor = ColorToHexString(ColorNames["White"]);
    }

    /// <summary>
    /// Appends ScAppWindow to the private m_AppWindows array of ComputerOperatingSystem through
    /// reflection; because arrays have a fixed length, the current contents are copied into a list,
    /// the window is added and a new array is written back. It depends on LoadStoreCustomizerAppUI
    /// having created ScAppWindow, and every call appends the reference one more time.
    /// </summary>
    public static void LoadAppToComputerOS()
    {
        // Get the AppWindows using reflection
        var appWindowsField = typeof(ComputerOperatingSystem).GetField("m_AppWindows", BindingFlags.NonPublic | BindingFlags.Instance);
        
        // Convert the array to a list (to allow adding new items)
        var currentAppWindows = new List<BaseWindow>((BaseWindow[])appWindowsField.GetValue(Singleton<ComputerOperatingSystem>.Instance)) { ScAppWindow };
        
        // Use reflection to set the modified array back to the field
        appWindowsField.SetValue(Singleton<ComputerOperatingSystem>.Instance, currentAppWindows.ToArray());
    }
    
    /// <summary>
    /// Runs once when MelonLoader loads the mod, before the sceneLoaded hook is installed in
    /// OnApplicationStart.
    /// </summary>
    public override void OnInitializeMelon()
    {
        LoggerInstance.Msg("StoreCustomizationMod started");
        InitializeDefaultColors();

        // SetFilePath gives this category its own file instead of MelonLoader's shared preferences
        // file.
        _storeColorsCustomizer = MelonLoader.MelonPreferences.CreateCategory("Store Colors");
        _storeColorsCustomizer.SetFilePath(configFilePath);
        _storeSignTextEntry = _storeColorsCustomizer.CreateEntry(_storeSignTextLabel,  _defaultStoreSignText);
        _storeSignTextColorEntry = _storeColorsCustomizer.CreateEntry(_storeSignTextColorLabel,  _defaultStoreSignTextColor);
        _storeSignBackgroundColorEntry = _storeColorsCustomizer.CreateEntry(_storeSignBackgroundColorLabel,  _defaultStoreSignBackgroundColor);
        
        _storageSignTextEntry = _storeColorsCustomizer.CreateEntry(_storageSignTextLabel,  _defaultStorageSignText);
        _storageSignTextColorEntry = _storeColorsCustomizer.CreateEntry(_storageSignTextColorLabel, _defaultStorageSignTextColor);
        _storageSignBackgroundColorEntry = _storeColorsCustomizer.CreateEntry(_storageSignBackgroundColorLabel, _defaultStorageSignBackgroundColor);
        
        _storeWallsColorEntry = _storeColorsCustomizer.CreateEntry(_storeWallsColorLabel, _defaultStoreWallsColor);

        _storeFloorColorEntry = _storeColorsCustomizer.CreateEntry(_storeFloorColorLabel, _defaultStoreFloorColor);
        _storeCeilingColorEntry = _storeColorsCustomizer.CreateEntry(_storeCeilingColorLabel, _defaultStoreCeilingColor);
        
        _storageFloorColorEntry = _storeColorsCustomizer.CreateEntry(_storageFloorColorLabel, _defaultStorageFloorColor);
        _storageCeilingColorEntry = _storeColorsCustomizer.CreateEntry(_storageCeilingColorLabel, _defaultStorageCeilingColor);
        
        _storeShelvesColorEntry = _storeColorsCustomizer.CreateEntry(_storeShelvesColorLabel, _defaultStoreShelvesColor);
        _storeShelvesSlotsColorEntry = _storeColorsCustomizer.CreateEntry(_storeShelvesSlotsColorLabel, _defaultStoreShelvesSlotsColor);
        
        // Entries already exist at this point, so LoadFromFile fills them with the file's values;
        // if no file exists yet, the defaults are saved to create it.
        if (File.Exists(configFilePath))
        {
            _storeColorsCustomizer.LoadFromFile();
        }
        else
        {
            _storeColorsCustomizer.SaveToFile();
        }
        
        // The resource name has to match the bundle's embedded manifest name exactly for a stream
        // to be returned.
        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ZenneRel.SIMFirstMod.assets.storecustomizer_ui");
        _asset = AssetBundle.LoadFromStream(stream);
        if (_asset != null)
        {
            LoggerInstance.Msg("StoreCustomizer assets loaded");
        }
    }

    /// <summary>
    /// Hooks Unity's sceneLoaded event, so OnSceneLoaded runs for every scene load and not only for
    /// the main scene.
    /// </summary>
    [Obsolete]
    public override void OnApplicationStart()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    
    /// <summary>
    /// Pushes every stored sign and room value into the scene; the room setters get
    /// runAtInitialization true so that loading does not write entries back. The sign components
    /// and room lists must already be resolved, which OnSceneLoaded does first. Shelves are not
    /// handled here; they are painted through the Furnitures setter.
    /// </summary>
    private void LoadDataFromConfig()
    {
        LoggerInstance.Msg("[StoreCustomizer] Loading config into game");
        var storeSignTextColor = ColorFromHexString(StoreSignTextColorEntry.Value);
        var storeSignBackgroundColor = ColorFromHexString(StoreSignBackgroundColorEntry.Value);
        
        var storageSignTextColor = ColorFromHexString(StorageSignTextColorEntry.Value);
        var storageSignBackgroundColor = ColorFromHexString(StorageSignBackgroundColorEntry.Value);
        
        _storeTitleComponent.color = storeSignTextColor;
        _storeTitleComponent.text = StoreSignTextEntry.Value;
        _storeBgComponent.color = storeSignBackgroundColor;
        
        _storageTitleComponent.color = storageSignTextColor;
        _storageTitleComponent.text = StorageSignTextEntry.Value;
        _storageBgComponent.color = storageSignBackgroundColor;
        
        SetWallsColor(ColorFromHexString(_storeWallsColorEntry.Value), true);

        
        SetStoreFloorColor(ColorFromHexString(_storeFloorColorEntry.Value), true);
        SetStoreCeilingColor(ColorFromHexString(_storeCeilingColorEntry.Value), true);
        
        SetStorageFloorColor(ColorFromHexString(_storageFloorColorEntry.Value), true);
        SetStorageCeilingColor(ColorFromHexString(_storageCeilingColorEntry.Value), true);
    }

    
    /// <summary>
    /// Entries are changed only in memory while playing, so this save is what keeps changes made
    /// through the app.
    /// </summary>
    public override void OnApplicationQuit()
    {
        _storeColorsCustomizer.SaveToFile();
    }

    #region LoadCommonObjects
    /// <summary>
    /// Returns a direct child of the table canvas that shows the store sign: at StoreUpgradeLevel 0
    /// it uses the "To be disabled" canvas, at any higher level the "To be enabled" one. If the
    /// canvas is missing, it logs a message and returns null.
    /// </summary>
    private GameObject FindByNameInStore(string name)
    {
        int storeUpgradeLevel = Singleton<SaveManager>.Instance.Progression.StoreUpgradeLevel;
        string tableCanvasGo = "";

        if (storeUpgradeLevel == 0)
        {
            tableCanvasGo = "Section 2/--- To be disabled --- /Table Canvas (1)";
        }
        else
        {
            tableCanvasGo = "Section 2/--- To be enabled ---  /Table Canvas";
        }
        var tableCanvasObject = GameObject.Find(tableCanvasGo);
        if (tableCanvasObject == null)
        {
            LoggerInstance.Msg("Table Canvas was not found");
            return null;
        }
        if (tableCanvasObject.transform.Find(name).gameObject == null)
        {
            LoggerInstance.Msg($"{name} in Table Canvas not found");
            return null;
        }
        return tableCanvasObject.transform.Find(name).gameObject;
        
    }
    /// <summary>
    /// Resolves the store sign's title text and background Image through FindByNameInStore, so they
    /// follow the current upgrade level.
    /// </summary>
    private void LoadStoreSignObjects()
    {
        // LoadTableCanvas

        // Title
        _storeTitleComponent = FindByNameInStore("Title").GetComponent<TextMeshProUGUI>();
        
        // BG
        _storeBgComponent = FindByNameInStore("BG").GetComponent<Image>();

        
    }

    /// <summary>
    /// The storage sign sits under "Table Canvas (2)"; its background Image is enabled so the
    /// configured color is visible, and its LocalizeStringEvent is destroyed so localization stops
    /// replacing the custom title text.
    /// </summary>
    private void LoadStorageSignObjects()
    {
        var tableCanvas = GameObject.Find("Table Canvas (2)");
        if (tableCanvas == null)
        {
            LoggerInstance.Error("Couldnt load Table Canvas (2) for the Storage Sign");
            return;
        }
        _storageBg = tableCanvas.transform.Find("BG").gameObject;
        _storageTitle = tableCanvas.transform.Find("Title").gameObject;
        
        _storageBgComponent = _storageBg.GetComponent<Image>();
        _storageTitleComponent = _storageTitle.GetComponent<TextMeshProUGUI>();
        
        _storageBgComponent.enabled = true;
        
        var translation = _storageTitle.GetComponent<LocalizeStringEvent>();
        if (translation)
        {
            UnityEngine.Object.Destroy(translation);
        }
    }

    /// <summary>
    /// First throws unless the snapshot holds a GameObject named "Computer" whose parent is
    /// "---GAME---"; everything after that is a fixed child path under its Screen object.
    /// </summary>
    private void LoadComputerObjects()
    {
        _computerObject = _allObjectsAndInactive.First(o => o.name == "Computer" && o.transform.parent.name == "---GAME---");
        _screenObject = _computerObject.transform.Find("Screen").gameObject;
        _desktopCanvas = _screenObject.transform.Find("Desktop Canvas").gameObject;
        _marketApp = _screenObject.transform.Find("Market App").gameObject;
        _managementApp = _screenObject.transform.Find("Management App").gameObject;
        _bankApp = _screenObject.transform.Find("Bank App").gameObject;
        
        // App Shortcuts
        _appShortcuts = _desktopCanvas.transform.Find("App Shortcuts").gameObject;
        
        // Management Exe
        _managementExe = _appShortcuts.transform.Find("Management.Exe").gameObject;

        _bankExe = _appShortcuts.transform.Find("Bank.Exe").gameObject;
        
        _nameComponent = _managementExe.GetComponent<TextMeshProUGUI>();
        LoggerInstance.Msg("[StoreCustomizer] LoadedComputerObjects");
        
    }

    /// <summary>
    /// Selects wall and showcase pieces by name prefix; the broad prefixes such as
    /// "Showcase_Store_05" count only when the parent has one of the listed names.
    /// </summary>
    private void LoadWallObjects()
    {
        _wallsObjects = _allObjectsAndInactive.Where(obj =>
            obj.name.StartsWith("Wall_4m_01")
            || obj.name.StartsWith("Wall_2m_01")
            || obj.name.StartsWith("Wall_4x1m (2)")
            || obj.name.StartsWith("Wall_4x1m (3)")
            || obj.name.StartsWith("Wall_4x1m (4)")
            || obj.name.StartsWith("Showcase_Store_05_B")
            || obj.name.StartsWith("Showcase_Store_08_B")
            || (obj.name.StartsWith("Interior_Wall_Door") && obj.transform.parent.name == "Interior_Wall_Door")
            || (obj.name.StartsWith("Showcase_Store_05") && obj.transform.parent.name ==  "Showcase_Store_05")
            || (obj.name.StartsWith("Showcase_Store_08") && obj.transform.parent.name == "Showcase_Store_08")
            || (obj.name.StartsWith("Showcase_Store_08") && obj.transform.parent.name == "Showcase_Store_08 (1)")
        ).ToList();
        LoggerInstance.Msg("[StoreCustomizer] LoadedWallsObjects");
    }

    /// <summary>
    /// Takes only the direct children of a fixed path under ---GAME---/Store; GameObject.Find does
    /// not return inactive objects, so the parent must be active when the scene loads.
    /// </summary>
    private void LoadStoreFloorsObjects()
    {
        var floors = GameObject.Find("---GAME---/Store/Store/Floors");
        _storeFloors = new List<GameObject>();
        for (int i = 0; i < floors.transform.childCount; i++)
        {
            _storeFloors.Add(floors.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Same pattern as the store floors, for the store ceiling parent.
    /// </summary>
    private void LoadStoreCeilingsObjects()
    {
        var ceiling = GameObject.Find("---GAME---/Store/Store/Ceiling");
        _storeCeilings = new List<GameObject>();
        for (int i = 0; i < ceiling.transform.childCount; i++)
        {
            _storeCeilings.Add(ceiling.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Same pattern, for the storage room's floor parent.
    /// </summary>
    private void LoadStorageFloorsObjects()
    {
        var floors = GameObject.Find("---GAME---/Store/Storage/Floors");
        
        _storageFloors = new List<GameObject>();
        for (int i = 0; i < floors.transform.childCount; i++)
        {
            _storageFloors.Add(floors.transform.GetChild(i).gameObject);
        }
    }
    
    /// <summary>
    /// Same pattern, for the storage room's ceiling parent.
    /// </summary>
    private void LoadStorageCeilingsObjects()
    {
        var ceiling = GameObject.Find("---GAME---/Store/Storage/Ceiling");
        _storageCeilings = new List<GameObject>();
        for (int i = 0; i < ceiling.transform.childCount; i++)
        {
            _storageCeilings.Add(ceiling.transform.GetChild(i).gameObject);
        }
    }

    #endregion
    
    /// <summary>
    /// Paints only the wallpaper material of each wall, found by its instanced name; walls without
    /// a MeshRenderer are skipped, but First throws on a renderer whose materials match neither
    /// name. Reading materials creates per-renderer instances, which is why the names end in
    /// "(Instance)".
    /// </summary>
    private void SetWallsColor(UnityEngine.Color c, bool runAtInitialization = false)
    {
        foreach (var wall in _wallsObjects)
        {
            var meshRenderer = wall.GetComponent<MeshRenderer>();
            if (meshRenderer == null) continue;
            
            meshRenderer.materials.First(m => m.name == "Wallpaper_01 (Instance)" || m.name == "Wallpaper_03_WithoutEdges (Instance)").color = c;
            
        }
        
        // The app calls this with false, so the chosen color is stored; LoadDataFromConfig passes
        // true to avoid writing back what it has just read.
        if (!runAtInitialization) {
            StoreWallsColorEntry.Value = ColorToHexString(c);
        }
    }

    /// <summary>
    /// Paints only displays whose DisplayType is Shelves, through the frame mesh at
    /// Visuals/Shelf_kicg9f; every furniture object is expected to carry a Display component.
    /// </summary>
    private static void SetShelvesColor(UnityEngine.Color c, bool runAtInitialization = false)
    {
        foreach (var furniture in Furnitures)
        {
            
            var display = furniture.GetComponent<Display>();
            
            if (display.DisplayType == DisplayType.Shelves)
            {
                var visual = furniture.transform.Find("Visuals/Shelf_kicg9f");
                var meshRenderer = visual.GetComponent<MeshRenderer>();
                if (meshRenderer == null) continue;
                meshRenderer.material.color = c;
            }
            
        }
        
        if (!runAtInitialization) {
            StoreShelvesColorEntry.Value = ColorToHexString(c);
        }
    }

    /// <summary>
    /// Paints every direct child of Visuals whose name starts with "Shelf_kicg9f_shelf"; the frame
    /// "Shelf_kicg9f" does not match that prefix and is left to SetShelvesColor.
    /// </summary>
    private static void SetShelvesSlotsColor(UnityEngine.Color c, bool runAtInitialization = false)
    {
        
        foreach (var furniture in Furnitures)
        {
            
            var display = furniture.GetComponent<Display>();
            
            if (display.DisplayType == DisplayType.Shelves)
            {
                var visual = furniture.transform.Find("Visuals");
                for (int i = 0; i < visual.childCount; i++)
                {
                    var child = visual.GetChild(i);
                    if (child.name.StartsWith("Shelf_kicg9f_shelf"))
                    {
                        var meshRenderer = child.GetComponent<MeshRenderer>();
                        meshRenderer.material.color = c;
                    }
                }
            }
        }
        if (!runAtInitialization) {
            StoreShelvesSlotsColorEntry.Value = ColorToHexString(c);
        }
    }

    /// <summary>
    /// Uses renderer.material, the first material slot, which Unity instances per renderer so that
    /// shared assets are left unchanged.
    /// </summary>
    private void SetStoreFloorColor(UnityEngine.Color c, bool runAtInitialization = false)
    {
        foreach (var floor in _storeFloors)
        {
            var meshRenderer = floor.GetComponent<MeshRenderer>();
            if (meshRenderer == null) continue;
            meshRenderer.material.color = c;

        }

        if (!runAtInitialization)
        {
            StoreFloorColorEntry.Value = ColorToHexString(c);
        }
    }

    /// <summary>
    /// Ceilings are colored in materials[1], the second slot, so every ceiling renderer needs at
    /// least two materials.
    /// </summary>
    private void SetStoreCeilingColor(UnityEngine.Color c, bool runAtInitialization = false)
    {
        foreach (var ceiling in _storeCeilings)
        {
            var meshRenderer = ceiling.GetComponent<MeshRenderer>();
            if (meshRenderer == null) continue;
            meshRenderer.materials[1].color = c;
        }

        if (!runAtInitialization)
        {
            StoreCeilingColorEntry.Value = ColorToHexString(c);
        }
    }
    
    /// <summary>
    /// Storage floors follow the store floor rule: first material slot, entry written unless
    /// initializing.
    /// </summary>
    private void SetStorageFloorColor(UnityEngine.Color c, bool runAtInitialization = false)
    {
        foreach (var floor in _storageFloors)
        {
            var meshRenderer = floor.GetComponent<MeshRenderer>();
            if (meshRenderer == null) continue;
            meshRenderer.material.color = c;

        }

        if (!runAtInitialization)
        {
            StorageFloorColorEntry.Value = ColorToHexString(c);
        }
    }

    /// <summary>
    /// Storage ceilings also use the second material slot, like the store ceilings.
    /// </summary>
    private void SetStorageCeilingColor(UnityEngine.Color c, bool runAtInitialization = false)
    {
        foreach (var ceiling in _storageCeilings)
        {
            var meshRenderer = ceiling.GetComponent<MeshRenderer>();
            if (meshRenderer == null) continue;
            meshRenderer.materials[1].color = c;
        }

        if (!runAtInitialization)
        {
            StorageCeilingColorEntry.Value = ColorToHexString(c);
        }
    }
    
    /// <summary>
    /// Validation hook for the sign text inputs: a typed character passes only while the PC is
    /// open, otherwise '\0' is returned, which TMP_InputField treats as rejecting the character.
    /// </summary>
    private char OnNameValidateInput(string text, int index, char addedChar)
    {
        if (Singleton<Computer>.Instance.OpenPC)
        {
            return addedChar;
        }

        return '\0';
    }

    /// <summary>
    /// Fills the input with the stored text before the listener is attached, so that first
    /// assignment cannot write back. After that, each change updates the sign text and the entry,
    /// again only while the PC is open. Escape does not restore the earlier text, so what was typed
    /// stays in the entry.
    /// </summary>
    private void LoadAndInitializeTextInput(GameObject inputGo, MelonLoader.MelonPreferences_Entry<string> entry, TextMeshProUGUI textComponent)
    {
        var textInput = inputGo.GetComponent<TMP_InputField>();
        textInput.text = entry.Value;
        textInput.onValidateInput = OnNameValidateInput;
        textInput.onValueChanged.AddListener((value =>
        {
            if (Singleton<Computer>.Instance.OpenPC)
            {
                textComponent.text = value;
                entry.Value = value;
            }
        }));
        textInput.restoreOriginalTextOnEscape = false;
    }

    /// <summary>
    /// Builds a solid-color swatch: width*height pixels all set to the color, for example 100x100
    /// gives 10,000 entries. The pixels are applied to the texture and wrapped in a full-size
    /// sprite pivoted at the center. Each call allocates a new Texture2D.
    /// </summary>
    public Sprite CreateColorSprite(UnityEngine.Color color, int width = 100, int height = 100)
    {
        Texture2D texture = new Texture2D(width, height);
        var colors = new UnityEngine.Color[width * height];

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
        }

        texture.SetPixels(colors);
        texture.Apply();

        Rect rect = new Rect(0, 0, width, height);
        return Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
    }
    
    /// <summary>
    /// Fills the dropdown with one swatch option per table entry, in the table's enumeration order,
    /// then preselects the option equal to the stored color. SetValueWithoutNotify keeps that
    /// preselection from reaching listeners. Unknown types fall back to the base colors.
    /// </summary>
    private TMP_Dropdown LoadAndInitializeDropdown(GameObject dropdownGo, MelonLoader.MelonPreferences_Entry<string> entry, SC_UIHelper.ColorDropdownType colorDropdownType)
    {
        var dropdown = dropdownGo.GetComponent<TMP_Dropdown>();
        IDictionary<string, UnityEngine.Color> colors;
        switch (colorDropdownType)
        {
            case SC_UIHelper.ColorDropdownType.BASE_COLORS:
                colors = ColorNames;
                break;
            case SC_UIHelper.ColorDropdownType.WALL_COLORS:
                colors = WallColorsNames;
                break;
            default:
                colors = ColorNames;
                break;
        }

        var options = new List<TMP_Dropdown.OptionData>();

        foreach (var color in colors)
        {
            var sprite = CreateColorSprite(color.Value, 100, 100);
            options.Add(new TMP_Dropdown.OptionData(color.Key, sprite));
        }

        dropdown.options = options;
        
        UnityEngine.Color initialColor = ColorFromHexString(entry.Value);
        // If no entry equals the parsed color, FindIndex returns -1 and the dropdown keeps its
        // current selection. For example, "#FF0000FF" parses to red, which is index 2 in
        // ColorNames.
        var defaultValue = colors.Values.ToList().FindIndex(c => c == initialColor);
        if (defaultValue != -1)
        {
            dropdown.SetValueWithoutNotify(defaultValue);
        }
        return dropdown;
    }
    
    /// <summary>
    /// Instantiates the bundle's app prefab under the Screen object, hidden, as an AppWindow named
    /// "StoreCustomizer", the same string that OpenApp and CloseApp receive. Needs _asset, the
    /// computer objects and the sign components to be set first.
    /// </summary>
    private GameObject LoadStoreCustomizerAppUI()
    {
        var scApp = UnityEngine.Object.Instantiate(_asset.LoadAsset<GameObject>("StoreCustomizer App"), _screenObject.transform, true);
        scApp.SetActive(false);
        _scAppWindow = scApp.AddComponent<AppWindow>();
        ScAppWindow.WindowName = "StoreCustomizer";

        GameObject exitButton = scApp.transform.Find("App Title Bar/Exit").gameObject;
        ButtonHandler buttonHandler = exitButton.AddComponent<ButtonHandler>();
        MouseClickSFX mouseClickSfx = exitButton.AddComponent<MouseClickSFX>();
        
        // ButtonHandler keeps its click event in a private field, so a new UnityEvent is written
        // into it by reflection; the event plays the click sound and then closes the app.
        FieldInfo buttonHandlerOnClick = typeof(ButtonHandler).GetField("m_OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
        UnityEvent onExitClick = new UnityEvent();
        onExitClick.AddListener((() =>
        {
            mouseClickSfx.Click();
            CloseStoreCustomizerApp();
        }));
        buttonHandlerOnClick.SetValue(buttonHandler, onExitClick);
        
        // Copies the bank app's world transform so the new window appears in the same place on the
        // screen.
        scApp.transform.position = _bankApp.transform.position;
        scApp.transform.rotation = _bankApp.transform.rotation;
        scApp.transform.localScale = _bankApp.transform.localScale;
        
        // Each control is bound to exactly one entry; the text inputs receive the sign components
        // as they are at this moment.
        var storeInput = scApp.transform.Find("Store Text/Input").gameObject;
        LoadAndInitializeTextInput(storeInput, StoreSignTextEntry, _storeTitleComponent);
        
        var storageInput = scApp.transform.Find("Storage Text/Input").gameObject;
        LoadAndInitializeTextInput(storageInput, StorageSignTextEntry, _storageTitleComponent);

                    
        // Sign dropdowns map the option index back through ColorNames.ElementAt, which lines up
        // with the options because both enumerate the same dictionary; they set the component and
        // the entry directly.
        var storeTextColorDropdown = scApp.transform.Find("Store Text Color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storeTextColorDropdown, StoreSignTextColorEntry, SC_UIHelper.ColorDropdownType.BASE_COLORS)
            .onValueChanged.AddListener((value =>
            {
                var col = ColorNames.ElementAt(value).Value;
                var colStr = ColorToHexString(col);
                _storeTitleComponent.color = col;
                StoreSignTextColorEntry.Value = colStr;
            }));
        
        
        var storeBgColorDropdown = scApp.transform.Find("Store BG Color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storeBgColorDropdown, StoreSignBackgroundColorEntry, SC_UIHelper.ColorDropdownType.BASE_COLORS)
            .onValueChanged.AddListener((value =>
                {
                    var col = ColorNames.ElementAt(value).Value;
                    var colStr = ColorToHexString(col);
                    _storeBgComponent.color = col;
                    StoreSignBackgroundColorEntry.Value = colStr;
                }));
        
        var storageTextColorDropdown = scApp.transform.Find("Storage Text Color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storageTextColorDropdown, StorageSignTextColorEntry, SC_UIHelper.ColorDropdownType.BASE_COLORS)
            .onValueChanged.AddListener((value =>
                {
                    var col = ColorNames.ElementAt(value).Value;
                    var colStr = ColorToHexString(col);
                    _storageTitleComponent.color = col;
                    StorageSignTextColorEntry.Value = colStr;
                }));

        var storageBgColorDropdown = scApp.transform.Find("Storage BG Color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storageBgColorDropdown, StorageSignBackgroundColorEntry, SC_UIHelper.ColorDropdownType.BASE_COLORS)
            .onValueChanged.AddListener((value =>
            {
                var col = ColorNames.ElementAt(value).Value;
                var colStr = ColorToHexString(col);
                _storageBgComponent.color = col;
                StorageSignBackgroundColorEntry.Value = colStr;
            }));
        
        // Room and shelf dropdowns use the wall table and call the Set*Color helpers, which
        // repaint and store the hex value in one step.
        var wallsColorDropdown = scApp.transform.Find("Walls Color/Dropdown").gameObject;
        LoadAndInitializeDropdown(wallsColorDropdown, StoreWallsColorEntry, SC_UIHelper.ColorDropdownType.WALL_COLORS)
            .onValueChanged.AddListener((value =>
            {
                SetWallsColor(WallColorsNames.ElementAt(value).Value);
            }));
        
        var storeShelvesColorDropdown = scApp.transform.Find("Shelves Color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storeShelvesColorDropdown, StoreShelvesColorEntry, SC_UIHelper.ColorDropdownType.WALL_COLORS)
            .onValueChanged.AddListener((value =>
            {
                SetShelvesColor(WallColorsNames.ElementAt(value).Value);
            }));

        var storeShelvesSlotsColorDropdown = scApp.transform.Find("Shelves slots Color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storeShelvesSlotsColorDropdown, StoreShelvesSlotsColorEntry, SC_UIHelper.ColorDropdownType.WALL_COLORS)
            .onValueChanged.AddListener((value =>
            {
                SetShelvesSlotsColor(WallColorsNames.ElementAt(value).Value);
            }));

        var storeFloorColorDropdown = scApp.transform.Find("Store Floor color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storeFloorColorDropdown, StoreFloorColorEntry, SC_UIHelper.ColorDropdownType.WALL_COLORS)
            .onValueChanged.AddListener((value =>
            {
                SetStoreFloorColor(WallColorsNames.ElementAt(value).Value);
            }));
        
        var storeCeilingColorDropdown = scApp.transform.Find("Store Ceiling color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storeCeilingColorDropdown, StoreCeilingColorEntry, SC_UIHelper.ColorDropdownType.WALL_COLORS)
            .onValueChanged.AddListener((value =>
            {
                SetStoreCeilingColor(WallColorsNames.ElementAt(value).Value);
            }));

        var storageFloorColorDropdown = scApp.transform.Find("Storage Floor color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storageFloorColorDropdown, StorageFloorColorEntry, SC_UIHelper.ColorDropdownType.WALL_COLORS)
            .onValueChanged.AddListener((value =>
            {
                SetStorageFloorColor(WallColorsNames.ElementAt(value).Value);
            }));
        
        var storageCeilingColorDropdown = scApp.transform.Find("Storage Ceiling color/Dropdown").gameObject;
        LoadAndInitializeDropdown(storageCeilingColorDropdown, StorageCeilingColorEntry, SC_UIHelper.ColorDropdownType.WALL_COLORS)
            .onValueChanged.AddListener((value =>
            {
                SetStorageCeilingColor(WallColorsNames.ElementAt(value).Value);
            }));
        
        return scApp;
    }
    
    /// <summary>
    /// Handles every scene load but acts only on "Main Scene"; each such load repeats all lookups
    /// and creates another app window, canvas and shortcut.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        _currentScene = scene;
        LoggerInstance.Msg($"[StoreCustomizer] OnSceneWasLoaded: {scene.name}");
        if (scene.name == "Main Scene")
        {
            

            // The snapshot must come first because LoadComputerObjects and LoadWallObjects read
            // it; sign components and room lists must be ready before the app UI binds them and
            // before LoadDataFromConfig applies the stored values.
            _allObjectsAndInactive = UnityEngine.Object.FindObjectsOfType<GameObject>(true);
            
            LoadStoreSignObjects();
            LoadStorageSignObjects();
            LoadComputerObjects();
            LoadWallObjects();
            LoadStoreFloorsObjects();
            LoadStoreCeilingsObjects();
            LoadStorageFloorsObjects();
            LoadStorageCeilingsObjects();
            LoadStoreCustomizerAppUI();
            LoadDataFromConfig();
            // The canvas is created from the bundle, gets a ColorPicker on its first child and is
            // hidden; it is kept static and exposed through ScCanvas.
            _scCanvas = UnityEngine.Object.Instantiate(_asset.LoadAsset<GameObject>("StoreCustomizer Canvas"));
            _scCanvas.transform.GetChild(0).gameObject.AddComponent<ColorPicker>();
            _scCanvas.SetActive(false);
            
            
            // App Shortcut
            
            // Recreate shortcut for store customizer
            
            var diffExes = _managementExe.transform.localPosition.y - _bankExe.transform.localPosition.y;
            
            // The new shortcut is a clone of the bank shortcut, so it inherits that shortcut's
            // components, including a ButtonHandler whose click event is replaced below. It is
            // placed at the bank's local position shifted by the vertical gap measured between the
            // management and bank shortcuts.
            var storeCustomizerExe = UnityEngine.Object.Instantiate(_bankExe, _appShortcuts.transform, true);
            storeCustomizerExe.name = "StoreCustomizer.Exe";

            var nameObject = storeCustomizerExe.transform.Find("Name").gameObject;
            Debug.Log("StoreCustomizerName: " + (nameObject != null));
            nameObject.GetComponent<TextMeshProUGUI>().text = "Store Customizer";
            // Removing LocalizeStringEvent keeps localization from overwriting the "Store
            // Customizer" label.
            UnityEngine.Object.Destroy(nameObject.GetComponent<LocalizeStringEvent>());
            
                
            storeCustomizerExe.transform.position = _bankExe.transform.position;
            var bankLocalPosition = _bankExe.transform.localPosition;
            bankLocalPosition.y += diffExes;
            storeCustomizerExe.transform.localPosition = bankLocalPosition;
            storeCustomizerExe.transform.rotation = _bankExe.transform.rotation;
            
            // Scale must be 1
            storeCustomizerExe.transform.localScale = Vector3.one;
            
            // Instantiate copied the bank shortcut's click event as well; replacing the private
            // m_OnClick with a fresh UnityEvent discards it, so this shortcut only opens the
            // customizer app.
            FieldInfo storeCustomizerExeOnClick = typeof(ButtonHandler).GetField("m_OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            Debug.Log("m_OnClick"+(storeCustomizerExeOnClick != null));
            UnityEvent onStoreCustomizerClick = new UnityEvent();
            onStoreCustomizerClick.AddListener(OpenStoreCustomizerApp);
            storeCustomizerExeOnClick.SetValue(storeCustomizerExe.GetComponent<ButtonHandler>(), onStoreCustomizerClick);
        }
    }
    

    /// <summary>
    /// Opens the app through the game's operating system singleton using the WindowName given in
    /// LoadStoreCustomizerAppUI.
    /// </summary>
    private static void OpenStoreCustomizerApp()
    {
        
        Singleton<ComputerOperatingSystem>.Instance.OpenApp("StoreCustomizer");
    }

    /// <summary>
    /// Used by the exit button listener after the click sound has played.
    /// </summary>
    private static void CloseStoreCustomizerApp()
    {
        Singleton<ComputerOperatingSystem>.Instance.CloseApp("StoreCustomizer");
    }
}
