// Stand-in for TextMeshPro (TMPro): a text with its wrapping and overflow modes, and an input
// field that is focused while it is selected.
using UnityEngine;
using UnityEngine.EventSystems;

namespace TMPro
{
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode = TextOverflowModes.Overflow;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
    }
}
