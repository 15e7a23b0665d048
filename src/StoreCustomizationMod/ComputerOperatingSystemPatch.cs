using System;
using Harmony;
using UnityEngine;

namespace ZenneRel.SIMFirstMod;

[HarmonyPatch(typeof(Computer), "Start")]
[Obsolete("Obsolete")]
public class ComputerOperatingSystemStartPatch
{
    static void Postfix()
    {
        StoreCustomizationMod.LoadAppToComputerOS();
    }
}
