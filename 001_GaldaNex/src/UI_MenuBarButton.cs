/*
 * Defines one menu bar entry as a container wrapping a single Button. The button's click and
 * mouse-enter callbacks are re-raised as events that carry the entry's ID and the container
 * itself. SetMenuBarButton must be called to give the entry its name, text and ID.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class UI_MenuBarButton : VisualElement
{
    Button Button;
    bool isDisabled;
    public string ID { get; private set; }

    #region Events
    public event Action<string, VisualElement> OnMenuBarButtonClicked;
    public event Action<string, VisualElement> OnMenuBarButtonEntered;
    #endregion

    public UI_MenuBarButton()
    {
        Button = new Button();

        AddToClassList("MenuBarButtonContainer");
        name = "menu-bar-button-container";
        Add(Button);
        Button.AddToClassList("MenuBarButton-Btn");
        Button.RegisterCallback<ClickEvent>(BarButtonClicked);
        Button.RegisterCallback<MouseEnterEvent>(BarButtonEntered);
    }

    /// <summary>
    /// A single string serves as element name, visible text and ID. A disabled entry turns grey and
    /// loses its click callback, but mouse-enter still fires OnMenuBarButtonEntered.
    /// </summary>
    public void SetMenuBarButton(string buttonName, bool isDisabled)
    {
        Button.name = buttonName;
        Button.text = buttonName;
        ID = buttonName;

        this.isDisabled = isDisabled;
        if (this.isDisabled) {
            Button.style.color = Color.grey;
            Button.UnregisterCallback<ClickEvent>(BarButtonClicked);
        }
    }
    
    public void BarButtonClicked(ClickEvent evt)
    {
        OnMenuBarButtonClicked?.Invoke(ID, this);
    }

    public void BarButtonEntered(MouseEnterEvent evt)
    {
        OnMenuBarButtonEntered?.Invoke(ID, this);
    }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlFactory : UxmlFactory<UI_MenuBarButton, UxmlTraits> { }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits
    {}
}
