/*
 * Binds one UI row (file label, play button, two progress bars, read-only analysed toggle, volume
 * slider) to a loudness entry and to the audio and video components on the scene object named
 * after that entry's Url. The constructor looks up the row's controls and wires the volume slider.
 * It then finds the owner object and, only if its AudioMeter and AudioSource are both present,
 * wires the play button. Each play click toggles the VideoPlayer when one exists, or the
 * AudioSource otherwise, and then starts avp, which resets the button text once playback ends.
 * SetAudioMixer reroutes output, and Clear detaches the row from its hierarchy.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UIElements;
using UnityEngine.Video;

[System.Serializable]
public class AudioMeterData
{
    /// <summary>
    /// Filled from the constructor's loudness argument through CopyFrom; the volume callback writes
    /// its new values into this object.
    /// </summary>
    public GaldaNex.LoudnessContainer Data = new GaldaNex.LoudnessContainer();
    public Label File {get; set; }
    public Button Play {get; set; }
    public ProgressBar Left { get; set; }
    public ProgressBar Right { get; set; }
    public Toggle Analysed {get; set; }
    public Slider Volume {get; set; }
    public AudioMeter AudioMeter { get; set; }
    public VideoPlayer VideoPlayer { get; set; }
    public AudioSource AudioSource { get; set; }
    public AudioSource IveMovieAudioSource { get; set; }
    public VisualElement Row { get; set; }

    public AudioMeterData(GaldaNex.LoudnessContainer loudness, VisualElement row)
    {
        Data.CopyFrom(loudness);
        Row = row;
        File = Row.Q<Label>("File");
        File.text = loudness.Loudness.Url ?? "";
        Left = Row.Q<ProgressBar>("Left");
        Right = Row.Q<ProgressBar>("Right");
        Analysed = row.Q<Toggle>("analysedToggle");
        Analysed.value = Data.Loudness.IsAnalysed;
        Analysed.SetEnabled(false);
        Volume = row.Q<Slider>("Volume");
        Volume.RegisterValueChangedCallback((evt) =>
        {
            // Rounds to three decimals, e.g. 0.12345 becomes 0.123, and writes the result back
            // without notifying so the callback does not run again.
            float newValue = (float)System.Math.Round((double)evt.newValue, 3);
            Volume.SetValueWithoutNotify(newValue);
            Data.Loudness.Volume = newValue;
            AudioSource.volume = newValue;
            if(Data.Type == GaldaNex.LoudnessType.MOVIE)
            {
                Data.IveMovie.SetVolume(newValue);
            }
        });
        // Set without notify so the callback above does not run while AudioSource is still
        // unassigned.
        Volume.SetValueWithoutNotify(Data.Loudness.Volume);
        Play = Row.Q<Button>("Play");
        // The owner is a child of the current scene's LoudnessGameObjects whose name equals the
        // entry's Url.
        var ownerT = IVE_Main.manager.GetCurrentScene().LoudnessGameObjects.transform.Find(loudness.Loudness.Url);
        // Each early return below leaves the play button without a click handler and skips the
        // silent-row hiding.
        if (ownerT == null) {
            Debug.LogWarning("Owner not found for " + loudness.Loudness.Url);
            return;
        }
        this.AudioMeter = ownerT.GetComponent<AudioMeter>();
        if (this.AudioMeter == null) {
            Debug.LogWarning("AudioMeter not found on " + ownerT.name);
            return;
        }
        AudioSource = ownerT.GetComponent<AudioSource>();
        if (AudioSource == null) {
            Debug.LogWarning("AudioSource not found on " + ownerT.name);
            return;
        }
        if (Data.Type == GaldaNex.LoudnessType.MOVIE)
        {
            IveMovieAudioSource = Data.IveMovie.gameObject.GetComponent<AudioSource>();
        }
        VideoPlayer = ownerT.GetComponent<VideoPlayer>();
        // Silent entries are hidden but still get a working play handler.
        if (Data.Loudness.IsSilent)
        {
            Row.style.display = DisplayStyle.None;
        }
        Play.clicked += () =>
        {
            // When a VideoPlayer is present it takes priority: it is paused rather than stopped,
            // and the AudioSource is not toggled directly.
            if (VideoPlayer != null)
            {
                if (VideoPlayer.isPlaying)
                {
                    VideoPlayer.Pause();
                    Play.text = "\uf04b";
                }
                else
                {
                    VideoPlayer.Play();
                    Play.text = "\uf04d";
                    avp();
                }
            }
            else
            {
                if (AudioSource.isPlaying)
                {
                    AudioSource.Stop();
                    Play.text = "\uf04b";
                }
                else
                {
                    AudioSource.Play();
                    Play.text = "\uf04d";
                    avp();
                }
            }
        };
    }

    /// <summary>
    /// MOVIE entries have a second AudioSource on IveMovie, and it is routed to the same group.
    /// </summary>
    public void SetAudioMixer(AudioMixerGroup mixer)
    {
        AudioSource.outputAudioMixerGroup = mixer;
        if (Data.Type == GaldaNex.LoudnessType.MOVIE)
        {
            IveMovieAudioSource.outputAudioMixerGroup = mixer;
        }
    }
    
    public void Clear()
    {
        File.RemoveFromHierarchy();
        Play.RemoveFromHierarchy();
        Left.RemoveFromHierarchy();
        Right.RemoveFromHierarchy();
        Analysed.RemoveFromHierarchy();
        Volume.RemoveFromHierarchy();
        Row.RemoveFromHierarchy();
    }

    /// <summary>
    /// Waits 500 ms so isPlaying has time to turn true after Play, then polls every 25 ms until
    /// playback stops and restores the button text used for the stopped state.
    /// </summary>
    async void avp()
    {
        await Task.Delay(500);
        if(VideoPlayer != null)
        {
            while (VideoPlayer != null && VideoPlayer.isPlaying)
            {
                await Task.Delay(25);
            }
        }
        else
        {
            while (AudioSource != null && AudioSource.isPlaying)
            {
                await Task.Delay(25);
            }
        }
        Play.text = "\uf04b";
    }
}
