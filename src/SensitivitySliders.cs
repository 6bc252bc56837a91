using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine.UI;

namespace SliderSens
{
    // One of the settings page's sensitivity sliders, with the range and snap rules the game
    // last set it up with.
    internal sealed class SensitivitySlider
    {
        internal readonly SliderOption Option;

        internal float Min, Max;
        internal bool SnapOnKeyboard, SnapOnGamepad;

        internal SensitivitySlider(SliderOption option) => Option = option;

        internal Slider Slider => Option == null ? null : Option.Slider;
    }

    internal static class SensitivitySliders
    {
        // The slider the game is initializing right now, if any.
        internal static SliderOption Loading;

        // The game's own conversions between a sensitivity slider's position and value.
        internal static void UseGameConversions()
        {
            // Looked up by name and signature, and must be static and return float. If it doesn't
            // match, this throws and ApplyCore keeps the mod off.
            var toValue = AccessTools.Method(typeof(SliderOption),
                "RemapSliderValueToValueMiddleLinear", new[] { typeof(float), typeof(float), typeof(float), typeof(float) });
            if (toValue == null || !toValue.IsStatic || toValue.ReturnType != typeof(float))
                throw new MissingMethodException("SliderOption", "RemapSliderValueToValueMiddleLinear(float, float, float, float)");
            Sensitivity.ToValue = (Func<float, float, float, float, float>)
                Delegate.CreateDelegate(typeof(Func<float, float, float, float, float>), toValue);
            Sensitivity.ToPosition = SliderOption.RemapValueSliderValueMiddleLinear;
        }

        static readonly List<SensitivitySlider> Known = new List<SensitivitySlider>();

        // Sliders whose Unity objects are gone are dropped when a new one is registered.
        internal static SensitivitySlider Register(SliderOption option, float min, float max,
            bool snapOnKeyboard, bool snapOnGamepad)
        {
            SensitivitySlider found = Find(option);
            if (found == null)
            {
                // Such sliders are pruned only when a new slider is added.
                Known.RemoveAll(s => s.Option == null);
                found = new SensitivitySlider(option);
                Known.Add(found);
                // The label is adjusted once, when its slider is first seen.
                KeepOnOneLine(option.label);
            }
            // Range and snap rules are refreshed on every call, so they always match the game's
            // last call.
            found.Min = min;
            found.Max = max;
            found.SnapOnKeyboard = snapOnKeyboard;
            found.SnapOnGamepad = snapOnGamepad;
            return found;
        }

        // The value label is longer with two decimal places: keep it on one line.
        static void KeepOnOneLine(TMP_Text label)
        {
            if (label == null)
                return;
            try
            {
                // Only the two wrapping modes are swapped for their no-wrap counterparts; any
                // other mode is left as it is.
                if (label.textWrappingMode == TextWrappingModes.Normal)
                    label.textWrappingMode = TextWrappingModes.NoWrap;
                else if (label.textWrappingMode == TextWrappingModes.PreserveWhitespace)
                    label.textWrappingMode = TextWrappingModes.PreserveWhitespaceNoWrap;
                if (label.overflowMode != TextOverflowModes.Overflow)
                    label.overflowMode = TextOverflowModes.Overflow;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Sensitivity label: couldn't keep it on one line ({e.Message}).");
            }
        }

        internal static SensitivitySlider Find(SliderOption option)
        {
            if (option == null)
                return null;
            foreach (SensitivitySlider s in Known)
                if (ReferenceEquals(s.Option, option))
                    return s;
            return null;
        }

        internal static bool TryGet(Slider slider, out SensitivitySlider found)
        {
            found = null;
            if (slider == null)
                return false;
            foreach (SensitivitySlider s in Known)
                if (s.Option != null && ReferenceEquals(s.Option.Slider, slider))
                {
                    found = s;
                    return true;
                }
            return false;
        }

        // Stands in for the game's SetSensitivityValue: registers the slider, snaps its
        // position to the middle where the current input device asks for it (not while
        // loading), then reads the value off the position - kept as loaded while loading,
        // rounded to a hundredth otherwise - and shows it with two decimal places.
        internal static float SetValue(SliderOption option, float min, float max,
            bool snapOnKeyboard, bool snapOnGamepad)
        {
            Register(option, min, max, snapOnKeyboard, snapOnGamepad);
            Slider slider = option.Slider;
            // Loading is set by SliderLoadPatch while the game's Initialize runs.
            bool loading = ReferenceEquals(Loading, option);

            if (!loading && (InputManager.UsingKeyboard ? snapOnKeyboard : snapOnGamepad))
            {
                float laidOut = slider.value;
                // A position within the snap tolerance of the middle is put exactly on 0.5; any
                // other position stays as it is.
                option.valueWithoutNotify = Sensitivity.Snaps(laidOut) ? Sensitivity.SnapPosition : laidOut;
            }

            float unrounded = Sensitivity.Value(slider.value, min, max);
            // While loading, a saved value that is off the 0.01 grid keeps its exact value instead
            // of being rounded.
            float value = loading ? Sensitivity.FromLoaded(unrounded, min, max) : Sensitivity.Round(unrounded, min, max);
            option.SetValueText(string.Format(Sensitivity.LabelFormat, value));
            return value;
        }

        // Moves the slider's value by `delta` (clamped to the range; snapped around the middle
        // where asked) and lays it out on the slider again.
        internal static void Step(SensitivitySlider s, float delta, bool snaps)
        {
            Slider slider = s.Slider;
            if (slider == null)
                return;
            // Position to value, step on the 0.01 grid, then back to a position, all through the
            // game's own curve.
            float position = Sensitivity.Position(Sensitivity.Step(
                Sensitivity.Value(slider.value, s.Min, s.Max), delta, s.Min, s.Max, snaps), s.Min, s.Max);
            // No assignment when the step changes nothing, such as at either end of the range.
            if (position != slider.value)
                slider.value = position;
        }
    }
}
