using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// The settings of the player, read from the settings file
/// (&lt;CustomSettings&gt;&lt;group&gt;&lt;setting id="..."&gt;&lt;defaultValue/&gt;&lt;value/&gt;*), and the
/// converters of the values written in the XML files.
/// </summary>
public class SettingManager
{
    private XElement root;

    private static readonly Regex Number = new Regex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
    // Method(arg1, arg2): the message sent for an input event.
    private static readonly Regex Call = new Regex(@"^\s*(\w+)\s*(\((.*)\))?\s*$");

    public SettingManager()
    {
    }

    public SettingManager(XElement root)
    {
        this.root = root;
    }

    private IEnumerable<XElement> Settings => root == null ? Enumerable.Empty<XElement>() : root.Descendants("setting");

    private XElement GetSetting(string id)
    {
        return Settings.FirstOrDefault(x => (string)x.Attribute("id") == id);
    }

    /// <summary>
    /// The first non-empty value of the setting, otherwise its default value; "" if the setting
    /// is not there.
    /// </summary>
    public string getStringVal(string id)
    {
        var setting = GetSetting(id);
        if (setting == null)
        {
            return "";
        }
        var value = setting.Elements("value").FirstOrDefault(x => x.Value.Trim().Length > 0);
        if (value != null)
        {
            return value.Value.Trim();
        }
        return setting.Element("defaultValue")?.Value.Trim() ?? "";
    }

    /// <summary>
    /// Reads a key code setting by its KeyCode name.
    /// </summary>
    /// <returns>True if the setting holds a key code; key is changed only then</returns>
    public bool getKeyCodeVal(string id, ref KeyCode key)
    {
        var value = getStringVal(id);
        if (value.Length == 0 || !Enum.TryParse(value, true, out KeyCode result))
        {
            return false;
        }
        key = result;
        return true;
    }

    /// <summary>
    /// Parses a value written in a file: "Vector" gives the numbers of "(1.0, 2.0, 3.0)" as
    /// float[], "VectorString" the items of "(a, b)" as string[], "ColorPicker" a Color from
    /// "RGBA(r, g, b, a)".
    /// </summary>
    public object getValFromString(string type, string value)
    {
        value = value ?? "";
        switch (type)
        {
            case "Vector":
                return Number.Matches(value).Cast<Match>().Select(m => ConvertToFloat(m.Value)).ToArray();
            case "VectorString":
                var text = value.Trim();
                if (text.StartsWith("(") && text.EndsWith(")"))
                {
                    text = text.Substring(1, text.Length - 2);
                }
                return text.Split(',').Select(x => x.Trim()).ToArray();
            case "ColorPicker":
                var v = (float[])getValFromString("Vector", value);
                if (v.Length < 3)
                {
                    return Color.white;
                }
                return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
        }
        return value;
    }

    /// <summary>
    /// Sends the messages the settings give for an input event. The setting whose id is the
    /// source ("Keyboard" or "Mouse") holds one value for each event, such as
    /// &lt;value event="S"&gt;Keyboard(S)&lt;/value&gt;: the message Keyboard is sent to every object with "S".
    /// </summary>
    public void ProcessSettingEvent(string evt, string source)
    {
        var setting = GetSetting(source);
        if (setting == null)
        {
            return;
        }
        foreach (var value in setting.Elements("value"))
        {
            if (!string.Equals((string)value.Attribute("event"), evt, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            var match = Call.Match(value.Value);
            if (!match.Success)
            {
                continue;
            }
            var args = match.Groups[3].Success && match.Groups[3].Value.Trim().Length > 0
                ? match.Groups[3].Value.Split(',').Select(x => (object)x.Trim()).ToArray()
                : new object[] { evt };
            Engine.BroadcastAll(match.Groups[1].Value, args);
        }
    }

    /// <summary>
    /// The events of the setting <paramref name="source"/> that send the message
    /// <paramref name="method"/> with the first argument <paramref name="argument"/> (in any case),
    /// as ProcessSettingEvent sends it: the events of Keyboard(S) are the keys of the next scene.
    /// </summary>
    public List<string> getSettingEvents(string source, string method, string argument)
    {
        var events = new List<string>();
        var setting = GetSetting(source);
        if (setting == null)
        {
            return events;
        }
        foreach (var value in setting.Elements("value"))
        {
            var evt = (string)value.Attribute("event");
            var match = Call.Match(value.Value);
            if (!match.Success || match.Groups[1].Value != method)
            {
                continue;
            }
            var first = match.Groups[3].Success && match.Groups[3].Value.Trim().Length > 0
                ? match.Groups[3].Value.Split(',')[0].Trim()
                : evt;
            if (string.Equals(first, argument, StringComparison.OrdinalIgnoreCase))
            {
                events.Add(evt);
            }
        }
        return events;
    }

    public static float ConvertToFloat(string value)
    {
        float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result);
        return result;
    }

    public static int ConvertToInt(string value)
    {
        int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result);
        return result;
    }

    /// <summary>
    /// "true" in any case, "1" and "yes" are true; anything else is false.
    /// </summary>
    public static bool ConvertToBool(string value)
    {
        value = (value ?? "").Trim().ToLowerInvariant();
        return value == "true" || value == "1" || value == "yes";
    }
}
