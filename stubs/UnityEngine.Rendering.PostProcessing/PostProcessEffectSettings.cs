// Stand-in for Post Processing Stack v2's PostProcessEffectSettings: the base of every effect, a
// ScriptableObject with an active flag, an enabled parameter and its parameter fields as data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;

        public BoolParameter enabled = new BoolParameter { value = false, overrideState = true };

        /// <summary>The effect's parameter fields, in declaration order (enabled first).</summary>
        public IEnumerable<ParameterOverride> parameters => Fields().Select(f => (ParameterOverride)f.GetValue(this)).Where(p => p != null);

        IEnumerable<FieldInfo> Fields() => GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Where(f => typeof(ParameterOverride).IsAssignableFrom(f.FieldType))
            .OrderBy(f => f.DeclaringType == typeof(PostProcessEffectSettings) ? 0 : 1);

        public void SetAllOverridesTo(bool state, bool excludeEnabled = true)
        {
            foreach (var parameter in parameters)
                if (!excludeEnabled || parameter != enabled)
                    parameter.overrideState = state;
        }

        /// <summary>A separate copy with its own parameter objects (what a volume's profile copy holds).</summary>
        internal PostProcessEffectSettings Copy()
        {
            var copy = (PostProcessEffectSettings)CreateInstance(GetType());
            copy.name = name;
            copy.active = active;
            foreach (var field in Fields())
                field.SetValue(copy, ((ParameterOverride)field.GetValue(this))?.Clone());
            return copy;
        }
    }
}
