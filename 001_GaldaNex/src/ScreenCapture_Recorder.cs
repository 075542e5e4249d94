/*
 * Records by saving a PNG screenshot per captured frame into framesPath and appending each frame's
 * elapsed time to timestampFile; the base recorder starts an audio process alongside. On stop it
 * turns the timestamps into an ffmpeg concat list, with per-frame durations set to the measured
 * gaps between captures. It then encodes videoTrack from that list and runs FinalizeAndClear. An
 * error stop skips encoding and releases RecordingManager's Stopping wait at once.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;

public class ScreenCapture_Recorder : BaseRecorder
{
    public void StartRecording()
    {
        if (!base.StartRecording())
            return;

        StartCoroutine(CaptureFrames());

        StartAudioProcess();

        FFmpeg.Log("ScreenCapture_Recorder started.", LogType.Log, false, true);
    }

    public void StopRecording()
    {
        base.StopRecording();
        // Nothing is encoded on error, so Stopping is cleared here; otherwise RecordingManager
        // would keep waiting.
        if (RecordingManager.Instance.CurrentRecordingState == RecordingManager.RecordingState.OnError)
        {
            RecordingManager.Instance.Stopping = false;
            return;
        }
        StartCoroutine(VideoFromFrames());
    }

    IEnumerator CaptureFrames()
    {
        float startTime = Time.realtimeSinceStartup;
        int frameIndex = 0;

        while (IsRecording)
        {
            // Captures after rendering completes, naming files with a five-digit index such as
            // frame_00042.png, which the concat list depends on.
            yield return new WaitForEndOfFrame();

			ScreenCapture.CaptureScreenshot(Path.Combine(framesPath, $"frame_{frameIndex:D05}.png"));

            float elapsed = Time.realtimeSinceStartup - startTime;
            File.AppendAllText(timestampFile, elapsed.ToString("F3", CultureInfo.InvariantCulture) + "\n");

            frameIndex++;
            // This wait adds to the capture time, so the real interval exceeds 1/framerate (about
            // 0.033 s at 30). That is why measured timestamps set the durations.
            yield return new WaitForSeconds(1f / RecordingManager.Instance.CurrentSettings.framerate); // framerate desiderato
        }
    }

    IEnumerator VideoFromFrames()
    {
        WindowsMessageBox.Wait((RecordingManager.Instance.CurrentRecordingState == RecordingManager.RecordingState.Finished ? "Completamento della registrazione in corso" : "Registrazione interrotta, elaborazione video in corso") + System.Environment.NewLine + "... Attendere prego!");

        yield return new WaitForSeconds(1f);

        string listFile = Path.Combine(framesPath, "frames.txt");
        var lines = new System.Collections.Generic.List<string>();
        var timestamps = File.ReadAllLines(timestampFile);

        // Each frame lasts until the next timestamp. For example, 0.000, 0.040, 0.075 gives
        // 0.040000 s for frame_00000 and 0.035000 s for frame_00001; the last frame is listed
        // without a duration.
        for (int i = 0; i < timestamps.Length - 1; i++)
        {
            string file = $"frame_{i:D05}.png";
            float duration = float.Parse(timestamps[i + 1], CultureInfo.InvariantCulture) -
                             float.Parse(timestamps[i], CultureInfo.InvariantCulture);
            lines.Add($"file '{file}'");
            lines.Add($"duration {duration.ToString("F6", CultureInfo.InvariantCulture)}");
        }

        lines.Add($"file 'frame_{timestamps.Length - 1:D05}.png'");
        File.WriteAllLines(listFile, lines);

        var encoderArgs = FFmpegCodec.EncoderArgs();

        // -safe 0 disables concat's file-name check and -y overwrites videoTrack. Process blocks
        // until ffmpeg exits, before finalizing.
        FFmpeg.Process($@"-f concat -safe 0 -i ""{listFile}"" " +
                       $"-c:v {encoderArgs.encoder} {encoderArgs.prequality} {encoderArgs.quality} {encoderArgs.pix_fmt} {encoderArgs.scale} " +
                       $@"-shortest -y ""{videoTrack}""");

        yield return StartCoroutine(FinalizeAndClear());
    }

    Texture2D CursorTexture => RecordingManager.Instance.cursorTexture;

    void OnGUI()
    {
        // GUI coordinates start top-left while Input.mousePosition starts bottom-left, hence the y
        // flip; the texture's top-left corner sits at the pointer.
        if (IsRecording && RecordingManager.Instance.CurrentSettings.cursor)
            GUI.DrawTexture(new Rect(Input.mousePosition.x, Screen.height - Input.mousePosition.y, CursorTexture.width, CursorTexture.height), CursorTexture);
    }
}
