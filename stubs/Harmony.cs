// Stand-in for MelonLoader's Harmony 1 compatibility layer: the old HarmonyPatch(Type, string) attribute, derived
// directly from Lib.Harmony's HarmonyAttribute so that Harmony.PatchAll reads it.
namespace Harmony;

[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = true)]
public class HarmonyPatch : HarmonyLib.HarmonyAttribute
{
    public HarmonyPatch(System.Type declaringType, string methodName)
    {
        info.declaringType = declaringType;
        info.methodName = methodName;
    }
}
