/*
 * Binds a UI Toolkit panel for per-material apply-on settings and turns its edits into typed
 * events. The constructor looks up each control under the template's "Container" element. It fills
 * the shader dropdown, wires the callbacks and then hides that container, so Show and Hide switch
 * it afterwards. Initialize pushes stored values into the controls; the slider, toggles and
 * dropdown are set without raising their events. Tile and offset live in two VectorControllers
 * that the flip toggles rewrite together. Dispose drops every subscriber.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using GaldaNex;

public class ApplyOnController
{
    /// <summary>
    /// Root of the panel; every control is queried beneath it, and its display style is what Show
    /// and Hide switch, while the template itself stays visible.
    /// </summary>
    private readonly VisualElement Container;

    public SliderInt MaterialIndexSlider { get; private set; }

    private readonly DropdownField ShadersDrop;

    public Toggle FlipHorizontalToggle { get; private set; }

    public Toggle FlipVerticalToggle { get; private set; }

    private readonly VectorController TileController;

    public VisualElement Tile { get; private set; }

    private readonly VectorController OffsetController;

    public VisualElement Offset { get; private set; }


    public VisualElement Color_Box { get; private set; }

    public event Action<int> OnMaterialIndexChanged;

    public event Action<string> OnShaderChanged;

    public event Action<bool> OnFlipHorizontalValueChanged;

    public event Action<bool> OnFlipVerticalValueChanged;

    public event Action<Vector2> OnTileChanged;

    public event Action<Vector2> OnOffsetChanged;

    public event Action<Color> OnMaterialColorChanged;

    public ApplyOnController(TemplateContainer template)
    {
        template.style.display = DisplayStyle.Flex;
        Container = template.Q<VisualElement>("Container");

        MaterialIndexSlider = Container.Q<SliderInt>("material-index_slider");
        MaterialIndexSlider.RegisterValueChangedCallback(OnMaterialIndexSlider);

        ShadersDrop = Container.Q<DropdownField>("applyon-shaders");
        // The dropdown offers only the shader names registered on IVE_ApplyOn; any choices defined
        // in the layout are discarded first.
        ShadersDrop.choices.Clear();

        foreach (IVE_ApplyOn.ShaderForApplyOn sh in IVE_ApplyOn.Instance.ApplyOnShaders)
        {
            ShadersDrop.choices.Add(sh.Name);
        }

        ShadersDrop.RegisterValueChangedCallback(evt => OnShaderChanged?.Invoke(evt.newValue));

        FlipHorizontalToggle = Container.Q<Toggle>("flip-horizontal_check");
        FlipHorizontalToggle.RegisterValueChangedCallback(FlipHorizontal);

        FlipVerticalToggle = Container.Q<Toggle>("flip-vertical_check");
        FlipVerticalToggle.RegisterValueChangedCallback(FlipVertical);

        Tile = Container.Q<VisualElement>("Tile");
        TileController = new VectorController(VectorController.VectorType.Vector2, Tile, false, false, false, false);
        // Tile starts at (1,1) until Initialize supplies stored values; offset is not given a
        // value here.
        TileController.SetValue(Vector2.one);
        TileController.OnVectorChanged += (vector) => OnTileChanged?.Invoke(vector);

        Offset = Container.Q<VisualElement>("Offset");
        OffsetController = new VectorController(VectorController.VectorType.Vector2, Offset, false, false, false, false);
        OffsetController.OnVectorChanged += vector => OnOffsetChanged?.Invoke(vector);

        VisualElement colorElement = Container.Q<VisualElement>("Color");
        Color_Box = colorElement.Q<VisualElement>("ColorBox");
        Color_Box.style.backgroundColor = Color.white;
        // The picker opens with the box's current colour, and only a colour that comes back from
        // it updates the box and raises OnMaterialColorChanged.
        Color_Box.RegisterCallback<MouseDownEvent>(evt =>
        {
            UIManager.OnColorPickerBtn(Color_Box.style.backgroundColor.value, color =>
            {
                Color_Box.style.backgroundColor = color;
                OnMaterialColorChanged?.Invoke(color);
            });
        });

        Container.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Runs on every toggle change, checked or unchecked, and applies the same mirror: tile x is
    /// negated and offset x is moved back by the old tile x. Tile (1,1) with offset (0,0) becomes
    /// tile (-1,1) with offset (-1,0); the next change gives tile (1,1) with offset (0,0) again, so
    /// two changes cancel.
    /// </summary>
    private void FlipHorizontal(ChangeEvent<bool> evt)
    {
        Vector2 t = TileController.GetValue();
        Vector2 o = OffsetController.GetValue();

        TileController.SetValue(new Vector2(-t.x, t.y));
        OffsetController.SetValue(new Vector2(o.x - t.x, o.y));

        OnFlipHorizontalValueChanged?.Invoke(evt.newValue);
    }

    /// <summary>
    /// The same mirror on y: tile (1,2) with offset (0,0) becomes tile (1,-2) with offset (0,-2).
    /// </summary>
    private void FlipVertical(ChangeEvent<bool> evt)
    {
        Vector2 t = TileController.GetValue();
        Vector2 o = OffsetController.GetValue();

        TileController.SetValue(new Vector2(t.x, -t.y));
        OffsetController.SetValue(new Vector2(o.x, o.y - t.y));

        OnFlipVerticalValueChanged?.Invoke(evt.newValue);
    }

    public void Initialize(ApplyOn data)
    {
        // The range is NumMaterials - 1, floored at 0: three materials give indices 0..2, and zero
        // materials give 0..0.
        MaterialIndexSlider.highValue = Mathf.Max(0, Mathf.Max(data.NumMaterials - 1, 0));
        MaterialIndexSlider.SetValueWithoutNotify(data.materialIndex);
        // Setting the toggles without notify matters: a notified change would run FlipHorizontal
        // or FlipVertical and mirror the stored tile and offset a second time.
        FlipHorizontalToggle.SetValueWithoutNotify(data.flipHorizontal);
        FlipVerticalToggle.SetValueWithoutNotify(data.flipVertical);
        ShadersDrop.SetValueWithoutNotify(data.shaderName);
        TileController.SetValue(data.tile);
        OffsetController.SetValue(data.offset);
        Color_Box.style.backgroundColor = data.materialColor;
    }

    /// <summary>
    /// The UI callbacks stay registered; with every event cleared they invoke nothing. The panel is
    /// hidden but not removed.
    /// </summary>
    public void Dispose()
    {
        OnMaterialIndexChanged = null;
        OnShaderChanged = null;
        OnFlipHorizontalValueChanged = null;
        OnFlipVerticalValueChanged = null;
        OnTileChanged = null;
        OnOffsetChanged = null;
        OnMaterialColorChanged = null;
        Hide();
    }

    public void Show()
    {
        Container.style.display = DisplayStyle.Flex;
    }

    public void Hide()
    {
        Container.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Detaches the slider callback for the whole update, so narrowing highValue, which can clamp
    /// the current value, raises no OnMaterialIndexChanged. It waits 50 ms before applying the new
    /// range and index 0, then reattaches the callback.
    /// </summary>
    public async UniTask ResetMaterialIndex(int highValue)
    {
        MaterialIndexSlider.UnregisterValueChangedCallback(OnMaterialIndexSlider);

        await UniTask.Delay(50, false);
        MaterialIndexSlider.highValue = highValue;
        MaterialIndexSlider.SetValueWithoutNotify(0);

        MaterialIndexSlider.RegisterValueChangedCallback(OnMaterialIndexSlider);
    }

    private void OnMaterialIndexSlider(ChangeEvent<int> evt)
    {
        OnMaterialIndexChanged?.Invoke(evt.newValue);
    }
}
