using UnityEngine;


// For externally managed flipping
public class PageFlipper : MonoBehaviour {
	
	// Animation duration
	public float duration;
	
	// Current book reference
	public IVE_BookPro book;
	
	// Flip state
	private bool isFlipping;
	
	// Called when the flip is done
	private System.Action finish;
	
	// Auxilliary values for flipping
	private float elapsedTime;
	private float xc;
	private float pageWidth;
	private float pageHeight;
	private BookUtility.FlipMode flipMode;
		
	/// <summary>
	/// Starts a timed flip. startTime is a fraction of the flip, so startTime 0.5 with duration 0.4
	/// resumes 0.2 s in.
	/// </summary>
	public static void FlipPage(IVE_BookPro book, float duration, float startTime, BookUtility.FlipMode mode, System.Action OnComplete) {
		// If the upper drag starts halfway through the book, one of the papers before will have the "cur" flag positively set.
		if(mode == BookUtility.FlipMode.RightToLeft && startTime > 0)
			book.CurrentPaper--;
					
		PageFlipper flipper = GetPageFlipper(book);
		flipper.isFlipping = true;
		// Jump to flip end at next frame
		flipper.duration = duration - Time.deltaTime; 
		flipper.finish = OnComplete;
		flipper.flipMode = mode;
		flipper.elapsedTime = startTime * duration;
		flipper.StartDrag(startTime);
		// A non-positive duration draws the end pose and finishes within this call instead of
		// waiting for FixedUpdate.
		if(duration <= 0)
		{
			flipper.UpdateDrag(flipper.elapsedTime);
			flipper.FlippingFinished();
		}
	}
	
	// Stops current flipping, if any
	public static void Stop(IVE_BookPro book) {
		GetPageFlipper(book).FlippingFinished();		
	}
	
	// Jump to a specific point of the flipping
	public static void FlipPagePoint(IVE_BookPro book, float normalizedTime, BookUtility.FlipMode mode) {
		// Right-to-left needs a paper still ahead; left-to-right needs one behind.
		if(mode == BookUtility.FlipMode.RightToLeft ) {
			if(book.CurrentPaper > book.papers.Count-1)
				return;
		}
		else {
			if(book.CurrentPaper == 0)
				return;
		}
		
		// No Dragging
		if (normalizedTime == 0)
			return;
		
		PageFlipper pageFlipper = GetPageFlipper(book);
		
		pageFlipper.isFlipping = false;
		pageFlipper.flipMode = mode;
		pageFlipper.StartDrag(normalizedTime);
		// The flip is committed only when the point reaches the end.
		if (normalizedTime >= 1)
			pageFlipper.book.Flip();
		
		pageFlipper.book.pageDragging = false;

		// Leaves a static pose: the flipper is disabled and not flipping, so FixedUpdate does not
		// move it and Stop does not finish it.
		pageFlipper.enabled = false;
	}
	
	// Auxilliary functions for flipping
	float XPoint(float normalizedTime) {
		// Right-to-left runs from xc + pageWidth at 0 to xc - pageWidth at 1; left-to-right is
		// mirrored.
		if (this.flipMode == BookUtility.FlipMode.RightToLeft)
			return xc + (0.5f - normalizedTime) * 2 * pageWidth;
		else
			return xc - (0.5f - normalizedTime) * 2 * pageWidth;
	}
	
	// Parabola between the book width endpoints
	// with maximum point pageHeight at xc
	float YPoint(float x) {
		// Gives 0 at x = xc and -pageHeight at x = xc ± pageWidth.
		return -this.pageHeight / (this.pageWidth * this.pageWidth) * (x - xc) * (x - xc);
	}
	
	void StartDrag(float normalizedTime) {
		// Zero is nudged just inside the start edge.
		if (normalizedTime == 0)
			normalizedTime = 0.00001f;
		
		float x = this.XPoint(normalizedTime);
		
		Vector3 point = new Vector3(x, YPoint(x), 0);
		if (this.flipMode == BookUtility.FlipMode.RightToLeft)
			this.book.DragRightPageToPoint(point, true);
		else
			this.book.DragLeftPageToPoint(point, true);
	}
	
	void UpdateDrag(float normalizedTime) {
		float x = this.XPoint(normalizedTime);
		
		Vector3 point = new Vector3(x, YPoint(x), 0);
		
		if (this.flipMode == BookUtility.FlipMode.RightToLeft)
			this.book.UpdateBookRTLToPoint(point);
		else 
			this.book.UpdateBookLTRToPoint(point);
	}
	
	// Returns a PageFlipper object for the current book
	public static PageFlipper GetPageFlipper(IVE_BookPro book) {
		PageFlipper flipper = book.GetComponent<PageFlipper>();
		if (!flipper)
			flipper = book.gameObject.AddComponent<PageFlipper>();
		// Geometry is recomputed on every call, so it follows the book's current end points.
		flipper.enabled = true;
		flipper.book = book;
		
		
		flipper.xc = (book.EndBottomLeft.x + book.EndBottomRight.x)/2;
		// Half the span: ends at x -4 and 4 give xc 0 and pageWidth 4.
		flipper.pageWidth = (book.EndBottomRight.x - book.EndBottomLeft.x)/2;
		flipper.pageHeight = Mathf.Abs(book.EndBottomRight.y);
		return flipper;
	}
	
	// Stop flipping
	void FlippingFinished() {
		if (!this.isFlipping)
			return;
		
		// Flip runs before the callback, so the callback sees the turned page.
		this.book.Flip();
		this.isFlipping = false;
		enabled = false;
		// Execute && reset callback
		if (this.finish != null) {
			this.finish();
			this.finish = null;	
		}
	}
	
	// Update position of the flipper
	void FixedUpdate () {
		if (this.isFlipping) {
			this.elapsedTime += Time.deltaTime;
			if (this.elapsedTime < duration)
				UpdateDrag(this.elapsedTime / duration);
			else
				FlippingFinished();
		}
	}
}
