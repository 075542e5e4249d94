// Stand-in for UnityEngine.Audio.AudioMixer: its groups (by path, "Master/Child") and its exposed
// float parameters, as data. Nothing is mixed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        /// <summary>Stand-in only (the start builds the mixer asset): adds the group at that path, e.g. "Master/RecordingGroup".</summary>
        public AudioMixerGroup AddGroup(string path)
        {
            var group = new AudioMixerGroup(this, path);
            groups.Add(group);
            return group;
        }

        /// <summary>The groups whose path holds <paramref name="subPath"/> as whole path segments, in the order they were added.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var wanted = "/" + subPath.Trim('/') + "/";
            return groups.Where(g => ("/" + g.Path + "/").IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
    }
}
