// Stand-in of the Windows Phone platform (not a phone): the scheduled-task service records the tasks; the host runs the agent.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Description { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public static class ScheduledActionService
    {
        /// <summary>
        /// Kept only in this process's memory, so tasks added are gone once the app exits, whereas
        /// on a phone the system keeps them across runs until removed or expired.
        /// </summary>
        private static readonly Dictionary<string, ScheduledAction> _actions = new Dictionary<string, ScheduledAction>();

        public static void Add(ScheduledAction action)
        {
            lock (_actions)
            {
                if (_actions.ContainsKey(action.Name))
                    throw new InvalidOperationException("A scheduled action with this name exists: " + action.Name);
                _actions.Add(action.Name, action);
            }
        }

        public static ScheduledAction Find(string name)
        {
            lock (_actions)
            {
                ScheduledAction action;
                return _actions.TryGetValue(name, out action) ? action : null;
            }
        }

        public static void Remove(string name)
        {
            lock (_actions)
            {
                if (!_actions.Remove(name))
                    throw new InvalidOperationException("No scheduled action with this name: " + name);
            }
        }
    }

    public abstract class BackgroundAgent
    {
        private readonly ManualResetEventSlim _completed = new ManualResetEventSlim();

        protected void NotifyComplete()
        {
            _completed.Set();
        }

        /// <summary>Set once the agent called NotifyComplete; the host waits on it.</summary>
        public WaitHandle Completed
        {
            get { return _completed.WaitHandle; }
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected virtual void OnInvoke(ScheduledTask task)
        {
        }

        /// <summary>What the phone does when the task's time comes: the host calls it.</summary>
        public void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }
    }
}
