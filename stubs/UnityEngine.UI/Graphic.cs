// Stand-in for uGUI's (com.unity.ugui) Graphic and MaskableGraphic: the base of the drawn UI
// components, holding colour and material (the default UI material when none is set) as data; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Graphic() => UguiSurface.Register();

        public virtual Color color { get; set; } = Color.white;

        static Material defaultUiMaterial;

        Material m_Material;

        /// <summary>The material set, else the default UI material (shader UI/Default) shared by all graphics.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultUiMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
