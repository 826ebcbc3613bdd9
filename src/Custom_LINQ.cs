/*
 * A lazy extension that runs an action on each element as it is yielded; nothing runs until
 * enumeration, and every re-enumeration runs it again.
 */
using System.Collections.Generic;

namespace FenneTro
{
    static public class Custom_LINQ
    {
        public static IEnumerable<T> DoEach<T>(this IEnumerable<T> source, System.Action<T> action)
        {
            foreach (T element in source)
            {
                action(element);
                yield return element;
            }
        }
    }
}
