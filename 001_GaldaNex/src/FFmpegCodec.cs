/*
 * Discovers which FFmpeg video encoders work on this machine and turns a chosen encoder plus
 * quality and compression levels into FFmpeg argument fragments. On Start a coroutine lists
 * FFmpeg's encoders and keeps only names that match PreferredEncoders. Software ones are added at
 * once, and a one-second test encode is launched for each hardware one. The coroutine waits until
 * every test has called back, then sorts the results by enum value and sets Started.
 * GetBestEncoder then reads the first entry, and EncoderArgs uses the per-family tables to fill an
 * FFmpegParameters object for the recorder.
 */
using Ookii.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static FFmpegCodec;

/// <summary>
/// Utility statica per determinare l'encoder video disponibile su FFmpeg locale.
/// </summary>
public class FFmpegCodec : MonoBehaviour
{
    /// <summary>
    /// Static and shared by all instances; it is filled during discovery and is complete and sorted
    /// only once Started is true.
    /// </summary>
    public static List<VideoEncoder> Encoders { get; protected set; } = new List<VideoEncoder>();
    public static bool Started { get; protected set; } = false;

    /// <summary>
    /// Hardware encoders whose test encode is still running; the discovery coroutine waits until
    /// this list is empty.
    /// </summary>
    readonly List<PreferredEncoders> EncodersToVerify = new List<PreferredEncoders>();

    /// <summary>
    /// Shared scale for quality and compression; Qualities and each compression table hold exactly
    /// one entry per level.
    /// </summary>
    public enum Level
    {
        High = 0,
        Good = 1,
        Fair = 2,
        Medium = 3,
        Sufficient = 4,
        Mediocre = 5,
        Low = 6
    }

    /// <summary>
    /// Declaration order is preference order: SortVideoEncoders orders by the underlying integer,
    /// so the first working encoder here becomes GetBestEncoder. Names must match FFmpeg's encoder
    /// names exactly, because Enum.TryParse on the listed name selects them.
    /// </summary>
    public enum PreferredEncoders
    {
        av1_nvenc = 0,
        hevc_nvenc = 1,
        h264_nvenc = 2,
        hevc_qsv = 3,
        h264_qsv = 4,
        hevc_amf = 5,
        h264_amf = 6,
        hevc_vaapi = 7,
        h264_vaapi = 8,
        libx265 = 9,
        libx264 = 10
    }

    /// <summary>
    /// Substrings that mark an encoder name as hardware; matching is by case-insensitive
    /// containment.
    /// </summary>
    readonly static string[] hardwareKeywords = new string[] { "nvenc", "qsv", "amf", "vaapi", "v4l2", "videotoolbox" };

    /// <summary>
    /// Maps each Level to the number passed as -cq:v, -global_quality, -qp or -crf depending on the
    /// encoder family, e.g. Fair gives 18.
    /// </summary>
    public readonly static List<ConstantQuality> Qualities = new List<ConstantQuality>
    {
        new ConstantQuality(10, Level.High),
        new ConstantQuality(14, Level.Good),
        new ConstantQuality(18, Level.Fair),
        new ConstantQuality(22, Level.Medium),
        new ConstantQuality(26, Level.Sufficient),
        new ConstantQuality(30, Level.Mediocre),
        new ConstantQuality(34, Level.Low)
    };

    /// <summary>
    /// NVENC -preset names, p7 for High down to p1 for Low.
    /// </summary>
    static readonly List<Compression> NvencCompression = new List<Compression>
    {
        new Compression("p7", Level.High),
        new Compression("p6", Level.Good),
        new Compression("p5", Level.Fair),
        new Compression("p4", Level.Medium),
        new Compression("p3", Level.Sufficient),
        new Compression("p2", Level.Mediocre),
        new Compression("p1", Level.Low)
    };
    /// <summary>
    /// QSV -preset names per level; LibCompression holds the same values for libx264 and libx265.
    /// </summary>
    static readonly List<Compression> QsvCompression = new List<Compression>
    {
        new Compression("veryslow", Level.High),
        new Compression("slower", Level.Good),
        new Compression("slow", Level.Fair),
        new Compression("medium", Level.Medium),
        new Compression("fast", Level.Sufficient),
        new Compression("faster", Level.Mediocre),
        new Compression("veryfast", Level.Low)
    };
    static readonly List<Compression> LibCompression = new List<Compression>
    {
        new Compression("veryslow", Level.High),
        new Compression("slower", Level.Good),
        new Compression("slow", Level.Fair),
        new Compression("medium", Level.Medium),
        new Compression("fast", Level.Sufficient),
        new Compression("faster", Level.Mediocre),
        new Compression("veryfast", Level.Low)
    };

