/*
 * Loads the mod. It binds three config switches, and if the mod is enabled, patches the game in
 * two stages with one Harmony instance. ApplyCore reads the game's slider conversions and applies
 * the core sensitivity patches on an all-or-nothing basis, setting Running only when both apply.
 * ApplyFineAdjust then adds the move patch shared by both input devices, followed by the keyboard
 * and gamepad patches. Each device's IsOn is switched to read Running only if its own patch
 * applies. Stop clears Running, which sends SensitivityValuePatch back to the game's method and
 * makes both IsOn checks false.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SliderSens.Patches;

namespace SliderSens
{
    // Sensitivity sliders in steps of 0.01, with two decimal places on screen, and optional
    // fine adjustment with the arrow keys and the gamepad.
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// This is also the Harmony id, so UnpatchSelf in ApplyCore removes only the patches made
        /// under it.
        /// </summary>
        public const string Guid = "com.slidersens";
        public const string Name = "SliderSens";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        /// <summary>
        /// Set only by ApplyCore once every core patch has applied, and cleared by Stop.
        /// SensitivityValuePatch and both IsOn checks read it on each call.
        /// </summary>
        internal static bool Running;

        /// <summary>
        /// These are read in Awake only. Changing them while the game runs doesn't change what this
        /// code patches.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> KeyboardFineAdjustSetting;
        internal static ConfigEntry<bool> GamepadFineAdjustSetting;

        void Awake()
        {
            Log = Logger;
            BindConfig(Config);
            // When disabled, no Harmony instance is made and nothing is patched, so Running stays
            // false.
            if (!Enabled.Value)
            {
                Log.LogInfo($"{Name} {Version} loaded. Off (General.Enabled = false): the game's own sensitivity sliders.");
                return;
            }

            Harmony harmony = new Harmony(Guid);
            // If the core fails, fine adjustment is skipped too: it steps sliders that only the
            // core patch registers.
            if (!ApplyCore(harmony, Log))
                return;
            Log.LogInfo($"{Name} {Version} loaded. Sensitivity sliders in steps of {Sensitivity.FineStep:0.00}.");
            ApplyFineAdjust(harmony, KeyboardFineAdjustSetting.Value, GamepadFineAdjustSetting.Value, Log);
        }

        // The sliders. Off stops there: the game keeps its own sliders and values.
        internal static readonly PatchModule[] CorePatches =
        {
            new PatchModule(typeof(SliderLoadPatch), "Saved sensitivity on load"),
            new PatchModule(typeof(SensitivityValuePatch), "Sensitivity sliders: 0.01 steps"),
        };

        // Keyboard and gamepad fine adjustment. Off = the arrow keys and a pressed stick move
        // the sliders by the game's own steps.
        internal static readonly PatchModule MovePatch = new PatchModule(typeof(SliderMovePatch), "Arrow keys: the game's own slider step held back");
        /// <summary>
        /// Both labels appear in the [ok] and [FAILED] log lines. GamepadPatch's label is also used
        /// when FindGameFields fails.
        /// </summary>
        internal static readonly PatchModule KeyboardPatch = new PatchModule(typeof(SettingsMenuPatch), "Arrow keys: fine adjustment");
        internal static readonly PatchModule GamepadPatch = new PatchModule(typeof(MenuNavigationPatch), "Gamepad: fine steps");

        // Applies the sliders. If a patch fails, every patch is removed again, so nothing of
        // the mod's remains in the game.
        internal static bool ApplyCore(Harmony harmony, ManualLogSource log)
        {
            // The game's slider curve, before any patch runs.
            try
            {
                // This must come before patching because SensitivityValuePatch converts through
                // Sensitivity.ToValue and ToPosition. A throw here returns before anything is
                // patched.
                SensitivitySliders.UseGameConversions();
            }
            catch (System.Exception e)
            {
                log.LogError($"[FAILED] The game's sensitivity slider curve: {e.Message}");
                log.LogError("SliderSens is off: the game's sensitivity sliders have changed. The game keeps its own sliders.");
                return false;
            }

            bool ok = true;
            // This uses &= rather than &&, so every module is still tried and logged after the
            // first failure.
            foreach (PatchModule module in CorePatches)
                ok &= module.TryApply(harmony, log);
            if (ok)
            {
                Running = true;
                return true;
            }

            // A patch failed: remove the others again.
            try
            {
                // UnpatchSelf removes every patch under this Harmony id, including a core patch
                // that did apply.
                harmony.UnpatchSelf();
                log.LogError("SliderSens is off: a patch failed (see [FAILED] above), so every patch was removed again. The game keeps its own sensitivity sliders.");
            }
            catch (System.Exception e)
            {
                log.LogError($"SliderSens is off: a patch failed (see [FAILED] above), and removing the others failed too: {e}");
            }
            return false;
        }

        // The keyboard and gamepad fine adjustment. Off, none of their patches apply.
        // If one of them fails once the sliders are in, the sliders stay.
        internal static void ApplyFineAdjust(Harmony harmony, bool keyboard, bool gamepad, ManualLogSource log)
        {
            // Both are reset to off first, so any early return or failure below leaves them off.
            KeyboardFineAdjust.IsOn = () => false;
            GamepadFineAdjust.IsOn = () => false;

            // Here | binds tighter than &&, so the move patch is tried only when at least one
            // device is switched on. Only the keyboard branch waits on moveReady.
            bool moveReady = keyboard | gamepad && MovePatch.TryApply(harmony, log);

            if (!keyboard)
            {
                log.LogInfo("Arrow keys off (Keyboard.FineAdjust = false).");
            }
            else if (!moveReady)
            {
                log.LogWarning("Arrow keys are off: without the patch above, one key press could move a slider twice. " +
                               "The 0.01 steps and the rest of the mod work as before.");
            }
            else if (KeyboardPatch.TryApply(harmony, log))
            {
                // The lambda reads Running on each call, so a later Stop turns the arrow keys off
                // too.
                KeyboardFineAdjust.IsOn = () => Running;
            }
            else
            {
                log.LogWarning("Arrow keys are off: their patch failed (see [FAILED] above). " +
                               "The 0.01 steps and the rest of the mod work as before.");
            }

            if (!gamepad)
            {
                log.LogInfo("Gamepad fine steps off (Gamepad.FineAdjust = false).");
                return;
            }
            try
            {
                // The navigation fields are checked before patching. If the game's MenuNavigation
                // has changed, its Update is left unpatched.
                GamepadFineAdjust.FindGameFields();
            }
            catch (System.Exception e)
            {
                log.LogError($"[FAILED] {GamepadPatch.Label}: the game's menu navigation has changed ({e.Message})");
                log.LogWarning("Gamepad fine steps are off. The 0.01 steps and the rest of the mod work as before.");
                return;
            }
            if (GamepadPatch.TryApply(harmony, log))
            {
                GamepadFineAdjust.IsOn = () => Running;
            }
            else
            {
                log.LogWarning("Gamepad fine steps are off: their patch failed (see [FAILED] above). " +
                               "The 0.01 steps and the rest of the mod work as before.");
            }
        }

        // Turns the mod off for the rest of the session after an error in a patch.
        internal static void Stop(string label, System.Exception e)
        {
            // Only the first error turns the mod off and logs. Later calls from other patches
            // return quietly.
            if (!Running)
                return;
            Running = false;
            Log.LogError($"SliderSens is off for this session after an error in \"{label}\"; the game's own sensitivity " +
                         $"sliders take over: {e}");
        }

        internal static void BindConfig(ConfigFile config)
        {
            // All three switches default to on.
            Enabled = config.Bind("General", "Enabled", true,
                "Sensitivity sliders in steps of 0.01, with two decimal places on screen. " +
                "Off = the game's own sliders, with one decimal place.");
            KeyboardFineAdjustSetting = config.Bind("Keyboard", "FineAdjust", true,
                "The Left and Right arrow keys step the sensitivity slider under the mouse pointer " +
                "(or, if there isn't one, the one you last clicked) by 0.01; hold Shift for 0.1. " +
                "Off = the arrow keys do what they do in the game.");
            GamepadFineAdjustSetting = config.Bind("Gamepad", "FineAdjust", true,
                "On a gamepad, Left and Right move a sensitivity slider by 0.01; hold either trigger for 0.1. " +
                "Off = the game's own steps (5% of the slider).");
        }
    }
}
