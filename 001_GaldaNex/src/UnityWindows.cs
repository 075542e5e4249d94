/// <summary>
/// Turns the Unity window into a borderless, topmost window of its original client size and later
/// restores it. SetRecorderStyle keeps the handle, style, extended style, window rectangle and
/// client rectangle in static fields, removes the border, dialog-frame and sizing-frame bits, and
/// moves the window up by the border height. Otherwise it starts RecorderUtils.WaitForRightSize,
/// whose UpdateRecorderStyle call repeats the move and sets IsRecorderStyleSet. ResetStyle acts
/// only while that flag is set and restores both styles, the saved rectangle and non-topmost order.
/// </summary>
public class UnityWindows : GameView
{
    public static bool IsRecorderStyleSet { get; protected set; } = false;

    private static nint RecorderStyleHandle = System.IntPtr.Zero;
    private static WinApi.RECT OriginalWindowRect;
    private static WinApi.RECT OriginalClientRect;
    private static WinApi.RECT BorderRect;
    private static uint OriginalStyle = 0;
    private static uint OriginalExStyle = 0;

    private static bool firstCycle = true;

    public static void UpdateRecorderStyle()
    {
        if (RecorderStyleHandle == System.IntPtr.Zero) return;
        WinApi.SetWindowPos(RecorderStyleHandle, WinApi.HWND_TOPMOST,
            OriginalWindowRect.Left,
            OriginalWindowRect.Top - BorderRect.Height,
            OriginalClientRect.Width, OriginalClientRect.Height, WinApi.SWP_NOACTIVATE | WinApi.SWP_FRAMECHANGED | WinApi.SWP_SHOWWINDOW);
        IsRecorderStyleSet = true;
    }

    public static void SetRecorderStyle()
    {
        if (IsRecorderStyleSet) return;
        RecorderStyleHandle = WinApi.GetUnityWindowHandle();

        if (RecorderStyleHandle == System.IntPtr.Zero) return;

        // memorizzo stile originale
        OriginalStyle = WinApi.GetWindowLong(RecorderStyleHandle, WinApi.GWL_STYLE);
        OriginalExStyle = WinApi.GetWindowLong(RecorderStyleHandle, WinApi.GWL_EXSTYLE);

        // memorizzo posizione originale
        WinApi.GetWindowRect(RecorderStyleHandle, out OriginalWindowRect);
        WinApi.GetClientRect(RecorderStyleHandle, out OriginalClientRect);

        // calcola i bordi la stile originale
        BorderRect = WinApi.GetWindowBorderSize(OriginalStyle, OriginalExStyle);

        // modifica lo stile
        uint newStyle = OriginalStyle & ~(WinApi.WS_BORDER | WinApi.WS_DLGFRAME | WinApi.WS_THICKFRAME);
        WinApi.SetWindowLong(RecorderStyleHandle, WinApi.GWL_STYLE, newStyle);

        // riposiziona finestra
        WinApi.SetWindowPos(RecorderStyleHandle, WinApi.HWND_TOPMOST,
            OriginalWindowRect.Left,
            OriginalWindowRect.Top - BorderRect.Height,
            OriginalClientRect.Width, OriginalClientRect.Height, WinApi.SWP_NOACTIVATE | WinApi.SWP_FRAMECHANGED | WinApi.SWP_SHOWWINDOW);
        WinApi.SetForegroundWindow(RecorderStyleHandle);

        // On the first call, and when the client already has its old size, the style is marked set
        // immediately; later calls wait for the resize before UpdateRecorderStyle sets the flag.
        WinApi.GetClientRect(RecorderStyleHandle, out WinApi.RECT client);
        if (firstCycle || (client.Width == OriginalClientRect.Width && client.Height == OriginalClientRect.Height))
        {
            firstCycle = false;
            IsRecorderStyleSet = true;
            return;
        }
        RecorderUtils.Instance.StartCoroutine(RecorderUtils.Instance.WaitForRightSize());

    }

    public static void ResetStyle()
    {
        if (!IsRecorderStyleSet) return;
        if (RecorderStyleHandle == System.IntPtr.Zero) return;
        WinApi.SetWindowLong(RecorderStyleHandle, WinApi.GWL_STYLE, OriginalStyle);
        WinApi.SetWindowLong(RecorderStyleHandle, WinApi.GWL_EXSTYLE, OriginalExStyle);
        WinApi.SetWindowPos(RecorderStyleHandle, WinApi.HWND_NOTOPMOST,
            OriginalWindowRect.Left,
            OriginalWindowRect.Top,
            OriginalWindowRect.Width, OriginalWindowRect.Height, WinApi.SWP_NOACTIVATE | WinApi.SWP_FRAMECHANGED | WinApi.SWP_SHOWWINDOW);
        IsRecorderStyleSet = false;
    }
}
