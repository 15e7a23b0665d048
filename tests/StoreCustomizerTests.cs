/*
 * Drives the store customiser mod through the simulated game. The static Game class loads the mod
 * once as MelonLoader would, with UserData in a fresh temporary folder and console output
 * captured. It also offers helpers to find objects by path, read colours as hex, pick dropdown
 * options and type into fields. Each test sets config entries, loads Main Scene and acts through
 * buttons, dropdowns, input fields, sliders, frames and key presses. The mod, its entries and the
 * scene are static and shared by all tests, so parallel runs are off, and several tests start with
 * Game.Reset and MainScene.Load so earlier values don't carry over.
 */
using System;
using System.IO;
using System.Linq;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static ZenneRel.SIMFirstMod.StoreCustomizationMod;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneRel.SIMFirstMod.Tests;

// The mod, loaded once as MelonLoader loads it, with UserData in a new temporary folder and the log kept.
internal static class Game
{
    /// <summary>
    /// Receives everything written to Console once the static constructor redirects it, so tests
    /// can search for messages such as the asset-load line or the last scene-load line.
    /// </summary>
    public static readonly StringWriter Log = new();
    /// <summary>
    /// The folder is new on every run, so no earlier config exists when the mod first loads; the
    /// file name is where the mod is expected to write its config inside UserData.
    /// </summary>
    public static readonly string ConfigPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "store_customizer.cfg");
    public static readonly MelonMod Mod;
    public static readonly string ConfigAtLoad;

    /// <summary>
    /// The order matters: output is redirected before the mod loads so its load messages are kept,
    /// and UserDataDirectory is set before LoadMod so the config lands in the temporary folder.
    /// ConfigAtLoad then holds the file as first written from defaults.
    /// </summary>
    static Game()
    {
        Console.SetOut(Log);
        MelonUtils.UserDataDirectory = Path.GetDirectoryName(ConfigPath);
        Mod = MelonHandler.LoadMod(Path.Combine(AppContext.BaseDirectory, "StoreCustomizer.dll"));
        ConfigAtLoad = File.ReadAllText(ConfigPath);
    }

    // Starts again from the default config.
    public static void Reset()
    {
        File.Delete(ConfigPath);
        Mod.OnInitializeMelon();
    }

    /// <summary>
    /// includeInactive is true, so objects inside hidden app windows and the closed painter canvas
    /// are found too. A path may give only the last names of the full path, e.g. "Table Canvas
    /// (2)/Title". If nothing matches, Find returns null and GetComponent throws
    /// NullReferenceException.
    /// </summary>
    public static T Find<T>(string path) => GameObject.Find(path, true).GetComponent<T>();
    /// <summary>
    /// Uses the mod's own ColorToHexString, so expected values are written in its format, with a
    /// leading '#' and alpha, e.g. "#0000FFFF" for blue.
    /// </summary>
    public static string Hex(Color color) => ColorToHexString(color);
    /// <summary>
    /// Reads materials, which gives the renderer its own instance copies on the first read. Index 1
    /// picks the second material, e.g. Wallpaper_01 after Plaster on Wall_4m_01, or Ceiling after
    /// Frame on the ceilings.
    /// </summary>
    public static string Material(string path, int index = 0) => Hex(Find<MeshRenderer>(path).materials[index].color);

    /// <summary>
    /// Setting value, not SetValueWithoutNotify, fires onValueChanged as a player's choice would.
    /// TMP_Dropdown clamps the index to the options and ignores the current value, so picking the
    /// option already shown would trigger nothing. Both the recoloured object and the saved entry
    /// must then equal the expected hex.
    /// </summary>
    public static void Pick(string dropdown, int option, string shown, MelonPreferences_Entry<string> entry, Func<string> color)
    {
        Find<TMP_Dropdown>(dropdown + "/Dropdown").value = option;
        Assert.Equal((shown, shown), (color(), entry.Value));
    }

    /// <summary>
    /// ActivateInputField selects everything, so the first accepted key replaces the old text and
    /// later keys append: typing "Mart" over "Supermarket" leaves "Mart". A key refused by
    /// onValidateInput is dropped and leaves the selection in place.
    /// </summary>
    public static void Type(string input, string text)
    {
        var field = Find<TMP_InputField>(input);
        field.ActivateInputField();
        foreach (var key in text) field.Append(key);
    }
}

