// Plays MelonLoader's and the game's part: loads the built mod as MelonLoader would, loads "Main Scene" (the save's
// store upgrade level is the first argument, default 0), then takes the player's actions from standard input, one
// a line, and runs one frame after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZenneRel.SIMFirstMod;

// Loads and initialises the mod before the scene, so its Harmony patches and whatever
// OnInitializeMelon sets up are in place when Main Scene loads.
var mod = MelonHandler.LoadMod(Path.Combine(AppContext.BaseDirectory, "StoreCustomizer.dll"));
// A first argument that is not a number makes int.Parse throw here, outside the try below, which
// ends the program.
MainScene.Load(args.Length > 0 ? int.Parse(args[0]) : 0);
// Reading stops at end of input or at a line that trims to quit, and that line gets no frame.
for (var line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
{
    // Only the first space splits, then " = " separates path from value: "type Canvas/Name = Bob"
    // gives command type, path Canvas/Name and value Bob.
    var command = line.Trim().Split(' ', 2);
    var argument = command.Length > 1 ? command[1] : "";
    var parts = argument.Split(" = ", 2);
    var path = parts[0];
    var value = parts.Length > 1 ? parts[1] : "";
    try
    {
        switch (command[0])
        {
            case "pc": Computer.Instance.OpenPC = argument == "on"; break;
            case "click": GameObject.Find(path).GetComponent<ButtonHandler>().OnPointerClick(); break;
            case "type":
                var field = GameObject.Find(path).GetComponent<TMP_InputField>();
                field.ActivateInputField();
                foreach (var key in value) field.Append(key);
                break;
            case "pick": GameObject.Find(path).GetComponent<TMP_Dropdown>().value = int.Parse(value); break;
            case "slide": GameObject.Find(path).GetComponent<Slider>().value = float.Parse(value, CultureInfo.InvariantCulture); break;
            case "use": Console.WriteLine("use: " + GameObject.Find(path).GetComponent<IInteractable>().InstantInteract()); break;
            // An unknown key name makes Enum.Parse throw ArgumentException, which the catch below
            // prints.
            case "key": Input.PressKey(Enum.Parse<KeyCode>(argument)); break;
            case "place": DisplayManager.Instance.AddDisplay(MainScene.CreateDisplay(argument == "shelf" ? DisplayType.Shelves : DisplayType.Fridge)); break;
            case "show": Console.WriteLine(Show(GameObject.Find(path, true))); break;
            default: Console.WriteLine("unknown action: " + line); break;
        }
    }
    catch (Exception e) when (e is NullReferenceException or FormatException or ArgumentException)
    {
        Console.WriteLine($"{line}: {e.Message}");
    }
    // A frame runs after every line, even one that failed or was unknown.
    PlayerLoop.RunFrame();
}
// Reached only through end of input or quit, not when an uncaught exception leaves the loop.
mod.OnApplicationQuit();

// Gives the name, the active state and one entry per component; unlisted types show only their
// type name.
static string Show(GameObject go) => go == null ? "not found" :
    $"{go.name}: {(go.activeInHierarchy ? "active" : "inactive")}" + string.Concat(go.GetComponents<Component>().Select(c => c switch
    {
        TextMeshProUGUI t => $"; text \"{t.text}\" {Hex(t.color)}",
        Image i => $"; image {Hex(i.color)}{(i.enabled ? "" : " disabled")}",
        MeshRenderer m => "; materials " + string.Join(" ", m.materials.Select(x => Hex(x.color))),
        Slider s => $"; slider {s.value.ToString(CultureInfo.InvariantCulture)}",
        TMP_Dropdown d => $"; dropdown {d.value} {d.options.ElementAtOrDefault(d.value)?.text}",
        TMP_InputField f => $"; input \"{f.text}\"",
        PlayerController p => $"; controller {(p.enabled ? "enabled" : "disabled")}, cursor {(Cursor.visible ? "visible" : "hidden")} {Cursor.lockState}",
        _ => $"; {c.GetType().Name}"
    }));

static string Hex(Color color) => StoreCustomizationMod.ColorToHexString(color);
