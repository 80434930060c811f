// Stand-in of the Windows Phone platform (not a phone): the single UI thread and its dispatcher.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// One queue for the UI thread. The host attaches the thread it pumps from; BeginInvoke from
    /// any thread queues onto it, and awaits on the UI thread come back to it.
    /// </summary>
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Main = new Dispatcher();

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;

        public bool CheckAccess()
        {
            return _thread == null || _thread == Thread.CurrentThread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            _queue.Add(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        public void Attach()
        {
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
        }

        /// <summary>Runs one queued action, waiting up to the given time for one; false when none came.</summary>
        public bool RunOne(TimeSpan wait)
        {
            Action action;
            if (!_queue.TryTake(out action, wait))
                return false;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (ex is Reflection.TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                if (!Application.RaiseUnhandledException(ex))
                    throw;
            }
            return true;
        }

        public int PendingCount
        {
            get { return _queue.Count; }
        }
    }

    public class DispatcherOperation
    {
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_dispatcher.CheckAccess())
                d(state);
            else
            {
                using (var done = new ManualResetEventSlim())
                {
                    _dispatcher.BeginInvoke(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
