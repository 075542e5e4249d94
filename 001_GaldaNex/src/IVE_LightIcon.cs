/*
 * Shows a text-labelled sprite icon that turns orange or gray and stays turned toward the main
 * camera.
 */
using TMPro;
using UnityEngine;

public class IVE_LightIcon : MonoBehaviour
{
    public SpriteRenderer Icon;
    public TMP_Text TMPt;

    public void Text(string text)
    {
        TMPt.text = text;
    }

    public void On()
    {
        Icon.color = new Color32(255, 128, 0, 255);
    }

    public void Off()
    {
        Icon.color = Color.gray;
    }

    void LateUpdate()
    {
        // LookAt aims the object's forward axis at the camera, and the 180° turn flips it so the
        // sprite's front faces the viewer.
        transform.LookAt(Camera.main.transform);
        transform.Rotate(0.0f, 180.0f, 0.0f);
    }
}
