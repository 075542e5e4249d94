/// <summary>
/// The result of a dialog made with UIManager.CreateDialog: each content component writes its
/// value into it when a button is pressed, and the close callback receives it.
/// <see cref="DialogResponse"/> is the default one.
/// </summary>
public interface IDialogResponse
{
}
