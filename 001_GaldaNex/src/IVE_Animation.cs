/*
 * Moves an object between its resting place in the scene and a spot just in front of the main
 * camera, at a distance where the chosen dimension of its collider fills the view. OnForeground
 * records the current transform as the background pose, works out the foreground pose plus the
 * item's offsets, and loads these as the previous and target poses. Play then calls Set once per
 * physics step until journeyTime has passed. OnBackground targets the stored background pose for
 * the return trip and afterwards reloads the forward trip. Set moves the position along a curve
 * bent by the item's arc vector, and slerps rotation and scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IVE_Animation : MonoBehaviour
{
    /// <summary>
    /// True while Play is looping; Stop and the end of Play clear it, and clearing it ends the
    /// loop.
    /// </summary>
    [SerializeField]
    public bool Playing { get; protected set; }
    /// <summary>
    /// Set and cleared together with Playing everywhere in this class.
    /// </summary>
    public bool Travelling { get; protected set; }
    public enum ForeBack { Foreground, Background };
    public enum ForeSizeMode { Overall, Width, Height };

    /// <summary>
    /// Pose in front of the camera before the item's offsets are added; Position, Rotation and
    /// Scale rebuild the transform from it.
    /// </summary>
    public Vector3 foregroundPos { get; protected set; } = Vector3.zero;
    public Vector3 foregroundRot { get; protected set; } = Vector3.zero;
    public Vector3 foregroundScale { get; protected set; } = Vector3.one;

    /// <summary>
    /// Set interpolates from the previous values to these; SetTargetPoint loads both sets, and Stop
    /// overwrites the target position and rotation with the current transform.
    /// </summary>
    public Vector3 targetPos = Vector3.zero;
    public Quaternion targetRot = Quaternion.identity;
    public Vector3 targetScale = Vector3.one;

    public Vector3 previousPos = Vector3.zero;
    public Quaternion previousRot = Quaternion.identity;
    public Vector3 previousScale = Vector3.one;

    /// <summary>
    /// Subtracted from the path midpoint in Set to give the pivot that the position swings around.
    /// </summary>
    Vector3 arc = Vector3.zero;
    Vector3 backgroundPos = Vector3.zero;
    Quaternion backgroundRot = Quaternion.identity;
    Vector3 backgroundScale = Vector3.one;
    /// <summary>
    /// Foreground pose with the item's offsets applied; this is the actual end point of the forward
    /// trip.
    /// </summary>
    Vector3 firstStepPos = Vector3.zero;
    Quaternion firstStepRot = Quaternion.identity;
    Vector3 firstStepScale = Vector3.one;
    GaldaNex.Foreground foreground = new GaldaNex.Foreground();

    public ForeBack fbStatus = ForeBack.Background;
    public ForeSizeMode foreSizeMod = ForeSizeMode.Overall;
    public float journeyTime = 1.0f;

    public System.Action OnBeginPlay;
    public System.Action OnEndPlay;

    /// <summary>
    /// Uses the selected item's own animation time, and sets the zoom far limit to twice the camera
    /// distance of the trip's end point.
    /// </summary>
    public void OnForeground(IVE_Interaction fi)
    {

        float forgroundDist = OnForeground(fi.selectedItem.Item, fi.selectedItem.Item.foreground.animationTime);

        fi.selectedItem.zoom.Far = forgroundDist * 2f;

        fbStatus = ForeBack.Foreground;
        StartCoroutine(Play());
    }

    /// <summary>
    /// Computes and stores the trip poses without starting the trip, and returns the distance from
    /// the camera to the offset end position.
    /// </summary>
    public float OnForeground(GaldaNex.Item Item, float journeyDuration)
    {
        // Cancels any running trip, so the background pose captured next is wherever the object is
        // now, possibly partway along an earlier path.
        this.Stop();

        this.backgroundPos = this.transform.position;
        this.backgroundRot = this.transform.rotation;
        this.backgroundScale = this.transform.lossyScale;

        this.foreground = Item.foreground;
        this.arc = this.foreground.arc;

        Vector3 colliderSize = Item.colliderSize;
        float dimInUseToSetForeground = 0f;
        // Picks the collider size to fit: the largest axis, the x size or the y size.
        switch (this.foreSizeMod)
        {
            case ForeSizeMode.Overall: dimInUseToSetForeground = Mathf.Max(colliderSize.x, colliderSize.y, colliderSize.z); break;
            case ForeSizeMode.Width: dimInUseToSetForeground = colliderSize.x; break;
            case ForeSizeMode.Height: dimInUseToSetForeground = colliderSize.y; break;
        }
        // Use simple trigonometry rules to define the distance at which the foreground object will appear in front of the camera.
        float heightAtViewpoint = 2.0f * Mathf.Tan(0.5f * Mathf.Deg2Rad * Camera.main.fieldOfView);
        // heightAtViewpoint is the visible height at one unit from the camera, so dividing by it
        // gives the distance at which the size fills the view height. Example: a 60 degree field
        // of view gives 2·tan(30°) ≈ 1.155, so a size of 0.5 lands about 0.433 units away.
        float targetDist = dimInUseToSetForeground / heightAtViewpoint;
        // Visible width is height times aspect, so width-limited cases divide again; with aspect
        // 16/9 the 0.433 becomes about 0.244.
        if (foreSizeMod == ForeSizeMode.Width || (foreSizeMod == ForeSizeMode.Overall && colliderSize.x > colliderSize.y))
            targetDist /= Camera.main.aspect;
        float offset = 0.01f; // So its pivot point doesn't "breathe" in interogation.
        Vector3 targetPos = Camera.main.transform.position + (targetDist + offset) * Camera.main.transform.forward;

        

        this.journeyTime = journeyDuration;

        this.foregroundPos = targetPos;
        // Non-database items take the camera's rotation directly; database items compose the
        // camera rotation with their own local angles.
        if(Item.type != GaldaNex.ItemType.DATABASE )
            this.transform.SetPositionAndRotation(this.foregroundPos, Camera.main.transform.rotation);
        // If DB, preserve the tilt adjustment done so that it appears upright
        else
            this.transform.rotation = Camera.main.transform.rotation * Quaternion.Euler(this.transform.localEulerAngles);
        // The transform is parked at the foreground pose only to read back its rotation and scale;
        // the background pose is restored below.
        this.foregroundRot = this.transform.eulerAngles;
        this.foregroundScale = this.transform.lossyScale;
        this.firstStepPos = this.foregroundPos + this.foreground.offsetPos;
        // The offset rotation is applied in world space after the base rotation, and firstStepRot
        // is read only after it.
        this.transform.Rotate(this.foreground.offsetRot, Space.World); // Pitch, yaw and then roll
        this.firstStepRot = this.transform.rotation;
        this.firstStepScale = Vector3.Scale(this.foregroundScale, this.foreground.offsetScale);

        // Puts the object back so the trip starts from where it sits; only the stored values keep
        // the foreground pose.
        this.transform.SetPositionAndRotation(this.backgroundPos, this.backgroundRot);

        // Book Exception - special Orientation
        if(Item.type == GaldaNex.ItemType.BOOK) {
            
            // Adjust its position so that it will be on the center of the cam view 
            Vector3  differenceVect = Camera.main.transform.right * ((colliderSize.x * 0.5f));
            // Shifts the book right by half its collider width along the camera's right axis;
            // firstStepPos is recomputed because it was derived from the unshifted position.
            this.foregroundPos += differenceVect;
            
            this.firstStepPos = this.foregroundPos + this.foreground.offsetPos;

        }

        this.SetTargetPoint();

        // The returned distance is measured to the offset end point, not to foregroundPos.
        targetDist = Vector3.Distance(this.firstStepPos, Camera.main.transform.position);
        return targetDist;
    }

    /// <summary>
    /// Returns toward the background pose captured by the last OnForeground call, starting from the
    /// current transform.
    /// </summary>
    public void OnBackground(GaldaNex.Item Item)
    {
        this.fbStatus = ForeBack.Background;
        this.arc = Item.foreground.arc;

        this.Stop();
        // Called after Stop, so the previous values are the object's current pose wherever it
        // stopped.
        this.SetTargetPoint(this.backgroundPos, this.backgroundRot, this.backgroundScale);
        StartCoroutine(this.Background());
    }

    private IEnumerator Background()
    {
        yield return null;
        yield return StartCoroutine(this.Play());
        
        // Once home, reloads the background-to-foreground targets so the next Play heads forward
        // again.
        this.SetTargetPoint();

        // Free carousel movement if attached.
        if (IVE_Gesture.carousel) IVE_Gesture.carousel.Attach(false);
    }

    /// <summary>
    /// Position, Rotation and Scale apply an offset relative to the foreground pose instantly, with
    /// no interpolation.
    /// </summary>
    public void Position(GaldaNex.Foreground offset)
    {
        this.transform.position = this.foregroundPos + offset.offsetPos;
    }

    public void Rotation(GaldaNex.Foreground offset)
    {
        this.transform.rotation = Quaternion.Euler(this.foregroundRot);
        this.transform.Rotate(offset.offsetRot, Space.World); // Applies rotation from euler and then rotation to offset its position - cannot be in the same quat.
    }

    public void Scale(GaldaNex.Foreground offset)
    {
        this.transform.localScale = Vector3.Scale(this.foregroundScale, offset.offsetScale);
    }

    /// <summary>
    /// Previous values come from the current transform, unlike the parameterless overload.
    /// </summary>
    private void SetTargetPoint(Vector3 pos, Quaternion rot, Vector3 scale)
    {
        this.previousPos = this.transform.position;
        this.previousRot = this.transform.rotation;
        this.previousScale = this.transform.localScale;
        this.targetPos = pos;
        this.targetRot = rot;
        this.targetScale = scale;
    }

    /// <summary>
    /// Always loads the fixed background-to-first-step trip, whatever the object's current pose.
    /// </summary>
    public void SetTargetPoint()
    {
        this.previousPos = this.backgroundPos;
        this.previousRot = this.backgroundRot;
        this.previousScale = this.backgroundScale;
        this.targetPos = this.firstStepPos;
        this.targetRot = this.firstStepRot;
        this.targetScale = this.firstStepScale;
    }

    /// <summary>
    /// Leaves the object where it is; only target position and rotation are synced to it, and the
    /// target scale keeps its value.
    /// </summary>
    public void Stop()
    {
        this.Travelling = this.Playing = false;
        this.StopAllCoroutines();

        this.targetPos = this.transform.position;
        this.targetRot = this.transform.rotation;
    }

    public IEnumerator Play()
    {
        // Start
        float startTime = Time.time;
        this.Travelling = this.Playing = true;

        this.OnBeginPlay?.Invoke();

        while (this.Playing)
        {
            // Distance moved = time * speed.
            float normalizedTime = this.journeyTime <= 0.0f ? 1.0f : ((Time.time - startTime) / this.journeyTime);
            // Example: with journeyTime 2 and 0.5 s elapsed, t is 0.25; a journeyTime of zero or
            // less jumps straight to 1.
            this.Set(normalizedTime);
            // Wait 1 physics frame.
            yield return new WaitForFixedUpdate();
            // Checked after the wait so the last step snaps exactly to 1 before OnEndPlay fires.
            if (Time.time - startTime >= this.journeyTime)
            {
                this.Set(1);
                this.Travelling = this.Playing = false;
                this.OnEndPlay?.Invoke();
                yield break;
            }
        }

        // Reached only if Playing is cleared while this coroutine keeps running.
        this.Travelling = this.Playing = false;
        this.OnEndPlay?.Invoke();
    }

    /// <summary>
    /// Example: previous (0,0,0), target (2,0,0), arc (0,-1,0) gives center (1,1,0); v0 (-1,-1,0)
    /// and v1 (1,-1,0) slerp at 0.5 to (0,-1.414,0), so the midpoint lands at (1,-0.414,0), bowing
    /// away from the arc direction.
    /// </summary>
    public void Set(float normalizedTime)
    {
        var center = (this.previousPos + this.targetPos) * 0.5f;
        center -= this.arc;
        var v0 = this.previousPos - center;
        var v1 = this.targetPos - center;
        this.transform.position = Vector3.Slerp(v0, v1, normalizedTime);
        this.transform.position += center;

        this.transform.rotation = Quaternion.Slerp(this.previousRot, this.targetRot, normalizedTime);
        this.transform.localScale = Vector3.Slerp(this.previousScale, this.targetScale, normalizedTime);
    }
}
