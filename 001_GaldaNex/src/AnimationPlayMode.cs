/// <summary>
/// What a voice command asks of an animation of the scene.
/// </summary>
public enum AnimationPlayMode
{
    FORWARD,
    STOP,
    RESET
}
