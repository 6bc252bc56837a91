using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SliderSens
{
    // `Gamepad.FineAdjust` in the config. On a gamepad, Left and Right on a sensitivity slider
    // move it by 0.01, and with either trigger held by 0.1.
    //
    // While a sensitivity slider is selected, the game's own navigation step is held back:
    //   - the horizontal direction is marked as already held and the auto-repeat timer reset,
    //     so the game's navigation doesn't step the slider;
    //   - our steps are read straight off the gamepad, with HoldRepeat's timing, and only for
    //     the slider that is actually selected;
    //   - MovePatch stops the UI's own move handler from moving a sensitivity slider.
    internal static class GamepadFineAdjust
    {
        internal const float Step = 0.01f;
        internal const float TriggerStep = 0.1f;

        internal static System.Func<bool> IsOn = () => false;

        static FieldInfo _previousDirection;
        static int _horizontalBits;
        static AccessTools.FieldRef<MenuNavigation, float> _autoShiftTimer;

        static MenuNavigation _navigation;
        static Slider _slider;
        static bool _engaged;
        static HoldRepeat _repeat;
        static bool _failed;

        // Finds the game's navigation fields; throws if they have changed.
        internal static void FindGameFields()
        {
            _previousDirection = AccessTools.Field(typeof(MenuNavigation), "previousNavigationDirection");
            if (_previousDirection == null || !_previousDirection.FieldType.IsEnum)
                throw new System.MissingFieldException("MenuNavigation", "previousNavigationDirection");
            // The enum is used as bit flags. A zero "Horizontal" would make the mask test below
            // always pass and the OR change nothing, so it is rejected here.
            _horizontalBits = System.Convert.ToInt32(System.Enum.Parse(_previousDirection.FieldType, "Horizontal"));
            if (_horizontalBits == 0)
                throw new System.MissingFieldException(_previousDirection.FieldType.FullName, "Horizontal");
            _autoShiftTimer = AccessTools.FieldRefAccess<MenuNavigation, float>("autoShiftTimer");
        }

        /// <summary>
        /// True only after Update has taken this very slider, so MovePatch leaves every other
        /// slider to the game.
        /// </summary>
        internal static bool Owns(Slider slider) => _engaged && slider != null && ReferenceEquals(slider, _slider);

        // MenuNavigation.Update's prefix.
        internal static void BeforeNavigationUpdate(MenuNavigation navigation)
        {
            if (_failed || !IsOn())
            {
                // Only the navigation that holds the slider releases it; another MenuNavigation's
                // update leaves that hold alone.
                if (ReferenceEquals(navigation, _navigation))
                    Release();
                return;
            }

            try
            {
                Update(navigation);
            }
            catch (System.Exception e)
            {
                // Set before Release so that no later frame tries again, even if Release itself
                // throws.
                _failed = true;
                Release();
                Plugin.Log.LogError($"Gamepad fine adjustment is off for this session after an error: {e}");
            }
        }

        static void Update(MenuNavigation navigation)
        {
            SensitivitySlider target = null;
            Gamepad gamepad = null;
            if (navigation.CanUpdate())
            {
                gamepad = InputManager.CurrentGamepad;
                ControllerSelectable selected = navigation.Selected;
                if (gamepad != null && selected != null && selected.IsSlider
                    && selected.IsActiveAtAll && selected.IsEffectivelyInteractable())
                    SensitivitySliders.TryGet(selected.AsSlider, out target);
            }

            if (target == null)
            {
                // Nothing to adjust: let go of what this navigation held.
                if (ReferenceEquals(navigation, _navigation) || _navigation == null)
                    Release();
                return;
            }

            // On a new navigation or slider, Release clears the hold timing, so the first press on
            // the new slider moves it at once.
            if (!ReferenceEquals(navigation, _navigation) || !ReferenceEquals(target.Slider, _slider))
            {
                Release();
                _navigation = navigation;
                _slider = target.Slider;
            }

            int direction = Horizontal(gamepad);
            bool trigger = gamepad.leftTrigger.isPressed || gamepad.rightTrigger.isPressed;

            // From here the selected sensitivity slider is driven by this mod.
            _engaged = true;
            if (direction != 0)
                HoldBackGameStep(navigation);

            // Ticked every frame, also with direction 0, so letting go ends the hold.
            if (!_repeat.Tick(direction, Time.unscaledDeltaTime))
                return;

            float delta = direction * (trigger ? TriggerStep : Step);
            SensitivitySliders.Step(target, delta, target.SnapOnGamepad);
        }

        static int Horizontal(Gamepad gamepad)
        {
            // Left is checked first, so left and right held together step left.
            if (gamepad.leftStick.left.isPressed || gamepad.dpad.left.isPressed)
                return -1;
            if (gamepad.leftStick.right.isPressed || gamepad.dpad.right.isPressed)
                return 1;
            return 0;
        }

        // Marks the horizontal direction as already held in the game's navigation and resets
        // its auto-repeat timer, so the game's own navigation doesn't move the slider.
        static void HoldBackGameStep(MenuNavigation navigation)
        {
            int current = System.Convert.ToInt32(_previousDirection.GetValue(navigation));
            // Writes the field only when a horizontal bit is missing.
            if ((current & _horizontalBits) != _horizontalBits)
                _previousDirection.SetValue(navigation, System.Enum.ToObject(_previousDirection.FieldType, current | _horizontalBits));
            // Set on every frame a direction is held, so the timer starts from FirstDelay again
            // each frame.
            _autoShiftTimer(navigation) = HoldRepeat.FirstDelay;
        }

        static void Release()
        {
            _engaged = false;
            _navigation = null;
            _slider = null;
            _repeat.Reset();
        }
    }
}
