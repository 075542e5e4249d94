// Stand-in for UnityEngine.Audio.AudioMixerGroup: a named group of its mixer, as data.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            Path = path.Trim('/');
            var slash = Path.LastIndexOf('/');
            name = slash < 0 ? Path : Path.Substring(slash + 1);
        }

        public AudioMixer audioMixer { get; }

        internal string Path { get; }
    }
}
