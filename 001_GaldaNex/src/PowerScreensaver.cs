/*
 * Keeps a Windows machine awake and restores its settings afterwards. Off saves the current AC
 * monitor and standby timeouts through powercfg, sets both to 0, turns the screensaver off in the
 * registry and repeats a keep-awake request every 30 seconds. On writes back the saved timeouts,
 * turns the screensaver on, stops the requests and clears the execution state. Off must run before
 * On so that the saved values exist.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using UnityEngine;

public class PowerScreensaver : MonoBehaviour
{
    public static PowerScreensaver Instance { get; private set; }

    /// <summary>
    /// Keeps a single instance; a later duplicate destroys its own component.
    /// </summary>
    protected void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint esFlags);

    /// <summary>
    /// ES_CONTINUOUS alone clears an earlier requirement; combined with the other two flags it
    /// keeps the system and the display on until cleared.
    /// </summary>
    private const uint ES_CONTINUOUS = 0x80000000;
    private const uint ES_SYSTEM_REQUIRED = 0x00000001;
    private const uint ES_DISPLAY_REQUIRED = 0x00000002;

    private string originalMonitorTimeout;
    private string originalSleepTimeout;
    private bool timeoutsSaved;

    public void Off()
    {
        // Saved only once until On runs, so a second Off does not save the zeros it wrote.
        if (!timeoutsSaved)
        {
            originalMonitorTimeout = GetPowerSetting("monitor-timeout-ac");
            originalSleepTimeout = GetPowerSetting("standby-timeout-ac");
            timeoutsSaved = true;
        }

        RunPowerCfg("monitor-timeout-ac", "0");
        RunPowerCfg("standby-timeout-ac", "0");

        DisableScreensaver();

        // Invoca il metodo PreventSleep ogni 30 secondi
        InvokeRepeating("PreventSleep", 0.0f, 30.0f);
    }

    public void On()
    {
        RunPowerCfg("monitor-timeout-ac", originalMonitorTimeout);
        RunPowerCfg("standby-timeout-ac", originalSleepTimeout);
        timeoutsSaved = false;

        // Sets the screensaver to active regardless of its state before Off.
        EnableScreensaver();
        CancelInvoke("PreventSleep");
        SetThreadExecutionState(ES_CONTINUOUS);
    }

    private void RunPowerCfg(string setting, string value)
    {
        // Started without waiting for powercfg to finish.
        Process.Start(new ProcessStartInfo
        {
            FileName = "powercfg",
            Arguments = "-change -" + setting + " " + value,
            UseShellExecute = false,
            CreateNoWindow = true
        });
    }

    /// <summary>
    /// powercfg reports the value in hex seconds; this returns it in minutes as a decimal string, or "0" when
    /// the line is not found.
    /// </summary>
    private string GetPowerSetting(string setting)
    {
        // The standby setting maps to the sleep subgroup; any other name queries the display idle
        // timeout.
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = "powercfg",
            Arguments = "-query SCHEME_CURRENT " + (setting == "standby-timeout-ac" ? "SUB_SLEEP STANDBYIDLE" : "SUB_VIDEO VIDEOIDLE"),
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using (Process p = Process.Start(startInfo))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            // Parsing dell'output per estrarre l'intero decimale dal valore hex
            foreach (string line in output.Split('\n'))
            {
                // Returns on the first matching line.
                if (line.Contains("Power Setting Index"))
                {
                    string[] parts = line.Split(':');
                    if (parts.Length > 1)
                    {
                        // Converte il numero esadecimale (es: 0x00000000) in decimale (es: 0)
                        int decimalValue = Convert.ToInt32(parts[1].Trim(), 16);
                        // Integer division truncates, e.g. 0x258 is 600 seconds and gives "10",
                        // while 90 seconds gives "1".
                        return (decimalValue / 60).ToString();
                    }
                }
            }

            return "0"; // Valore di default se non troviamo la stringa
        }
    }

    private void DisableScreensaver()
    {
        SetRegistryValue("HKEY_CURRENT_USER\\Control Panel\\Desktop", "ScreenSaveActive", "0");
    }

    private void EnableScreensaver()
    {
        SetRegistryValue("HKEY_CURRENT_USER\\Control Panel\\Desktop", "ScreenSaveActive", "1");
    }

    /// <summary>
    /// /f overwrites without prompting; the value is written as a string, and the process is not
    /// awaited.
    /// </summary>
    private void SetRegistryValue(string key, string name, string value)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = "reg",
            Arguments = "add \"" + key + "\" /v " + name + " /t REG_SZ /d " + value + " /f",
            UseShellExecute = false,
            CreateNoWindow = true
        };

        Process.Start(startInfo);
    }

    private void PreventSleep()
    {
        // Invia il flag di stato per impedire il sonno e mantenere lo schermo acceso
        SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
    }
}
