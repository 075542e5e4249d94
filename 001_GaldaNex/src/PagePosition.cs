/// <summary>
/// Where a page of the edited book shows in the view: on the left or right of the spine, or not in
/// view (None).
/// </summary>
public enum PagePosition
{
    None,
    Right,
    Left
}
