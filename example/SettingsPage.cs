/*
 * Builds a headless settings menu with four sensitivity sliders and a text field, puts fresh
 * keyboard, mouse and gamepad devices into the input globals, and creates the plug-in first so it
 * exists before the menu. Run turns one typed command into a change of that shared state: a slider
 * position, the pointer, the selection, button states, a saved value, or frames of time through
 * MonoBehaviour.RunFrame. Sliders, _ranges and _selectable all use the same names as keys, and
 * commands find their targets by those names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SliderSens;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

// BepInEx's and the game's part: loads the plug-in, builds the settings page and plays typed
// commands on it (see README.md).
public sealed class SettingsPage
{
    /// <summary>
    /// Length of one frame at 60 per second; wait turns seconds into whole frames of this length.
    /// </summary>
    public const float FrameTime = 1f / 60;

    public readonly Dictionary<string, SliderOption> Sliders = new Dictionary<string, SliderOption>();
    /// <summary>
    /// Per slider, the top of its range and the flag passed to Initialize, kept so load can
    /// re-initialize it the same way.
    /// </summary>
    readonly Dictionary<string, (float Max, bool SnapOnKeyboard)> _ranges = new Dictionary<string, (float, bool)>();
    /// <summary>
    /// Targets of select: the four slider objects plus the text field.
    /// </summary>
    readonly Dictionary<string, GameObject> _selectable = new Dictionary<string, GameObject>();
    readonly Dictionary<string, ButtonControl> _keyboardControls, _gamepadControls;
    /// <summary>
    /// Field initializers run before the constructor body, so the current mouse is replaced before
    /// the plug-in is created; point moves this mouse.
    /// </summary>
    readonly Mouse _mouse = Mouse.current = new Mouse();
    readonly MenuNavigation _navigation;
    readonly EventSystem _eventSystem;

    public SettingsPage()
    {
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        Keyboard keyboard = Keyboard.current = new Keyboard();
        // The gamepad is published through InputManager.CurrentGamepad rather than
        // Gamepad.current.
        Gamepad gamepad = InputManager.CurrentGamepad = new Gamepad();
        // The keys are the control names press and release accept; the two tables share no name.
        _keyboardControls = new Dictionary<string, ButtonControl>
        {
            ["left"] = keyboard.leftArrowKey, ["right"] = keyboard.rightArrowKey, ["shift"] = keyboard.shiftKey,
        };
        _gamepadControls = new Dictionary<string, ButtonControl>
        {
            ["stick-left"] = gamepad.leftStick.left, ["stick-right"] = gamepad.leftStick.right,
            ["dpad-left"] = gamepad.dpad.left, ["dpad-right"] = gamepad.dpad.right, ["trigger"] = gamepad.leftTrigger,
        };

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        var menu = new GameObject("SettingsMenu").AddComponent<SettingsMenu>();
        // Mouse sliders pass true as the snap flag, controller sliders false, each with its own
        // top value.
        foreach (var (name, max, snapOnKeyboard) in new[] { ("mouse", 3f, true), ("mouse-aim", 2f, true), ("controller", 3f, false), ("controller-aim", 2f, false) })
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)gameObject.transform;
            rect.parent = canvas.transform;
            // Sliders.Count is read before this slider is added, so rows sit 60 apart: mouse spans
            // y 400–420, mouse-aim 340–360, controller 280–300 and controller-aim 220–240, all
            // from x 100 to 400.
            rect.min = new Vector2(100, 400 - 60 * Sliders.Count);
            rect.max = new Vector2(400, 420 - 60 * Sliders.Count);
            var option = gameObject.AddComponent<SliderOption>();
            option.Slider = gameObject.AddComponent<Slider>();
            option.label = new GameObject(name + " label").AddComponent<TMP_Text>();
            // Every slider gets a ControllerSelectable, which select hands to the navigation; the
            // text field gets none.
            gameObject.AddComponent<ControllerSelectable>();
            Sliders[name] = option;
            _ranges[name] = (max, snapOnKeyboard);
            _selectable[name] = gameObject;
        }
        menu.mouseSensitivity = Sliders["mouse"];
        menu.mouseAimSensitivity = Sliders["mouse-aim"];
        menu.controllerSensitivity = Sliders["controller"];
        menu.controllerAimSensitivity = Sliders["controller-aim"];
        // A text input with no slider, so a test can put the selection on a field.
        _selectable["field"] = new GameObject("field", typeof(RectTransform));
        _selectable["field"].AddComponent<TMP_InputField>();
        _navigation = new GameObject("MenuNavigation").AddComponent<MenuNavigation>();
        _eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();

        // Every slider starts from a saved 1, then one frame runs so the initial state is
        // processed before any command.
        foreach (string name in Sliders.Keys)
            Load(name, 1f);
        MonoBehaviour.RunFrame(FrameTime);
    }

    // The game initializes the slider from a saved value.
    void Load(string name, float saved)
    {
        var (max, snapOnKeyboard) = _ranges[name];
        // The bottom is always 0.1; the fourth argument is the slider's flag and the fifth its
        // negation.
        Sliders[name].Initialize(saved, 0.1f, max, snapOnKeyboard, !snapOnKeyboard);
    }

    // Plays one command; returns what it prints, if anything.
    public string Run(string line)
    {
        // Runs of spaces collapse, so a blank or all-space line yields no words and returns null.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            return words.Length == 0 ? null : Run(words);
        }
        catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is IndexOutOfRangeException)
        {
            return $"Not understood: {line} (commands: drag, point, select, press, release, wait, load, show)";
        }
    }

    string Run(string[] words)
    {
        switch (words[0])
        {
            case "drag":
                // A drag counts as keyboard-and-mouse input, so the value changes with
                // UsingKeyboard true.
                InputManager.UsingKeyboard = true;
                Sliders[words[1]].Slider.value = float.Parse(words[2]);
                return null;
            case "point":
                InputManager.UsingKeyboard = true;
                // The pointer goes to the slider's centre, e.g. (250, 410) for mouse; "off" puts
                // it at (-1, -1), outside every slider.
                var over = words[1] == "off" ? null : (RectTransform)Sliders[words[1]].transform;
                _mouse.position.value = over == null ? new Vector2(-1, -1)
                    : new Vector2((over.min.x + over.max.x) / 2, (over.min.y + over.max.y) / 2);
                return null;
            case "select":
                var selected = words[1] == "none" ? null : _selectable[words[1]];
                // The event system and the navigation are set together so both name the same
                // selection.
                _eventSystem.SetSelectedGameObject(selected);
                _navigation.Selected = selected?.GetComponent<ControllerSelectable>();
                return null;
            case "press":
            case "release":
                // Only "release all" expands to every known control; "press all" fails as an
                // unknown control.
                var controls = words[1] == "all" && words[0] == "release"
                    ? _keyboardControls.Keys.Concat(_gamepadControls.Keys).ToArray() : words.Skip(1).ToArray();
                foreach (string control in controls)
                {
                    // Keyboard names are tried first; a name in neither table throws
                    // KeyNotFoundException and is reported as not understood.
                    bool onKeyboard = _keyboardControls.TryGetValue(control, out ButtonControl button);
                    if (!onKeyboard)
                        button = _gamepadControls[control];
                    button.isPressed = words[0] == "press";
                    // Only presses switch the active device, so the last control pressed in one
                    // command decides it.
                    if (button.isPressed)
                        InputManager.UsingKeyboard = onKeyboard;
                }
                return null;
            case "wait":
                // E.g. 0.02 / (1/60) = 1.2 rounds to 1 frame, 0.42 gives 25, 1 gives 60; Math.Max
                // still runs one frame for 0.
                for (int frames = Math.Max(1, (int)Math.Round(float.Parse(words[1]) / FrameTime)); frames > 0; frames--)
                    MonoBehaviour.RunFrame(FrameTime);
                return null;
            case "load":
                // Re-runs Initialize with the slider's own range and flag, as when the game reads
                // a saved value.
                Load(words[1], float.Parse(words[2]));
                return null;
            case "show":
                // Label padded to 6, stored value with 2 to 6 decimals and slider position with 4.
                return string.Join(Environment.NewLine, Sliders.Select(s =>
                    $"{s.Key,-15} {s.Value.label.text,-6} stored {s.Value.Value:0.00####}  position {s.Value.Slider.value:0.0000}"));
            default:
                // An unknown command word is thrown as KeyNotFoundException so the outer Run
                // reports it as not understood.
                throw new KeyNotFoundException();
        }
    }
}
