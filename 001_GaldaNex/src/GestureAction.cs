/// <summary>
/// Declares two gesture values; CarouselLeft, being zero, is the enum's default.
/// </summary>
public enum GestureAction
{
    CarouselLeft,
    CarouselRight
}
