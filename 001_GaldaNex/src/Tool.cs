/*
 * Lists the pointer tool actions and parses a name into one case-insensitively, returning None
 * when parsing fails.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Tool
{
    public enum Action:int
    {
        None,
        ForeBack,
        Pan,
        Zoom,
        Drag
    }

    public static Action GetActionFromName(string name)
    {
        if (Enum.TryParse(name, true, out Action action) == true)
            return action;

        return Action.None;
    }
}
