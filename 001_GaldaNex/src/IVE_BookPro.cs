using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The program's book on the page-curl asset's BookPro: the papers (two page objects each), what
/// every page shows (content, two entries a paper: front then back), the scale read from the book
/// file and the page curl driven by PageFlipper, AutoFlip or the mouse while interactable.
/// CurrentPaper is the first paper on the right of the spine: 0 closed on the right, papers.Count
/// closed on the left.
/// </summary>
public class IVE_BookPro : BookPro
{
    public List<BookUtility.Content> content = new List<BookUtility.Content>();
    // Scala del book letta dal file xml
    public Vector3 scale = Vector3.one;
    // Estremi in basso del libro aperto, in coordinate locali: il dorso sta a metà
    public Vector3 EndBottomLeft = new Vector3(-1f, -0.7f, 0f);
    public Vector3 EndBottomRight = new Vector3(1f, -0.7f, 0f);
    public Transform LeftPageShadow;
    public Transform RightPageShadow;
    // Ultima carta che si può girare da destra a sinistra
    public int EndFlippingPaper;

    private BookUtility.FlipMode mode;
    private Vector3 followPoint;

    public override int CurrentPaper
    {
        get => base.CurrentPaper;
        set
        {
            base.CurrentPaper = value;
            UpdatePages();
        }
    }

    /// <summary>
    /// How far the page being turned is, 0..1, from where it was taken to where it lies once turned.
    /// </summary>
    public float FlipProgress
    {
        get
        {
            float width = EndBottomRight.x - EndBottomLeft.x;
            if (!pageDragging || width <= 0)
                return 0f;
            float t = (EndBottomRight.x - followPoint.x) / width;
            return Mathf.Clamp01(mode == BookUtility.FlipMode.RightToLeft ? t : 1f - t);
        }
    }

    private void Awake()
    {
        UpdatePages();
    }

    /// <summary>
    /// Shows the two pages that face the reader (the back of the last paper on the left and the
    /// front of the first on the right) and, while a page is turning, the other side of it.
    /// </summary>
    public void UpdatePages()
    {
        if (!pageDragging)
            HoldTurningPaper(false);
        float half = (EndBottomRight.x - EndBottomLeft.x) / 4f;
        float spine = (EndBottomLeft.x + EndBottomRight.x) / 2f;
        int current = CurrentPaper;
        for (int i = 0; i < papers.Count; i++)
        {
            BookUtility.Paper paper = papers[i];
            bool turning = pageDragging && i == (mode == BookUtility.FlipMode.RightToLeft ? current : current - 1);
            if (paper.Front)
            {
                paper.Front.SetActive(i == current || turning);
                paper.Front.transform.localPosition = new Vector3(spine + half, 0f, -0.001f * (papers.Count - i));
            }
            if (paper.Back)
            {
                paper.Back.SetActive(i == current - 1 || turning);
                paper.Back.transform.localPosition = new Vector3(spine - half, 0f, -0.001f * i);
            }
        }
    }

    /// <summary>
    /// Takes the first paper on the right at the point: starts a right-to-left turn. Refused when no
    /// paper is left on the right.
    /// </summary>
    public void DragRightPageToPoint(Vector3 point, bool external = false)
    {
        if (CurrentPaper >= papers.Count || CurrentPaper > EndFlippingPaper)
            return;
        StartDrag(BookUtility.FlipMode.RightToLeft, point, Shadow);
    }

    /// <summary>
    /// Takes the last paper on the left at the point: starts a left-to-right turn. Refused when the
    /// book is closed on the right.
    /// </summary>
    public void DragLeftPageToPoint(Vector3 point, bool external = false)
    {
        if (CurrentPaper <= 0)
            return;
        StartDrag(BookUtility.FlipMode.LeftToRight, point, ShadowLTR);
    }

    public void UpdateBookRTLToPoint(Vector3 point)
    {
        if (pageDragging && mode == BookUtility.FlipMode.RightToLeft)
            followPoint = point;
    }

    public void UpdateBookLTRToPoint(Vector3 point)
    {
        if (pageDragging && mode == BookUtility.FlipMode.LeftToRight)
            followPoint = point;
    }

    private void StartDrag(BookUtility.FlipMode flipMode, Vector3 point, Transform shadow)
    {
        mode = flipMode;
        followPoint = point;
        pageDragging = true;
        HoldTurningPaper(true);
        if (shadow)
            shadow.gameObject.SetActive(true);
        UpdatePages();
    }

