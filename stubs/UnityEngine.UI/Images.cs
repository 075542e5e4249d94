// Stand-in for uGUI's RawImage and Image: what they show, as data.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Image : MaskableGraphic { }
}
