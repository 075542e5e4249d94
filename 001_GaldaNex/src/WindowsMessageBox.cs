/*
 * Shows Win32 message boxes centered over the Unity window, and runs an external wait-window
 * process while the Unity window is disabled. Show, Request and Error block in MessageBoxW until
 * the user answers, while a background thread finds the box by its caption and moves it. Wait
 * starts WaitWindow.exe from StreamingAssets and Close undoes it. The two kinds share static
 * state, and each entry point calls Close first so a wait window never stays open under a message
 * box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using System.Windows.Forms;

public static class WindowsMessageBox
{

	// DLLImports
	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

	// Enums
	public enum Type : uint {
		/// <summary>
		/// Button values sit in the low bits and icons in 0x10 to 0x40, so one of each can be
		/// combined, for example YesNo | IconQuestion = 0x24.
		/// </summary>
		OK = 0x00000000,
		OKCancel = 0x00000001,
		YesNo = 0x00000004,
		YesNoCancel = 0x00000003,
		IconInformation = 0x00000040,
		IconWarning = 0x00000030,
		IconError = 0x00000010,
		IconQuestion = 0x00000020
	}

	// STATIC METHODS
	// Messaggio centrato sulla finestra Unity
	public static DialogResult Show(string text, string caption = "Informazione", Type type = Type.IconInformation)
	{
		WindowsMessageBox.Close();

		IntPtr unityWindowHandle = WinApi.GetUnityWindowHandle();

		// This thread is needed because MessageBoxW blocks the calling thread until the box
		// closes. It polls for a window titled with caption up to 100 times at 10 ms, about one
		// second, and does nothing if none appears.
		new Thread(delegate ()
		{
			IntPtr msgBoxHandle = IntPtr.Zero;
			for(int i=0; i<100; i++) {
				msgBoxHandle = WinApi.FindWindow(null, caption);
				if (msgBoxHandle != IntPtr.Zero) break;
				Thread.Sleep(10);
			}


			WinApi.RECT unityRect, msgBoxRect;
			if (msgBoxHandle != IntPtr.Zero &&
				WinApi.GetWindowRect(unityWindowHandle, out unityRect) &&
				WinApi.GetWindowRect(msgBoxHandle, out msgBoxRect))
			{
				// Calcola dimensioni effettive del messagebox
				int msgBoxWidth = msgBoxRect.Right - msgBoxRect.Left;
				int msgBoxHeight = msgBoxRect.Bottom - msgBoxRect.Top;

				// Calcola nuova posizione per centrare Unity
				int msgBoxX = unityRect.Left + (unityRect.Right - unityRect.Left - msgBoxWidth) / 2;
				// Same centering as X. For example, Unity top 100 and height 800 with a box height
				// of 200 gives y = 100 + (800 - 200) / 2 = 400.
				int msgBoxY = unityRect.Top + (unityRect.Bottom - unityRect.Top - msgBoxHeight) / 2;

				// Imposta la posizione (SWP_NOSIZE | SWP_NOACTIVATE | SWP_SHOWWINDOW)
				WinApi.SetWindowPos(msgBoxHandle, WinApi.HWND_TOPMOST, msgBoxX, msgBoxY, 0, 0, 0x0001 | 0x0010 | 0x0040);
			}
		})
		{ IsBackground = true }.Start();

		// The returned int is the Win32 button id, cast directly to DialogResult. Passing the
		// Unity handle makes the box owned by that window.
		return (DialogResult)MessageBoxW(unityWindowHandle, text, caption, (uint)type);
	}

	// Messaggio di richiesta
	public static DialogResult Request(string text, string caption = "Richiesta")
	{
		return WindowsMessageBox.Show(text, caption, Type.YesNo | Type.IconQuestion);
	}

	// Messaggio di errore
	public static DialogResult Error(string text, string caption = "Errore")
	{
		return WindowsMessageBox.Show(text, caption, Type.IconError);
	}


	// Finestra di attesa


	static IntPtr unityHwnd = IntPtr.Zero;
	private static string ProcessPath
	{
		get {
			return Path.Combine(UnityEngine.Application.streamingAssetsPath, "WaitWindow", "WaitWindow.exe");
		}
	}
	static Process waitWindow;


	/// <summary>
	/// Empty text or caption and a non-positive timeout fall back to defaults, so the timeout
	/// argument is always appended.
	/// </summary>
	public static void Wait(string text = "", string caption = "", int timeout = 0)
	{

		WindowsMessageBox.Close();

		if (string.IsNullOrEmpty(caption))
		{
			caption = "Attendere...";
		}
		if (string.IsNullOrEmpty(text))
		{
			text = "Operazione in corso...\nAttendere prego.";
		}
		if (timeout <= 0)
		{
			timeout = 60;
		}

		// Double quotes inside caption and text are escaped with a backslash, so each stays a
		// single quoted argument.
		string args = @"-t """ + caption.Replace("\"", "\\\"") + @""" -m """ + text.Replace("\"", "\\\"") + @"""";
		if (timeout > 0)
		{
			args += String.Format(@" --timeout={0}", timeout);
		}

		// Calcola posizione centro finestra Unity

		WinApi.RECT unityGeometry = WinApi.GetWindowRect();

		// Compensa per la scala del monitor
		float scale = WinApi.GetPrimaryMonitorDpiScaling();
		// The rectangle is scaled by the reciprocal of the primary monitor scaling before its
		// center is taken.
		unityGeometry.Scale(1/scale);

		int unityCenterX = unityGeometry.Left + ((unityGeometry.Right - unityGeometry.Left) / 2);
		int unityCenterY = unityGeometry.Top + ((unityGeometry.Bottom - unityGeometry.Top) / 2);


		args += String.Format(@" --posX={0} --posY={1}", unityCenterX, unityCenterY);

		// Disabilita la finestra Unity durante l'attesa
		unityHwnd = WinApi.GetUnityWindowHandle();
		// The window stays disabled until Close runs. If Start throws, the catch also calls Close
		// before rethrowing.
		WinApi.EnableWindow(unityHwnd, false);


		waitWindow = new Process();

		waitWindow.StartInfo.FileName = ProcessPath;
		waitWindow.StartInfo.Arguments = args;
		waitWindow.StartInfo.CreateNoWindow = true;
		waitWindow.StartInfo.UseShellExecute = false;
		try
		{
			waitWindow.Start();
		}
		catch
		{
			waitWindow = null;
			WindowsMessageBox.Close();
			throw;
		}

		// Waits at most one second for the process to accept input before bringing its window
		// forward. A failure there is only logged.
		waitWindow.WaitForInputIdle(1000);

		try
		{
			WinApi.AllowSetForegroundWindow(waitWindow.Id);
			WinApi.SetForegroundWindow(waitWindow.MainWindowHandle);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogWarning("Non è stato possibile forzare in primo piano: " + ex.Message);
		}
	}

	/// <summary>
	/// Can be called when nothing is open, because each part checks its own state first. A wait
	/// process that has already exited stays referenced.
	/// </summary>
	public static void Close()
	{
		if (unityHwnd != IntPtr.Zero) {
			WinApi.EnableWindow(unityHwnd, true);
			unityHwnd = IntPtr.Zero;
		}
		if (waitWindow != null && !waitWindow.HasExited)
		{
			waitWindow.Kill();
			waitWindow = null;
		}
	}
}
