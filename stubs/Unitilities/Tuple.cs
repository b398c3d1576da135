// Stand-in for the Unitilities library's Tuples.Tuple<T1, T2>: a pair with value equality, used as a
// dictionary key by the net handlers.
using System.Collections.Generic;

namespace Unitilities.Tuples
{
    public class Tuple<T1, T2>
    {
        public T1 first;
        public T2 second;

        public Tuple(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Tuple<T1, T2>;
            return other != null
                && EqualityComparer<T1>.Default.Equals(first, other.first)
                && EqualityComparer<T2>.Default.Equals(second, other.second);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(first, second);
        }
    }
}