public class StoreCustomizerTests
{
    [Fact]
    public void LoadingWritesTheDefaultsThenReadsTheSavedConfig()
    {
        // Only key = value lines are counted, so comments, headers and blank lines in the file
        // don't affect the count; 13 entries are expected.
        var lines = Game.ConfigAtLoad.Split('\n').Where(l => l.Contains(" = ")).ToList();
        Assert.Equal(13, lines.Count);
        Assert.Contains("store_sign_text = \"Supermarket\"", lines);
        Assert.Contains("store_sign_bg_color = \"#FF0000FF\"", lines);
        Assert.Contains("store_walls_color = \"#FFD992FF\"", lines);
        Assert.Contains("StoreCustomizer assets loaded", Game.Log.ToString());

        // Rewrites the default file with a new sign text and runs OnInitializeMelon again, which
        // must read the file rather than overwrite it.
        File.WriteAllText(Game.ConfigPath, Game.ConfigAtLoad.Replace("\"Supermarket\"", "\"Corner Shop\""));
        Game.Mod.OnInitializeMelon();
        Assert.Equal("Corner Shop", StoreSignTextEntry.Value);
    }

    [Theory]
    [InlineData(0, "Table Canvas (1)")]
    [InlineData(1, "Table Canvas")]
    public void MainSceneShowsTheSavedLook(int storeUpgradeLevel, string storeSign)
    {
        const string red = "#FF0000FF", blue = "#0000FFFF";
        Game.Reset();
        StoreSignTextEntry.Value = "Corner Shop";
        StorageSignTextEntry.Value = "Back Room";
        // Red and blue alternate so that neighbouring entries differ: a title that took its
        // background colour, or a store floor that took the storage floor's, would fail.
        foreach (var entry in new[] { StoreSignTextColorEntry, StorageSignBackgroundColorEntry, StoreFloorColorEntry, StorageCeilingColorEntry })
            entry.Value = red;
        foreach (var entry in new[] { StoreSignBackgroundColorEntry, StorageSignTextColorEntry, StoreWallsColorEntry, StoreCeilingColorEntry, StorageFloorColorEntry })
            entry.Value = blue;
        // The entries are set before loading, so the checks below show values applied while Main
        // Scene loads, not on a later change.
        MainScene.Load(storeUpgradeLevel);

        var storeTitle = Game.Find<TextMeshProUGUI>(storeSign + "/Title");
        var storageTitle = Game.Find<TextMeshProUGUI>("Table Canvas (2)/Title");
        Assert.Equal(("Corner Shop", red, blue), (storeTitle.text, Game.Hex(storeTitle.color), Game.Hex(Game.Find<Image>(storeSign + "/BG").color)));
        Assert.Equal(("Back Room", blue, red), (storageTitle.text, Game.Hex(storageTitle.color), Game.Hex(Game.Find<Image>("Table Canvas (2)/BG").color)));
        // The scene builds this background disabled; after loading it is expected to be enabled.
        Assert.True(Game.Find<Image>("Table Canvas (2)/BG").enabled);
        Assert.Equal((blue, blue), (Game.Material("Walls/Wall_4m_01", 1), Game.Material("Walls/Showcase_Store_05_B")));
        Assert.Equal((red, blue), (Game.Material("Store/Floors/Floor (1)"), Game.Material("Store/Ceiling/Ceiling", 1)));
        Assert.Equal((blue, red), (Game.Material("Storage/Floors/Floor"), Game.Material("Storage/Ceiling/Ceiling", 1)));
    }