    public static bool HardwareEncoder(PreferredEncoders e)
    {
        return HardwareEncoder(e.ToString());
    }

    /// <summary>
    /// For example, "h264_qsv" contains "qsv" and counts as hardware, while "libx264" matches no
    /// keyword and counts as software.
    /// </summary>
    static bool HardwareEncoder(string name)
    {
        foreach (string k in hardwareKeywords)
        {
            if (name.ToLower().Contains(k)) return true;
        }
        return false;
    }

    /// <summary>
    /// One video encoder line from FFmpeg's list; CodecType is fixed at construction from the name.
    /// </summary>
    public class VideoEncoder
    {
        public string CodecName, CodecDescription, CodecType;
        public PreferredEncoders Codec
        {
            get
            {
                // Names outside PreferredEncoders fall back to av1_nvenc; SetEncoders only keeps
                // entries whose name parses, so stored encoders map to their own value.
                if(Enum.TryParse(CodecName, out PreferredEncoders result))
                {
                    return result;
                }
                return PreferredEncoders.av1_nvenc;
            }
        }

        public VideoEncoder(string codecName, string codecDescription)
        {
            CodecName = codecName;
            CodecDescription = codecDescription;
            CodecType = HardwareEncoder(CodecName) ? "Hardware" : "Software";
        }
    }

    private void Start()
    {
        FFmpeg.ClearLog();
        // Discovery runs as a coroutine so it can yield until the asynchronous hardware tests
        // finish.
        StartCoroutine(FindVideoEncoders());
    }

    //https://forum.unity.com/threads/get-graphic-card-used-default-active-graphic-card.1143411/
    private void GPU()
    {
        // Writes the active graphics device's name, vendor, graphics API and memory size to the
        // Unity console.
        string gpuName = SystemInfo.graphicsDeviceName;
        string vendor = SystemInfo.graphicsDeviceVendor;
        string type = SystemInfo.graphicsDeviceType.ToString();
        int vramMB = SystemInfo.graphicsMemorySize;

        Debug.Log("GPU Attiva: " + gpuName);
        Debug.Log("Vendor: " + vendor);
        Debug.Log("API: " + type);
        Debug.Log($"VRAM: {vramMB} MB");
    }

    #region INIT
    IEnumerator FindVideoEncoders()
    {
        // The wait box stays open for the whole discovery, including the hardware tests, and
        // closes only after sorting.
        WindowsMessageBox.Wait("Ricerca video encoders in corso ...", "");
        try
        {
            // An exception from the listing or parsing is logged, and discovery continues with
            // whatever had been added.
            string[] parsed = FFmpeg.Process("-hide_banner -encoders", false, null, null, false, false, true, false);
            List<VideoEncoder> all = ParseVideoEncoders(parsed);
            SetEncoders(all);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Errore esecuzione ffmpeg: {e.Message}");
        }
        // Checked every frame until each hardware test has reported back; if no test was launched,
        // it passes at once.
        yield return new WaitWhile(() => { return EncodersToVerify.Count > 0; });
        SortVideoEncoders();
        WindowsMessageBox.Close();
        // Set last so that Encoders is complete and sorted whenever this reads true.
        Started = true;
    }

