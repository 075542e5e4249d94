using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Funzioni user32 per la finestra Unity: ricerca, posizione, stile, abilitazione e primo piano.
/// </summary>
public static class WinApi
{

	// Costanti
	public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
	public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

	public const uint SWP_NOACTIVATE = 0x0010;
	public const uint SWP_FRAMECHANGED = 0x0020;
	public const uint SWP_SHOWWINDOW = 0x0040;

	public const int GWL_STYLE = -16;
	public const int GWL_EXSTYLE = -20;

	public const uint WS_BORDER = 0x00800000;
	public const uint WS_DLGFRAME = 0x00400000;
	public const uint WS_THICKFRAME = 0x00040000;

	// Classe della finestra principale di un player Unity
	private const string UnityWindowClass = "UnityWndClass";

	// DPI di riferimento (scala 100%)
	private const float DefaultDpi = 96f;

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public int Width => Right - Left;
		public int Height => Bottom - Top;

		// Moltiplica tutte le coordinate, ad esempio 1/1.5 per tornare da 150% a 100%
		public void Scale(float factor)
		{
			Left = (int)Math.Round(Left * factor);
			Top = (int)Math.Round(Top * factor);
			Right = (int)Math.Round(Right * factor);
			Bottom = (int)Math.Round(Bottom * factor);
		}
	}

	// DLLImports
	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

	[DllImport("user32.dll", EntryPoint = "GetWindowLongW", SetLastError = true)]
	public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

	// Restituisce il valore precedente
	[DllImport("user32.dll", EntryPoint = "SetWindowLongW", SetLastError = true)]
	public static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool EnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool SetForegroundWindow(IntPtr hWnd);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool AllowSetForegroundWindow(int dwProcessId);

	[DllImport("user32.dll")]
	private static extern IntPtr GetForegroundWindow();

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool AdjustWindowRectEx(ref RECT lpRect, uint dwStyle, [MarshalAs(UnmanagedType.Bool)] bool bMenu, uint dwExStyle);

	[DllImport("user32.dll")]
	private static extern uint GetDpiForSystem();

	// STATIC METHODS
	// Handle della finestra principale Unity (zero se non trovata)
	public static IntPtr GetUnityWindowHandle()
	{
		return FindWindow(UnityWindowClass, null);
	}

	// Rettangolo della finestra Unity in coordinate schermo, bordi compresi
	public static RECT GetWindowRect()
	{
		GetWindowRect(GetUnityWindowHandle(), out RECT rect);
		return rect;
	}

	// Area client della finestra Unity: Left e Top valgono sempre 0
	public static RECT GetClientRect()
	{
		GetClientRect(GetUnityWindowHandle(), out RECT rect);
		return rect;
	}

	// Rettangolo della finestra in primo piano, in pixel dello schermo
	public static Rect GetForegroundWindowRect()
	{
		if (!GetWindowRect(GetForegroundWindow(), out RECT rect))
		{
			return new Rect();
		}
		return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
	}

	// Scala del monitor principale: 1 a 96 DPI, 1.5 a 144 DPI
	public static float GetPrimaryMonitorDpiScaling()
	{
		return GetDpiForSystem() / DefaultDpi;
	}

	// Spessore dei bordi e della barra del titolo per lo stile dato, come rettangolo attorno
	// a un'area client vuota: ad esempio Top = -31 e Bottom = 8, quindi Height = 39
	public static RECT GetWindowBorderSize(uint style, uint exStyle)
	{
		RECT rect = new RECT();
		AdjustWindowRectEx(ref rect, style, false, exStyle);
		return rect;
	}
}
