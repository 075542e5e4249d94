// Stand-in for TextMesh Pro's (com.unity.textmeshpro) text components: TMP_Text and its 3D
// (TextMeshPro) and UI (TextMeshProUGUI) forms, holding text, size, colour and material as data.
// The preferred height is the plain line count times the font size; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        Material sharedMaterial;

        public virtual string text { get; set; } = "";

        public float fontSize { get; set; } = 36f;

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        /// <summary>The component's own material instance, made on first use.</summary>
        public Material fontMaterial
        {
            get => sharedMaterial ?? (sharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field")));
            set => sharedMaterial = value;
        }

        public float preferredHeight => string.IsNullOrEmpty(text) ? 0f : text.Split('\n').Length * fontSize;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
