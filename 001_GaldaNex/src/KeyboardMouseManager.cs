/*
 * Turns Unity GUI input events into named keyboard or mouse events and passes each to
 * Engine.setting.ProcessSettingEvent once Engine.HasStarted is true. It also stores the latest
 * name and its source. A handled key-down returns early, so mouse checks are skipped for that
 * event.
 */
using UnityEngine;

public class KeyboardMouseManager : MonoBehaviour
{
    public bool KeyboardEnabled = true;
    public bool MouseEnabled = true;

    /// <summary>
    /// Slot 0 holds the last event name and slot 1 its source, "Keyboard" or "Mouse".
    /// </summary>
    private readonly string[] KeyboardMouseEvent = new string[2];

    //Simulate Update event to detect keyboard and mouse events
    private void Start()
    {
        KeyboardMouseEvent[0] = KeyboardMouseEvent[1] = "";
    }
    private void OnGUI()
    {
        if (!Engine.HasStarted)
            return;

        // OnGUI also runs for layout and repaint events, which build no string and are ignored.
        Event eventCurrent = Event.current;
        if (eventCurrent == null)
            return;

        string inputString = "";
        string mouseString = "";

        if (KeyboardEnabled)
        {
            if (eventCurrent.type == EventType.KeyDown)
            {
                if (eventCurrent.keyCode != KeyCode.None)
                    inputString = eventCurrent.keyCode.ToString();
            }


            if (inputString.Length > 0)
            {
                KeyboardMouseEvent[0] = inputString;
                KeyboardMouseEvent[1] = "Keyboard";
                Engine.setting.ProcessSettingEvent(inputString, "Keyboard");
                return;
            }
        }

        if (!MouseEnabled)
            return;

        // The button index is appended, so a left-button press becomes "Mouse0" and its release
        // "MouseUp0".
        if (eventCurrent.type == EventType.MouseDown)
            mouseString = "Mouse" + eventCurrent.button;

        else if (eventCurrent.type == EventType.MouseUp)
            mouseString = "MouseUp" + eventCurrent.button;


        if (mouseString.Length > 0)
        {
            KeyboardMouseEvent[0] = mouseString;
            KeyboardMouseEvent[1] = "Mouse";
            Engine.setting.ProcessSettingEvent(mouseString, "Mouse");
        }
    }
}
