using HarmonyLib;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SliderSens.Patches
{
    // Gamepad fine adjustment, before the game's menu navigation runs.
    [HarmonyPatch(typeof(MenuNavigation), "Update")]
    internal static class MenuNavigationPatch
    {
        /// <summary>
        /// Runs before the game's Update, so the held-back direction and timer are already in place
        /// when that Update reads them in the same frame.
        /// </summary>
        static void Prefix(MenuNavigation __instance) => GamepadFineAdjust.BeforeNavigationUpdate(__instance);
    }

    // Replaces the game's sensitivity value handling with the 0.01 grid; on an error the mod
    // turns itself off and the game's own method runs.
    [HarmonyPatch(typeof(SliderOption), "SetSensitivityValue")]
    internal static class SensitivityValuePatch
    {
        /// <summary>
        /// __0 to __3 are the game method's arguments by position and are passed on as min, max and
        /// the two snap flags. Returning false skips the game's method, and __result becomes its
        /// return value.
        /// </summary>
        static bool Prefix(SliderOption __instance, float __0, float __1, bool __2, bool __3, ref float __result)
        {
            if (!Plugin.Running)
                return true;
            try
            {
                __result = SensitivitySliders.SetValue(__instance, __0, __1, __2, __3);
                return false;
            }
            catch (System.Exception e)
            {
                // Stop clears Running, so later calls go to the game's method too.
                Plugin.Stop("Sensitivity sliders", e);
                return true;
            }
        }
    }

    // The settings menu gets its keyboard fine adjustment.
    [HarmonyPatch(typeof(SettingsMenu), "Start")]
    internal static class SettingsMenuPatch
    {
        static void Postfix(SettingsMenu __instance) => KeyboardFineAdjust.AddTo(__instance);
    }

    // Marks the slider being initialized, so its stored value is laid out as loaded.
    [HarmonyPatch(typeof(SliderOption), "Initialize")]
    internal static class SliderLoadPatch
    {
        static void Prefix(SliderOption __instance) => SensitivitySliders.Loading = __instance;

        /// <summary>
        /// Runs even when Initialize throws, so Loading is always cleared. Returning the exception
        /// lets it propagate unchanged.
        /// </summary>
        static System.Exception Finalizer(System.Exception __exception)
        {
            SensitivitySliders.Loading = null;
            return __exception;
        }
    }

    // A Left or Right move on a slider: skipped when the fine adjustment moves that slider.
    [HarmonyPatch(typeof(Slider), nameof(Slider.OnMove))]
    internal static class SliderMovePatch
    {
        static bool Prefix(Slider __instance, AxisEventData __0)
        {
            // Up and Down pass through, so moving between options is unaffected.
            if (__0 == null || (__0.moveDir != MoveDirection.Left && __0.moveDir != MoveDirection.Right))
                return true;
            try
            {
                return !KeyboardFineAdjust.OwnsArrowKeys() && !GamepadFineAdjust.Owns(__instance);
            }
            catch (System.Exception)
            {
                // If the check throws, the game's own move runs.
                return true;
            }
        }
    }
}
