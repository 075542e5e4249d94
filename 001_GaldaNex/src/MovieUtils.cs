using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Utility dei filmati: posizionamento del VideoPlayer per tempo o fotogramma e verifica che la
/// codifica del file sia riproducibile da Unity (altrimenti si propone la ricodifica con FFmpeg).
/// </summary>
public class MovieUtils : MonoBehaviour
{
    public static MovieUtils Instance { get; private set; }

    // Secondi di attesa massima perche' il player raggiunga il tempo richiesto
    private const float SetTimeTimeout = 2f;

    // Codec video e formato pixel che il VideoPlayer di Unity riproduce su Windows
    private static readonly string[] ValidCodecs = new string[] { "h264", "hevc", "vp8" };
    private static readonly string[] ValidPixelFormats = new string[] { "yuv420p", "yuvj420p" };

    // Filmati il cui posizionamento non e' riuscito entro il tempo massimo
    private readonly HashSet<string> notSeekable = new HashSet<string>();

    protected void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// Porta il player al tempo dato, limitato alla durata del filmato; restituisce il tempo impostato.
    /// </summary>
    public double SetTime(VideoPlayer player, double time)
    {
        time = Math.Max(0, player.length > 0 ? Math.Min(time, player.length) : time);
        player.time = time;
        return time;
    }

    /// <summary>
    /// Porta il player al fotogramma che contiene il tempo dato (es. 2 s a 25 fps: fotogramma 50).
    /// </summary>
    public void SetFrame(VideoPlayer player, double time)
    {
        if (player.frameRate <= 0) { SetTime(player, time); return; }
        player.frame = (long)Math.Round(time * player.frameRate);
    }

    /// <summary>
    /// Imposta il tempo e attende che il player lo raggiunga, entro un fotogramma di scarto;
    /// se non ci arriva entro SetTimeTimeout il filmato e' segnato come non posizionabile.
    /// </summary>
    public IEnumerator WaitForSetTime(VideoPlayer player, double time = 0)
    {
        double target = SetTime(player, time);
        double tolerance = player.frameRate > 0 ? 1.0 / player.frameRate : 0.05;
        float start = Time.realtimeSinceStartup;

        while (Math.Abs(player.time - target) > tolerance)
        {
            if (Time.realtimeSinceStartup - start > SetTimeTimeout)
            {
                notSeekable.Add(player.url);
                yield break;
            }
            yield return null;
        }
        notSeekable.Remove(player.url);
    }

    /// <summary>
    /// Valido se gia' ricodificato da VSL, oppure se il primo flusso video ha codec e formato pixel
    /// supportati e il posizionamento e' riuscito.
    /// </summary>
    public bool Validate(string url)
    {
        if (string.IsNullOrEmpty(url) || !File.Exists(url)) { return false; }
        if (FFmpeg.IsRecodedByVsl(url)) { return true; }
        if (notSeekable.Contains(url)) { return false; }

        string[] output = FFmpeg.Process($"-v error -select_streams v:0 -show_entries stream=codec_name,pix_fmt -of default=noprint_wrappers=1 \"{url}\"", true, null, null, false, false, true, false);

        string codec = null, pixelFormat = null;
        foreach (string line in output)
        {
            if (line.StartsWith("codec_name=")) { codec = line.Substring("codec_name=".Length).Trim(); }
            else if (line.StartsWith("pix_fmt=")) { pixelFormat = line.Substring("pix_fmt=".Length).Trim(); }
        }

        return Array.IndexOf(ValidCodecs, codec) >= 0 && Array.IndexOf(ValidPixelFormats, pixelFormat) >= 0;
    }

    /// <summary>
    /// Chiede se ricodificare il filmato; what dice a chi appartiene (es. "item 3").
    /// </summary>
    public DialogResult CodifyMsg(string url, string what)
    {
        return WindowsMessageBox.Request($"Il filmato{Environment.NewLine}{url}{Environment.NewLine}({what}) ha una codifica non adatta a Unity.{Environment.NewLine}Vuoi ricodificarlo?", "Richiesta");
    }
}