    /// <summary>
    /// The paper being turned lies under the clipping plane while it turns (the timeline reads there
    /// whether a turn is drawing); otherwise every paper lies in the container of the pages.
    /// </summary>
    private void HoldTurningPaper(bool hold)
    {
        if (!ClippingPlane)
            return;
        Transform pages = transform.Find("Pages") ?? transform;
        int turning = mode == BookUtility.FlipMode.RightToLeft ? CurrentPaper : CurrentPaper - 1;
        for (int i = 0; i < papers.Count; i++)
        {
            Transform parent = hold && i == turning ? ClippingPlane : pages;
            foreach (GameObject page in new[] { papers[i].Front, papers[i].Back })
            {
                if (page && page.transform.parent != parent)
                    page.transform.SetParent(parent, false);
            }
        }
    }

    public bool Dragging()
    {
        return pageDragging;
    }

    /// <summary>
    /// Ends the turn in progress with the page turned: one paper passes to the other side.
    /// </summary>
    public void Flip()
    {
        if (!pageDragging)
            return;
        pageDragging = false;
        HideShadows();
        CurrentPaper += mode == BookUtility.FlipMode.RightToLeft ? 1 : -1;
    }

    /// <summary>
    /// Drops the turn in progress: the page falls back where it was.
    /// </summary>
    public void ReleasePage()
    {
        pageDragging = false;
        HideShadows();
        UpdatePages();
    }

    /// <summary>
    /// Stops any turning and closes the book on its first page.
    /// </summary>
    public void Reset()
    {
        AutoFlip flip = GetComponent<AutoFlip>();
        if (flip)
            flip.StopFlipping();
        pageDragging = false;
        HideShadows();
        CurrentPaper = 0;
    }

    private void HideShadows()
    {
        foreach (Transform t in new[] { Shadow, ShadowLTR, LeftPageShadow, RightPageShadow })
        {
            if (t)
                t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The page under the mouse (null when none) and where on it, 0..1 from its bottom-left corner.
    /// </summary>
    public GameObject PageMouseOver(out Vector2 pagePoint)
    {
        pagePoint = Vector2.zero;
        if (!MouseLocalPoint(out Vector3 local))
            return null;
        float spine = (EndBottomLeft.x + EndBottomRight.x) / 2f;
        float pageWidth = (EndBottomRight.x - EndBottomLeft.x) / 2f;
        float height = 2f * Mathf.Abs(EndBottomRight.y);
        if (pageWidth <= 0 || height <= 0)
            return null;
        float v = (local.y - EndBottomRight.y) / height;
        if (v < 0 || v > 1 || local.x < EndBottomLeft.x || local.x > EndBottomRight.x)
            return null;
        if (local.x < spine)
        {
            if (CurrentPaper <= 0)
                return null;
            pagePoint = new Vector2((local.x - EndBottomLeft.x) / pageWidth, v);
            return papers[CurrentPaper - 1].Back;
        }
        if (CurrentPaper >= papers.Count)
            return null;
        pagePoint = new Vector2((local.x - spine) / pageWidth, v);
        return papers[CurrentPaper].Front;
    }

    private bool MouseLocalPoint(out Vector3 local)
    {
        local = Vector3.zero;
        if (Camera.main == null)
            return false;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(transform.forward, transform.position);
        if (!plane.Raycast(ray, out float enter))
            return false;
        local = transform.InverseTransformPoint(ray.GetPoint(enter));
        return true;
    }

    // Girare le pagine con il mouse quando il book è interattivo
    private void OnMouseDown()
    {
        if (!interactable || pageDragging || !MouseLocalPoint(out Vector3 local))
            return;
        if (local.x >= (EndBottomLeft.x + EndBottomRight.x) / 2f)
            DragRightPageToPoint(local);
        else
            DragLeftPageToPoint(local);
    }

    private void OnMouseDrag()
    {
        if (!interactable || !pageDragging || !MouseLocalPoint(out Vector3 local))
            return;
        UpdateBookRTLToPoint(local);
        UpdateBookLTRToPoint(local);
    }

    private void OnMouseUp()
    {
        if (!pageDragging)
            return;
        if (FlipProgress >= 0.5f)
            Flip();
        else
            ReleasePage();
    }
}
