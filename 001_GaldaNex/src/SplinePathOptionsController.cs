/*
 * Binds a UI Toolkit options panel for a spline path's display settings: three size sliders, three
 * color swatches and three emission sliders. Start looks up each control by name and forwards
 * slider changes and color picks to one event per setting. It then applies the defaults silently
 * before calling base.Start. The reset button restores those defaults and raises every event again
 * with the current values, so listeners can resync. Get takes a snapshot of all nine values as a
 * PathOption, and Dispose clears all event subscribers before base disposal.
 */
using UnityEngine;
using UnityEngine.UIElements;
using BezierSolution;
using System;

public class SplinePathOptionsController : UIBaseController<bool>
{
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;
    public override string Name => "SplinePathOptions";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    //路径上点的大小
    private Slider PointSizeSlider;
    public event Action<float> OnPointSizeChanged;

    //路径线宽度
    private Slider PathSizeSlider;
    public event Action<float> OnPathSizeChanged;

    //固定点路径大小
    private Slider FixedPointSizeSlider;
    public event Action<float> OnFixedPointSizeChanged;

    //颜色
    private VisualElement SplineColor;
    /// <summary>
    /// Each swatch's style backgroundColor is the only place the chosen color is kept; Get, the
    /// picker seed and the reset handler all read it back from there.
    /// </summary>
    public VisualElement SplineColor_Box;
    public event Action<Color> OnSplineColorChanged;
    private VisualElement LookAtSplineColor;
    public VisualElement LookAtSplineColor_Box;
    public event Action<Color> OnLookAtSplineColorChanged;
    private VisualElement FixedPointColor;
    public VisualElement FixedPointColor_Box;
    public event Action<Color> OnFixedPointColorChanged;


    //发光度
    public Slider SplineEmissionSlider;
    public event Action<float> OnSplineEmissionChanged;
    public Slider LookAtSplineEmissionSlider;
    public event Action<float> OnLookAtSplineEmissionChanged;
    public Slider FixedPointEmissionSlider;
    public event Action<float> OnFixedPointEmissionChanged;

    private Button ResetBtn;

    private void Start()
    {
        // Every lookup name must match an element in the UIDocument's tree, because Q returns null
        // on a miss and the next line would then throw.
        PointSizeSlider = document.rootVisualElement.Q<Slider>("point_size_slider");
        PointSizeSlider.RegisterValueChangedCallback(evt => { OnPointSizeChanged?.Invoke(evt.newValue); });

        PathSizeSlider = document.rootVisualElement.Q<Slider>("path_size_slider");
        PathSizeSlider.RegisterValueChangedCallback(evt => { OnPathSizeChanged?.Invoke(evt.newValue); });

        FixedPointSizeSlider = document.rootVisualElement.Q<Slider>("fixed_point_size_slider");
        FixedPointSizeSlider.RegisterValueChangedCallback(evt => { OnFixedPointSizeChanged?.Invoke(evt.newValue); });

        SplineColor = document.rootVisualElement.Q<VisualElement>("spline_color");
        // ColorBox is searched inside each color container, so each of the three containers needs
        // its own child named ColorBox.
        SplineColor_Box = SplineColor.Q<VisualElement>("ColorBox");
        SplineColor_Box.RegisterCallback<MouseDownEvent>(evt =>
        {
            // The picker opens seeded with the swatch's current color. Its callback repaints the
            // swatch before raising the event, so a listener that calls Get during the event
            // already sees the new color.
            UIManager.OnColorPickerBtn(SplineColor_Box.style.backgroundColor.value, color =>
            {
                SplineColor_Box.style.backgroundColor = color;
                OnSplineColorChanged?.Invoke(color);
            });
        });

        LookAtSplineColor = document.rootVisualElement.Q<VisualElement>("lookat_spline_color");
        LookAtSplineColor_Box = LookAtSplineColor.Q<VisualElement>("ColorBox");
        LookAtSplineColor_Box.RegisterCallback<MouseDownEvent>(evt =>
        {
            UIManager.OnColorPickerBtn(LookAtSplineColor_Box.style.backgroundColor.value, color =>
            {
                LookAtSplineColor_Box.style.backgroundColor = color;
                OnLookAtSplineColorChanged?.Invoke(color);
            });
        });

        FixedPointColor = document.rootVisualElement.Q<VisualElement>("fixed_point_color");
        FixedPointColor_Box = FixedPointColor.Q<VisualElement>("ColorBox");
        FixedPointColor_Box.RegisterCallback<MouseDownEvent>(evt =>
        {
            UIManager.OnColorPickerBtn(FixedPointColor_Box.style.backgroundColor.value, color =>
            {
                FixedPointColor_Box.style.backgroundColor = color;
                OnFixedPointColorChanged?.Invoke(color);
            });
        });

        SplineEmissionSlider = document.rootVisualElement.Q<Slider>("spline_emission_slider");
        SplineEmissionSlider.RegisterValueChangedCallback(evt => { OnSplineEmissionChanged?.Invoke(evt.newValue); });

        LookAtSplineEmissionSlider = document.rootVisualElement.Q<Slider>("lookat_emission_slider");
        LookAtSplineEmissionSlider.RegisterValueChangedCallback(evt => { OnLookAtSplineEmissionChanged?.Invoke(evt.newValue); });

        FixedPointEmissionSlider = document.rootVisualElement.Q<Slider>("fixed_point_emission_slider");
        FixedPointEmissionSlider.RegisterValueChangedCallback(evt => { OnFixedPointEmissionChanged?.Invoke(evt.newValue); });

        // This uses the Document property rather than the document field; in this class both
        // return the same UIDocument.
        ResetBtn = Document.rootVisualElement.Q<Button>("reset-button");
        ResetBtn.RegisterCallback<ClickEvent>(evt =>
        {
            // Reset writes values with SetValueWithoutNotify and direct style assignments, so no
            // value-changed callbacks fire. The explicit calls below are what push the defaults to
            // listeners, and all nine events are raised even for settings that did not change.
            Reset();

            OnPointSizeChanged?.Invoke(PointSizeSlider.value);
            OnPathSizeChanged?.Invoke(PathSizeSlider.value);
            OnFixedPointSizeChanged?.Invoke(FixedPointSizeSlider.value);

            OnSplineColorChanged?.Invoke(SplineColor_Box.style.backgroundColor.value);
            OnLookAtSplineColorChanged?.Invoke(LookAtSplineColor_Box.style.backgroundColor.value);
            OnFixedPointColorChanged?.Invoke(FixedPointColor_Box.style.backgroundColor.value);

            OnSplineEmissionChanged?.Invoke(SplineEmissionSlider.value);
            OnLookAtSplineEmissionChanged?.Invoke(LookAtSplineEmissionSlider.value);
            OnFixedPointEmissionChanged?.Invoke(FixedPointEmissionSlider.value);
        });

        // Defaults are applied silently at startup, so no events fire here; a consumer that needs
        // the initial settings has to call Get.
        Reset();
        base.Start();
    }

