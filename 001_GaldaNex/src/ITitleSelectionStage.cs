/// <summary>
/// First stage of <see cref="DialogBuilder{TResponse}"/>: the dialog's title.
/// </summary>
public interface ITitleSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    IContentSelectionStage<TResponse> WithTitle(string title);
}
