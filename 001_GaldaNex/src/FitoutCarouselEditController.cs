/*
 * Edit panel for a GaldaNex.Carousel: it shows the carousel's name, transform, amplitude, first
 * item and remove label, and reports user edits through C# events instead of changing the carousel
 * itself. Start queries the elements, mostly inside main-container, and wraps four vector editors
 * in VectorController instances whose callbacks are raised again as this class's events.
 * Initialize fills the controls from a carousel without firing change callbacks, or hides the main
 * container when given null, and then rewrites the window title through UpdateTitle. Dispose
 * clears most subscriber lists before the base teardown.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;

public class FitoutCarouselEditController : UIBaseController<GaldaNex.Carousel>
{
    private Button AddCarouselBtn;
    private Button NextCarouselBtn;
    private Button NextConfigurationBtn;

    private VisualElement MainContainer;

    private VisualElement AmplitudV3;
    private VisualElement PositionV3;
    private VisualElement RotationV3;
    private VisualElement ScaleV3;

    private DropdownField FirstItemDrop;

    private Slider StepTimeSlider;

    private Button ResetBtn;
    private Button ApplyChangesBtn;

    private Button RemoveCarouselBtn;
    /// <summary>
    /// Holds the remove button's original label, captured in Start. It is used as a string.Format
    /// pattern with the carousel id as its only argument.
    /// </summary>
    private string RemoveCarouselBtnTemplate;

    #region Events
    public event Action OnAddCarouselBtn;
    
    public event Action OnNextCarouselBtn;
    public event Action OnNextConfigurationBnt;

    public event Action<string> OnSelectCarouselDropChanged;
    public event Action<string> OnCarouselNameChanged;

    public event Action<Vector3> OnAmplitudChanged;

    public event Action<Vector3> OnPositionChanged;
    public event Action<bool> OnCoordinateButtonClicked;

    public event Action<Vector3> OnRotationChanged;

    public event Action<Vector3> OnScaleChanged;
    public event Action<Vector3> OnScaleBegin;
    public event Action<Vector3> OnScaleEnd;

    public event Action<string> OnFirstItemValueChanged;

    public event Action<float> OnStepTimeSliderChanged;

    public event Action OnResetBtn;
    public event Action OnApplyChangesBtn;

    public event Action OnRemoveCarouselBtn;
    #endregion

    #region Main Getter
    public override string Name => "FitoutCarouselEdit";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;
    /// <summary>
    /// ORs the four editors' InfiniteSlider flags, so one editor reporting true is enough for the
    /// whole panel to return true.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return positionV3Controller.InfiniteSlider
                || AmplitudV3Controller.InfiniteSlider
                || rotationV3Controller.InfiniteSlider
                || scaleV3Controller.InfiniteSlider;
    }
    #endregion

    /// <summary>
    /// Assigned only in Start, so InfiniteSlider and Initialize depend on Start having run first.
    /// </summary>
    public VectorController positionV3Controller { get; private set; }
    public VectorController AmplitudV3Controller { get; private set; }
    public VectorController rotationV3Controller { get; private set; }
    public VectorController scaleV3Controller { get; private set; }

    public DropdownField SelectCarouselDrop { get; private set; }
    public TextField CarouselNameField { get; set; }
    public override void Dispose()
    {
        OnAddCarouselBtn = null;
        OnNextCarouselBtn = null;
        OnNextConfigurationBnt = null;
        OnCarouselNameChanged = null;
        OnAmplitudChanged = null;
        OnPositionChanged = null;
        OnRotationChanged = null;
        OnScaleChanged = null;
        OnScaleBegin = null;
        OnScaleEnd = null;
        OnFirstItemValueChanged = null;
        OnStepTimeSliderChanged = null;
        OnResetBtn = null;
        OnApplyChangesBtn = null;
        OnRemoveCarouselBtn = null;
        base.Dispose();
    }

    #region Main Event
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;
    #endregion

    private void Start()
    {
        #region Button
        {
            // Looked up from the document root, unlike the controls below, which are all searched
            // inside main-container.
            AddCarouselBtn = Document.rootVisualElement.Q<Button>("addcarousel_btn");
            AddCarouselBtn.RegisterCallback<ClickEvent>((evt) =>
            {
                OnAddCarouselBtn?.Invoke();
            });


            // Parent of the remaining controls. Initialize switches its display off for a null
            // carousel, which hides the whole editor at once.
            MainContainer = Document.rootVisualElement.Q<VisualElement>("main-container");
            
            NextCarouselBtn = MainContainer.Q<Button>("nextcarousel_btn");
            NextCarouselBtn.RegisterCallback<ClickEvent>((evt) =>
            {
                OnNextCarouselBtn?.Invoke();
            });
            NextConfigurationBtn = MainContainer.Q<Button>("nextconfiguration_btn");
            NextConfigurationBtn.RegisterCallback<ClickEvent>((evt) =>
            {
                OnNextConfigurationBnt?.Invoke();
            });
        }
        #endregion
        #region Dropdowns
        {
            SelectCarouselDrop = MainContainer.Q<DropdownField>("select-carousel_drop");
            SelectCarouselDrop.RegisterValueChangedCallback((evt) =>
            {
                OnSelectCarouselDropChanged?.Invoke(evt.newValue);
                // RemoveCarouselBtn is assigned further down in Start. This still works because
                // the callback only runs on a later value change, after Start has finished. The
                // label then names the new selection straight away.
                RemoveCarouselBtn.text = string.Format(RemoveCarouselBtnTemplate, evt.newValue);
            });
        }
        #endregion

        #region TestField
        {
            CarouselNameField = MainContainer.Q<TextField>("carouselname_field");
            CarouselNameField.RegisterValueChangedCallback((evt) =>
            {
                OnCarouselNameChanged?.Invoke(evt.newValue);
            });
        }
        #endregion

        {
            FirstItemDrop = MainContainer.Q<DropdownField>("first-item_drop");
            FirstItemDrop.RegisterValueChangedCallback((evt) =>
            {
                OnFirstItemValueChanged?.Invoke(evt.newValue);
            });
        }
        #region Sliders
        {
            StepTimeSlider = MainContainer.Q<Slider>("step-time_slider");
            StepTimeSlider.RegisterValueChangedCallback((evt) =>
            {
                OnStepTimeSliderChanged?.Invoke(evt.newValue);
            });
        }
        #endregion

        #region Vector3
        {
            AmplitudV3 = MainContainer.Q<VisualElement>("amplitud_v3");
            // The four editors differ only in their flags: position alone gets the coordinate
            // button, rotation alone bypasses min/max clamping, and scale alone gets reset and the
            // default container.
            AmplitudV3Controller = new VectorController(VectorController.VectorType.Vector3,
                                                         AmplitudV3,
                                                         useCoordinateButton: false,
                                                         useReset: false,
                                                         clampMinAndMaxToByPass: false,
                                                         useDefaultContainer: false);
            AmplitudV3Controller.OnVectorChanged += (vector) =>
            {
                OnAmplitudChanged?.Invoke(vector);
            };


            PositionV3 = MainContainer.Q<VisualElement>("place-position_v3");
            positionV3Controller = new VectorController(VectorController.VectorType.Vector3,
                                                        PositionV3,
                                                        useCoordinateButton: true,
                                                        useReset: false,
                                                        clampMinAndMaxToByPass: false,
                                                        useDefaultContainer: false);
            positionV3Controller.OnVectorChanged += (vector) =>
            {
                OnPositionChanged?.Invoke(vector);
            };
            // Passes the coordinate button state through. Initialize calls ResetGlobalCoordinate
            // on this same controller for each carousel it loads.
            positionV3Controller.OnCoordinateButtonClicked += (cond) =>
            {
                OnCoordinateButtonClicked?.Invoke(cond);
            };
            RotationV3 = MainContainer.Q<VisualElement>("place-rotation_v3");
            rotationV3Controller = new VectorController(VectorController.VectorType.Vector3,
                                                        RotationV3,
                                                        useCoordinateButton: false,
                                                        useReset: false,
                                                        clampMinAndMaxToByPass: true,
                                                        useDefaultContainer: false);
            rotationV3Controller.OnVectorChanged += (vector) =>
            {
                OnRotationChanged?.Invoke(vector);
            };


            ScaleV3 = MainContainer.Q<VisualElement>("place-scale_v3");
            scaleV3Controller = new VectorController(VectorController.VectorType.Vector3,
                                                     ScaleV3,
                                                     useCoordinateButton: false,
                                                     useReset: true,
                                                     clampMinAndMaxToByPass: false,
                                                     useDefaultContainer: true);
            scaleV3Controller.OnVectorChanged += (vector) =>
            {
                OnScaleChanged?.Invoke(vector);
            };
            // Scale is the only editor that also forwards the begin and end of a slider drag,
            // passing along the controller's vector argument.
            scaleV3Controller.OnBeginSlider += (vector) =>
            {
                OnScaleBegin?.Invoke(vector);
            };
            scaleV3Controller.OnEndSlider += (vector) =>
            {
                OnScaleEnd?.Invoke(vector);
            };
        }
        #endregion

        ResetBtn = MainContainer.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnResetBtn?.Invoke();
        });
        ApplyChangesBtn = MainContainer.Q<Button>("apply_btn");
        ApplyChangesBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnApplyChangesBtn?.Invoke();
        });

        RemoveCarouselBtn = MainContainer.Q<Button>("remove-carousel_btn");
        RemoveCarouselBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnRemoveCarouselBtn?.Invoke();
        });
        // Saved once, after every callback above is registered. Both Initialize and the dropdown
        // callback format from this saved text rather than from the current label.
        RemoveCarouselBtnTemplate = RemoveCarouselBtn.text;
        base.Start();
    }
    public override void Initialize(GaldaNex.Carousel carousel)
    {
        // Runs for null as well, so the position editor's coordinate state is reset whether or not
        // a carousel is shown.
        positionV3Controller.ResetGlobalCoordinate();
        if (carousel == null)
        {
            MainContainer.style.display = DisplayStyle.None;
        }
        else
        {
            MainContainer.style.display = DisplayStyle.Flex;
            //Name
            CarouselNameField.SetValueWithoutNotify(carousel.id);
            //Vector3
            positionV3Controller.SetValue(carousel.go.transform.position);
            // Position is world-space and scale is local. Rotation uses eulerAngles, which Unity
            // reports in the 0–360 degree range.
            rotationV3Controller.SetValue(carousel.go.transform.eulerAngles);
            scaleV3Controller.SetValue(carousel.go.transform.localScale);
            GaldaNex.CarouselConfig CurrentConfig = carousel.GetCurrentConfig();
            AmplitudV3Controller.SetValue(CurrentConfig.amplitud);
            //FirstItemDrop
            FirstItemDrop.choices.Clear();
            foreach (var item in carousel.itemList)
            {
                FirstItemDrop.choices.Add(item.id);
            }
            // For a carousel with no items, the dropdown value is left as it was. Example: items
            // with ids a, b, c and startingItem 1 make the dropdown show b.
            if (FirstItemDrop.choices.Count > 0)
            {
                FirstItemDrop.SetValueWithoutNotify(carousel.itemList[CurrentConfig.startingItem].id);
            }
            RemoveCarouselBtn.text = string.Format(RemoveCarouselBtnTemplate, carousel.id);
        }
        // changes is false here, so reloading a carousel drops the (*) unsaved marker from the
        // title.
        UpdateTitle(carousel,false);
    }
    /// <summary>
    /// For id c1, config index 2 and first item b, the title becomes "Carousel: c1; Config: 2;
    /// First Item: b". With changes true, "(*) " is put in front of it. A null carousel gets a
    /// fixed message instead.
    /// </summary>
    public void UpdateTitle(GaldaNex.Carousel carousel,bool changes)
    {
        string text;
        if (carousel == null)
        {
            text = "Nessun Carousel Presente";
        }
        else
        {
            GaldaNex.CarouselConfig CurrentConfig = carousel.GetCurrentConfig();
            text = "Carousel: " + carousel.id + "; Config: " + CurrentConfig.index;
            // Reads the dropdown's current value, so the title shows whatever Initialize or the
            // user last set there.
            if (FirstItemDrop.choices.Count > 0)
            {
                text += "; First Item: " + FirstItemDrop.value;
            }
            if (changes)
            {
                text = "(*) " + text;
            }
        }
        // Uses the serialized field directly, which is the same object the WindowController
        // property returns.
        windowController.SetTitleWindow(text);
    }
}
