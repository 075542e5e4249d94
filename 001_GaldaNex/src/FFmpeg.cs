/*
 * Wraps the bundled ffmpeg and ffprobe executables. Process launches either tool and streams its
 * stderr, and optionally its stdout, into a shared buffer. It sorts stderr lines into errors and
 * warnings, and once the process exits it appends an indented copy of the output to a plain-text
 * recording log. Exit codes and error lines are reported through the static OnProcessError and
 * OnProcessExit actions, which are invoked on the main thread through RecorderUtils, so every
 * subscriber hears about every tool run. MovieRecoding re-encodes a chosen video into a tagged
 * mp4. GetCommentTag reads that tag back with ffprobe so IsRecodedByVsl can recognise files
 * already processed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FFmpeg
{
    /// <summary>
    /// Shared by every Process call and raised on the main thread for each stderr line that
    /// ErrorData classes as an error.
    /// </summary>
    public static Action<string> OnProcessError;
    /// <summary>
    /// Raised on the main thread with the exit code of every process started here, before the
    /// per-call onExit callback.
    /// </summary>
    public static Action<int> OnProcessExit;

    /// <summary>
    /// This is a relative path, so the file is resolved against the current working directory.
    /// ClearLog truncates it and AppendLog adds to it.
    /// </summary>
    private static readonly string RecordingLog = "RecordingLog.txt";


    private static string DirPath => Path.Combine(Application.streamingAssetsPath, "ffmpeg");
    public static string FFmpegPath => Path.Combine(DirPath, "ffmpeg.exe");
    public static string FFprobePath => Path.Combine(DirPath, "ffprobe.exe");
    public static void ClearLog() => File.WriteAllText(RecordingLog, "");

    /// <summary>
    /// Runs ffmpeg, or ffprobe when ffprobe is true. onCreated receives the Process before Start,
    /// so callers can keep it or attach handlers. With redirectInput the method returns null right
    /// after starting, without reading stdout or waiting. Otherwise it blocks until exit and
    /// returns the collected output split into non-empty lines. That array is empty when stdout was
    /// not redirected, because stderr is only buffered in the redirected branch.
    /// </summary>
    public static string[] Process(string args, bool ffprobe = false, Action<Process> onCreated = null, Action<int> onExit = null, bool redirectInput = false, bool redirectOutput = false, bool getOutput = false, bool writeOutput = true)
    {
        // Returning output requires stdout to be captured, so getOutput forces redirection on.
        redirectOutput |= getOutput;

        string path = ffprobe ? FFprobePath : FFmpegPath;
        // Stderr is always redirected because ErrorData inspects every line of it. UseShellExecute
        // must be false for any redirection to work.
        var startInfo = new ProcessStartInfo
        {
            FileName = path,
            Arguments = args,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = redirectInput,
            RedirectStandardOutput = redirectOutput,
            RedirectStandardError = true
        };

        // EnableRaisingEvents is required for the Exited handler below to fire at all.
        var process = new Process
        {
            StartInfo = startInfo,
            EnableRaisingEvents = true
        };

        onCreated?.Invoke(process);

        StringBuilder output = new StringBuilder();

        // This runs on a background thread. The user callbacks are queued onto the main thread,
        // and AppendLog also defers its file writes there.
        process.Exited += (s, e) =>
        {
            RecorderUtils.Instance.RunOnMainThread(() =>
            {
                // Exceptions from subscribers are caught inside the queued action. onExit runs
                // only if OnProcessExit did not throw.
                try { OnProcessExit?.Invoke(process.ExitCode); onExit?.Invoke(process.ExitCode); }
                catch (Exception ex) { Log($"{Path.GetFileNameWithoutExtension(path)} {args}{Environment.NewLine}Errore durante l'invocazione di OnProcessExit: {ex.Message}", LogType.Error); }
            });

            Log($"Process {process.Handle} exited with code: {process.ExitCode}", LogType.Log, false, true);
            WriteRecordingLog(output, writeOutput);
        };

        if (redirectOutput)
        {
            process.OutputDataReceived += (s, e) =>
            {
                // Output events arrive on background threads, hence the lock on the buffer, which
                // ProcessOutput also takes.
                if (!string.IsNullOrEmpty(e.Data)) { lock (output) output.AppendLine(e.Data); }
            };
            process.ErrorDataReceived += (s, e) =>
            {
                ErrorData(e.Data, writeOutput);
                // When stdout is captured, stderr lines are interleaved into the same buffer in
                // arrival order. This includes the end-of-stream null, which AppendLine turns into
                // a bare newline.
                lock (output) output.AppendLine(e.Data);
            };
        }
        else { process.ErrorDataReceived += (s, e) => ErrorData(e.Data, writeOutput); }

        process.Start();
        Log($"Process {process.Handle}: {Path.GetFileNameWithoutExtension(path)} {args}", LogType.Log, false, true);

        // Error reading starts before the early return, so stderr keeps being drained even when
        // the caller drives stdin.
        process.BeginErrorReadLine();

        if (redirectInput) { return null; }

        if (redirectOutput) { process.BeginOutputReadLine(); }

        process.WaitForExit();

        return ProcessOutput(output).Item2;
    }

    private static void AppendLog(string text) { RecorderUtils.Instance.RunOnMainThread(() => File.AppendAllText(RecordingLog, text)); }
    /// <summary>
    /// Takes a snapshot under the lock, then splits on CR and LF and drops blanks. For example,
    /// "a\r\n\r\nb\r\n" gives ["a", "b"], while the raw text keeps its line breaks.
    /// </summary>
    private static (string, string[]) ProcessOutput(StringBuilder output)
    {
        string text;
        lock (output) text = output.ToString();
        string[] strings = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        return (text, strings);
    }
    private static void WriteRecordingLog(StringBuilder output, bool writeOutput)
    {
        var (text, strings) = ProcessOutput(output);
        
        if (writeOutput)
        {
            // Text made of a single newline counts as no output, for example when the only
            // captured line was the end-of-stream null.
            if (text == Environment.NewLine || string.IsNullOrEmpty(text)) { AppendLog(tab + "No output produced." + Environment.NewLine + Environment.NewLine); }
            else
            {
                // Each line is prefixed with the 19-space tab. The block ends with a
                // whitespace-only line that separates it from the next entry.
                string fileContent = "";
                foreach (var line in strings)
                    fileContent += tab + line + Environment.NewLine;

                fileContent += tab + Environment.NewLine;

                AppendLog(fileContent);
            }
        }
        else { AppendLog(tab + "No output requested." + Environment.NewLine + Environment.NewLine); }
    }

    /// <summary>
    /// Nineteen spaces, used to indent process output beneath the time-stamped log entries.
    /// </summary>
    private static readonly string tab = "".PadRight(19);

    public static void ShowRecordingLog()
    {
        // Tries to open the log through its default file association. If that throws, it opens the
        // log in Notepad instead.
        try { System.Diagnostics.Process.Start(RecordingLog); }
        catch (Exception) { System.Diagnostics.Process.Start("notepad.exe", RecordingLog); }
    }

    public static void Log(string message, LogType type, bool console = false, bool write = false)
    {
        // Only the file copy carries the HH:mm:ss.ff time and type prefix; the console receives
        // the bare message.
        string log = $"{DateTime.Now:HH:mm:ss.ff}: {type} - {message}{Environment.NewLine}";

        // LogType.Assert has no case, so asserts never reach the console.
        if (console)
            switch (type)
            {
                case LogType.Error: Debug.LogError(message); break;
                case LogType.Exception: Debug.LogException(new Exception(message)); break;
                case LogType.Warning: Debug.LogWarning(message); break;
                case LogType.Log: Debug.Log(message); break;
            }

        // Writes are queued onto the main thread, so entries from background threads land in queue
        // order rather than immediately.
        if (write) { AppendLog(log); }
    }

    private static void ErrorData(string msg, bool write)
    {
        // Null arrives once when stderr closes and is ignored, along with empty lines.
        if (string.IsNullOrEmpty(msg)) { return; }

        string text = msg.ToLower();

        // Any line mentioning error, failed or panic is treated as a failure. It goes to the
        // console and the file only when write is set, but OnProcessError is raised regardless,
        // and RecordingManager reacts to that by stopping the recording.
        if (text.Contains("error", StringComparison.OrdinalIgnoreCase) || text.Contains("failed", StringComparison.OrdinalIgnoreCase) || text.Contains("panic", StringComparison.OrdinalIgnoreCase))
        {
            Log(msg, LogType.Error, write, write);
            RecorderUtils.Instance.RunOnMainThread(() => OnProcessError?.Invoke(msg));
        }
        else if (text.Contains("warning")) { Log(msg, LogType.Warning, false, write); }
        else { Log(msg, LogType.Log); }
    }

    /// <summary>
    /// Re-encodes url into GetRecoded(url). If that file already exists, the user is only asked
    /// whether to use it and nothing is encoded. The comment metadata written here is the tag that
    /// IsRecodedByVsl checks later.
    /// </summary>
    public static void MovieRecoding(string url, Action<string> OnRecoded)
    {
        string recoded = GetRecoded(url);

        if (File.Exists(recoded))
        {
            if (WindowsMessageBox.Request($"Esiste gia' un file denominato{Environment.NewLine}{recoded}{Environment.NewLine}Vuoi inserirlo al posto di{Environment.NewLine}{url} ?", "Richiesta") == System.Windows.Forms.DialogResult.Yes) { OnRecoded?.Invoke(recoded); }

            return;
        }

        string title = Path.GetFileNameWithoutExtension(recoded);
        string baseArgs = $"-i \"{url}\" " +
                          $"-metadata title=\"{title}\" " +
                          $"-metadata comment=\"VSL Recoded!\"";

        // The recording framerate also sets the keyframe interval on the hardware path; for
        // example, 30 gives -g 30.
        int framerate = RecordingManager.Instance.CurrentSettings.framerate;

        var encoder = FFmpegCodec.GetBestEncoder;

        // Hardware encoders use constant-quality VBR at cq 28 with no B-frames. The libx264
        // fallback uses CRF 23 with keyint=1, which makes every frame a keyframe.
        if (FFmpegCodec.HardwareEncoder(encoder))
        {
            baseArgs += $" -c:v {encoder} -pix_fmt yuv420p " +
                        $"-rc:v vbr -cq:v 28 -preset p3 " +
                        $"-framerate {framerate} -g {framerate} -bf 0 " +
                        $"-c:a aac -b:a 192k " +
                        $"-movflags +faststart \"{recoded}\"";
        }
        else
        {
            baseArgs += $" -c:v libx264 " +
                        $"-profile:v high -pix_fmt yuv420p " +
                        $"-crf 23 -preset fast -x264-params keyint=1 " +

                        @$"-c:a aac -b:a 192k -movflags +faststart ""{recoded}""";
        }

        // The wait box stays up until onExit closes it. Process blocks here until ffmpeg exits,
        // because input is not redirected.
        WindowsMessageBox.Wait();
        Process(baseArgs, false, null, code =>
        {
            WindowsMessageBox.Close();

            // A nonzero exit skips the prompt; the global OnProcessExit subscribers have already
            // received the code.
            if (code != 0) { return; }

            if (WindowsMessageBox.Request($"Creato un file, con la corretta codifica, denominato{Environment.NewLine}{GetRecoded(url)}{Environment.NewLine}Vuoi inserirlo al posto di{Environment.NewLine}{url} ?", "Richiesta") == System.Windows.Forms.DialogResult.Yes) { OnRecoded?.Invoke(recoded); }
        }, false, false, false, true);
    }

    /// <summary>
    /// Keeps the folder and always replaces the extension, so C:\v\clip.mov becomes
    /// C:\v\clip_recodedForUnity.mp4.
    /// </summary>
    public static string GetRecoded(string url)
    {
        string folder = Path.GetDirectoryName(url);
        string file = Path.GetFileNameWithoutExtension(url) + "_recodedForUnity.mp4";

        return Path.Combine(folder, file);
    }

    /// <summary>
    /// Must match the comment metadata that MovieRecoding writes.
    /// </summary>
    private const string RecodedTag = "VSL Recoded!";

    public static bool IsRecodedByVsl(string url)
    {
        string tag = GetCommentTag(url);
        if (tag == null) { return false; }

        // StartsWith also accepts a comment that carries extra text after the tag.
        return tag.StartsWith(RecodedTag);
    }

    /// <summary>
    /// Returns the container's comment tag, or null when the file is missing, the tag is absent or
    /// empty, or running ffprobe throws.
    /// </summary>
    public static string GetCommentTag(string videoPath)
    {
        if (!File.Exists(videoPath))
        {
            Debug.LogError($"File non trovato: {videoPath}");
            return null;
        }

        try
        {
            // -v quiet silences ffprobe's own log, and nokey=1 prints only the value. That makes
            // the first output line the comment itself.
            string[] output = Process($"-v quiet -show_entries format_tags=comment -of default=noprint_wrappers=1:nokey=1 \"{videoPath}\"", true, null, null, false, false, true, true);

            if (output.Length == 0 || string.IsNullOrEmpty(output[0])) { return null; }

            return output[0];
        }
        catch (Exception ex)
        {
            Debug.LogError($"Errore durante l'estrazione del comment: {ex.Message}");

            return null;
        }
    }
}
