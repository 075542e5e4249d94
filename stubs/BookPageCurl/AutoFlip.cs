// Stand-in for AutoFlip of the "Book Page Curl Pro" asset (global namespace): flips the papers of its
// book as data. A flip lasts PageFlipTime; at its end CurrentPaper moves one paper (right to left: +1,
// left to right: -1). StartFlipping flips paper after paper with TimeBetweenPages between them;
// FlipToPage flips until the page shows.
using UnityEngine;

public class AutoFlip : MonoBehaviour
{
    public BookPro ControledBook;
    public float PageFlipTime = 1f;
    public float TimeBetweenPages = 1f;

    /// <summary>How far the running or posed flip is (0..1); 0 when no page is turning.</summary>
    public float FlipProgress { get; private set; }
    public BookUtility.FlipMode Mode { get; private set; }
    public bool IsFlipping { get; private set; }

    bool sequence;
    int target = -1;
    float wait;

    /// <summary>Splits duration over the papers: one flip each, TimeBetweenPages between two flips.</summary>
    public void SetBookFlipTime(float duration, float timeBetweenPages)
    {
        int flips = ControledBook != null ? Mathf.Max(1, ControledBook.papers.Count) : 1;
        TimeBetweenPages = flips > 1 ? Mathf.Min(timeBetweenPages, duration / (flips - 1)) : timeBetweenPages;
        PageFlipTime = Mathf.Max(0f, (duration - TimeBetweenPages * (flips - 1)) / flips);
    }

    /// <summary>Poses the flip at normalizedTime (no motion); at 1 the paper is turned.</summary>
    public void FlipPagePoint(float normalizedTime, BookUtility.FlipMode mode)
    {
        StopFlipping();
        if (!CanFlip(mode) || normalizedTime <= 0)
            return;
        Mode = mode;
        if (normalizedTime >= 1)
            Turn();
        else
            FlipProgress = normalizedTime;
    }

    public void FlipRightPage(float normalizedTime = 0f)
    {
        Begin(BookUtility.FlipMode.RightToLeft, normalizedTime);
    }

    public void FlipLeftPage(float normalizedTime = 0f)
    {
        Begin(BookUtility.FlipMode.LeftToRight, normalizedTime);
    }

    /// <summary>Flips every paper left in that direction: the first from startTime of a flip, after waitingTime.</summary>
    public void StartFlipping(BookUtility.FlipMode mode, float duration, float startTime, float timeBetweenPages, float waitingTime)
    {
        SetBookFlipTime(duration, timeBetweenPages);
        target = -1;
        Mode = mode;
        wait = Mathf.Max(0f, waitingTime);
        FlipProgress = Mathf.Clamp01(startTime);
        IsFlipping = CanFlip(mode);
        sequence = IsFlipping;
    }

    /// <summary>Flips paper after paper until the page of that index (0-based, two a paper) shows.</summary>
    public void FlipToPage(int page)
    {
        StopFlipping();
        if (ControledBook == null)
            return;
        int paper = Mathf.Clamp((page + 1) / 2, 0, ControledBook.papers.Count);
        if (paper == ControledBook.CurrentPaper)
            return;
        Begin(paper > ControledBook.CurrentPaper ? BookUtility.FlipMode.RightToLeft : BookUtility.FlipMode.LeftToRight, 0f);
        target = paper;
    }

    public void StopFlipping()
    {
        IsFlipping = false;
        sequence = false;
        target = -1;
        FlipProgress = 0f;
        wait = 0f;
    }

    void Begin(BookUtility.FlipMode mode, float normalizedTime)
    {
        StopFlipping();
        if (!CanFlip(mode))
            return;
        Mode = mode;
        FlipProgress = Mathf.Clamp01(normalizedTime);
        IsFlipping = true;
    }

    bool CanFlip(BookUtility.FlipMode mode)
    {
        if (ControledBook == null)
            return false;
        return mode == BookUtility.FlipMode.RightToLeft
            ? ControledBook.CurrentPaper < ControledBook.papers.Count
            : ControledBook.CurrentPaper > 0;
    }

    void Turn()
    {
        ControledBook.CurrentPaper += Mode == BookUtility.FlipMode.RightToLeft ? 1 : -1;
        FlipProgress = 0f;
    }

    protected void Update()
    {
        if (!IsFlipping)
            return;
        if (wait > 0)
        {
            wait -= Time.deltaTime;
            return;
        }
        FlipProgress += PageFlipTime > 0 ? Time.deltaTime / PageFlipTime : 1f;
        if (FlipProgress < 1f)
            return;
        Turn();
        IsFlipping = (sequence || (target >= 0 && ControledBook.CurrentPaper != target)) && CanFlip(Mode);
        wait = IsFlipping ? TimeBetweenPages : 0f;
    }
}
