using System.Collections.Generic;

namespace QuateVia.Tools
{
    /// <summary>
    /// Every order of a list's elements (n! of them), made one at a time (Heap's algorithm), so a
    /// caller that stops early does not pay for the rest.
    /// </summary>
    public class PermutationGenerator
    {
        /// <summary>
        /// The orders of the items, the first being the items' own order. Each one is a new list.
        /// </summary>
        public IEnumerable<List<T>> Generate<T>(IList<T> items)
        {
            var current = new List<T>(items);
            var counters = new int[current.Count];
            yield return new List<T>(current);

            int i = 1;
            while (i < current.Count)
            {
                if (counters[i] < i)
                {
                    int swapWith = (i % 2 == 0) ? 0 : counters[i];
                    T tmp = current[swapWith];
                    current[swapWith] = current[i];
                    current[i] = tmp;
                    yield return new List<T>(current);
                    counters[i]++;
                    i = 1;
                }
                else
                {
                    counters[i] = 0;
                    i++;
                }
            }
        }
    }
}
