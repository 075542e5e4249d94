// Stand-in for UnityEngine.UIElements queries: Q / Q<T> (the first match) and Query / Query<T> (all
// matches, in tree order) by type, name and classes, below an element (the element itself excluded
// unless it matches and is the root of the search, as in Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public struct UQueryBuilder<T> : IEnumerable<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name;
        readonly string[] classes;
        readonly Func<T, bool> filter;

        public UQueryBuilder(VisualElement root, string name, string[] classes) : this(root, name, classes, null) { }

        UQueryBuilder(VisualElement root, string name, string[] classes, Func<T, bool> filter)
        {
            this.root = root;
            this.name = name;
            this.classes = classes ?? new string[0];
            this.filter = filter;
        }

        /// <summary>Only the matches that also pass <paramref name="selectorPredicate"/>.</summary>
        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate)
        {
            var previous = filter;
            return new UQueryBuilder<T>(root, name, classes, previous == null ? selectorPredicate : e => previous(e) && selectorPredicate(e));
        }

        IEnumerable<T> Matches()
        {
            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is T t && (string.IsNullOrEmpty(name) || e.name == name) && classes.All(c => string.IsNullOrEmpty(c) || e.ClassListContains(c)) && (filter == null || filter(t)))
                    yield return t;
                var children = e.hierarchy.Children().ToArray();
                for (int i = children.Length - 1; i >= 0; i--) stack.Push(children[i]);
            }
        }

        public T First() => Matches().FirstOrDefault();
        public T Last() => Matches().LastOrDefault();
        public T AtIndex(int index) => Matches().ElementAtOrDefault(index);
        public List<T> ToList() => Matches().ToList();

        public IEnumerator<T> GetEnumerator() => Matches().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => new UQueryBuilder<T>(e, name, classes).First();

        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes)
            => e.Q<VisualElement>(name, classes);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => new UQueryBuilder<T>(e, name, classes);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes)
            => new UQueryBuilder<VisualElement>(e, name, classes);
    }
}
