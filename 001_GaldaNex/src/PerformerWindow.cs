/*
 * Drives a UI Toolkit panel for editing one performer's settings. Init looks up every control by
 * name, fills the performer-type and chroma-key-type dropdowns from their enums, and forwards user
 * edits through the public events. Set loads a PerformerSettings into the controls without raising
 * change events, and OnPerformerType then shows only the section for the selected performer type.
 * Changing the chroma key type can move the performer type between its DCK and plain forms.
 * Picking a chroma key name looks it up in the manager's list and raises OnChromaChanged. Init
 * must run first, because every control field stays null until it does.
 */
using System;
using System.Linq;
using UnityEngine.UIElements;

public class PerformerWindow
{
    /// <summary>
    /// Set copies the saved id into this field. EnableChromaKeyEdit compares the two chroma
    /// dropdowns against it, so the edit window opens only for the chroma key the performer was
    /// loaded with, not for one picked since.
    /// </summary>
    private readonly GaldaNex.ChromaKeyId CurrentChromaKeyId = new GaldaNex.ChromaKeyId();
    private Button ChromaKeyEdit;
    private VisualElement MovieContainer, ChromaKeyContainer;

    public DropdownField PerformerTypeDrop { get; private set; }
    public DropdownField ChromaKeyTypeDrop { get; private set; }
    public DropdownField ChromaKeyNameDrop { get; private set; }
    public DropdownField SelectImageDrop { get; private set; }
    public DropdownField SelectLiveCameraDrop { get; private set; }
    public VisualElement CameraOptionsSectionContainer { get; private set; }
    public DropdownField SelectResolutionDrop { get; private set; }
    public DropdownField FPSDrop { get; private set; }
    public DropdownField CameraFormatDrop { get; private set; }
    public Toggle DeinterlaceToggle { get; private set; }
    public Toggle FlipHorizontalToggle { get; private set; }
    public Toggle HideOnEnd { get; private set; }
    public Slider MovieVolume { get; private set; }
    public Slider MovieStartTime { get; private set; }
    public FileBrowser_UI MovieFileBrowser { get; private set; }

    public event Action<GaldaNex.ChromaKey> OnChromaChanged;
    public event Action<string> OnSelectLiveCameraDrop;
    public event Action OnSelectImageDrop;
    public event Action<string> OnPerformerTypeDrop;
    public event Action<string> OnSelectResolutionDrop;
    public event Action<string> OnFPSDrop;
    public event Action<string> OnCameraFormatDrop;
    public event Action<bool> OnDeinterlaceToggle;
    public event Action<bool> OnFlipHorizontalToggle;
    public event Action<bool> OnHideOnEnd;
    public event Action<float> OnMovieStartTime;
    public event Action<float> OnMovieVolume;

