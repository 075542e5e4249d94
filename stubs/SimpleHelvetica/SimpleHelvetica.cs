// Stand-in for SimpleHelvetica of the Simple Helvetica asset (global namespace): 3D text; GenerateText
// lays its characters out on a line (no meshes), GetCenter gives the middle of that line.
using UnityEngine;

public class SimpleHelvetica : MonoBehaviour
{
    public string Text = "";
    public float CharacterSpacing = 4f;

    float width;

    public void GenerateText()
    {
        width = (Text ?? "").Length * CharacterSpacing;
    }

    /// <summary>The middle of the generated text, from this object's position, in world units.</summary>
    public Vector3 GetCenter()
    {
        return transform.rotation * new Vector3(width * transform.localScale.x / 2f, 0f, 0f);
    }
}