    [Fact]
    public void AnotherSceneIsOnlyLoggedAndHasNoPainter()
    {
        MainScene.Load(0);
        TextMeshProUGUI title = null;
        // Main Menu also has a Table Canvas (2)/Title, the path that is painted in Main Scene. Its
        // text stays empty, which shows that painting depends on the scene being Main Scene, while
        // the log's last line shows the load was still reported.
        SceneManager.LoadScene("Main Menu", () => title = new GameObject("Title") { transform = { parent = new GameObject("Table Canvas (2)").transform } }.AddComponent<TextMeshProUGUI>());

        Assert.Equal("", title.text);
        Assert.EndsWith("OnSceneWasLoaded: Main Menu", Game.Log.ToString().TrimEnd());
        // SCTag on a bare object, outside any display, is expected to refuse the interaction.
        Assert.False(new GameObject("Shelf").AddComponent<SCTag>().InstantInteract());
    }

    [Fact]
    public void TheDesktopShortcutOpensTheAppAndExitClosesIt()
    {
        MainScene.Load(0);
        // Without includeInactive, so the shortcut must be active on the desktop. The app is found
        // only with includeInactive because it starts hidden, and it carries "(Clone)" from
        // Instantiate.
        var shortcut = GameObject.Find("App Shortcuts/StoreCustomizer.Exe");
        var app = GameObject.Find("StoreCustomizer App(Clone)", true);
        Assert.Equal("Store Customizer", shortcut.transform.Find("Name").GetComponent<TextMeshProUGUI>().text);
        Assert.False(app.activeSelf);

        shortcut.GetComponent<ButtonHandler>().OnPointerClick();
        Assert.True(app.activeSelf);
        GameObject.Find("App Title Bar/Exit").GetComponent<ButtonHandler>().OnPointerClick();
        Assert.False(app.activeSelf);
    }

    [Fact]
    public void TypingRenamesTheSignsOnlyWhileThePcIsOpen()
    {
        Game.Reset();
        MainScene.Load(0);
        var storeTitle = Game.Find<TextMeshProUGUI>("Table Canvas (1)/Title");
        // A fresh Computer has OpenPC false, so these keys must change neither the sign nor the
        // entry.
        Game.Type("Store Text/Input", "Nope");
        Assert.Equal(("Supermarket", "Supermarket"), (storeTitle.text, StoreSignTextEntry.Value));

        // Instance is the Computer created last, which is this scene's.
        Computer.Instance.OpenPC = true;
        Game.Type("Store Text/Input", "Mart");
        Game.Type("Storage Text/Input", "Back");
        Assert.Equal(("Mart", "Mart"), (storeTitle.text, StoreSignTextEntry.Value));
        Assert.Equal(("Back", "Back"), (Game.Find<TextMeshProUGUI>("Table Canvas (2)/Title").text, StorageSignTextEntry.Value));
    }

    [Fact]
    public void EachColourDropdownRecoloursItsObjectsAndSetsItsEntry()
    {
        const string blue = "#0000FFFF", cold = "#378CE7FF";
        Game.Reset();
        MainScene.Load(0);
        // After Reset the store background entry is at its default "#FF0000FF", which the dropdown
        // shows as option 2. Option 4 is blue in the base colours, the same index
        // CreateColorDropdown gives Color.blue.
        Assert.Equal(2, Game.Find<TMP_Dropdown>("Store BG Color/Dropdown").value);

        Game.Pick("Store Text Color", 4, blue, StoreSignTextColorEntry, () => Game.Hex(Game.Find<TextMeshProUGUI>("Table Canvas (1)/Title").color));
        Game.Pick("Store BG Color", 4, blue, StoreSignBackgroundColorEntry, () => Game.Hex(Game.Find<Image>("Table Canvas (1)/BG").color));
        Game.Pick("Storage Text Color", 4, blue, StorageSignTextColorEntry, () => Game.Hex(Game.Find<TextMeshProUGUI>("Table Canvas (2)/Title").color));
        Game.Pick("Storage BG Color", 4, blue, StorageSignBackgroundColorEntry, () => Game.Hex(Game.Find<Image>("Table Canvas (2)/BG").color));
        Game.Pick("Walls Color", 6, cold, StoreWallsColorEntry, () => Game.Material("Walls/Wall_2m_01", 1));
        Game.Pick("Store Floor color", 6, cold, StoreFloorColorEntry, () => Game.Material("Store/Floors/Floor"));
        Game.Pick("Store Ceiling color", 6, cold, StoreCeilingColorEntry, () => Game.Material("Store/Ceiling/Ceiling", 1));
        Game.Pick("Storage Floor color", 6, cold, StorageFloorColorEntry, () => Game.Material("Storage/Floors/Floor (1)"));
        Game.Pick("Storage Ceiling color", 6, cold, StorageCeilingColorEntry, () => Game.Material("Storage/Ceiling/Ceiling", 1));
    }

