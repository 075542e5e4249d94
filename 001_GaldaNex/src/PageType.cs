/// <summary>
/// Side of a paper that a book page lies on: the front (odd page numbers) or the back (even ones).
/// </summary>
public enum PageType
{
    Front,
    Back
}
