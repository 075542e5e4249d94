/*
 * Records the foreground window's screen area with FFmpeg's gdigrab in a separate process, while
 * the inherited code starts audio and finalizes. StartRecording builds the video command from the
 * recording settings and FFmpegCodec.EncoderArgs. StopRecording either kills that process on error
 * or asks it to quit and then runs FinalizeAndClear.
 */
using System.Diagnostics;
using UnityEngine;
using static FFmpegCodec;

/// <summary>
/// Recorder che su FFmpeg che utilizza il metodo di un process istanziato.
/// Cattura solo la finestra di gioco e gli altri processi attivi.
/// </summary>
public class FFmpeg_Recorder : BaseRecorder
{
    private Process videoProcess;    

    public void StartRecording()
    {
        // Stops here when the base class refuses to start.
        if (!base.StartRecording()) return;
        StartVideoProcess();
        StartAudioProcess();

        FFmpeg.Log("RenderTexture_Recorder started.", LogType.Log);
    }

    public void StopRecording()
    {
        base.StopRecording();
        // On error the process is killed without finalizing the file, and the Stopping flag is reset.
        if (RecordingManager.Instance.CurrentRecordingState == RecordingManager.RecordingState.OnError)
        {
            if (videoProcess != null)
            {
                if (!videoProcess.HasExited) videoProcess.Kill();
                videoProcess.Close();
            }
            RecordingManager.Instance.Stopping = false;
            return;
        }
        if (videoProcess != null && !videoProcess.HasExited)
        {
            // "q" on standard input asks FFmpeg to stop and finish the file; after two seconds the
            // handle is closed whether or not the process has exited.
            videoProcess.StandardInput.WriteLine("q");
            videoProcess.WaitForExit(2000);
            videoProcess.Close();
        }
        StartCoroutine(FinalizeAndClear());
    }

    #region VIDEO
    private void StartVideoProcess()
    {
        int framerate = RecordingManager.Instance.CurrentSettings.framerate;

        Rect rect = GetClientRect();        

        FFmpegParameters parameters = EncoderArgs();

        int cursor = (RecordingManager.Instance.CurrentSettings.cursor) ? 1 : 0;

        // Grabs the desktop region at the foreground window's rectangle rather than a window by
        // title.
        string input = $"-f gdigrab -draw_mouse {cursor} -framerate {framerate} -offset_x {rect.xMin} -offset_y {rect.yMin} -video_size {rect.width}x{rect.height} -i desktop ";

        string arguments = input;

        string encoderPart = $"-c:v {parameters.encoder} ";
        encoderPart += $"{parameters.prequality} ";
        encoderPart += $"{parameters.quality} ";
        encoderPart += $"{parameters.pix_fmt} ";
        encoderPart += $"{parameters.scale} ";
        arguments += encoderPart;

        // Sets a keyframe every framerate frames, i.e. one per second, e.g. every 30 frames at 30
        // fps; sc_threshold 0 stops extra keyframes on scene changes.
        string gopPart = $"-g {framerate} ";      
        gopPart += $"-keyint_min {framerate} ";   
        gopPart += $"-forced-idr 1 ";             
        gopPart += $"-sc_threshold 0 ";           
        arguments += gopPart;
        
        string outputPart = $"-r {framerate} ";
        // faststart places the index at the start of the file, and -y overwrites an existing
        // track.
        outputPart += $"-movflags +faststart -y \"{videoTrack}\"";
        arguments += outputPart;        

        // Cleared first, so StopRecording sees null until the start callback hands over the new
        // process.
        videoProcess = null;
        FFmpeg.Process(arguments, false, (x) => { videoProcess = x; }, null, true, false, false, true);
    }

    public Rect GetClientRect()
    {
        Rect rect = new Rect();
        rect = WinApi.GetForegroundWindowRect();                
        
        // Rounds to whole pixels so the offsets and size print as integers in the gdigrab
        // arguments, e.g. 100.4 becomes 100.
        return new Rect(Mathf.RoundToInt(rect.xMin),
            Mathf.RoundToInt(rect.yMin),
            Mathf.RoundToInt(rect.width),
            Mathf.RoundToInt(rect.height));
    }
    #endregion
}