    [Fact]
    public void ShelvesTakeTheSavedColoursAtStartAndWhenPlaced()
    {
        // The shelf options give "#003535FF" at index 1 and "#AD2472FF" at index 2. Fridges have
        // the same visuals as shelves but are expected to stay white.
        const string white = "#FFFFFFFF", blue = "#003535FF", magenta = "#AD2472FF";
        Game.Reset();
        StoreShelvesColorEntry.Value = "#378CE7FF";
        StoreShelvesSlotsColorEntry.Value = "#FF0000FF";
        MainScene.Load(0);
        // The scene creates Shelves 1, Shelves 2 and Fridge 3; each number is the count of
        // existing Display components plus one.
        Assert.Equal(("#378CE7FF", "#FF0000FF"), (Game.Material("Shelves 1/Visuals/Shelf_kicg9f"), Game.Material("Shelves 2/Visuals/Shelf_kicg9f_shelf (1)")));
        Assert.Equal((white, white), (Game.Material("Fridge 3/Visuals/Shelf_kicg9f"), Game.Material("Fridge 3/Visuals/Shelf_kicg9f_shelf")));

        Game.Pick("Shelves Color", 1, blue, StoreShelvesColorEntry, () => Game.Material("Shelves 2/Visuals/Shelf_kicg9f"));
        Game.Pick("Shelves slots Color", 2, magenta, StoreShelvesSlotsColorEntry, () => Game.Material("Shelves 1/Visuals/Shelf_kicg9f_shelf"));

        // Placing a display goes through CreateDisplay then AddDisplay, giving Shelves 4 and
        // Fridge 5. Furnitures is expected to hold all five displays, fridges included, although
        // only the shelves take the colours.
        DisplayManager.Instance.AddDisplay(MainScene.CreateDisplay(DisplayType.Shelves));
        DisplayManager.Instance.AddDisplay(MainScene.CreateDisplay(DisplayType.Fridge));
        Assert.Equal(5, Furnitures.Count);
        Assert.Equal((blue, magenta), (Game.Material("Shelves 4/Visuals/Shelf_kicg9f"), Game.Material("Shelves 4/Visuals/Shelf_kicg9f_shelf (1)")));
        Assert.Equal(white, Game.Material("Fridge 5/Visuals/Shelf_kicg9f"));
    }

    [Fact]
    public void QuittingSavesTheEntriesForTheNextStart()
    {
        Game.Reset();
        MainScene.Load(0);
        Game.Find<TMP_Dropdown>("Walls Color/Dropdown").value = 6;
        // Quitting must write the changed entry. Running OnInitializeMelon again then reads it
        // back, because this time the file is not deleted first.
        Game.Mod.OnApplicationQuit();
        Assert.Contains("store_walls_color = \"#378CE7FF\"", File.ReadAllText(Game.ConfigPath));

        Game.Mod.OnInitializeMelon();
        Assert.Equal("#378CE7FF", StoreWallsColorEntry.Value);
    }

