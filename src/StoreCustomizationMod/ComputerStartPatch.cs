/*
 * Harmony postfix that loads the app into the computer OS after Computer.Start.
 */
using System;
using Harmony;
using UnityEngine;

namespace ZenneRel.SIMFirstMod;

[HarmonyPatch(typeof(Computer), "Start")]
[Obsolete("Obsolete")]
public class ComputerStartPatch
{
    static void Postfix()
    {
        StoreCustomizationMod.LoadAppToComputerOS();
    }
}
