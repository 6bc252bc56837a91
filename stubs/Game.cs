// Stand-in for the game's own classes that the plug-in patches or reads (global namespace, as
// in the game's assembly), with the game's behaviour: sensitivity sliders on a curve with 1.0
// in the middle, rounded to 0.1 and shown with one decimal; the gamepad's menu navigation
// stepping a selected slider by 5%; which input device the game is taking.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class InputManager
{
    // True after keyboard or mouse input, false after gamepad input.
    public static bool UsingKeyboard = true;
    public static Gamepad CurrentGamepad;
}

public class SliderOption : MonoBehaviour
{
    public Slider Slider;
    public TMP_Text label;
    // The stored setting.
    public float Value;
    float _min, _max;
    bool _snapOnKeyboard, _snapOnGamepad;

    public float valueWithoutNotify
    {
        set => Slider.SetValueWithoutNotify(value);
    }

    void Start() => Slider.onValueChanged += _ => Value = SetSensitivityValue(_min, _max, _snapOnKeyboard, _snapOnGamepad);

    public void SetValueText(string text) => label.text = text;

    // Linear from min to middle over the slider's first half, and from middle to max over its
    // second half.
    static float RemapSliderValueToValueMiddleLinear(float position, float min, float max, float middle) =>
        position <= 0.5f ? min + (middle - min) * position / 0.5f : middle + (max - middle) * (position - 0.5f) / 0.5f;

    public static float RemapValueSliderValueMiddleLinear(float value, float min, float max, float middle) =>
        value <= middle ? 0.5f * (value - min) / (middle - min) : 0.5f + 0.5f * (value - middle) / (max - middle);

    // Lays a saved value out on the slider.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(float saved, float min, float max, bool snapOnKeyboard, bool snapOnGamepad)
    {
        _min = min;
        _max = max;
        _snapOnKeyboard = snapOnKeyboard;
        _snapOnGamepad = snapOnGamepad;
        valueWithoutNotify = RemapValueSliderValueMiddleLinear(saved, min, max, 1f);
        Value = SetSensitivityValue(min, max, snapOnKeyboard, snapOnGamepad);
    }

    // Snaps to the middle near it where the device in use asks for it, and returns the value
    // in steps of 0.1.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float SetSensitivityValue(float min, float max, bool snapOnKeyboard, bool snapOnGamepad)
    {
        if ((InputManager.UsingKeyboard ? snapOnKeyboard : snapOnGamepad) && Math.Abs(Slider.value - 0.5f) <= 0.05f)
            valueWithoutNotify = 0.5f;
        float value = (float)Math.Round(RemapSliderValueToValueMiddleLinear(Slider.value, min, max, 1f), 1);
        SetValueText(string.Format("{0:0.0}x", value));
        return value;
    }
}

public class SettingsMenu : MonoBehaviour
{
    public SliderOption mouseSensitivity, mouseAimSensitivity, controllerSensitivity, controllerAimSensitivity;

    // The menu opens.
    public void Start() { }
}

public class ControllerSelectable : MonoBehaviour
{
    public Slider AsSlider => GetComponent<Slider>();
    public bool IsSlider => AsSlider != null;
    public bool IsActiveAtAll => enabled;

    public bool IsEffectivelyInteractable() => !IsSlider || AsSlider.IsInteractable();
}

public class MenuNavigation : MonoBehaviour
{
    [Flags]
    enum NavigationDirection { None = 0, Left = 1, Right = 2, Horizontal = Left | Right }

    const float SliderStep = 0.05f, AutoShiftDelay = 0.5f, AutoShiftInterval = 0.1f;

    public ControllerSelectable Selected;
    NavigationDirection previousNavigationDirection;
    float autoShiftTimer;

    public bool CanUpdate() => enabled && !InputManager.UsingKeyboard && InputManager.CurrentGamepad != null;

    // Left or Right steps the selected slider when the direction is new, and again each time the
    // auto-shift timer runs out while it is held.
    void Update()
    {
        if (!CanUpdate())
            return;
        Gamepad gamepad = InputManager.CurrentGamepad;
        NavigationDirection held =
            (gamepad.leftStick.left.isPressed || gamepad.dpad.left.isPressed ? NavigationDirection.Left : 0) |
            (gamepad.leftStick.right.isPressed || gamepad.dpad.right.isPressed ? NavigationDirection.Right : 0);
        NavigationDirection fresh = held & ~previousNavigationDirection;
        previousNavigationDirection = held;
        autoShiftTimer -= Time.unscaledDeltaTime;
        if (fresh != 0)
            autoShiftTimer = AutoShiftDelay;
        else if (held != 0 && autoShiftTimer <= 0f)
            autoShiftTimer = AutoShiftInterval;
        else
            return;
        Slider slider = Selected != null && Selected.IsSlider && Selected.IsEffectivelyInteractable() ? Selected.AsSlider : null;
        if (slider != null)
            slider.value += (held & NavigationDirection.Left) != 0 ? -SliderStep : SliderStep;
    }
}
