// Stand-in for the host program's completion callbacks (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Threading;

namespace Garlavia.Melmedor.Infrastructure.Communications
{
    public interface ICompletionStatus<in T>
    {
        void Report(T value);
    }

    /// <summary>
    /// Like Progress&lt;T&gt;: Report posts the handler to the SynchronizationContext current when
    /// this object was made, or to a pool thread when there was none.
    /// </summary>
    public class CompletionStatus<T> : ICompletionStatus<T>
    {
        private readonly Action<T> _handler;
        private readonly SynchronizationContext _context;

        public CompletionStatus(Action<T> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            _handler = handler;
            _context = SynchronizationContext.Current;
        }

        public void Report(T value)
        {
            if (_context != null)
            {
                _context.Post(state => _handler(value), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(state => _handler(value));
            }
        }
    }
}
