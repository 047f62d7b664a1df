/*
 * Holds one shared empty array, list and hash set for each element type T.
 */
using System.Collections.Generic;

namespace WelnoVia.Reflection
{
    public static class TypeConstants<T>
    {
        public static readonly T[] EmptyArray = new T[0];
        /// <summary>
        /// The list and set are shared mutable instances, so adding to either changes it for every
        /// caller.
        /// </summary>
        public static readonly List<T> EmptyList = new List<T>();
        public static readonly HashSet<T> EmptyHashSet = new HashSet<T>();
    }

}
