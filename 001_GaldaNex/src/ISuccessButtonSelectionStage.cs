/// <summary>
/// Third stage of <see cref="DialogBuilder{TResponse}"/>: the failure button.
/// </summary>
public interface ISuccessButtonSelectionStage<TResponse> where TResponse : class, IDialogResponse, new()
{
    IFailureSelectionStage<TResponse> WithFailureButton(string name, string tag, string text);
}
