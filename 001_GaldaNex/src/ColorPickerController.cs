/*
 * Connects a UI_ColorSelector element to listeners of OnColorChange. Live changes are forwarded as
 * they happen, while accepting or cancelling ends the session by dropping every listener and
 * hiding the window through UIManager. Callers subscribe first, then call Initialize to set the
 * start color.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ColorPickerController : UIBaseController<Color>,IController
{
    [SerializeField] private UIDocument ColorPicker;
    [SerializeField] private WindowController windowController;
    
    public override string Name => "ColorPicker";
    public override UIDocument Document => ColorPicker;
    public override WindowController WindowController => windowController;

    public event Action<Color> OnColorChange;

    private UI_ColorSelector _ColorSelector;

    protected void Start()
    {
        base.Start();
        _ColorSelector = Document.rootVisualElement.Q<UI_ColorSelector>("UI_ColorSelector");
        _ColorSelector.ChangeColorEvent += OnColorChanged;
        _ColorSelector.AcceptColorEvent+= OnAcceptColor;
        _ColorSelector.CancelColorEvent += OnCancelColor;
    }

    /// <summary>
    /// True while at least one handler is attached; OnAcceptColor resets it to false.
    /// </summary>
    public bool IsSomeoneSubscripted => OnColorChange != null;

    private void OnColorChanged(Color color)
    {
        OnColorChange?.Invoke(color);
    }

    private void OnCancelColor(Color color)
    {
        // Cancel sends its color to listeners once more before closing.
        OnColorChanged(color);
        OnAcceptColor(color);
    }
    private void OnAcceptColor(Color color)
    {
        OnColorChange = null;
        UIManager.HideWindow(this);
    }
    

    public override void Initialize(Color data)
    {
        // Skipped while the window is open, so a selection in progress is not overwritten.
        if(WindowController.IsOpen())return;
        _ColorSelector.SetStartColor(data);
        
    }
}
