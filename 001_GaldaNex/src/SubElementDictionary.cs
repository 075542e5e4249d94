using System.Collections.Generic;

/// <summary>
/// Maps a full key to its sub-menu entry; a key is added once and later adds with the same key are
/// refused.
/// </summary>
public class SubElementDictionary
{
    private Dictionary<string, Constants.SubElement> SubElement;
    public SubElementDictionary()
    {
        SubElement = new Dictionary<string, Constants.SubElement>();
    }

    /// <summary>
    /// Add more Sub Element
    /// </summary>
    /// <param name="subElement"></param>
    public bool Add(string id, Constants.SubElement subElement)
    {
        // Returns false without replacing anything when the id is already present.
        return SubElement.TryAdd(id, subElement);
    }

    /// <summary>
    /// Clear all of dictionary.
    /// </summary>
    public void Clear()
    {
        SubElement.Clear();
    }

    /// <summary>
    /// Change name of element. (Not use now !)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="newId"></param>
    public void ChangeName(string id, string newId)
    {
    }

    public bool ChangeIsChecked(string id, bool newValue)
    {
        // Unknown ids are left out and reported by returning false.
        if (!SubElement.ContainsKey(id))
            return false;
        // Rebuilds the entry with the new checked state and the other fields copied over. The
        // stored id becomes the part after the last '/', so key "File/Open" stores id "Open".
        Constants.SubElement oldElement = new Constants.SubElement()
        {
            id = id.Substring(id.LastIndexOf('/') + 1),
            path = SubElement[id].path,
            hasSubMenu = SubElement[id].hasSubMenu,
            isCheckable = SubElement[id].isCheckable,
            isChecked = newValue
        };
        SubElement[id] = oldElement;
        return true;
    }

    public void ChangeIsCheckable(string id, bool newValue)
    {
    }

    /// <summary>
    /// Get sub element by id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public Constants.SubElement GetSubElement(string id)
    {
        // A missing id gives a placeholder entry whose id is the text "null" and whose flags are
        // all false.
        if (SubElement.ContainsKey(id))
            return SubElement[id];
        else
            return new Constants.SubElement() { id = "null", hasSubMenu = false, isCheckable = false, isChecked = false };
    }

    /// <summary>
    /// Get array of sub element.
    /// </summary>
    /// <returns></returns>
    public Constants.SubElement[] GetSubElements()
    {
        // Entries come out in the dictionary's enumeration order, which follows no sort.
        Constants.SubElement[] newSubElement = new Constants.SubElement[SubElement.Count];
        int index = 0;
        foreach (KeyValuePair<string, Constants.SubElement> element in SubElement)
        {
            newSubElement[index] = element.Value;
            index++;
        }
        return newSubElement;
    }
}
