// Stand-in for TextMeshPro's UI text component: holds its text; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = string.Empty;

        public void SetText(string value) => text = value;
    }
}
