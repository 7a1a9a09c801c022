// Stand-in for the engine's UI components (UnityEngine.UI): holders of their values; nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public int fontSize { get; set; } = 14;

        /// <summary>
        /// The height the text needs: a line of fontSize for each line it holds.
        /// </summary>
        public float preferredHeight => (text.Split('\n').Length) * fontSize;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        /// <summary>
        /// Fired on a click; the host or a test invokes it in place of a touch.
        /// </summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float current;

        /// <summary>
        /// Setting another value fires onValueChanged, as a drag does.
        /// </summary>
        public float value
        {
            get => current;
            set
            {
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }
}