    /// <summary>
    /// Drops encoders not named in PreferredEncoders. Hardware encoders are not added from the
    /// listing alone: each one is tried by encoding a one-second 256x256 null source to the null
    /// muxer, and only a zero exit code adds it.
    /// </summary>
    private void SetEncoders(List<VideoEncoder> all)
    {
        foreach (VideoEncoder encoder in all)
        {
            if(Enum.TryParse(encoder.CodecName, out PreferredEncoders result))
            {
                if (encoder.CodecType == "Software")
                {
                    Encoders.Add(encoder);
                }
                else
                {
                    // Queued before the process starts, so the exit callback always has an entry
                    // to remove and the coroutine cannot see an empty list too early.
                    EncodersToVerify.Add(result);
                    string command = $"-hide_banner -f lavfi -i nullsrc=s=256x256:d=1 -c:v {result} -f null -";
                    FFmpeg.Process(command, false, null, (x) => { OnExitEncoderVerify(x, encoder); return; }, false, false, false, false);
                }
            }
        }
    }

    private void OnExitEncoderVerify(int code, VideoEncoder encoder)
    {
        // Removes by enum value, which matches the value queued in SetEncoders because both come
        // from the same name. A failing exit code still removes it, so the wait can end.
        EncodersToVerify.Remove(encoder.Codec);
        if (code == 0)
        {
            Encoders.Add(encoder);
        }
    }

