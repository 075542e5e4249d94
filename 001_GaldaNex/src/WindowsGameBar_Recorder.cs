using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Recorder che usa la Xbox Game Bar di Windows: avvia e ferma la sua registrazione con la
/// scorciatoia Win+Alt+R. Il filmato viene salvato da Windows nella cartella Video\Acquisizioni.
/// </summary>
public class WindowsGameBar_Recorder : MonoBehaviour
{
    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

    private const byte VK_LWIN = 0x5B;
    private const byte VK_MENU = 0x12;
    private const byte VK_R = 0x52;
    private const uint KEYEVENTF_KEYUP = 0x0002;

    private bool recording = false;

    public void StartRecording()
    {
        if (recording) return;
        if (!ToggleGameBarRecording()) return;
        recording = true;
        FFmpeg.Log("WindowsGameBar_Recorder started.", LogType.Log, false, true);
    }

    public void StopRecording()
    {
        if (recording && ToggleGameBarRecording()) { FFmpeg.Log("WindowsGameBar_Recorder stopped.", LogType.Log, false, true); }
        recording = false;
        RecordingManager.Instance.Stopping = false;
    }

    /// <summary>
    /// Preme e rilascia Win+Alt+R; false, con l'errore nel log di registrazione, se la tastiera
    /// di Windows non e' raggiungibile.
    /// </summary>
    private bool ToggleGameBarRecording()
    {
        try
        {
            keybd_event(VK_LWIN, 0, 0, UIntPtr.Zero);
            keybd_event(VK_MENU, 0, 0, UIntPtr.Zero);
            keybd_event(VK_R, 0, 0, UIntPtr.Zero);
            keybd_event(VK_R, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_MENU, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_LWIN, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            return true;
        }
        catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
        {
            string message = "Game Bar non disponibile: impossibile inviare Win+Alt+R a Windows.";
            FFmpeg.Log(message, LogType.Error, true, true);
            FFmpeg.OnProcessError?.Invoke(message);
            return false;
        }
    }
}
