// Stand-in of the Unity engine for this build (not Unity's code): Visual Scripting collection helper.
using System.Collections.Generic;

namespace Unity.VisualScripting
{
    public static class LinqUtility
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }
    }
}
