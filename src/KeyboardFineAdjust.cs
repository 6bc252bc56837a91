/*
 * Adds arrow-key fine adjustment to each settings menu. SettingsMenuPatch calls AddTo once the
 * menu has started, and that puts one component on the menu object. Each enabled component sits in
 * the shared Open list. Every frame it picks a target sensitivity slider, turns the arrow keys
 * into a direction of -1, 0 or 1, and passes that through its own HoldRepeat before calling
 * SensitivitySliders.Step. SliderMovePatch calls the static OwnsArrowKeys, which runs the same
 * target search over Open. The game's own Left/Right move is then held back whenever this class is
 * the one stepping.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SliderSens
{
    // `Keyboard.FineAdjust` in the config. On the settings page, the Left and Right arrow keys
    // step the sensitivity slider under the mouse pointer (or, with no pointer on one, the
    // selected one) by 0.01, with Shift held by 0.1.
    //
    // MovePatch stops the game's own move for that slider, so one key press moves it once.
    internal sealed class KeyboardFineAdjust : MonoBehaviour
    {
        internal const float Step = 0.01f;
        internal const float ShiftStep = 0.1f;

        /// <summary>
        /// Plugin.ApplyFineAdjust swaps this for a check of Plugin.Running, and only after the
        /// keyboard patches have applied. Until then Update and OwnsArrowKeys do nothing.
        /// </summary>
        internal static System.Func<bool> IsOn = () => false;

        /// <summary>
        /// OnEnable and OnDisable keep this list in step, so OwnsArrowKeys only asks menus that are
        /// currently enabled.
        /// </summary>
        static readonly System.Collections.Generic.List<KeyboardFineAdjust> Open =
            new System.Collections.Generic.List<KeyboardFineAdjust>();

        /// <summary>
        /// This flag is static, so an error in any one menu's Update turns off every menu and
        /// OwnsArrowKeys for the rest of the session.
        /// </summary>
        static bool _failed;

        SettingsMenu _menu;
        HoldRepeat _repeat;

        internal static void AddTo(SettingsMenu menu)
        {
            // A second call for the same menu adds nothing. Two components would each step the
            // slider in the same frame.
            if (menu == null || menu.GetComponent<KeyboardFineAdjust>() != null)
                return;
            // OnEnable already runs inside AddComponent, so the instance joins Open before _menu
            // is set. Target returns null while _menu is still unset.
            menu.gameObject.AddComponent<KeyboardFineAdjust>()._menu = menu;
        }

        void OnEnable() => Open.Add(this);

        void OnDisable()
        {
            Open.Remove(this);
            // The held direction is cleared, so a key still held when the menu opens again steps
            // at once as a first move.
            _repeat.Reset();
        }

        void Update()
        {
            if (_failed || !IsOn())
                return;

            try
            {
                Keyboard keyboard = Keyboard.current;
                // With the game reading a gamepad, there is no target here. GamepadFineAdjust
                // handles that case instead.
                SensitivitySlider target = keyboard != null && InputManager.UsingKeyboard ? Target() : null;
                if (target == null)
                {
                    // With no target, the timer forgets the held key. When a slider comes under
                    // the pointer with Right already held, HoldRepeat sees a new direction and
                    // steps straight away.
                    _repeat.Reset();
                    return;
                }

                // Holding both arrows gives 0, the same as holding neither. Tick then clears the
                // direction and returns false.
                int direction = (keyboard.rightArrowKey.isPressed ? 1 : 0) - (keyboard.leftArrowKey.isPressed ? 1 : 0);
                if (!_repeat.Tick(direction, Time.unscaledDeltaTime))
                    return;

                // For example, at 1.00 a Right press with Shift asks for 1.10, and Left alone asks
                // for 0.99. Sensitivity.Step may then snap that around the middle.
                float step = keyboard.shiftKey.isPressed ? ShiftStep : Step;
                SensitivitySliders.Step(target, direction * step, target.SnapOnKeyboard);
            }
            catch (System.Exception e)
            {
                _failed = true;
                Plugin.Log.LogError($"Keyboard fine adjustment is off for this session after an error: {e}");
            }
        }

        // MovePatch asks whether an arrow key press is this mod's to move a slider by.
        internal static bool OwnsArrowKeys()
        {
            // These are the same conditions Update checks, so a press that Update would ignore is
            // left to the game's own move.
            if (_failed || !IsOn() || !InputManager.UsingKeyboard)
                return false;
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null || (!keyboard.leftArrowKey.isPressed && !keyboard.rightArrowKey.isPressed))
                return false;
            // The answer covers the arrow keys as a whole. While any open menu has a target, every
            // Left/Right move event on a slider is held back, whichever slider it is for.
            foreach (KeyboardFineAdjust menu in Open)
                if (menu.Target() != null)
                    return true;
            return false;
        }

        SensitivitySlider Target()
        {
            // This is also null once Unity has destroyed the menu.
            if (_menu == null)
                return null;
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected != null)
            {
                // Typing handles the arrow keys.
                TMP_InputField field = selected.GetComponent<TMP_InputField>();
                // While a text field is being typed in, its caret keeps the arrow keys, so no
                // slider is stepped.
                if (field != null && field.isFocused)
                    return null;
            }

            Mouse mouse = Mouse.current;
            if (mouse != null)
            {
                // Under the mouse pointer.
                Vector2 pointer = mouse.position.ReadValue();
                // The pointer position is in screen pixels. The first usable slider under it, in
                // MenuSliders order, wins over the selected one.
                foreach (SliderOption option in MenuSliders())
                {
                    SensitivitySlider s = Usable(option);
                    if (s != null && IsUnder(s.Slider, pointer))
                        return s;
                }
            }

            // Otherwise the selected one.
            if (selected != null)
            {
                // If the selected object has no Slider, clicked is null. Usable never returns a
                // slider that is null, so nothing matches.
                Slider clicked = selected.GetComponent<Slider>();
                foreach (SliderOption option in MenuSliders())
                {
                    SensitivitySlider s = Usable(option);
                    if (s != null && ReferenceEquals(s.Slider, clicked))
                        return s;
                }
            }
            return null;
        }

        // The four sensitivity sliders on the settings page.
        System.Collections.Generic.IEnumerable<SliderOption> MenuSliders()
        {
            // Only these four options are searched, so a registered sensitivity slider anywhere
            // else can't be reached with the arrow keys.
            yield return _menu.mouseSensitivity;
            yield return _menu.mouseAimSensitivity;
            yield return _menu.controllerSensitivity;
            yield return _menu.controllerAimSensitivity;
        }

        static SensitivitySlider Usable(SliderOption option)
        {
            // Only sliders already registered through SetValue, the game's SetSensitivityValue
            // patched, are found. A slider whose value the game hasn't set yet gives null.
            SensitivitySlider s = SensitivitySliders.Find(option);
            if (s == null)
                return null;
            Slider slider = s.Slider;
            return slider != null && slider.IsActive() && slider.IsInteractable() ? s : null;
        }

        // A point on the screen is over this slider's rectangle.
        static bool IsUnder(Slider slider, Vector2 pointer)
        {
            // A slider without a RectTransform can't be hit-tested on screen, so it never counts
            // as under the pointer.
            if (!(slider.transform is RectTransform rect))
                return false;
            Canvas canvas = slider.GetComponentInParent<Canvas>();
            // The root canvas decides how a nested canvas is rendered, so its mode and camera are
            // the ones used.
            if (canvas != null)
                canvas = canvas.rootCanvas;
            // A Screen Space - Overlay canvas is hit-tested with a null camera. Any other mode
            // uses the canvas's world camera.
            Camera camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null : canvas.worldCamera;
            return RectTransformUtility.RectangleContainsScreenPoint(rect, pointer, camera);
        }
    }
}
