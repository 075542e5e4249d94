/*
 * Builds and shows a dialog through staged interfaces. Create starts at the title stage; content
 * elements, success and failure buttons and a close callback are then added. BuildAndShow passes
 * the title, all content elements and both buttons to the dynamic dialog window. Each content
 * element is paired with a bind action. Clicking either button runs every bind action into one
 * shared response, hands it to the close callback with true for success or false for failure, then
 * disposes and hides the dialog window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

/// <summary>
/// Default response shape; TextFieldValue is a field that bind actions can write.
/// </summary>
public record DialogResponse : IDialogResponse
{
    public string TextFieldValue;
}

public struct DialogData<TResponse> where TResponse : class, IDialogResponse, new()
{
    public TResponse Response;
    public string Title;
    /// <summary>
    /// Keyed by element, so adding the same element twice makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<VisualElement, Action<TResponse, VisualElement>> ContentComponents;
    /// <summary>
    /// Each template is paired with its bind action and the value its content bind returned, which
    /// is handed back when the response is filled.
    /// </summary>
    public Dictionary<VisualElement, (Action<TResponse, VisualElement, object>, object)> ContentTemplateComponents;
    public Button SuccessButton;
    public Button FailureButton;

    public DialogData(string title,
        Dictionary<VisualElement, Action<TResponse, VisualElement>> contentComponents,
        Dictionary<VisualElement, (Action<TResponse, VisualElement, object>, object)> contentTemplateComponents,
        Button successButton, Button failureButton, Action<TResponse, bool> onCloseCallback)
    {
        Response = new TResponse();
        Title = title;
        ContentComponents = contentComponents;
        ContentTemplateComponents = contentTemplateComponents;
        SuccessButton = successButton;
        FailureButton = failureButton;
    }
}

public class DialogBuilder<TResponse> : ITitleSelectionStage<TResponse>, IContentSelectionStage<TResponse>, ISuccessButtonSelectionStage<TResponse>, IFailureSelectionStage<TResponse>
    where TResponse : class, IDialogResponse, new()
{
    private DialogData<TResponse> data;

    private DialogBuilder()
    {
        // Both dictionaries start empty, not null, so the click handlers can enumerate them even
        // with no content.
        data = new DialogData<TResponse>()
        {
            ContentComponents = new Dictionary<VisualElement, Action<TResponse, VisualElement>>(),
            ContentTemplateComponents = new Dictionary<VisualElement, (Action<TResponse, VisualElement, object>, object)>(),
            Response = new TResponse()
        };
    }

    public static ITitleSelectionStage<TResponse> Create()
    {
        return new DialogBuilder<TResponse>();
    }

    public IContentSelectionStage<TResponse> WithTitle(string title)
    {
        data.Title = title;
        return this;
    }

    public IContentSelectionStage<TResponse> WithContentComponent<TElement, TContent>(string name, string tag,
        Action<TResponse, VisualElement> responseBindAction, Action<TElement> contentBindAction, Action<object> valueChangedAction)
        where TElement : VisualElement, new()
    {
        var element = new TElement { name = name };
        element.AddToClassList(tag);
        contentBindAction?.Invoke(element);

        // Only change events carrying a TContent value reach valueChangedAction, e.g. string for a
        // TextField.
        element.RegisterCallback<ChangeEvent<TContent>>((evt) =>
        {
            valueChangedAction?.Invoke(evt.newValue);
        });

        data.ContentComponents.Add(element, responseBindAction);

        return this;
    }

    public IContentSelectionStage<TResponse> WithContentComponentFromTemplate(VisualElement template, string name, string tag,
        Action<TResponse, VisualElement, object> responseBindAction, Func<VisualElement, object> contentBindAction)
    {
        template.AddToClassList(tag);
        // The template itself is added and bound, not a copy.
        var value = contentBindAction?.Invoke(template);

        data.ContentTemplateComponents.Add(template, (responseBindAction, value));

        return this;
    }

    public ISuccessButtonSelectionStage<TResponse> WithSuccessButton(string name, string tag, string text)
    {
        var button = new Button { name = name, text = text };
        button.AddToClassList(tag);
        // An inline height overrides any height from the tag's USS class.
        button.style.height = 27;

        data.SuccessButton = button;

        return this;
    }

    public IFailureSelectionStage<TResponse> WithFailureButton(string name, string tag, string text)
    {
        var button = new Button { name = name, text = text };
        button.AddToClassList(tag);
        button.style.height = 27;

        data.FailureButton = button;

        return this;
    }

    /// <summary>
    /// Both buttons must be set first: calling this before WithSuccessButton or WithFailureButton
    /// dereferences a null button.
    /// </summary>
    public IFailureSelectionStage<TResponse> WithCloseCallback(Action<TResponse, bool> closeAction)
    {
        data.SuccessButton.RegisterCallback<ClickEvent>((evt) =>
        {
            // Bind actions run for both buttons, so the response is filled even when the dialog is
            // cancelled.
            foreach (var component in data.ContentComponents)
            {
                component.Value?.Invoke(data.Response, component.Key);
            }

            foreach (var component in data.ContentTemplateComponents)
            {
                component.Value.Item1?.Invoke(data.Response, component.Key, component.Value.Item2);
            }

            // Runs after every bind action, so the callback sees the filled response.
            closeAction?.Invoke(data.Response, true);

            UIManager.GetWindowController<DynamicDialogController>().Dispose();
            UIManager.HideWindow<DynamicDialogController>();
        });

        data.FailureButton.RegisterCallback<ClickEvent>((evt) =>
        {
            foreach (var component in data.ContentComponents)
            {
                component.Value?.Invoke(data.Response, component.Key);
            }

            foreach (var component in data.ContentTemplateComponents)
            {
                component.Value.Item1?.Invoke(data.Response, component.Key, component.Value.Item2);
            }

            closeAction?.Invoke(data.Response, false);

            UIManager.GetWindowController<DynamicDialogController>().Dispose();
            UIManager.HideWindow<DynamicDialogController>();
        });

        return this;
    }

    public void BuildAndShow()
    {
        // Union joins both key sets without duplicates, with plain content elements before
        // template ones; the buttons go success first, then failure.
        UIManager.ShowAndInitializeWindow<DynamicDialogController, (string, List<VisualElement>, Button[])>((data.Title, data.ContentComponents.Keys.Union(data.ContentTemplateComponents.Keys).ToList(),
            new[] { data.SuccessButton, data.FailureButton }));
    }
}
