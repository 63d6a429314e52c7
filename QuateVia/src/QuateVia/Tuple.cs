namespace QuateVia
{
    /// <summary>
    /// A pair of values, First and Second. The game's own pair: inside the QuateVia namespaces it
    /// stands before System.Tuple.
    /// </summary>
    public class Tuple<T1, T2>
    {
        public T1 First { get; private set; }
        public T2 Second { get; private set; }

        public Tuple(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
