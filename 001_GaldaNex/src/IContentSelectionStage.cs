/*
 * Every content method returns this same stage, so any number of components can be chained. Only
 * WithSuccessButton returns the next stage type, so all content must be added before the buttons.
 */
using System;
using UnityEngine.UIElements;

/// <summary>
/// Second stage of <see cref="DialogBuilder{TResponse}"/>: any number of content components, then
/// the success button.
/// </summary>
public interface IContentSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    /// <summary>
    /// The new() constraint lets an implementation construct the TElement itself.
    /// </summary>
    IContentSelectionStage<TResponse> WithContentComponent<TElement, TContent>(string name, string tag,
        Action<TResponse, VisualElement> responseBindAction, Action<TElement> contentBindAction, Action<object> valueChangedAction)
        where TElement : VisualElement, new();

    IContentSelectionStage<TResponse> WithContentComponentFromTemplate(VisualElement template, string name, string tag,
        Action<TResponse, VisualElement, object> responseBindAction, Func<VisualElement, object> contentBindAction);

    ISuccessButtonSelectionStage<TResponse> WithSuccessButton(string name, string tag, string text);
}
