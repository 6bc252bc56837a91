// Stand-in for Unity's UI (UnityEngine.UI) and its event system (UnityEngine.EventSystems):
// a slider from 0 to 1 that tells its listeners when its value changes and steps by 10% on a
// Left or Right move, and an event system that holds the selection and, each frame, sends a
// move to the selected slider when a Left or Right arrow key goes down.
using System;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public bool interactable = true;
        public event Action<float> onValueChanged;
        float _value;

        public float value
        {
            get => _value;
            set
            {
                float clamped = Math.Max(0f, Math.Min(1f, value));
                if (clamped == _value)
                    return;
                _value = clamped;
                onValueChanged?.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Math.Max(0f, Math.Min(1f, input));

        public bool IsActive() => enabled;

        public bool IsInteractable() => interactable;

        public virtual void OnMove(EventSystems.AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            if (eventData.moveDir == EventSystems.MoveDirection.Left)
                value -= 0.1f;
            else if (eventData.moveDir == EventSystems.MoveDirection.Right)
                value += 0.1f;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class AxisEventData
    {
        public MoveDirection moveDir;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        bool _left, _right;

        void OnEnable() => current = current ?? this;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void Update()
        {
            Keyboard keyboard = Keyboard.current;
            bool left = keyboard != null && keyboard.leftArrowKey.isPressed;
            bool right = keyboard != null && keyboard.rightArrowKey.isPressed;
            Slider slider = currentSelectedGameObject?.GetComponent<Slider>();
            if (slider != null && (left && !_left || right && !_right))
                slider.OnMove(new AxisEventData { moveDir = left && !_left ? MoveDirection.Left : MoveDirection.Right });
            _left = left;
            _right = right;
        }
    }
}
