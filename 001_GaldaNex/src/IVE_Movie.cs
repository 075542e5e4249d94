/*
 * Wraps a Unity VideoPlayer for one scene item. Init routes sound through an AudioSource on a
 * mixer group and hooks up error and quit handlers and the renderer. SetUrl starts an asynchronous
 * prepare. When it completes, a coroutine sets the aspect ratio and creates the overlay texture.
 * It then seeks to the start time, offers to recode a file that fails validation, and only then
 * sets Prepared. EditedMovie is a working copy of the item's movie settings that Reset restores.
 * ApplyUrl and ReplaceMovie write a changed URL back to the item and the scene file.
 */
using Klak.Ndi;
using Rug.Osc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using UnityEngine;
using Application = UnityEngine.Application;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class IVE_Movie : MonoBehaviour
{
    public VideoPlayer MoviePlayer;
    public bool Prepared { get; protected set; }
    public bool HasError { get; protected set; }
    public GaldaNex.Item Item { get; protected set; }
    public GaldaNex.Movie OriginalMovie { get { return Item.movie; } }
    /// <summary>
    /// Working copy of the movie settings: Reset overwrites it from OriginalMovie, and Rewind and
    /// FirstFrame read movieStartTime from it.
    /// </summary>
    public GaldaNex.Movie EditedMovie = new GaldaNex.Movie();
    bool Initialized;
    MeshRenderer Renderer;
    string Error = "";
    /// <summary>
    /// Keeps the validation dialog in FirstFrame to one showing per component, even after later
    /// SetUrl calls prepare a new file.
    /// </summary>
    bool firstFrameErrorNotified;
    public void EnableRenderer(bool mode) { Renderer.enabled = mode; }
    /// <summary>
    /// Reading Length while unprepared returns 0 and, through IsPrepared, also starts a prepare.
    /// </summary>
    public double Length { get { return IsPrepared() ? MoviePlayer.length : 0; } }
    public double GetTime { get { return MoviePlayer.time; } }
    public string ItemUrl { get { return IVE_Main.manager.GetFullPath(Item.path); } }
    public bool UrlChanged
    {
        // Both paths are normalised to the alternate separator, so "a\b.mp4" and "a/b.mp4" compare
        // equal.
        get { return ItemUrl.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) != MoviePlayer.url.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
    }
    public void SetItem(GaldaNex.Item source)
    {
        // Item is taken from the sibling IVE_Item on first use; later calls copy into that same
        // object instead of replacing it.
        if (Item == null) Item = GetComponent<IVE_Item>().Item;
        if (source != null) Item.CopyFrom(source, false);
    }
    public void SetUrl(string url)
    {
        if (!Initialized) Init();

        // Setting the current URL again returns before the flags are reset, so no new prepare
        // starts.
        if (url == MoviePlayer.url) return;
        Error = "";
        HasError = Prepared = false;
        MoviePlayer.url = url;
        // Audio stays muted while preparing; Play unmutes track 0.
        MoviePlayer.SetDirectAudioMute(0, true);
        // Subscribed on each SetUrl and removed inside PrepareCompleted, so each prepare triggers
        // the completion coroutine once.
        MoviePlayer.prepareCompleted += PrepareCompleted;
        MoviePlayer.Prepare();
    }

    public void Init()
    {
        if (!TryGetComponent<AudioSource>(out var audioSource)) audioSource = gameObject.AddComponent<AudioSource>();
        // Only the first element of the tuple returned for the item's gain is used, as the mixer
        // group.
        var group = RecordingManager.Instance.GetGroup(Item.movie.gain).Item1;
        audioSource.outputAudioMixerGroup = group;
        audioSource.volume = Item.movie.volume;
        audioSource.mute = false;
        audioSource.playOnAwake = false;
        if (!TryGetComponent<AudioMeter>(out var rms)) gameObject.AddComponent<AudioMeter>();
        MoviePlayer.playOnAwake = true;
        MoviePlayer.waitForFirstFrame = false;
        MoviePlayer.isLooping = Item.movie.loop;
        MoviePlayer.skipOnDrop = true;
        MoviePlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        MoviePlayer.SetTargetAudioSource(0, audioSource);
        MoviePlayer.errorReceived += ErrorReceived;
        // The quit hook stops the player and returns true, so it never blocks quitting.
        Application.wantsToQuit += WantsToQuit;
        GetRenderer();
        // Reset uses Renderer and EditedMovie, so it runs after GetRenderer; Initialized is set
        // last.
        Reset();
        Initialized = true;
    }

    bool WantsToQuit()
    {
        if (MoviePlayer != null) MoviePlayer.Stop();
        return true;
    }

    private void GetRenderer()
    {
        // Lookup order: a MeshRenderer on this object, then the player's target renderer, then one
        // on the player's own object.
        if (!TryGetComponent(out Renderer))
            if (MoviePlayer.targetMaterialRenderer)
                Renderer = MoviePlayer.targetMaterialRenderer.GetComponent<MeshRenderer>();
            else
                Renderer = MoviePlayer.GetComponent<MeshRenderer>();
    }
    /// <summary>
    /// With setState, playOnAwake off leads to Stop, which pauses and rewinds; playOnAwake with
    /// loop leads to Play; playOnAwake without loop leads to Pause.
    /// </summary>
    public void ResetApplyOn(bool setState)
    {
        if (OriginalMovie == null) return;
        OriginalMovie.Reset();
        if (!setState) return;
        if (!OriginalMovie.playOnAwake) Stop();
        else if (OriginalMovie.loop) Play();
        else Pause();

    }

    /// <summary>
    /// Hides the renderer while the movie is still to be applied, and makes the player draw into
    /// that same renderer.
    /// </summary>
    public void Reset()
    {
        Item.foreground = new GaldaNex.Foreground();
        EditedMovie.CopyFrom(OriginalMovie);
        GetRenderer();
        Renderer.enabled = !EditedMovie.ToBeApplied;
        MoviePlayer.targetMaterialRenderer = Renderer;
    }

    public void ResetUrl()
    {
        if (UrlChanged) SetUrl(ItemUrl);
    }
    public void ApplyUrl()
    {
        if (UrlChanged) Item.path = MoviePlayer.url;
    }

    public void SetVolume(float volume)
    {
        // Without a target AudioSource the call does nothing.
        var audioSource = MoviePlayer.GetTargetAudioSource(0);
        if (audioSource == null) return;
        audioSource.volume = volume;
    }

    void PrepareCompleted(VideoPlayer a)
    {
        MoviePlayer.prepareCompleted -= PrepareCompleted;
        StartCoroutine(OnPrepareCompleted());
    }
    void ErrorReceived(VideoPlayer a, string message)
    {
        // The error is recorded on the item together with its description; Prepared is not
        // changed.
        Error = message;
        Item.error = Error + Environment.NewLine + Item.Description();
        Debug.LogError(Error);
        HasError = true;
    }

    void OnEnable()
    {
        // Init sets the player to play on awake, so re-enabling the object pauses it unless the
        // item asks to play on awake.
        if (Initialized && !Item.movie.playOnAwake) MoviePlayer.Pause();
    }
    bool IsPrepared()
    {
        if (!MoviePlayer.gameObject.activeInHierarchy) return false;
        // Side effect: an unprepared player is told to prepare, and callers get false this time.
        if (!MoviePlayer.isPrepared) { MoviePlayer.Prepare(); return false; }
        return true;
    }
    public bool Play()
    {
        if (!IsPrepared()) return false;
        MoviePlayer.SetDirectAudioMute(0, false);
        MoviePlayer.Play();
        return true;
    }
    public void PrepareAndPlay() { StartCoroutine(PrepareAndPlayCoroutine()); }
    IEnumerator PrepareAndPlayCoroutine()
    {
        yield return new WaitUntil(() => MoviePlayer.gameObject.activeInHierarchy);
        yield return new WaitUntil(() => MoviePlayer.isActiveAndEnabled);
        MoviePlayer.Prepare();
        yield return new WaitUntil(() => MoviePlayer.isPrepared);
        yield return null;
        // ResetApplyOn may stop or pause, yet the following step starts playback if the player is
        // not playing.
        ResetApplyOn(true);
        yield return null;
        if (!MoviePlayer.isPlaying) MoviePlayer.Play();
    }
    public bool Pause()
    {
        if (!IsPrepared()) return false;
        MoviePlayer.Pause();
        // Also ends the slider-update coroutine started by Play(controller).
        if (OnPlayAction != null) StopCoroutine(OnPlayAction);
        return true;
    }

    public void Stop()
    {
        Pause();
        Rewind();
    }
    public double SetTime(double time)
    {
        return MovieUtils.Instance.SetTime(MoviePlayer, time);
    }
    public void SetFrame(double time)
    {
        MovieUtils.Instance.SetFrame(MoviePlayer, time);
    }

    public void Rewind()
    {
        SetTime(EditedMovie.movieStartTime);
    }

    /// <summary>
    /// For example, a 10 s movie with 250 frames gives 0.04 s per frame.
    /// </summary>
    double FrameTime { get { return MoviePlayer.length / MoviePlayer.frameCount; } }
    public double NextFrame()
    {
        // Moves forward four frame durations; at 0.04 s per frame that is 0.16 s. PreviosFrame
        // steps back one.
        return SetTime(MoviePlayer.time + 4 * FrameTime);
    }
    public double PreviosFrame()
    {
        return SetTime(MoviePlayer.time - FrameTime);
    }

    IEnumerator OnPrepareCompleted()
    {
        yield return null;
        // Waits a frame before reading the texture. The ratio is only set when the movie is not
        // applied onto an object and the height is above zero, which avoids dividing by zero.
        if (!EditedMovie.applyOnObject && MoviePlayer.texture.height > 0) SetRatio();
        IVE_Main.IVE_Loader.CreateOverlayTexture(gameObject, Item.Ratio.x);
        yield return StartCoroutine(FirstFrame());
        Prepared = true;
    }

    IEnumerator FirstFrame()
    {
        // The renderer is shown only after the seek to the start time finishes, so the first
        // visible frame is the start frame.
        yield return StartCoroutine(MovieUtils.Instance.WaitForSetTime(MoviePlayer, EditedMovie.movieStartTime));
        Renderer.enabled = !EditedMovie.ToBeApplied;
        if (!firstFrameErrorNotified)
        {
            if (!MovieUtils.Instance.Validate(MoviePlayer.url))
            {
                var msgbox = MovieUtils.Instance.CodifyMsg(MoviePlayer.url, "item " + Item.id);
                // On Yes, FFmpeg recodes the file and ReplaceMovie receives the recoded path.
                if (msgbox == DialogResult.Yes) FFmpeg.MovieRecoding(MoviePlayer.url, ReplaceMovie);
            }
            firstFrameErrorNotified = true;
        }
    }

    /// <summary>
    /// Loads the recoded file and stores its path in the item. It then swaps the item's element in
    /// the scene XML for a fresh one and saves; if the element is missing, a message is shown and
    /// nothing is saved.
    /// </summary>
    void ReplaceMovie(string recoded)
    {
        SetUrl(recoded);
        ApplyUrl();
        var oldElement = IVE_Main.manager.GetCurrentSceneItemElement(Item.id);
        if (oldElement == null) { Engine.Message("Non trovo l'elemento <item id=\"" + Item.id + "\"> nel file " + IVE_Main.IveSceneManager); return; }
        // Adding the new element after the old one before removing it keeps its place among its
        // siblings.
        oldElement.AddAfterSelf(Item.GetElement(false));
        oldElement.Remove();
        IVE_Main.manager.Save();
    }

    public void SetRatio()
    {
        // For example, 1920×1080 gives about 1.778 as the x scale, with y and z left at 1; no
        // texture gives 1.
        float ratio = MoviePlayer.texture != null ? (float)MoviePlayer.texture.width / MoviePlayer.texture.height : 1;
        Item.Ratio = new Vector3(ratio, 1, 1);
    }

    IEnumerator OnPlayAction;
    public void Play(PlayToolbarController controller)
    {
        if (!Play()) return;
        // Kept in OnPlayAction so Pause can stop it.
        OnPlayAction = OnPlay(controller);
        StartCoroutine(OnPlayAction);
    }


    IEnumerator OnPlay(PlayToolbarController controller)
    {
        // Pushes the playback time to the toolbar slider every fixed step until the player stops.
        while (MoviePlayer.isPlaying)
        {
            controller.UpdateSlider((float)GetTime);
            yield return new WaitForFixedUpdate();
        }
    }
    /// <summary>
    /// Shares the player and renderer references but builds new copies of EditedMovie and Item; a
    /// null argument changes nothing.
    /// </summary>
    public void CopyFrom(IVE_Movie other)
    {
        if (other == null) return;
        MoviePlayer = other.MoviePlayer;
        Prepared = other.Prepared;
        HasError = other.HasError;
        Initialized = other.Initialized;
        Error = other.Error;
        EditedMovie = new GaldaNex.Movie();
        EditedMovie.CopyFrom(other.EditedMovie);
        Item = new GaldaNex.Item();
        Item.CopyFrom(other.Item, false);
        Renderer = other.Renderer;

    }
}
