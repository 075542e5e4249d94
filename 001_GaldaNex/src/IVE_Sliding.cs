/*
 * Turns a list of equally sized image files into one strip texture and shows one image at a time
 * on a material, by setting that texture property's scale to one slot and moving its offset. Page
 * flips are animated as coroutines. Slide owns the strip and the material binding: it saves the
 * material's own texture, scale and offset when bound, and writes them back when another material
 * or null is bound. IVE_Sliding keeps a single Instance, which Slide uses to run its coroutines.
 * SlideEvent works out and applies page targets for a slide or a book track, and SlideSetEvent
 * holds the file list, layout and image needed to rebuild a Slide and put it on an object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the Instance through which Slide's Play, Stop, PlayNext and PlayPrevious start and stop
/// coroutines, so those calls need an IVE_Sliding in the scene.
/// </summary>
public class IVE_Sliding : MonoBehaviour
{
    public static IVE_Sliding Instance { get; private set; }

    protected void Awake()
    {
        // A second IVE_Sliding removes only its own component, not its GameObject, and the first
        // Instance stays in place.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    [System.Serializable]
    public class Slide
    {
        #region PUBLIC_PROPERTIES

        /// <summary>
        /// The material to which apply the album texture (must be a material of a plane object for example)
        /// </summary>
        public Material Material { get; protected set; }
        /// <summary>
        /// The current album layout (could be horizontal or vertical)
        /// </summary>
        public Layout CurrentLayout { get; protected set; }
        /// <summary>
        /// The number of images (paintings) in the album
        /// </summary>
        public int NumFrames { get; protected set; }
        /// <summary>
        /// Texture containing all the slide texture
        /// </summary>
        public Texture2D SlideTexture { get; protected set; }
        #endregion

        #region PUBLIC_FIELDS
        /// <summary>
        /// Index of the current album image (a number in the range [0, this.NumFrames - 1])
        /// </summary>
        public int CurrentFrame;
        #endregion

        #region PRIVATE_FIELDS
        /// <summary>
        /// True only while a material with a usable texture property is bound; Remove and a failed
        /// bind clear it, which also makes Inizialized false.
        /// </summary>
        private bool MaterialSetted;
        /// <summary>
        /// Texture, scale and offset the bound material had before the strip was put on it, written
        /// back when another material or null is bound.
        /// </summary>
        private Texture PreviousMaterialTexture;
        private Vector2 PreviousMaterialTile;
        private Vector2 PreviousMaterialOffset;
        /// <summary>
        /// Name of the material property that receives the strip: _MainTex when the material has
        /// it, else the first texture property of its shader.
        /// </summary>
        private string TexturePropertyName = "";
        /// <summary>
        /// Size of one image; every loaded file must match the first one.
        /// </summary>
        private int FrameWidth, FrameHeight;
        /// <summary>
        /// Decoded frames, filled only during Initialize and destroyed by Clear(false) once they
        /// have been copied into SlideTexture.
        /// </summary>
        private readonly List<Texture2D> textures = new List<Texture2D>();
        /// <summary>
        /// Playing marks a single flip in InternalPlay; PlayingAll marks a whole Play sequence, and
        /// clearing it through Stop(true) ends that sequence before its next flip.
        /// </summary>
        private bool Playing, PlayingAll;
        /// <summary>
        /// Last InternalPlay enumerator, kept so Stop can halt the running flip.
        /// </summary>
        private IEnumerator Coroutine;
        #endregion

        #region PRIVATE_PROPERTIES
        /// <summary>
        /// Guards every navigation method: nothing moves until a material is bound, the strip
        /// exists and it holds at least one frame, which also keeps Slot from dividing by zero.
        /// </summary>
        private bool Inizialized
        {
            get
            {
                return MaterialSetted && SlideTexture != null && NumFrames > 0;
            }
        }
        /// <summary>
        /// The area of the material texture to be displayed for each image
        /// </summary>
        public float Slot
        {
            get
            {
                // Example: with 4 frames each image covers 0.25 of the texture along the layout
                // axis, and that value is both the texture scale and the step between offsets.
                return 1.0f / NumFrames;
            }
        }
        /// <summary>
        /// After any Update, CurrentFrame is the slot under the texture offset, counted from the
        /// texture origin; this converts it to the image index. In UpDown the first image sits in
        /// the top slot, so with 4 frames slot 3 is image 0 and slot 0 is image 3.
        /// </summary>
        public int CurrentLayoutFrame
        {
            get
            {
                if (CurrentLayout == Layout.LeftRight)
                    return CurrentFrame;
                return NumFrames - 1 - CurrentFrame;
            }
        }
        /// <summary>
        /// Both end checks use the image index, so in UpDown the first image is the top slot.
        /// </summary>
        private bool IsFirstFrame
        {
            get
            {
                return CurrentLayoutFrame == 0;
            }
        }
        private bool IsLastFrame
        {
            get
            {
                return CurrentLayoutFrame == NumFrames - 1;
            }
        }
        #endregion

        public Slide() { }
        /// <summary>
        /// Layout is stored before SetMaterial so that Initialize builds the strip in that layout;
        /// SetMaterial binds while no strip exists yet, so the strip only reaches the material once
        /// Initialize finishes.
        /// </summary>
        public Slide(List<string> filePaths, Material material, Layout layout = Layout.LeftRight)
        {
            CurrentLayout = layout;
            SetMaterial(material);
            Initialize(filePaths);
        }

        #region PUBLIC_METHODS

        /// <summary>
        /// Set the layout of the album SlideTexture
        /// </summary>
        /// <param name="layout"></param>
        public void SetLayout(Layout layout)
        {
            // With a strip already built, the frames are not reloaded: its pixels are copied into
            // a scratch texture and rearranged, because the per-file textures were destroyed after
            // the first build.
            if (SlideTexture)
            {
                if (CurrentLayout != layout)
                {
                    // UpDown to LeftRight: row i counted from the bottom holds image
                    // NumFrames-1-i, and it goes to column NumFrames-1-i, which puts image k in
                    // column k.
                    if (CurrentLayout == Layout.UpDown)
                    {
                        // Layout in input is Left to Right
                        Texture2D oldTexture = new Texture2D(FrameWidth, FrameHeight * NumFrames);
                        oldTexture.SetPixels32(SlideTexture.GetPixels32());

                        SlideTexture = new Texture2D(FrameWidth * NumFrames, FrameHeight);
                        for (int i = 0; i < NumFrames; i++)
                        {
                            int imageIndexFlipped = NumFrames - i - 1;
                            Color[] colors = oldTexture.GetPixels(0, FrameHeight * i, FrameWidth, FrameHeight);
                            SlideTexture.SetPixels(FrameWidth * imageIndexFlipped, 0, FrameWidth, FrameHeight, colors);
                        }
                    }
                    else
                    {
                        // Layout in input is Up to Down
                        Texture2D oldTexture = new Texture2D(FrameWidth * NumFrames, FrameHeight);
                        oldTexture.SetPixels32(SlideTexture.GetPixels32());

                        // LeftRight to UpDown: column i holds image i and goes to row
                        // NumFrames-1-i, so image 0 ends in the top row. With 3 frames, column 0
                        // goes to row 2 and column 2 to row 0.
                        SlideTexture = new Texture2D(FrameWidth, FrameHeight * NumFrames);
                        for (int i = 0; i < NumFrames; i++)
                        {
                            int imageIndexFlipped = NumFrames - i - 1;
                            Color[] colors = oldTexture.GetPixels(FrameWidth * i, 0, FrameWidth, FrameHeight);
                            SlideTexture.SetPixels(0, FrameHeight * imageIndexFlipped, FrameWidth, FrameHeight, colors);
                        }
                    }
                    CurrentLayout = layout;
                    SlideTexture.Apply();
                }
                // Runs even when the layout is unchanged, so the material gets the current scale
                // and goes back to the first image.
                ResetMaterial();
                return;
            }

            // No strip yet, so it is built from the decoded frames in textures, which only
            // Initialize fills; this path needs NumFrames to match textures.Count.
            CurrentLayout = layout;
            SlideTexture = (CurrentLayout == Layout.UpDown) ?
                new Texture2D(FrameWidth, FrameHeight * NumFrames) :
                new Texture2D(FrameWidth * NumFrames, FrameHeight);

            Vector2Int pos;
            for (int i = 0; i < NumFrames; i++)
            {
                var pixels = textures[i].GetPixels32();
                pos = Vector2Int.zero;
                // Only the vertical layout uses the flipped index; horizontal frames go in file
                // order from x = 0.
                int imageIndexFixed = NumFrames - i - 1;
                if (CurrentLayout == Layout.UpDown)
                    pos = new Vector2Int(0, FrameHeight * imageIndexFixed);
                else
                    pos = new Vector2Int(FrameWidth * i, 0);

                SlideTexture.SetPixels32(pos.x, pos.y, FrameWidth, FrameHeight, pixels);
            }

            SlideTexture.Apply();
            ResetMaterial();
        }
        public void Remove()
        {
            // Binding null restores the current material's saved texture, scale and offset and
            // clears MaterialSetted; Material still refers to the old material afterwards.
            SetMaterial(null);
        }
        public void SetMaterial(Material material)
        {
            // Rebinding the same material only reapplies the strip and scale and returns to the
            // first image.
            if (MaterialSetted && Material == material)
            {
                ResetMaterial();
                return;
            }
            MaterialSetted = false;

            // Set the previous texture to the previous material
            if (Material)
            {
                // The restore uses the property name found for the old material, before it is
                // replaced.
                Material.SetTexture(TexturePropertyName, PreviousMaterialTexture);
                Material.SetTextureScale(TexturePropertyName, PreviousMaterialTile);
                Material.SetTextureOffset(TexturePropertyName, PreviousMaterialOffset);
            }

            // With null, nothing new is bound and the strip stays off every material.
            if (!material)
                return;

            Material = material;
            TexturePropertyName = GetTexturePropertyName();
            // A material with no texture property is kept as Material but stays unbound, so
            // Inizialized is false and navigation does nothing.
            if (string.IsNullOrEmpty(TexturePropertyName))
                return;

            MaterialSetted = true;
            // The originals are read before ResetMaterial overwrites them with the strip.
            PreviousMaterialTexture = Material.GetTexture(TexturePropertyName);
            PreviousMaterialTile = Material.GetTextureScale(TexturePropertyName);
            PreviousMaterialOffset = Material.GetTextureOffset(TexturePropertyName);
            ResetMaterial();
        }
        public void Initialize(List<string> filePaths)
        {
            // Clear(true) drops any previous strip and frames, so a reload starts from nothing.
            Clear(true);
            foreach (string path in filePaths)
            {
                // Files that do not exist are skipped, so NumFrames can be smaller than
                // filePaths.Count.
                Texture2D tex = LoadImage(path);
                if (tex != null)
                    textures.Add(tex);
            }
            // With no loadable file the slide stays uninitialized.
            if (textures.Count == 0)
            {
                Clear(true);
                return;
            }

            FrameWidth = textures[0].width;
            FrameHeight = textures[0].height;
            // Any size mismatch aborts the whole load and leaves no strip.
            for (int i = 1; i < textures.Count; i++)
            {
                if (textures[i].width != FrameWidth || textures[i].height != FrameHeight)
                {
                    Debug.LogError("L'immagine " + filePaths[i] + " non ha le stesse dimensioni di " + filePaths[0]);
                    Clear(true);
                    return;
                }
            }

            NumFrames = textures.Count;
            // SlideTexture is null here after Clear(true), so SetLayout takes its build path, then
            // ResetMaterial puts the result on the material.
            SetLayout(CurrentLayout);
            // Clear(false) frees the per-file textures but keeps the built strip.
            Clear(false);
        }
        public void GoTo(Page frame)
        {
            if (!Inizialized)
                return;

            // Next and Previous work on the image index and stop at the ends without wrapping;
            // First and Last set it directly. The result is then turned into an offset, and Update
            // recomputes CurrentFrame from it.
            switch (frame)
            {
                case Page.First:
                    CurrentFrame = 0;
                    break;
                case Page.Last:
                    CurrentFrame = NumFrames - 1;
                    break;
                case Page.Next:
                    CurrentFrame = (CurrentLayoutFrame < NumFrames - 1) ? CurrentLayoutFrame + 1 : CurrentLayoutFrame;
                    break;
                case Page.Previous:
                    CurrentFrame = (CurrentLayoutFrame > 0) ? CurrentLayoutFrame - 1 : CurrentLayoutFrame;
                    break;
            }

            // Example, UpDown with 4 frames at image 1: Next gives image 2, the offset becomes
            // (4-1-2)*0.25 = 0.25, and UpdateCurrentFrame sets CurrentFrame to slot 1.
            if (CurrentLayout == Layout.UpDown)
                Update((NumFrames - 1 - CurrentFrame) * Slot);
            else
                Update(CurrentFrame * Slot);
        }
        public void GoTo(int index)
        {
            if (!Inizialized)
                return;

            // Out-of-range indices are ignored rather than clamped.
            if (index < 0 || index >= NumFrames)
                return;

            CurrentFrame = index;
            if (CurrentLayout == Layout.UpDown)
                Update((NumFrames - 1 - CurrentFrame) * Slot);
            else
                Update(CurrentFrame * Slot);
        }
        public void UpdateCurrentFrame()
        {
            float currentOffset = GetCurrentOffset();
            // Flooring means a partial slide reports the lower slot: with 4 frames an offset of
            // 0.6 gives 2.4, so slot 2.
            CurrentFrame = (int)Mathf.Floor(currentOffset / Slot);
        }
        /// <summary>
        /// Reads only the axis the layout slides along; Update sets the other axis to 0.
        /// </summary>
        float GetCurrentOffset()
        {
            Vector2 currentOffset = Material.GetTextureOffset(TexturePropertyName);
            if (CurrentLayout == Layout.UpDown)
                return currentOffset.y;
            return currentOffset.x;
        }
        #endregion

        #region PRIVATE_METHODS
        private void Update(float offset)
        {
            // Clamping keeps the offset between 0 and one full texture width or height.
            offset = Mathf.Clamp01(offset);

            if (CurrentLayout == Layout.UpDown)
                Material.SetTextureOffset(TexturePropertyName, new Vector2(0.0f, offset));
            else
                Material.SetTextureOffset(TexturePropertyName, new Vector2(offset, 0.0f));

            // Keeps CurrentFrame in step with the offset after every move.
            UpdateCurrentFrame();
        }
        private void Clear(bool destroySlideShowTexture)
        {
            if (destroySlideShowTexture)
            {
                // Destroying the strip also resets NumFrames, which keeps Inizialized false until
                // a new strip is built.
                Destroy(SlideTexture);
                SlideTexture = null;
                NumFrames = 0;
            }

            foreach (Texture2D t in textures)
                Destroy(t);

            textures.Clear();

            // Asks Unity to release assets that are no longer referenced after the destroys above.
            Resources.UnloadUnusedAssets();
        }
        /// <summary>
        /// Does nothing until the slide is initialized. Then it puts the strip on the material,
        /// shrinks the scale to one slot along the layout axis and shows the first image.
        /// </summary>
        private void ResetMaterial()
        {
            if (Inizialized)
            {
                Material.SetTexture(TexturePropertyName, SlideTexture);

                if (CurrentLayout == Layout.UpDown)
                    Material.SetTextureScale(TexturePropertyName, new Vector2(1.0f, Slot));
                else
                    Material.SetTextureScale(TexturePropertyName, new Vector2(Slot, 1.0f));

                GoTo(Page.First);
            }
        }
        /// <summary>
        /// Returns null only when the file does not exist; LoadImage replaces the 2x2 size with the
        /// decoded image size when it succeeds.
        /// </summary>
        private Texture2D LoadImage(string path)
        {
            Texture2D tex = null;
            if (System.IO.File.Exists(path))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(path);
                tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
            }
            return tex;
        }
        private string GetTexturePropertyName()
        {
            if (Material == null)
                return null;
            if (Material.HasTexture("_MainTex"))
                return "_MainTex";

            Shader shader = Material.shader;
            for (int i = 0; i < shader.GetPropertyCount(); i++)
            {
                string propertyName = shader.GetPropertyName(i);
                if (shader.GetPropertyType(i) == UnityEngine.Rendering.ShaderPropertyType.Texture)
                    return propertyName;
            }
            return null;
        }
        #endregion

        #region TIMELINE_METHODS
        /// <summary>
        /// Plays a whole sequence of flips for a timeline event, resuming at normalizedTime. Any
        /// running single flip is stopped first, with Stop(true) also ending an earlier sequence. A
        /// zero-length event, or a time at or past the end, jumps straight to the final page for
        /// the play direction. Otherwise IVE_Timeline supplies the start image, the wait before the
        /// next flip, each flip's duration and how far into the first flip to start.
        /// </summary>
        public IEnumerator Play(GaldaNex.Event e, float normalizedTime)
        {
            if (!Inizialized)
                yield break;

            if (Playing)
                yield return Instance.StartCoroutine(Stop(true));

            if (e.Duration <= 0 || normalizedTime >= 1)
            {
                if (e.SlideEvent.PlayDirection == Direction.FromFirstToLast)
                    GoTo(Page.Last);
                else
                    GoTo(Page.First);

                yield break;
            }

            PlayingAll = true;

            IVE_Timeline.DataFromFrameAndTime data = IVE_Timeline.Instance.SlidePlayPoint(e, normalizedTime);

            // startFrame is an image index; CurrentFrame gets its slot directly, without Update,
            // so InternalPlay starts from that slot even though the offset has not moved yet.
            CurrentFrame = (CurrentLayout == Layout.UpDown) ? NumFrames - 1 - data.startFrame : data.startFrame;

            yield return new WaitForSeconds(data.waitingTime);

            // Number of flips left. Forward from image 1 of 5 this is 5-1-1 = 3 (1 to 2, 2 to 3, 3
            // to 4); backward from image 1 it is 1.
            int maxIndex;
            if (e.SlideEvent.PlayDirection == Direction.FromFirstToLast)
                maxIndex = NumFrames - 1 - data.startFrame;
            else
                maxIndex = data.startFrame;

            for (int i = 0; i < maxIndex; i++)
            {
                // Stop(true) clears PlayingAll, which ends the sequence before the next flip.
                if (!PlayingAll)
                    break;

                if (e.SlideEvent.PlayDirection == Direction.FromFirstToLast)
                    yield return Instance.StartCoroutine(PlayNext(data.flipPageDuration, data.startTime));
                else
                    yield return Instance.StartCoroutine(PlayPrevious(data.flipPageDuration, data.startTime));

                // Only the first flip resumes part-way; later ones start from their beginning.
                data.startTime = 0.0f;

                // No pause follows the last flip.
                if (i < maxIndex - 1)
                    yield return new WaitForSeconds(e.SlideEvent.TimeBetweenPages);
            }

            // Snaps to the end page so the final state does not depend on frame timing.
            if (e.SlideEvent.PlayDirection == Direction.FromFirstToLast)
                GoTo(Page.Last);
            else
                GoTo(Page.First);

            PlayingAll = false;
        }
        /// <summary>
        /// Halts the single flip held in Coroutine but not a running Play sequence, which only sees
        /// a cleared PlayingAll at its next loop check. After one frame, CurrentFrame is rebuilt
        /// from wherever the offset stopped.
        /// </summary>
        public IEnumerator Stop(bool all = false)
        {
            if (Coroutine != null)
                Instance.StopCoroutine(Coroutine);

            Playing = false;

            if (all)
                PlayingAll = false;

            yield return null;
            UpdateCurrentFrame();
        }
        /// <summary>
        /// Blocks only at the first image, and only when the offset already sits on that image's
        /// slot, so a half-done slide back from the first image can still be finished. In UpDown
        /// the first image is slot NumFrames-1, hence the comparison with CurrentFrame * Slot.
        /// </summary>
        public bool CanSlideBackward()
        {
            if (IsFirstFrame)
            {
                float currentOffset = GetCurrentOffset();
                if (CurrentLayout == Layout.LeftRight)
                {
                    if (currentOffset <= 0.0f)
                        return false;
                }
                else
                {
                    if (currentOffset >= CurrentFrame * Slot)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Mirror of CanSlideBackward at the last image: in LeftRight that is the highest slot, in
        /// UpDown slot 0.
        /// </summary>
        public bool CanSlideForward()
        {
            if (IsLastFrame)
            {
                float currentOffset = GetCurrentOffset();
                if (CurrentLayout == Layout.LeftRight)
                {
                    if (currentOffset >= CurrentFrame * Slot)
                        return false;
                }
                else
                {
                    if (currentOffset <= 0.0f)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Steps back one image, animated over duration seconds from startTime, a 0 to 1 fraction
        /// of the flip. Going back lowers the x offset in LeftRight and raises the y offset in
        /// UpDown, because the first image is at the left or at the top. A zero duration or a
        /// finished startTime steps at once.
        /// </summary>
        public IEnumerator PlayPrevious(float duration, float startTime)
        {
            if (!Inizialized)
                yield break;

            if (Playing)
                yield return Instance.StartCoroutine(Stop());

            if (CanSlideBackward() == false)
                yield break;

            if (duration <= 0 || startTime >= 1)
            {
                GoTo(Page.Previous);
                yield break;
            }

            bool decreaseOffset = CurrentLayout == Layout.LeftRight;
            Coroutine = InternalPlay(duration, startTime, decreaseOffset);
            yield return Instance.StartCoroutine(Coroutine);
        }
        /// <summary>
        /// Same as PlayPrevious in the other direction: the x offset rises in LeftRight and the y
        /// offset falls in UpDown.
        /// </summary>
        public IEnumerator PlayNext(float duration, float startTime)
        {
            if (!Inizialized)
                yield break;

            if (Playing)
                yield return Instance.StartCoroutine(Stop());

            if (CanSlideForward() == false)
                yield break;

            if (duration <= 0 || startTime >= 1)
            {
                GoTo(Page.Next);
                yield break;
            }

            bool decreaseOffset = CurrentLayout == Layout.UpDown;
            Coroutine = InternalPlay(duration, startTime, decreaseOffset);
            yield return Instance.StartCoroutine(Coroutine);
        }
        /// <summary>
        /// Moves the offset by one Slot from the current slot as t goes from startTime to 1, then
        /// sets the exact end offset, because t on the last frame usually passes 1.
        /// </summary>
        IEnumerator InternalPlay(float duration, float startTime, bool decreaseOffset)
        {
            Playing = true;

            float startOffset = CurrentFrame * Slot;
            // Outside a Play sequence, CurrentFrame comes from flooring the offset, so after a
            // partial move down it already names the destination slot; adding one Slot restores
            // the start. With 4 frames, slot 2 moved down 0.3 of a slot gives offset 0.425, which
            // floors to slot 1, and startOffset goes back to 0.5.
            if (!PlayingAll & decreaseOffset && startTime > 0.0f)
                startOffset += Slot;

            float t = startTime;
            int sign = decreaseOffset ? -1 : 1;
            while (t < 1.0f)
            {
                // Progress follows real frame time, so a 0.5 second flip at 60 frames per second
                // takes about 30 steps.
                t += Time.deltaTime / duration;

                float offset = startOffset + Slot * t * sign;
                Update(offset);
                yield return null;
            }
            Update(startOffset + Slot * sign);

            Playing = false;
        }
        /// <summary>
        /// Places the slide part-way between startframe, an image index clamped to the valid range,
        /// and its neighbour in the given direction; normalizedTime is the fraction of one slot.
        /// Example, LeftRight with 4 frames: startframe 1, forward, 0.5 gives offset 0.25 + 0.125 =
        /// 0.375. At the end image for the direction it stays on startframe.
        /// </summary>
        public void SetTime(int startframe, float normalizedTime, bool goingForward)
        {
            if (!Inizialized)
                return;

            startframe = Mathf.Clamp(startframe, 0, NumFrames - 1);

            GoTo(startframe);

            if (IsLastFrame && goingForward)
                return;

            if (IsFirstFrame && !goingForward)
                return;

            bool decreaseOffset;
            if (goingForward)
            {
                if (CurrentLayout == Layout.UpDown)
                    decreaseOffset = true;
                else
                    decreaseOffset = false;
            }
            else
            {
                if (CurrentLayout == Layout.UpDown)
                    decreaseOffset = false;
                else
                    decreaseOffset = true;
            }

            float currentOffset = GetCurrentOffset();
            if (decreaseOffset)
                Update(currentOffset - Slot * normalizedTime);
            else
                Update(currentOffset + Slot * normalizedTime);
        }
        #endregion
    }

    #region TIMELINE_PUBLIC_CLASSES
    // SlideEvent
    public class SlideEvent
    {
        #region FIELDS
        public Page OrdinalPage = Page.Next;
        public bool PageToggle = true;
        #endregion

        #region PROPERTIES
        public Direction PlayDirection;
        public float TimeBetweenPages;
        public int PageNumber;
        public int StartPage;
        #endregion

        #region METHOD
        /// <summary>
        /// Records startPage and returns the page the event leads to from it, for a slide or a book
        /// track. If that track's slide or book is missing, StartPage is left unchanged and
        /// startPage comes back as is. The result is held at 0 or above but has no upper bound
        /// here.
        /// </summary>
        public int SetStartPage(int startPage, GaldaNex.Event e)
        {
            Slide slide = e.GetSlide;
            IVE_BookPro book = e.GetBook;
            if (e.Track.Type == GaldaNex.TrackType.Slide && slide == null)
                return startPage;
            if (e.Track.Type == GaldaNex.TrackType.Book && book == null)
                return startPage;

            StartPage = startPage;
            int numPage = startPage;
            if (e.Type == GaldaNex.EventType.NextPage)
            {
                numPage++;
            }
            else if (e.Type == GaldaNex.EventType.PreviousPage)
            {
                numPage--;
            }
            else if (e.Type == GaldaNex.EventType.GoToPage)
            {
                if (PageToggle)
                {
                    switch (OrdinalPage)
                    {
                        case Page.Next:
                            numPage++;
                            break;
                        case Page.Previous:
                            numPage--;
                            break;
                        case Page.First:
                            numPage = 0;
                            break;
                        case Page.Last:
                            // Slides count images from 0, so the last is NumFrames-1; books use
                            // papers.Count, the same end value GoTo(IVE_BookPro) uses for Last.
                            if (e.Track.Type == GaldaNex.TrackType.Slide)
                                numPage = slide.NumFrames - 1;
                            else if (e.Track.Type == GaldaNex.TrackType.Book)
                                numPage = book.papers.Count;
                            break;
                    }
                }
                else
                {
                    numPage = PageNumber;
                }
            }
            else if (e.Type == GaldaNex.EventType.PlayPages)
            {
                if (PlayDirection == Direction.FromFirstToLast)
                {
                    if(e.Track.Type == GaldaNex.TrackType.Slide)
                        numPage = slide.NumFrames - 1;
                    else if(e.Track.Type == GaldaNex.TrackType.Book)
                        numPage = book.papers.Count;
                }
                else
                    numPage = 0;
            }

            return Mathf.Max(0, numPage);
        }
        /// <summary>
        /// Applies the event's target to the object its track type names; other track types do
        /// nothing.
        /// </summary>
        public void GoTo(GaldaNex.Event e)
        {
            if (e.Track.Type == GaldaNex.TrackType.Slide)
                GoTo(e.GetSlide);
            else if (e.Track.Type == GaldaNex.TrackType.Book)
                GoTo(e.GetBook);
        }
        void GoTo(Slide slide)
        {
            if (slide == null)
                return;

            // PageToggle chooses between an end or relative target (OrdinalPage) and an absolute
            // PageNumber.
            if (PageToggle)
                slide.GoTo(OrdinalPage);
            else
                slide.GoTo(PageNumber);
        }
        void GoTo(IVE_BookPro book)
        {
            if (book == null)
                return;

            if (PageToggle)
            {
                // CurrentPaper runs from 0 to papers.Count; Next and Previous stop at those
                // limits, while PageNumber is assigned without a check.
                switch (OrdinalPage)
                {
                    case Page.First:
                        book.CurrentPaper = 0;
                        break;
                    case Page.Last:
                        book.CurrentPaper = book.papers.Count;
                        break;
                    case Page.Next:
                        if (book.CurrentPaper < book.papers.Count)
                            book.CurrentPaper++;
                        break;
                    case Page.Previous:
                        if (book.CurrentPaper > 0)
                            book.CurrentPaper--;
                        break;
                }
            }
            else
            {
                book.CurrentPaper = PageNumber;
            }
            book.UpdatePages();
        }
        #endregion

        /// <summary>
        /// Copies every setting except StartPage, which SetStartPage derives.
        /// </summary>
        public void CopyFrom(SlideEvent other)
        {
            OrdinalPage = other.OrdinalPage;
            PageNumber = other.PageNumber;
            PageToggle = other.PageToggle;
            PlayDirection = other.PlayDirection;
            TimeBetweenPages = other.TimeBetweenPages;
        }
        public override bool Equals(object obj)
        {
            SlideEvent other = obj as SlideEvent;
            if (other == null)
                return false;

            // Equality ignores StartPage and compares only the page setting that PageToggle
            // selects, so two events with different PageNumber still match while both use
            // OrdinalPage.
            if (PageToggle != other.PageToggle || PlayDirection != other.PlayDirection || TimeBetweenPages != other.TimeBetweenPages)
                return false;

            if (PageToggle)
            {
                if (OrdinalPage != other.OrdinalPage)
                    return false;
            }
            else
            {
                if (PageNumber != other.PageNumber)
                    return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    // SlideSetEvent
    [System.Serializable]
    public class SlideSetEvent
    {
        #region FIELDS
        /// <summary>
        /// For Book, CopyFrom copies only the settings and never builds a slide.
        /// </summary>
        public GaldaNex.TrackType Type = GaldaNex.TrackType.Slide;
        public List<string> FilePaths = new List<string>();
        public Layout Layout;
        public Slide Slide = new Slide();
        public GaldaNex.Image Image = new GaldaNex.Image();
        #endregion

        #region METHODS
        /// <summary>
        /// Rebuilds Slide from FilePaths on the material currently on Image's object, hands the
        /// finished strip to Image, then calls RemoveFromObject.
        /// </summary>
        public void Create()
        {
            Slide = new Slide(FilePaths, Image.CurrentObjectMaterial, Layout);
            SetTexture();
            Image.RemoveFromObject();
        }
        public void SetTexture()
        {
            Image.SetTexture(Slide.SlideTexture);
        }
        /// <summary>
        /// The strip is given to Image before ApplyOnObject, and the slide then binds to whatever
        /// material the object has at that point and shows image 0.
        /// </summary>
        public void Apply()
        {
            SetTexture();
            Image.ApplyOnObject();
            Slide.SetMaterial(Image.CurrentObjectMaterial);
            Slide.GoTo(0);
        }
        public void Remove()
        {
            Image.RemoveFromObject();
            Slide.Remove();
        }
        #endregion

        /// <summary>
        /// The paths are copied into this event's own list, not shared. For types other than Book,
        /// the image settings are copied and Create reloads every file from disk.
        /// </summary>
        public void CopyFrom(SlideSetEvent other)
        {
            Layout = other.Layout;
            FilePaths.Clear();
            foreach(string path in other.FilePaths)
            {
                FilePaths.Add(path);
            }
            Type = other.Type;
            if (Type == GaldaNex.TrackType.Book)
                return;

            Image.CopyFrom(other.Image);
            Create();
        }
        /// <summary>
        /// Order matters: the same paths in another order are not equal.
        /// </summary>
        public bool EqualsFilePaths(List<string> other)
        {
            if (FilePaths.Count != other.Count)
                return false;

            for(int i = 0; i < FilePaths.Count; i++)
            {
                if (other[i] != FilePaths[i])
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Compares the files, the image, the stored Layout, and the built slide's material and
        /// layout.
        /// </summary>
        public override bool Equals(object obj)
        {
            SlideSetEvent other = obj as SlideSetEvent;
            if (other == null)
                return false;

            if (!EqualsFilePaths(other.FilePaths))
                return false;

            if (!Image.Equals(other.Image))
                return false;

            if (Layout != other.Layout || Slide.Material != other.Slide.Material || Slide.CurrentLayout != other.Slide.CurrentLayout)
                return false;

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public enum Direction
    {
        FromFirstToLast,
        FromLastToFirst
    }
    /// <summary>
    /// LeftRight places image k in column k counted from the left of the strip; UpDown places image
    /// 0 in the top row.
    /// </summary>
    public enum Layout
    {
        LeftRight,
        UpDown
    }
    /// <summary>
    /// First and Last are absolute; for slides, Next and Previous move one image and stop at the
    /// ends.
    /// </summary>
    public enum Page
    {
        First,
        Last,
        Next,
        Previous
    }
    #endregion
}
