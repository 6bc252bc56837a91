using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;

namespace SliderSens
{
    // One patch class of the mod and what patching it reports on the log.
    internal sealed class PatchModule
    {
        internal readonly Type Type;
        internal readonly string Label;

        internal PatchModule(Type type, string label)
        {
            Type = type;
            Label = label;
        }

        // Patches what the class holds. A class can still have patched nothing here without
        // an exception, so that counts as a failure too.
        internal bool TryApply(Harmony harmony, ManualLogSource log)
        {
            try
            {
                // Patch returns the game methods that were patched; an empty list means this class
                // matched nothing.
                List<MethodInfo> patched = harmony.CreateClassProcessor(Type).Patch();
                if (patched == null || patched.Count == 0)
                {
                    log.LogError($"[FAILED] {Label}: no game method to patch");
                    return false;
                }
                log.LogInfo($"[ok] {Label}");
                return true;
            }
            catch (Exception e)
            {
                // The whole exception goes to the log, not just its message.
                log.LogError($"[FAILED] {Label}: {e}");
                return false;
            }
        }
    }
}
