/// <summary>
/// Empty base class for UnityWindows; it declares no members.
/// </summary>
public class GameView
{
}