    /// <summary>
    /// 恢复到初始状态
    /// </summary>
    private void Reset()
    {        
        // Startup and the reset button share these values, for example a path width of 0.02 and an
        // emission of 0.1 on all three emission sliders.
        PointSizeSlider.SetValueWithoutNotify(1f);
        PathSizeSlider.SetValueWithoutNotify(0.02f);
        FixedPointSizeSlider.SetValueWithoutNotify(0.6f);
        SplineColor_Box.style.backgroundColor = Color.yellow;
        LookAtSplineColor_Box.style.backgroundColor = Color.red;
        FixedPointColor_Box.style.backgroundColor = new Color(1,0.5f,0.01f);
        SplineEmissionSlider.SetValueWithoutNotify(0.1f);
        LookAtSplineEmissionSlider.SetValueWithoutNotify(0.1f);
        FixedPointEmissionSlider.SetValueWithoutNotify(0.1f);
    }

    /// <summary>
    /// This reads the live controls, so it only works after Start has run; before that the slider
    /// and swatch fields are still null.
    /// </summary>
    public SplineAction.PathOption Get()
    {
        
        return new SplineAction.PathOption()
        {
            PointSize= PointSizeSlider.value,
            PathSize= PathSizeSlider.value,
            FixedPointSize= FixedPointSizeSlider.value,
            SplineColor= SplineColor_Box.style.backgroundColor.value,
            LookAtSplineColor= LookAtSplineColor_Box.style.backgroundColor.value,
            FixedPointColor= FixedPointColor_Box.style.backgroundColor.value,
            SplineEmission= SplineEmissionSlider.value,
            LookAtSplineEmission= LookAtSplineEmissionSlider.value,
            FixedPointEmission= FixedPointEmissionSlider.value,
        };
    }
    /// <summary>
    /// Setting the events to null drops every subscriber. The UI callbacks stay registered, but
    /// their null-conditional invokes then do nothing.
    /// </summary>
    public override void Dispose()
    {
        OnPointSizeChanged = null;
        OnPathSizeChanged = null;
        OnFixedPointSizeChanged = null;
        OnSplineColorChanged = null;
        OnLookAtSplineColorChanged = null;
        OnFixedPointColorChanged = null;
        OnSplineEmissionChanged = null;
        OnLookAtSplineEmissionChanged = null;
        OnFixedPointEmissionChanged = null;

        base.Dispose();
    }
    public override void Initialize(bool data)
    {
    }
}
