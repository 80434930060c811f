// Stand-in of the Windows Phone platform (not a phone): the single UI thread and its dispatcher.
using System.Collections.Concurrent;
using System.Collections.Generic;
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
        private readonly HashSet<Action> _ticks = new HashSet<Action>();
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

        /// <summary>Queues a timer's tick: it is work, but not the kind the host waits to end.</summary>
        internal void BeginInvokeTick(Action tick)
        {
            lock (_ticks)
                _ticks.Add(tick);
            _queue.Add(tick);
        }

        /// <summary>When the last work other than a timer tick ran.</summary>
        public DateTime LastWork { get; private set; }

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
            lock (_ticks)
            {
                if (!_ticks.Remove(action))
                    LastWork = DateTime.UtcNow;
            }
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

namespace System.Windows.Threading
{
    /// <summary>
    /// A timer whose Tick runs on the UI thread every Interval while it is started; a tick still
    /// waiting in the queue is not queued twice, and none comes after Stop.
    /// </summary>
    public class DispatcherTimer
    {
        private static readonly Collections.Generic.HashSet<DispatcherTimer> Running = new Collections.Generic.HashSet<DispatcherTimer>();

        private Timer _timer;
        private object _run;
        private int _tickQueued;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var run = new object();
            var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            _run = run;
            _timer = new Timer(_ => Elapsed(run), null, period, period);
            lock (Running)
                Running.Add(this);
        }

        public void Stop()
        {
            if (_timer == null)
                return;
            _timer.Dispose();
            _timer = null;
            _run = null;
            lock (Running)
                Running.Remove(this);
        }

        private void Elapsed(object run)
        {
            if (Interlocked.Exchange(ref _tickQueued, 1) == 1)
                return;
            Deployment.Current.Dispatcher.BeginInvokeTick(() =>
            {
                Interlocked.Exchange(ref _tickQueued, 0);
                if (_run == run && Tick != null)
                    Tick(this, EventArgs.Empty);
            });
        }
    }
}