    [Fact]
    public void ThePainterRecoloursTheShelfThatItIsOpenedOn()
    {
        Game.Reset();
        StoreShelvesColorEntry.Value = "#378CE7FF";
        MainScene.Load(0);
        var canvas = GameObject.Find("StoreCustomizer Canvas(Clone)", true);
        Assert.False(canvas.activeSelf);

        // Opening the painter on Shelves 1 loads its colour "#378CE7FF" into the sliders as 0x37,
        // 0x8C and 0xE7, that is 55, 140 and 231 on a 0 to 255 scale. It also shows and frees the
        // cursor and disables the player controller.
        Assert.True(GameObject.Find("Shelves 1").GetComponent<IInteractable>().InstantInteract());
        var sliders = new[] { "Red", "Green", "Blue" }.Select(c => Game.Find<Slider>($"Slider {c}/Slider")).ToArray();
        Assert.Equal(new[] { 0x37, 0x8C, 0xE7 }, sliders.Select(s => (int)Math.Round(s.value)));
        Assert.Equal((true, true, CursorLockMode.None, false), (canvas.activeSelf, Cursor.visible, Cursor.lockState, PlayerController.Instance.enabled));

        // RunFrame calls Update on every active behaviour before the check. Green 0 gives
        // "#3700E7FF" on both the shelf and the preview image; then red 0 and blue 16 (0x10) give
        // "#000010FF".
        sliders[1].value = 0;
        PlayerLoop.RunFrame();
        Assert.Equal(("#3700E7FF", "#3700E7FF"), (Game.Material("Shelves 1/Visuals/Shelf_kicg9f"), Game.Hex(Game.Find<Image>("Color Image").color)));
        sliders[0].value = 0;
        sliders[2].value = 16;
        PlayerLoop.RunFrame();
        Assert.Equal("#000010FF", Game.Material("Shelves 1/Visuals/Shelf_kicg9f"));

        // Escape is down only during the next RunFrame, whose Update calls see it before the key
        // set is cleared. Closing hides and locks the cursor and re-enables the player, and the
        // painter can then be opened again on Shelves 2.
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.Equal((false, false, CursorLockMode.Locked, true), (canvas.activeSelf, Cursor.visible, Cursor.lockState, PlayerController.Instance.enabled));
        Assert.True(GameObject.Find("Shelves 2").GetComponent<IInteractable>().InstantInteract());
        Assert.True(canvas.activeSelf);
    }

    [Fact]
    public void CreateColorDropdownCopiesTheTemplateWithColourOptions()
    {
        var parent = new GameObject("Panel");
        var template = new GameObject("Template");
        template.AddComponent<TMP_Dropdown>();
        template.transform.localPosition = new Vector3(1, 2, 3);
        new GameObject("Title") { transform = { parent = template.transform } }.AddComponent<TextMeshProUGUI>().text = "Template";

        // The position is added to the template's (1, 2, 3) as an offset, giving (11, -3, 3). The
        // title is set on the copy, while the template keeps "Template".
        var result = SC_UIHelper.CreateColorDropdown(parent, template, Color.blue, "Sign colour", SC_UIHelper.ColorDropdownType.BASE_COLORS, new Vector3(10, -5, 0));
        var dropdown = result.DropdownComponent;
        Assert.Same(parent.transform, result.DropdownGameObject.transform.parent);
        Assert.Equal(ColorNames.Keys, dropdown.options.Select(o => o.text));
        // Each option's sprite texture is filled with its colour from ColorNames; == on Color
        // allows a squared distance below 1e-10.
        Assert.All(dropdown.options, o => Assert.True(o.image.texture.GetPixels().All(p => p == ColorNames[o.text])));
        Assert.Equal(4, dropdown.value);
        Assert.Same(result.CaptionImage, dropdown.captionImage);
        Assert.Same(result.DropdownGameObject.transform, result.CaptionImage.transform.parent);
        // Compared with Color's == so that the tolerant comparison is used.
        Assert.True(result.CaptionImage.color == Color.blue);
        Assert.Equal("Sign colour", result.DropdownGameObject.transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Template", template.transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(new Vector3(11, -3, 3), result.DropdownGameObject.transform.localPosition);

        // WALL_COLORS takes its options from WallColorsNames instead of ColorNames.
        var walls = SC_UIHelper.CreateColorDropdown(parent, template, Color.white, "Walls", SC_UIHelper.ColorDropdownType.WALL_COLORS, default);
        Assert.Equal(WallColorsNames.Keys, walls.DropdownComponent.options.Select(o => o.text));
    }
}
