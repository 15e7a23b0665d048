/*
 * Runs after DisplayManager.AddDisplay. It reads the private m_Displays list through reflection,
 * treats the last entry as the newly added display and records it in Furnitures. Shelf-type
 * displays get an SCTag so they can be interacted with. Their body and slot meshes are then
 * painted with the colors read from the mod's config entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Harmony;
using MyBox;
using UnityEngine;

namespace ZenneRel.SIMFirstMod;

[HarmonyPatch(typeof(DisplayManager), "AddDisplay")]
[Obsolete("Obsolete")]
public class DisplayManagerAddDisplayPatch
{
    static void Postfix()
    {
        var mDisplaysField = typeof(DisplayManager).GetField("m_Displays",
            BindingFlags.NonPublic | BindingFlags.Instance);
        var mDisplaysValue = mDisplaysField?.GetValue(DisplayManager.Instance) as List<Display>;
        // Takes the last list element to be the display that AddDisplay has just added.
        var d = mDisplaysValue[mDisplaysValue.Count - 1];
        StoreCustomizationMod.Furnitures.Add(d.gameObject);

        if (d.DisplayType != DisplayType.Shelves)
            return;
        d.gameObject.AddComponent<SCTag>();
        
        var visuals = d.transform.Find("Visuals").gameObject;
        var shelf = visuals.transform.Find("Shelf_kicg9f").gameObject;

        if (shelf == null)
            return;

        var shelfMeshRenderer = shelf.GetComponent<MeshRenderer>();
        if (shelfMeshRenderer == null)
            return;
        
        shelfMeshRenderer.material.color = StoreCustomizationMod.ColorFromHexString(StoreCustomizationMod.StoreShelvesColorEntry.Value);
        
        // Every child of Visuals whose name starts with "Shelf_kicg9f_shelf" gets the slots color;
        // the shelf body got the shelves color above.
        for (var i = 0; i < visuals.transform.childCount; i++)
            if (visuals.transform.GetChild(i).name.StartsWith("Shelf_kicg9f_shelf"))
                visuals.transform.GetChild(i).GetComponent<MeshRenderer>().material.color =
                    StoreCustomizationMod.ColorFromHexString(StoreCustomizationMod.StoreShelvesSlotsColorEntry.Value);
    }
}
