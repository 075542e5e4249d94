// Stand-in for the MimeTypeMap library (global MimeTypeMap): the MIME type of a file by its extension, and
// its family (the part before the slash: image, video, audio, ...). Unknown extensions are
// application/octet-stream.
using System;
using System.Collections.Generic;
using System.IO;

public static class MimeTypeMap
{
    static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        [".bmp"] = "image/bmp", [".gif"] = "image/gif", [".iff"] = "image/x-iff", [".jpeg"] = "image/jpeg",
        [".jpg"] = "image/jpeg", [".pict"] = "image/x-pict", [".png"] = "image/png", [".psd"] = "image/vnd.adobe.photoshop",
        [".tga"] = "image/x-tga", [".tif"] = "image/tiff", [".tiff"] = "image/tiff", [".webp"] = "image/webp",
        [".avi"] = "video/x-msvideo", [".m4v"] = "video/x-m4v", [".mkv"] = "video/x-matroska", [".mov"] = "video/quicktime",
        [".mp4"] = "video/mp4", [".mpeg"] = "video/mpeg", [".mpg"] = "video/mpeg", [".ogv"] = "video/ogg",
        [".webm"] = "video/webm", [".wmv"] = "video/x-ms-wmv",
        [".aif"] = "audio/aiff", [".aiff"] = "audio/aiff", [".flac"] = "audio/flac", [".m4a"] = "audio/mp4",
        [".mp3"] = "audio/mpeg", [".ogg"] = "audio/ogg", [".wav"] = "audio/wav", [".wma"] = "audio/x-ms-wma",
    };

    static string GetMimeType(string file)
        => types.TryGetValue(Path.GetExtension(file ?? ""), out var type) ? type : "application/octet-stream";

    public static string GetMimeFamily(string file) => GetMimeType(file).Split('/')[0];
}
