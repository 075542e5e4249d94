// Stand-in for UnityEngine.Video.VideoPlayer: a plain player of the file it is given. Prepare reads
// the file's duration, size and frame rate through Debian's ffprobe and reports on a later frame;
// a missing file raises errorReceived. While playing, time advances with Time.deltaTime; at the end
// loopPointReached fires and the player loops or stops. No picture or sound is decoded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StandIn;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        /// <summary>
        /// Kept but never read: nothing is drawn onto this renderer's material, unlike Unity, which
        /// renders frames onto it in material override mode.
        /// </summary>
        public Renderer targetMaterialRenderer { get; set; }

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public double length { get; private set; }
        public double frameRate { get; private set; }
        public ulong frameCount { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public Texture texture { get; private set; }

        string currentUrl = "";
        double currentTime;
        bool preparing, playWhenPrepared;
        readonly Dictionary<ushort, AudioSource> targetAudioSources = new Dictionary<ushort, AudioSource>();
        readonly Dictionary<ushort, bool> directAudioMute = new Dictionary<ushort, bool>();

        static readonly List<VideoPlayer> players = new List<VideoPlayer>();
        static bool ticking;

        public string url
        {
            get => currentUrl;
            set
            {
                if (value == currentUrl) return;
                currentUrl = value ?? "";
                Release();
            }
        }

        public double time
        {
            get => currentTime;
            set => currentTime = Math.Max(0, length > 0 ? Math.Min(value, length) : value);
        }

        /// <summary>The time of the shown frame; the stand-in shows the frame of <see cref="time"/>.</summary>
        public double clockTime => currentTime;

        public long frame
        {
            get => frameRate > 0 ? (long)Math.Floor(currentTime * frameRate + 1e-6) : 0;
            set => time = frameRate > 0 ? value / frameRate : 0;
        }

        public void Prepare()
        {
            if (isPrepared || preparing) return;
            preparing = true;
            Track(this);
        }

        public void Play()
        {
            isPaused = false;
            if (!isPrepared)
            {
                playWhenPrepared = true;
                Prepare();
                return;
            }
            if (!isPlaying)
            {
                isPlaying = true;
                started?.Invoke(this);
            }
        }

        public void Pause()
        {
            if (!isPrepared)
            {
                playWhenPrepared = false;
                Prepare();
                return;
            }
            isPlaying = false;
            isPaused = true;
        }

        public void Stop() => Release();

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => targetAudioSources[trackIndex] = source;

        public AudioSource GetTargetAudioSource(ushort trackIndex) => targetAudioSources.TryGetValue(trackIndex, out var s) ? s : null;

        public void SetDirectAudioMute(ushort trackIndex, bool mute) => directAudioMute[trackIndex] = mute;

        void Release()
        {
            isPrepared = isPlaying = isPaused = preparing = playWhenPrepared = false;
            currentTime = 0;
            length = frameRate = 0;
            frameCount = 0;
            width = height = 0;
            texture = null;
        }

        static void Track(VideoPlayer player)
        {
            if (!ticking)
            {
                ticking = true;
                Host.AfterFrame += Tick;
            }
            if (!players.Contains(player))
                players.Add(player);
        }

        static void Tick()
        {
            foreach (var player in players.ToArray())
            {
                if (player == null)
                {
                    players.Remove(player);
                    continue;
                }
                if (!player.isActiveAndEnabled) continue;
                if (player.preparing)
                    player.Open();
                else if (player.isPlaying)
                    player.Advance(Time.deltaTime);
            }
        }

        void Open()
        {
            preparing = false;
            var path = currentUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(currentUrl).LocalPath : currentUrl;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                playWhenPrepared = false;
                errorReceived?.Invoke(this, $"VideoPlayer cannot play url : {currentUrl}");
                return;
            }
            Probe(path);
            if (width > 0 && height > 0)
                texture = new Texture2D((int)width, (int)height);
            isPrepared = true;
            prepareCompleted?.Invoke(this);
            if (playWhenPrepared)
            {
                playWhenPrepared = false;
                Play();
            }
        }

        void Advance(float delta)
        {
            currentTime += delta;
            if (length <= 0 || currentTime < length) return;
            loopPointReached?.Invoke(this);
            if (isLooping)
                currentTime %= length;
            else
            {
                currentTime = length;
                isPlaying = false;
            }
        }

        /// <summary>Reads duration, size, frame rate and frame count with ffprobe; a file it cannot read keeps zeros.</summary>
        void Probe(string path)
        {
            string output;
            try
            {
                output = Ffprobe.Run("-show_entries format=duration:stream=codec_type,width,height,avg_frame_rate,nb_frames", path);
            }
            catch (Exception)
            {
                return;
            }
            bool video = false;
            ulong frames = 0;
            foreach (var line in output.Split('\n'))
            {
                var pair = line.Trim().Split(new[] { '=' }, 2);
                if (pair.Length < 2) continue;
                var value = pair[1];
                switch (pair[0])
                {
                    case "codec_type": video = value == "video"; break;
                    case "width": if (video) width = ParseUInt(value); break;
                    case "height": if (video) height = ParseUInt(value); break;
                    case "nb_frames": if (video) frames = ParseUInt(value); break;
                    case "avg_frame_rate": if (video) frameRate = ParseRate(value); break;
                    case "duration": length = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0; break;
                }
            }
            frameCount = frames > 0 ? frames : (ulong)Math.Round(length * frameRate);
        }

        static uint ParseUInt(string s) => uint.TryParse(s, out var v) ? v : 0;

        static double ParseRate(string s)
        {
            var parts = s.Split('/');
            if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var n)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d > 0)
                return n / d;
            return 0;
        }
    }
}
