// Stand-in for BookPro of the "Book Page Curl Pro" asset (global namespace), the base of the program's
// IVE_BookPro: the papers, the current paper (0: closed on the right, papers.Count: closed on the left)
// and the objects AutoFlip reads. The page curl itself is the program's (IVE_BookPro, PageFlipper).
using System.Collections.Generic;
using UnityEngine;

public class BookPro : MonoBehaviour
{
    public List<BookUtility.Paper> papers = new List<BookUtility.Paper>();
    public Transform ClippingPlane;
    public Transform Shadow;
    public Transform ShadowLTR;
    public bool interactable = true;
    public bool pageDragging;

    int currentPaper;

    /// <summary>The paper on the right side of the spine; kept within 0..papers.Count.</summary>
    public virtual int CurrentPaper
    {
        get => currentPaper;
        set => currentPaper = Mathf.Clamp(value, 0, papers.Count);
    }
}
