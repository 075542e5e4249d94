/*
 * Measures a source's loudness by running FFmpeg's loudnorm filter in summary mode and reading the
 * "Input" lines of its output.
 */
using System.Globalization;
using UnityEngine;

public class Loudness
{
    public static GaldaNex.Loudness GetParameters(string Url)
    {
        GaldaNex.Loudness loudness = new GaldaNex.Loudness() { Url = Url , IsAnalysed = false };

        // Double quotes are escaped so the path stays one quoted argument.
        string escapedUrl = Url?.Replace("\"", "\\\"");
        string[] a = FFmpeg.Process($"-i \"{escapedUrl}\" -af loudnorm=I=-16:TP=-1.5:LRA=11:print_format=summary -f null -", false, null, null, false, false, true, false);

        string input = Extract(a, "Input Integrated:");
        string truePeak = Extract(a, "Input True Peak:");
        string lra = Extract(a, "Input LRA:");
        string threshold = Extract(a, "Input Threshold:");

        // Set even when the values below fail to parse.
        loudness.IsAnalysed = true;

        input = input.Split(' ')[0].Trim();
        // The first space-separated token is the number, e.g. "-23.1 LUFS" gives -23.1. A missing
        // line yields "N/A", which fails to parse and marks the source silent.
        if(!float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out loudness.Integrated))
        {
            loudness.IsSilent = true;
        }

        truePeak = truePeak.Split(' ')[0].Trim();
        // A failed parse leaves the field at 0.
        float.TryParse(truePeak, NumberStyles.Float, CultureInfo.InvariantCulture, out loudness.TruePeak);

        lra = lra.Split(' ')[0].Trim();
        float.TryParse(lra, NumberStyles.Float, CultureInfo.InvariantCulture, out loudness.LRA);

        float.TryParse(threshold.Split(' ')[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out loudness.Threshold);

        return loudness;
    }

    static string Extract(string[] input, string pattern)
    {
        foreach(string line in input)
        {
            // Returns the trimmed text after the first line that starts with the prefix, or "N/A"
            // when no line does.
            if(line.StartsWith(pattern)) return line.Substring(pattern.Length, line.Length - pattern.Length).Trim();
        }
        return "N/A";
    }
}
