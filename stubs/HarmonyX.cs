// HarmonyX's Harmony.PatchAll(Type), the one call of FogClear that Lib.Harmony lacks, handed on
// to Lib.Harmony: it applies the patch methods of the type that carry their own [HarmonyPatch].
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
