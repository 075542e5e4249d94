// Stand-in for Post Processing Stack v2's PostProcessProfile: the list of effect settings of a
// volume, with the lookups and edits of the package.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type))
                throw new InvalidOperationException("Effect already exists in the stack");
            var effect = (PostProcessEffectSettings)CreateInstance(type);
            effect.name = type.Name;
            effect.enabled.value = true;
            settings.Add(effect);
            return effect;
        }

        public bool HasSettings(Type type) => settings.Exists(s => s.GetType() == type);

        public T GetSetting<T>() where T : PostProcessEffectSettings => (T)settings.Find(s => s is T);

        /// <summary>
        /// Through GetSetting this matches T or any subclass of it; the package's TryGetSettings
        /// matches only settings whose type is exactly T.
        /// </summary>
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }

        internal PostProcessProfile Copy()
        {
            var copy = CreateInstance<PostProcessProfile>();
            copy.name = name;
            foreach (var effect in settings)
                copy.settings.Add(effect.Copy());
            return copy;
        }
    }
}
