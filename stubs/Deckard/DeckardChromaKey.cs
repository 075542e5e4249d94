// Stand-in for DeckardChromaKey of the Deckard chroma-key asset (global namespace): the key material,
// its extra filter passes, the plane it renders on and its source (a video player or a texture); it
// holds them and keys nothing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class DeckardChromaKey : MonoBehaviour
{
    public enum SourceType
    {
        InputVideo,
        InputRenderTexture,
        InputTexture
    }

    public SourceType sourceType = SourceType.InputVideo;
    public Material chromaMat;
    public List<Material> filterPasses = new List<Material>();
    public Transform projectionPlane;
    public VideoPlayer inputVideo;
    public Texture rtTextureInput;
}
