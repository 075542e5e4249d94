// Stand-in for UnityEditor.SerializedObject and SerializedProperty: the serialized fields of an
// object, found by name through reflection (public or not); changed values reach the object at
// ApplyModifiedProperties.
using System.Collections.Generic;
using System.Reflection;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class SerializedObject
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly Object target;
        readonly List<SerializedProperty> changed = new List<SerializedProperty>();

        public SerializedObject(Object obj)
        {
            target = obj;
        }

        /// <summary>The field or property of that name; null when the object has none.</summary>
        public SerializedProperty FindProperty(string propertyPath)
        {
            for (var type = target?.GetType(); type != null; type = type.BaseType)
            {
                var member = (MemberInfo)type.GetField(propertyPath, Fields | BindingFlags.DeclaredOnly)
                    ?? type.GetProperty(propertyPath, Fields | BindingFlags.DeclaredOnly);
                if (member != null) return new SerializedProperty(this, member);
            }
            return null;
        }

        internal object Read(MemberInfo member) =>
            member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)member).GetValue(target);

        internal void Changed(SerializedProperty property)
        {
            if (!changed.Contains(property)) changed.Add(property);
        }

        /// <summary>Writes the changed values to the object; false when nothing changed.</summary>
        public bool ApplyModifiedProperties()
        {
            foreach (var property in changed)
            {
                if (property.Member is FieldInfo f) f.SetValue(target, property.Value);
                else ((PropertyInfo)property.Member).SetValue(target, property.Value);
            }
            var any = changed.Count > 0;
            changed.Clear();
            return any;
        }
    }

    public class SerializedProperty
    {
        readonly SerializedObject owner;
        internal readonly MemberInfo Member;
        internal object Value;

        internal SerializedProperty(SerializedObject owner, MemberInfo member)
        {
            this.owner = owner;
            Member = member;
            Value = owner.Read(member);
        }

        public Object objectReferenceValue
        {
            get => Value as Object;
            set
            {
                Value = value;
                owner.Changed(this);
            }
        }
    }
}