    #region INIT PERFORMER WINDOW
    /// <summary>
    /// Q returns null when no element has the given name, so a missing element makes the following
    /// Register call or clicked subscription throw.
    /// </summary>
    public void Init(VisualElement root)
    {
        FlipHorizontalToggle = root.Q<Toggle>("flip-horizontal-toggle");
        FlipHorizontalToggle.RegisterValueChangedCallback(evt =>
        {
            OnFlipHorizontalToggle?.Invoke(evt.newValue);
        });


        PerformerTypeDrop = root.Q<DropdownField>("performer-type-drop");
        // The choices are the enum names. Enum.TryParse in OnPerformerType, EnableChromaKeyEdit
        // and UpdateChromaKeyType can therefore turn the dropdown value back into the enum.
        PerformerTypeDrop.choices.Clear();
        foreach (var t in Enum.GetValues(typeof(PerformerPlay.PerformerType)))
        {
            PerformerTypeDrop.choices.Add(t.ToString());
        }
        // A user change raises OnPerformerTypeDrop first. OnPerformerType then runs with
        // changeValue true, so the movie and live-camera types also reset the chroma key type to
        // BASE or ADVANCED.
        PerformerTypeDrop.RegisterValueChangedCallback(evt =>
        {
            //Refresh CHROMAKEY NAME DROP
            OnPerformerTypeDrop?.Invoke(evt.newValue);
            OnPerformerType(evt.newValue, true);
        });

        ChromaKeyContainer = root.Q<VisualElement>("chromakey-container");

        ChromaKeyTypeDrop = ChromaKeyContainer.Q<DropdownField>("chromakey-type-drop");
        ChromaKeyTypeDrop.choices.Clear();
        foreach (var t in Enum.GetValues(typeof(GaldaNex.ChromaKeyType)))
        {
            ChromaKeyTypeDrop.choices.Add(t.ToString());
        }
        // A user change refills the name list, may switch the performer type, and then looks up
        // the chroma key with the name the refill set.
        ChromaKeyTypeDrop.RegisterValueChangedCallback(evt =>
        {
            UpdateChromaKeyType(evt.newValue);
        });

        ChromaKeyEdit = ChromaKeyContainer.Q<Button>("edit-chromakey-btn");
        // The edit button passes true, the only path that can open the chroma key window. A
        // selection that differs from the saved id shows a message and hides the window instead.
        ChromaKeyEdit.clicked += () =>
        {
            OpenChromaKeyWindow(true);
        };

        ChromaKeyNameDrop = ChromaKeyContainer.Q<DropdownField>("chromakey-name-drop");
        // The type is read from the other dropdown. If it does not parse, the name change is
        // ignored.
        ChromaKeyNameDrop.RegisterValueChangedCallback(evt =>
        {
            if (Enum.TryParse(ChromaKeyTypeDrop.value, out GaldaNex.ChromaKeyType type))
            {
                ChromaKeyChanged(type, evt.newValue);
            }
        });

        //---------------------------- PERFORMER IMAGE
        SelectImageDrop = root.Q<DropdownField>("select-image-drop");
        // This event carries no value, so listeners read SelectImageDrop.value themselves.
        SelectImageDrop.RegisterValueChangedCallback(evt =>
        {
            OnSelectImageDrop?.Invoke();
        });

        //---------------------------- MOVIE
        MovieContainer = root.Q<VisualElement>("movie-container");
        var MoviePathRoot = MovieContainer.Q<VisualElement>("movie-path-container");
        MovieFileBrowser = new FileBrowser_UI(MoviePathRoot, "Choose a movie", "Movie files", Constants.VideoExt);

        MovieStartTime = MovieContainer.Q<Slider>("movie-start-time");
        // The defaults are set without notify, so Init raises no OnMovieStartTime or OnMovieVolume
        // event.
        MovieStartTime.SetValueWithoutNotify(0);
        MovieStartTime.RegisterValueChangedCallback(evt =>
        {
            OnMovieStartTime?.Invoke(evt.newValue);
        });

        MovieVolume = MovieContainer.Q<Slider>("movie-volume");
        MovieVolume.SetValueWithoutNotify(1);
        MovieVolume.RegisterValueChangedCallback(evt =>
        {
            OnMovieVolume?.Invoke(evt.newValue);
        });

        HideOnEnd = MovieContainer.Q<Toggle>("hideOnEnd");
        HideOnEnd.RegisterValueChangedCallback(evt =>
        {
            OnHideOnEnd?.Invoke(evt.newValue);
        });

        //---------------------------- LIVECAMERA
        CameraOptionsSectionContainer = root.Q<VisualElement>("camera-options-section-container");

        SelectLiveCameraDrop = CameraOptionsSectionContainer.Q<DropdownField>("select-live-camera-drop");
        SelectLiveCameraDrop.RegisterValueChangedCallback(evt =>
        {
            OnSelectLiveCameraDrop?.Invoke(evt.newValue);
        });

        SelectResolutionDrop = CameraOptionsSectionContainer.Q<DropdownField>("select-resolution-drop");
        SelectResolutionDrop.RegisterValueChangedCallback(evt =>
        {
            OnSelectResolutionDrop?.Invoke(evt.newValue);
        });

        FPSDrop = CameraOptionsSectionContainer.Q<DropdownField>("fps-drop");
        FPSDrop.RegisterValueChangedCallback(evt =>
        {
            OnFPSDrop?.Invoke(evt.newValue);
        });

        CameraFormatDrop = CameraOptionsSectionContainer.Q<DropdownField>("camera-format-drop");
        CameraFormatDrop.RegisterValueChangedCallback(evt =>
        {
            OnCameraFormatDrop?.Invoke(evt.newValue);
        });

        DeinterlaceToggle = CameraOptionsSectionContainer.Q<Toggle>("deinterlace-toggle");
        DeinterlaceToggle.RegisterValueChangedCallback(evt =>
        {
            OnDeinterlaceToggle?.Invoke(evt.newValue);
        });
    }
    #endregion

