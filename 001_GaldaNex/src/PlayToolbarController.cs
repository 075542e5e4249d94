/*
 * Wraps a playback toolbar: the constructor finds a slider and eight buttons by name, forwards
 * their events through public events, and shows or hides each control from its flag, with record
 * and audio hidden by default. SetMovie removes all subscribers and rewires the events to one
 * IVE_Movie, so the toolbar drives only that movie. OnStartPlay and OnEndPlay switch which
 * controls can be used. Code-driven slider moves use SetValueWithoutNotify, so they don't feed
 * back into Movie.SetTime through OnPlaySlider.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PlayToolbarController
{
    public event EventCallback<ChangeEvent<float>> OnPlaySlider;
    public event EventCallback<ClickEvent> OnRecordButton;
    public event EventCallback<ClickEvent> OnPreviousFrameButton;
    public event EventCallback<ClickEvent> OnRewindButton;
    public event EventCallback<ClickEvent> OnPlayButton;
    public event EventCallback<ClickEvent> OnPauseButton;
    public event EventCallback<ClickEvent> OnStopButton;
    public event EventCallback<ClickEvent> OnNextFrameButton;
    public event EventCallback<ClickEvent> OnAudioButton;

    /// <summary>
    /// Set by SetMovie, including to null, and used by Stop.
    /// </summary>
    IVE_Movie CurrentMovie;
    readonly Slider PlaySlider;
    readonly Button RecordButton;
    readonly Button PreviousFrameButton;
    readonly Button RewindButton;
    readonly Button PlayButton;
    readonly Button PauseButton;
    readonly Button StopButton;
    readonly Button NextFrameButton;
    readonly Button AudioButton;

    public PlayToolbarController(VisualElement root, bool hidePlaySlider = false, bool hidePreviosFrameBtn = false, bool hideRewindBtn = false, bool hidePlayBtn = false, bool hidePauseBtn = false, bool hideStopBtn = false, bool hideNextFrameBtn = false, bool hideRecButton = true, bool hideAudioButton = true)
    {
        PlaySlider = root.Q<Slider>(name: "play_slider");
        // Element callbacks forward to public events, so handlers can be swapped per movie without
        // registering on the elements again.
        PlaySlider.RegisterValueChangedCallback((evt) => OnPlaySlider?.Invoke(evt));

        RecordButton = root.Q<Button>(name: "rec_btn");
        RecordButton.RegisterCallback<ClickEvent>((evt) => OnRecordButton?.Invoke(evt), TrickleDown.NoTrickleDown);
        
        PreviousFrameButton = root.Q<Button>(name: "previous-frame_btn");
        PreviousFrameButton.RegisterCallback<ClickEvent>((evt) => OnPreviousFrameButton?.Invoke(evt), TrickleDown.NoTrickleDown);

        RewindButton = root.Q<Button>(name: "rewind_btn");
        RewindButton.RegisterCallback<ClickEvent>((evt) => OnRewindButton?.Invoke(evt), TrickleDown.NoTrickleDown);
        
        PlayButton = root.Q<Button>(name: "play_btn");
        PlayButton.RegisterCallback<ClickEvent>((evt) => OnPlayButton?.Invoke(evt), TrickleDown.NoTrickleDown);

        PauseButton = root.Q<Button>(name: "pause_btn");
        PauseButton.RegisterCallback<ClickEvent>((evt) => OnPauseButton?.Invoke(evt), TrickleDown.NoTrickleDown);

        StopButton = root.Q<Button>(name: "stop_btn");
        StopButton.RegisterCallback<ClickEvent>((evt) => OnStopButton?.Invoke(evt), TrickleDown.NoTrickleDown);

        NextFrameButton = root.Q<Button>(name: "next-frame_btn");
        NextFrameButton.RegisterCallback<ClickEvent>((evt) => OnNextFrameButton?.Invoke(evt), TrickleDown.NoTrickleDown);

        AudioButton = root.Q<Button>(name: "audio-meter_btn");
        AudioButton.RegisterCallback<ClickEvent>((evt) => OnAudioButton?.Invoke(evt), TrickleDown.NoTrickleDown);

        PlaySlider.style.display = hidePlaySlider ? DisplayStyle.None : DisplayStyle.Flex;
        RecordButton.style.display = hideRecButton ? DisplayStyle.None : DisplayStyle.Flex;
        PreviousFrameButton.style.display = hidePreviosFrameBtn ? DisplayStyle.None : DisplayStyle.Flex;
        RewindButton.style.display = hideRewindBtn ? DisplayStyle.None : DisplayStyle.Flex;
        PlayButton.style.display = hidePlayBtn ? DisplayStyle.None : DisplayStyle.Flex;
        PauseButton.style.display = hidePauseBtn ? DisplayStyle.None : DisplayStyle.Flex;
        StopButton.style.display = hideStopBtn ? DisplayStyle.None : DisplayStyle.Flex;
        NextFrameButton.style.display = hideNextFrameBtn ? DisplayStyle.None : DisplayStyle.Flex;
        AudioButton.style.display = hideAudioButton ? DisplayStyle.None : DisplayStyle.Flex;
    }
    /// <summary>
    /// Enables or disables every control together; OnStartPlay and OnEndPlay then adjust single
    /// buttons.
    /// </summary>
    public void SetEnabled(bool mode)
    {
        PlaySlider.SetEnabled(mode);
        RecordButton.SetEnabled(mode);
        PreviousFrameButton.SetEnabled(mode);
        RewindButton.SetEnabled(mode);
        PlayButton.SetEnabled(mode);
        PauseButton.SetEnabled(mode);
        StopButton.SetEnabled(mode);
        NextFrameButton.SetEnabled(mode);
        AudioButton.SetEnabled(mode);
    }
    public void OnStartPlay()
    {
        // During playback only Pause and Stop stay usable.
        SetEnabled(false);
        PauseButton.SetEnabled(true);
        StopButton.SetEnabled(true);
    }
    public void OnEndPlay()
    {
        // After playback every control is usable except Stop.
        SetEnabled(true);
        StopButton.SetEnabled(false);
    }
    /// <summary>
    /// The value is set without raising OnPlaySlider, so initializing does not seek the movie.
    /// </summary>
    public void InitializeSlider(float min, float max, float value)
    {
        PlaySlider.SetValueWithoutNotify(value);
        PlaySlider.highValue = max;
        PlaySlider.lowValue = min;
    }
    public void UpdateSlider(float value)
    {
        // Rounds to two decimals before display: 3.14159 shows as 3.14.
        PlaySlider.SetValueWithoutNotify(Mathf.Round(value * 100f) / 100f);
    }

    public void SetMovie(IVE_Movie Movie)
    {
        CurrentMovie = Movie;
        // A null movie is stored, but the return comes before ClearEvents, so the previous movie's
        // handlers stay subscribed.
        if (Movie == null)
            return;

        // Removes every subscriber, including any handlers attached from outside, such as on
        // OnRecordButton or OnAudioButton.
        ClearEvents();

        // The start time is read once; the slider runs from 0 to Length, and Rewind and Stop put
        // the thumb back at this start time.
        var startTime = (float)Movie.EditedMovie.movieStartTime;
        InitializeSlider(0, (float)Movie.Length, startTime);

        OnPlaySlider += (evt) => Movie.SetTime(evt.newValue);
        // Frame stepping places the thumb at the time the movie returns after the step.
        OnPreviousFrameButton += (evt) => PlaySlider.SetValueWithoutNotify((float)Movie.PreviosFrame()); ;
        OnNextFrameButton += (evt) => PlaySlider.SetValueWithoutNotify((float)Movie.NextFrame());  ;
        OnRewindButton += (evt) =>
        {                 
            Movie.Rewind();
            PlaySlider.SetValueWithoutNotify(startTime);
        };
        OnPlayButton += (evt) =>  Movie.Play(this);
        OnPauseButton += (evt) => Movie.Pause();
        OnStopButton += (evt) =>
        {
            Movie.Stop();
            PlaySlider.SetValueWithoutNotify(startTime);
        };

        // If the player is already running, playback is resumed through this toolbar.
        if (Movie.MoviePlayer.isPlaying)
            Movie.Play(this);
    }
    public void Stop()
    {
        // Uses IVE_Movie's conversion to bool, so nothing happens when no movie is set.
        if (CurrentMovie)
            CurrentMovie.Stop();
    }

    /// <summary>
    /// Setting the events to null inside the class removes all their handlers at once.
    /// </summary>
    private void ClearEvents()
    {
        OnPlaySlider = null;
        OnRecordButton = null;
        OnPreviousFrameButton = null;
        OnNextFrameButton = null;
        OnRewindButton = null;
        OnPlayButton = null;
        OnPauseButton = null;
        OnStopButton = null;
        OnAudioButton = null;
    }
}
