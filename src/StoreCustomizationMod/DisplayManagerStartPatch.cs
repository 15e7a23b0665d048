/*
 * Runs after DisplayManager.Start. It reads the private m_Displays list through reflection,
 * replaces Furnitures with all display objects, and tags each shelf-type display with SCTag so it
 * opens the color picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Harmony;
using MyBox;
using UnityEngine;

namespace ZenneRel.SIMFirstMod;

[HarmonyPatch(typeof(DisplayManager), "Start")]
[Obsolete("Obsolete")]
public class DisplayManagerStartPatch
{
    static void Postfix()
    {
        var mDisplaysField = typeof(DisplayManager).GetField("m_Displays",
            BindingFlags.NonPublic | BindingFlags.Instance);
        var mDisplaysValue = mDisplaysField?.GetValue(DisplayManager.Instance) as List<Display>;
        // If the field or list cannot be read, Furnitures becomes null and no tags are added.
        StoreCustomizationMod.Furnitures = mDisplaysValue?.Select(d => d.gameObject).ToList();
        mDisplaysValue?.Where(d => d.DisplayType == DisplayType.Shelves).ToList().ForEach(d => d.gameObject.AddComponent<SCTag>());
        Debug.Log("Furnitures loaded: " + StoreCustomizationMod.Furnitures?.Count);
    }
}
