// Stand-in for BookUtility of the "Book Page Curl Pro" asset (global namespace): the flip direction,
// a paper (front and back page objects) and the content of a page.
using UnityEngine;

public static class BookUtility
{
    public enum FlipMode
    {
        RightToLeft,
        LeftToRight
    }

    /// <summary>A sheet of the book: two page objects.</summary>
    [System.Serializable]
    public class Paper
    {
        public GameObject Front;
        public GameObject Back;
    }

    /// <summary>What one page shows: an image path (page), or nothing yet (empty).</summary>
    [System.Serializable]
    public class Content
    {
        public string page = "";
        public bool empty = true;
        public bool imageExists;

        public void CopyFrom(Content other)
        {
            page = other.page;
            empty = other.empty;
            imageExists = other.imageExists;
        }

        public override bool Equals(object obj)
        {
            return obj is Content other && page == other.page && empty == other.empty && imageExists == other.imageExists;
        }

        public override int GetHashCode()
        {
            return (page ?? "").GetHashCode() ^ (empty ? 1 : 0) ^ (imageExists ? 2 : 0);
        }
    }
}
