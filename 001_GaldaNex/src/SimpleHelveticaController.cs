/*
 * Places generated text: the controller's position is kept as a base offset, and each new text
 * moves it by the text's centre.
 */
using UnityEngine;

public class SimpleHelveticaController : MonoBehaviour
{
    public SimpleHelvetica SimpleHelvetica;
    public Vector3 offset;
    void Awake()
    {
        offset = transform.position;
    }
    public void Position(Vector3 pos)
    {
        offset = transform.position = pos;
    }
    public void Scale(Vector3 scale)
    {
        // The incoming scale is reduced tenfold, so (1,1,1) becomes (0.1,0.1,0.1).
        SimpleHelvetica.transform.localScale = scale * 0.1f;
    }
    public void Rotation(Vector3 rot)
    {
        SimpleHelvetica.transform.rotation = Quaternion.Euler(rot);
    }
    public void Text(string text)
    {
        SimpleHelvetica.Text = text;
        SimpleHelvetica.GenerateText();        
        // The stored offset is used rather than the current position, so repeated calls do not
        // pile up shifts.
        transform.position = offset + SimpleHelvetica.GetCenter();
    }
}
