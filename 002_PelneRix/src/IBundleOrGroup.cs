namespace PelneRix
{
    /// <summary>
    /// A row of the database tree: a bundle group or one of its bundles. The tree reads the name,
    /// edits the description and filters on the selection of either kind.
    /// </summary>
    public interface IBundleOrGroup
    {
        string Name { get; set; }
        string Description { get; set; }
        bool Selected { get; set; }
    }
}