    /// <summary>
    /// Passing false never opens the window. It hides it only when the current selection differs
    /// from the saved chroma key id.
    /// </summary>
    public void Reset()
    {
        OpenChromaKeyWindow(false);
    }

    /// <summary>
    /// Only these three elements are affected. The image, movie and camera sections are switched by
    /// OnPerformerType.
    /// </summary>
    public void ShowFields(DisplayStyle mode)
    {
        PerformerTypeDrop.style.display = mode;
        ChromaKeyContainer.style.display = mode;
        HideOnEnd.style.display = mode;
    }


    //------------ Change CHROMAKEY INFO
    private void ChromaKeyChanged(GaldaNex.ChromaKeyType type, string name)
    {
        // The first chroma key whose id matches type and name is used. If none matches, neither
        // the window nor OnChromaChanged is touched.
        var z = IVE_Main.manager.ChromaKeys.Find(x => x.Id.ItsMe(type, name));
        if (z != null)
        {
            OpenChromaKeyWindow(false);
            OnChromaChanged?.Invoke(z);
        }
    }
    /// <summary>
    /// Opening happens only when both the selection matches CurrentChromaKeyId and the call came
    /// from the edit button. A mismatch always hides the window, and shows the message only for a
    /// button press.
    /// </summary>
    private void OpenChromaKeyWindow(bool calledFromEditButton)
    {
        if (EnableChromaKeyEdit())
        {
            if (calledFromEditButton)
            {
                ActionManager.Instance.ChromaKeyAction.OpenFromPerformerController();
            }
        }
        else
        {
            if (calledFromEditButton)
            {
                Engine.Message("Per editare i parametri del ChromaKey occorre prima salvare le attuali impostazioni del performer o del movie");
            }
            ActionManager.Instance.ChromaKeyAction.CloseWindowController.HideWindow();
        }
    }

