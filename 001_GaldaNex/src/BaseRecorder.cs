using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Base dei recorder: ogni registrazione ha la sua cartella VSLRecordings/movie_N con la traccia
/// video, la traccia audio del microfono scelto e, per ScreenCapture, i fotogrammi.
/// Alla fine FinalizeAndClear unisce o lascia separate le tracce secondo il SaveMode e cancella i
/// file temporanei.
/// </summary>
public abstract class BaseRecorder : MonoBehaviour
{
    // Buffer circolare del microfono, svuotato a ogni frame
    private const int AudioBufferSeconds = 10;
    private const int AudioFrequency = 44100;

    protected string moviePath;
    protected string videoTrack;
    protected string audioTrack;
    protected string framesPath;
    protected string timestampFile;

    protected bool IsRecording { get; private set; } = false;

    private string microphone;
    private AudioClip microphoneClip;
    private int microphonePosition;
    private readonly List<float> audioSamples = new List<float>();

    /// <summary>
    /// Prepara la cartella movie_N e i nomi delle tracce; false se una registrazione e' gia' in corso.
    /// </summary>
    public bool StartRecording()
    {
        if (IsRecording) return false;

        moviePath = RecordingManager.Instance.MoviePath;
        framesPath = Path.Combine(moviePath, "frames");
        Directory.CreateDirectory(framesPath);

        videoTrack = Path.Combine(moviePath, "video.mp4");
        audioTrack = Path.Combine(moviePath, "audio.wav");
        timestampFile = Path.Combine(framesPath, "timestamps.txt");

        IsRecording = true;
        FFmpeg.Log($"Registrazione in {moviePath}", LogType.Log, false, true);
        return true;
    }

    /// <summary>
    /// Ferma la cattura e il microfono; la traccia audio viene scritta subito.
    /// </summary>
    public void StopRecording()
    {
        IsRecording = false;
        StopAudioProcess();
    }

    #region AUDIO
    protected void StartAudioProcess()
    {
        microphone = RecordingManager.Instance.CurrentSettings.audioDevice;
        audioSamples.Clear();
        microphonePosition = 0;
        microphoneClip = string.IsNullOrEmpty(microphone) ? null : Microphone.Start(microphone, true, AudioBufferSeconds, AudioFrequency);

        if (microphoneClip == null)
        {
            FFmpeg.Log($"Dispositivo audio non disponibile ({microphone}): registrazione senza audio.", LogType.Warning, true, true);
            return;
        }
        StartCoroutine(ReadMicrophone());
    }

    IEnumerator ReadMicrophone()
    {
        while (IsRecording && microphoneClip != null)
        {
            ReadMicrophoneSamples();
            yield return null;
        }
    }

    private void ReadMicrophoneSamples()
    {
        int position = Microphone.GetPosition(microphone);
        // Il buffer e' circolare: i campioni nuovi vanno dall'ultima posizione letta a quella attuale.
        int count = (position - microphonePosition + microphoneClip.samples) % microphoneClip.samples;
        if (count == 0) return;

        float[] buffer = new float[count * microphoneClip.channels];
        microphoneClip.GetData(buffer, microphonePosition);
        audioSamples.AddRange(buffer);
        microphonePosition = position;
    }

    private void StopAudioProcess()
    {
        if (microphoneClip == null) return;

        ReadMicrophoneSamples();
        Microphone.End(microphone);

        if (audioSamples.Count > 0) { WriteWav(audioTrack, audioSamples, microphoneClip.channels, microphoneClip.frequency); }
        else { FFmpeg.Log("Nessun campione audio registrato.", LogType.Warning, false, true); }
        microphoneClip = null;
    }

    private static void WriteWav(string path, List<float> samples, int channels, int frequency)
    {
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            int dataSize = samples.Count * 2;
            writer.Write(new[] { 'R', 'I', 'F', 'F' });
            writer.Write(36 + dataSize);
            writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(frequency);
            writer.Write(frequency * channels * 2);
            writer.Write((short)(channels * 2));
            writer.Write((short)16);
            writer.Write(new[] { 'd', 'a', 't', 'a' });
            writer.Write(dataSize);
            foreach (float sample in samples)
                writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
        }
    }
    #endregion

    /// <summary>
    /// MERGED: un solo filmato movie_N.mp4 con video e audio (spostato di audioDelay secondi);
    /// TRACKS: restano video e audio separati; TRACKS_FRAMES: restano anche i fotogrammi.
    /// Alla fine libera RecordingManager.Stopping.
    /// </summary>
    protected IEnumerator FinalizeAndClear()
    {
        yield return null;

        var settings = RecordingManager.Instance.CurrentSettings;

        if (!File.Exists(videoTrack))
        {
            FFmpeg.Log($"Traccia video non creata: {videoTrack}", LogType.Error, true, true);
        }
        else if (settings.saveMode == RecordingManager.SaveMode.MERGED)
        {
            string movie = Path.Combine(moviePath, Path.GetFileName(moviePath) + ".mp4");
            if (File.Exists(audioTrack))
            {
                string delay = settings.audioDelay.ToString("F3", CultureInfo.InvariantCulture);
                FFmpeg.Process($"-i \"{videoTrack}\" -itsoffset {delay} -i \"{audioTrack}\" -map 0:v -map 1:a -c:v copy -c:a aac -b:a 192k -shortest -movflags +faststart -y \"{movie}\"");
                if (File.Exists(movie))
                {
                    File.Delete(videoTrack);
                    File.Delete(audioTrack);
                }
            }
            else { File.Move(videoTrack, movie); }
            FFmpeg.Log($"Registrazione salvata: {movie}", LogType.Log, true, true);
        }
        else { FFmpeg.Log($"Tracce salvate in {moviePath}", LogType.Log, true, true); }

        if (settings.saveMode != RecordingManager.SaveMode.TRACKS_FRAMES && Directory.Exists(framesPath))
        {
            Directory.Delete(framesPath, true);
        }

        WindowsMessageBox.Close();
        RecordingManager.Instance.Stopping = false;
    }
}
