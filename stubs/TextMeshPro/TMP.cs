// Stand-in for TextMeshPro: text data holders.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        /// <summary>
        /// A plain field here: setting it rebuilds nothing.
        /// </summary>
        public string text = "";
        public float fontSize = 36f;
        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
    public sealed class TextMeshPro : TMP_Text { }
}
