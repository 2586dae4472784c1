// Stand-in for TK.CustomMap's TKGenericEventArgs<T>: the pin an event of the map is about.
using System;

namespace TK.CustomMap
{
    public class TKGenericEventArgs<T> : EventArgs
    {
        public TKGenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
