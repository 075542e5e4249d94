using System;

/// <summary>
/// Last stage of <see cref="DialogBuilder{TResponse}"/>: the close callback, which both buttons
/// call (true for success), then the dialog is shown.
/// </summary>
public interface IFailureSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    IFailureSelectionStage<TResponse> WithCloseCallback(Action<TResponse, bool> closeAction);

    void BuildAndShow();
}
