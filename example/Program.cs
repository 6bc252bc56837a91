// Does BepInEx's and the game's part: loads the plug-in, builds the settings page, then plays
// the commands typed on standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SliderSens;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

var keyboard = Keyboard.current = new Keyboard();
var mouse = Mouse.current = new Mouse();
var gamepad = InputManager.CurrentGamepad = new Gamepad();
var keyboardControls = new Dictionary<string, ButtonControl>
{
    ["left"] = keyboard.leftArrowKey, ["right"] = keyboard.rightArrowKey, ["shift"] = keyboard.shiftKey,
};
var gamepadControls = new Dictionary<string, ButtonControl>
{
    ["stick-left"] = gamepad.leftStick.left, ["stick-right"] = gamepad.leftStick.right,
    ["dpad-left"] = gamepad.dpad.left, ["dpad-right"] = gamepad.dpad.right, ["trigger"] = gamepad.leftTrigger,
};

var canvasObject = new GameObject("Canvas", typeof(RectTransform));
canvasObject.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
var menu = new GameObject("SettingsMenu").AddComponent<SettingsMenu>();
var sliders = new Dictionary<string, (SliderOption Option, float Max, bool SnapOnKeyboard)>();
var selectable = new Dictionary<string, GameObject>();
foreach (var (name, max, snapOnKeyboard) in new[] { ("mouse", 3f, true), ("mouse-aim", 2f, true), ("controller", 3f, false), ("controller-aim", 2f, false) })
{
    var gameObject = new GameObject(name, typeof(RectTransform));
    var rect = (RectTransform)gameObject.transform;
    rect.parent = canvasObject.transform;
    rect.min = new Vector2(100, 400 - 60 * sliders.Count);
    rect.max = new Vector2(400, 420 - 60 * sliders.Count);
    var option = gameObject.AddComponent<SliderOption>();
    option.Slider = gameObject.AddComponent<Slider>();
    option.label = new GameObject(name + " label").AddComponent<TMP_Text>();
    gameObject.AddComponent<ControllerSelectable>();
    sliders[name] = (option, max, snapOnKeyboard);
    selectable[name] = gameObject;
}
menu.mouseSensitivity = sliders["mouse"].Option;
menu.mouseAimSensitivity = sliders["mouse-aim"].Option;
menu.controllerSensitivity = sliders["controller"].Option;
menu.controllerAimSensitivity = sliders["controller-aim"].Option;
selectable["field"] = new GameObject("field", typeof(RectTransform));
selectable["field"].AddComponent<TMP_InputField>();
var navigation = new GameObject("MenuNavigation").AddComponent<MenuNavigation>();
var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();

void Load(string name, float saved)
{
    var (option, max, snapOnKeyboard) = sliders[name];
    option.Initialize(saved, 0.1f, max, snapOnKeyboard, !snapOnKeyboard);
}

foreach (string name in sliders.Keys)
    Load(name, 1f);
MonoBehaviour.RunFrame(1f / 60);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    try
    {
        Run(words);
    }
    catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is IndexOutOfRangeException)
    {
        Console.WriteLine($"Not understood: {line} (commands: drag, point, select, press, release, wait, load, show)");
    }
}

void Run(string[] words)
{
    switch (words[0])
    {
        case "drag":
            InputManager.UsingKeyboard = true;
            sliders[words[1]].Option.Slider.value = float.Parse(words[2]);
            break;
        case "point":
            InputManager.UsingKeyboard = true;
            var over = words[1] == "off" ? null : (RectTransform)sliders[words[1]].Option.transform;
            mouse.position.value = over == null ? new Vector2(-1, -1)
                : new Vector2((over.min.x + over.max.x) / 2, (over.min.y + over.max.y) / 2);
            break;
        case "select":
            var selected = words[1] == "none" ? null : selectable[words[1]];
            eventSystem.SetSelectedGameObject(selected);
            navigation.Selected = selected?.GetComponent<ControllerSelectable>();
            break;
        case "press":
        case "release":
            var controls = words[1] == "all" && words[0] == "release"
                ? keyboardControls.Keys.Concat(gamepadControls.Keys).ToArray() : words.Skip(1).ToArray();
            foreach (string control in controls)
            {
                bool onKeyboard = keyboardControls.TryGetValue(control, out ButtonControl button);
                if (!onKeyboard)
                    button = gamepadControls[control];
                button.isPressed = words[0] == "press";
                if (button.isPressed)
                    InputManager.UsingKeyboard = onKeyboard;
            }
            break;
        case "wait":
            for (int frames = Math.Max(1, (int)Math.Round(float.Parse(words[1]) * 60)); frames > 0; frames--)
                MonoBehaviour.RunFrame(1f / 60);
            break;
        case "load":
            Load(words[1], float.Parse(words[2]));
            break;
        case "show":
            foreach (var (name, (option, _, _)) in sliders)
                Console.WriteLine($"{name,-15} {option.label.text,-6} stored {option.Value:0.00####}  position {option.Slider.value:0.0000}");
            break;
        default:
            throw new KeyNotFoundException();
    }
}