    private bool EnableChromaKeyEdit()
    {
        if (Enum.TryParse(ChromaKeyTypeDrop.value, out GaldaNex.ChromaKeyType type) && CurrentChromaKeyId.ItsMe(type, ChromaKeyNameDrop.value))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The order matters. UpdateChromaKeyName resets the name dropdown to "Default", so the saved
    /// name is set only after it. OnPerformerType gets changeValue false so it does not overwrite
    /// the loaded chroma key type.
    /// </summary>
    public void Set(GaldaNex.PerformerSettings data)
    {
        CurrentChromaKeyId.CopyFrom(data.chromaKeyId);

        PerformerTypeDrop.SetValueWithoutNotify(data.type.ToString());
        OnPerformerType(PerformerTypeDrop.value, false);

        ChromaKeyTypeDrop.SetValueWithoutNotify(data.chromaKeyId.Type.ToString());
        UpdateChromaKeyName(data.chromaKeyId.Type);
        ChromaKeyNameDrop.SetValueWithoutNotify(data.chromaKeyId.Name);

        FlipHorizontalToggle.SetValueWithoutNotify(data.flip);

        MovieFileBrowser.Initialize("");

        // Both dropdowns need at least one choice, or indexing choices[0] throws. The first choice
        // stays selected when the branches below find nothing better.
        SelectImageDrop.SetValueWithoutNotify(SelectImageDrop.choices[0]);
        SelectLiveCameraDrop.SetValueWithoutNotify(SelectLiveCameraDrop.choices[0]);

        if (Performer.Play.TypeIsLiveCamera(data.type))
        {
            // A stored camera name wins. Only when it is empty is the device looked up by index. A
            // null device leaves the first choice selected.
            if (string.IsNullOrEmpty(data.camera.LiveCameraName))
            {
                var device = Performer.Play.LiveCameraManager.GetDevice(data.camera.LiveCameraIndex);
                if (device != null)
                {
                    SelectLiveCameraDrop.SetValueWithoutNotify(device.Name);
                }
            }
            else
            {
                SelectLiveCameraDrop.SetValueWithoutNotify(data.camera.LiveCameraName);
            }
        }
        else if (Performer.Play.TypeIsMovie(data.type))
        {
            MovieFileBrowser.Initialize(data.moviePath);

            // The slider's range is limited to the movie's length. The value is set to 0 before
            // highValue, so the range change raises no event, and the start time after it, so the
            // previous movie's length does not clamp it.
            MovieStartTime.SetValueWithoutNotify(0);
            // The slider's maximum is set from the settings' movie length field on each load of a
            // movie type.
            MovieStartTime.highValue = (float)data.movieLenght;
            MovieStartTime.SetValueWithoutNotify((float)data.movieStartTime);

            MovieVolume.SetValueWithoutNotify(data.movieVolume);
            HideOnEnd.SetValueWithoutNotify(data.hideOnEnd);
        }
        else
        {
            // An out-of-range index keeps the first choice. For example, imageIndex 3 with three
            // choices fails the check, so choices[0] remains.
            if (data.imageIndex >= 0 && data.imageIndex < SelectImageDrop.choices.Count)
            {
                SelectImageDrop.SetValueWithoutNotify(SelectImageDrop.choices[(int)data.imageIndex]); ;
            }
        }

        EnableChromaKeyEdit();
    }

    /// <summary>
    /// All three type sections are hidden first, then the one for the parsed type is shown. The
    /// parse ignores case. An unparsed or unlisted type leaves them all hidden and
    /// ChromaKeyContainer unchanged. IMAGE is the only type that hides the chroma controls.
    /// </summary>
    private void OnPerformerType(string type, bool changeValue)
    {
        CameraOptionsSectionContainer.style.display = MovieContainer.style.display = SelectImageDrop.style.display = DisplayStyle.None;

        if (Enum.TryParse(type, true, out PerformerPlay.PerformerType _type))
        {
            switch (_type)
            {
                case PerformerPlay.PerformerType.IMAGE:
                    SelectImageDrop.style.display = DisplayStyle.Flex;
                    ChromaKeyContainer.style.display = DisplayStyle.None;
                    break;
                case PerformerPlay.PerformerType.MOVIE:
                    MovieContainer.style.display = DisplayStyle.Flex;
                    ChromaKeyContainer.style.display = DisplayStyle.Flex;
                    //Refresh CHROMAKEY NAME DROP
                    if (changeValue)
                    {
                        SetChromaKeyType(GaldaNex.ChromaKeyType.BASE);
                    }
                    break;
                case PerformerPlay.PerformerType.DCK_MOVIE:
                    MovieContainer.style.display = DisplayStyle.Flex;
                    ChromaKeyContainer.style.display = DisplayStyle.Flex;
                    //Refresh CHROMAKEY NAME DROP
                    if (changeValue)
                    {
                        SetChromaKeyType(GaldaNex.ChromaKeyType.ADVANCED);
                    }
                    break;
                case PerformerPlay.PerformerType.LIVECAMERA:
                    CameraOptionsSectionContainer.style.display = DisplayStyle.Flex;
                    ChromaKeyContainer.style.display = DisplayStyle.Flex;
                    //Refresh CHROMAKEY NAME DROP
                    if (changeValue)
                    {
                        SetChromaKeyType(GaldaNex.ChromaKeyType.BASE);
                    }
                    break;
                case PerformerPlay.PerformerType.DCK_LIVECAMERA:
                    CameraOptionsSectionContainer.style.display = DisplayStyle.Flex;
                    ChromaKeyContainer.style.display = DisplayStyle.Flex;
                    if (changeValue)
                    {
                        //Refresh CHROMAKEY NAME DROP
                        SetChromaKeyType(GaldaNex.ChromaKeyType.ADVANCED);
                    }
                    break;
                default:
                    break;
            }
        }

    }

    /// <summary>
    /// The value is set without notify and UpdateChromaKeyType is called directly, so the
    /// dropdown's own callback does not run a second time.
    /// </summary>
    public void SetChromaKeyType(GaldaNex.ChromaKeyType chromaKeyType)
    {
        ChromaKeyTypeDrop.SetValueWithoutNotify(chromaKeyType.ToString());
        UpdateChromaKeyType(chromaKeyType);
    }
    public void UpdateChromaKeyType(string type)
    {
        if (Enum.TryParse(type, out GaldaNex.ChromaKeyType chromaKeyType))
        {
            UpdateChromaKeyType(chromaKeyType);
        }
    }
    /// <summary>
    /// This keeps the performer type consistent with the chroma type. For example, DCK_MOVIE with
    /// BASE becomes MOVIE, and LIVECAMERA with ADVANCED becomes DCK_LIVECAMERA. Any other non-DCK
    /// type that is not MOVIE also maps to DCK_LIVECAMERA under ADVANCED. The new type is set
    /// without notify but announced through OnPerformerTypeDrop. OnPerformerType is not rerun, and
    /// each pair of types shows the same sections anyway.
    /// </summary>
    public void UpdateChromaKeyType(GaldaNex.ChromaKeyType chromaKeyType)
    {
        UpdateChromaKeyName(chromaKeyType);

        // Unlike OnPerformerType, this parse is case-sensitive. A value that fails it skips both
        // adjustments, but the chroma key lookup below still runs.
        if (Enum.TryParse(PerformerTypeDrop.value, out PerformerPlay.PerformerType performerType))
        {
            //PERFORMER BASE
            if (chromaKeyType == GaldaNex.ChromaKeyType.BASE && Performer.Play.TypeIsDck(performerType))
            {
                performerType = (performerType == PerformerPlay.PerformerType.DCK_MOVIE) ? PerformerPlay.PerformerType.MOVIE : PerformerPlay.PerformerType.LIVECAMERA;
                PerformerTypeDrop.SetValueWithoutNotify(performerType.ToString());
                OnPerformerTypeDrop?.Invoke(performerType.ToString());
            }

            //PERFORMER ADVANCED
            if (chromaKeyType == GaldaNex.ChromaKeyType.ADVANCED && !Performer.Play.TypeIsDck(performerType))
            {
                performerType = (performerType == PerformerPlay.PerformerType.MOVIE) ? PerformerPlay.PerformerType.DCK_MOVIE : PerformerPlay.PerformerType.DCK_LIVECAMERA;
                PerformerTypeDrop.SetValueWithoutNotify(performerType.ToString());
                OnPerformerTypeDrop?.Invoke(performerType.ToString());
            }


        }

        // The name is whatever UpdateChromaKeyName just set, which is "Default". So the lookup
        // succeeds only if a key of this type has that name.
        ChromaKeyChanged(chromaKeyType, ChromaKeyNameDrop.value);
    }

    public void UpdateChromaKeyName(GaldaNex.ChromaKeyType type)
    {
        // The list is rebuilt from the manager's chroma keys of the given type, in list order.
        // Duplicate names are added as they are.
        ChromaKeyNameDrop.choices.Clear();
        foreach (var z in IVE_Main.manager.ChromaKeys)
        {
            if (z.Id.Type == type)
            {
                ChromaKeyNameDrop.choices.Add(z.Id.Name);
            }
        }

        // "Default" is set even when no chroma key of this type has that name, so the value may
        // not be among the choices.
        ChromaKeyNameDrop.SetValueWithoutNotify("Default");
    }

    public void OnMoviePathSelectedClear()
    {
        // This sets the browser's OnOpenFile to null, so whatever was assigned to it before is no
        // longer held by the browser.
        MovieFileBrowser.OnOpenFile = null;
    }
}
