/*
 * Pairs a Foldout with an integer Id, both fixed at construction.
 */
using UnityEngine.UIElements;

public class FoldoutItem
{
    public Foldout Foldout { get; private set; }
    public int Id { get; private set; }
    public FoldoutItem(Foldout foldout, int id)
    {
        Foldout = foldout;
        Id = id;
    }
}
