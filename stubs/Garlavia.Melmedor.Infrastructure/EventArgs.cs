// Stand-in for the host program's EventArgs<T> (Garlavia.Melmedor.Infrastructure); not the real one.
using System;

namespace Garlavia.Melmedor.Infrastructure
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