    /// <summary>
    /// Keeps lines whose first six characters contain "V" and skips header lines and lines under 20
    /// characters. The name is the second space-separated token of the 15 characters from index 6,
    /// and the description is the trimmed rest from index 21.
    /// </summary>
    private List<VideoEncoder> ParseVideoEncoders(string[] lines)
    {
        List<VideoEncoder> list = new List<VideoEncoder>();
        foreach (string line in lines)
        {
            if (line.StartsWith("Encoders:") || line.StartsWith("------")) continue;
            if (line.Length < 20) continue;
            if (line.Substring(0, 6).Trim().Contains("V"))
            {
                
                string name = line.Substring(6, 15).Trim();
                string description = line.Length > 21 ? line.Substring(21, line.Length - 21).Trim() : "";
                string codec = name.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)[1];
                list.Add(new VideoEncoder(codec, description));
            }            
        }
        return list;
    }

    private void SortVideoEncoders()
    {
        // Ascending enum value puts NVENC first, then QSV, AMF and VAAPI, and the software
        // libraries last.
        Encoders = Encoders.OrderBy(x => (int)x.Codec).ToList();
    }
    #endregion


    /// <summary>
    /// Pairs a numeric rate-control value with its Level.
    /// </summary>
    public class ConstantQuality
    {
        public int parameter;
        public Level quality;
        public ConstantQuality(int parameter, Level quality)
        {
            this.parameter = parameter;
            this.quality = quality;
        }
    }

    /// <summary>
    /// Pairs a -preset name with its Level.
    /// </summary>
    public class Compression
    {
        public string parameter;
        public Level compression;
        public Compression(string parameter, Level compression)
        {
            this.parameter = parameter;
            this.compression = compression;
        }
    }


    /// <summary>
    /// Falls back to av1_nvenc when discovery found nothing or has not finished yet.
    /// </summary>
    public static PreferredEncoders GetBestEncoder
    {
        get
        {
            if (Encoders.Count <= 0) return PreferredEncoders.av1_nvenc;
            return Encoders[0].Codec;
        }
    }

    /// <summary>
    /// Builds the rate-control and preset fragment for one encoder family. The number comes from
    /// Qualities, or 20 if no entry matches, and the preset comes from the family's table. For
    /// example, hevc_nvenc with Good and Fair gives "-cq:v 14 -preset p5". AMF gets an empty string
    /// here, and VAAPI takes only -qp with no preset.
    /// </summary>
    private static string FindQuality(PreferredEncoders encoder, Level quality, Level compression)
    { 
        int value = Qualities.FirstOrDefault(q => q.quality == quality)?.parameter ?? 20;
        if (encoder == PreferredEncoders.h264_nvenc ||
            encoder == PreferredEncoders.hevc_nvenc ||
            encoder == PreferredEncoders.av1_nvenc)
        {
            return $"-cq:v {value} -preset " + NvencCompression.FirstOrDefault(q => q.compression == compression)?.parameter;
        }
        if (encoder == PreferredEncoders.h264_qsv || encoder == PreferredEncoders.hevc_qsv)
        {
            return $"-global_quality {value} -preset " + QsvCompression.FirstOrDefault(q => q.compression == compression)?.parameter;
        }
        if (encoder == PreferredEncoders.h264_amf || encoder == PreferredEncoders.hevc_amf)
        {
            return "";
        }
        if (encoder == PreferredEncoders.h264_vaapi || encoder == PreferredEncoders.hevc_vaapi)
        {
            return $"-qp {value}";
        }
        if (encoder == PreferredEncoders.libx264 || encoder == PreferredEncoders.libx265)
        {
            return $"-crf {value} -preset " + LibCompression.FirstOrDefault(q => q.compression == compression)?.parameter;
        }
        return "";
    }

    /// <summary>
    /// Reads the encoder, quality and compression from the recording manager's current settings.
    /// </summary>
    public static FFmpegParameters EncoderArgs()
    {
        return EncoderArgs(RecordingManager.Instance.CurrentSettings.videoEncoder,
            RecordingManager.Instance.CurrentSettings.quality,
            RecordingManager.Instance.CurrentSettings.compression);
    }

    /// <summary>
    /// Starts from FFmpegParameters' defaults, which suit h264_nvenc, and overrides fields per
    /// family; for h264_nvenc only quality changes.
    /// </summary>
    public static FFmpegParameters EncoderArgs(PreferredEncoders encoder,
        Level quality = Level.Medium,
        Level compression = Level.Medium)
    {
        FFmpegParameters parameters = new FFmpegParameters { 
            encoder = encoder,
            quality = FindQuality(encoder, quality, compression)
        };

        switch (encoder)
        {
            case PreferredEncoders.hevc_nvenc:
            case PreferredEncoders.av1_nvenc:
                // hevc and av1 NVENC replace the default high profile with main.
                parameters.profile = "-profile:v main";
                break;
            case PreferredEncoders.h264_qsv:
            case PreferredEncoders.hevc_qsv:
                parameters.prequality = "-bf 0 -rc icq";
                break;
            case PreferredEncoders.h264_amf:
            case PreferredEncoders.hevc_amf:
                parameters.prequality = "-bf 0 -rc vbr -b:v 5M -maxrate 8M";
                // Replaces FindQuality's empty result; AMF uses fixed bitrates rather than the
                // chosen levels.
                parameters.quality = "-usage transcoding -quality balanced";
                break;
            case PreferredEncoders.h264_vaapi:
            case PreferredEncoders.hevc_vaapi:
                parameters.prequality = "-bf 0";
                // VAAPI rounds the size down to even numbers, converts to nv12 and uploads frames
                // to the device.
                parameters.scale = "-vf \"format=nv12,scale=trunc(iw/2)*2:trunc(ih/2)*2,hwupload\"";
                break;
            case PreferredEncoders.libx264:
            case PreferredEncoders.libx265:
                parameters.prequality = "-bf 0";
                // Overrides FindQuality, so the libraries always encode at CRF 19 with the medium
                // preset, whatever levels were chosen.
                parameters.quality = $"-crf 19 -preset medium";
                break;
        }
        return parameters;
    }

    /// <summary>
    /// Argument fragments the recorder joins in order. The default scale rounds width and height
    /// down to even numbers, e.g. 1281x721 becomes 1280x720.
    /// </summary>
    public class FFmpegParameters
    {
        public PreferredEncoders encoder = PreferredEncoders.h264_nvenc;
        public string prequality = "-bf 0 -rc:v vbr -b:v 0";
        public string quality = "-cq:v 19 -preset p4";
        public string pix_fmt = "-pix_fmt yuv420p";
        public string profile = "-profile:v high";
        public string scale = "-vf \"scale=trunc(iw/2)*2:trunc(ih/2)*2\"";
    }
}
