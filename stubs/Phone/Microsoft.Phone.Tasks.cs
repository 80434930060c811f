// Stand-in of the Windows Phone platform (not a phone): tasks record what they were asked; the host answers choosers.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(TaskResult taskResult)
        {
            TaskResult = taskResult;
        }

        public TaskResult TaskResult { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult(TaskResult taskResult) : base(taskResult) { }

        public Stream ChosenPhoto { get; set; }
        public string OriginalFileName { get; set; }
    }

    /// <summary>What the app asked the phone to show, in order; the host reads and answers it.</summary>
    public static class ShownTasks
    {
        public static readonly List<object> All = new List<object>();

        internal static void Add(object task)
        {
            lock (All)
                All.Add(task);
        }
    }

    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public virtual void Show()
        {
            ShownTasks.Add(this);
        }

        /// <summary>The user's answer: raises Completed with it.</summary>
        public void Answer(TTaskEventArgs result)
        {
            if (Completed != null)
                Completed(this, result);
        }
    }

    public sealed class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public bool ShowCamera { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
    }

    public sealed class SmsComposeTask
    {
        public string Body { get; set; }

        public void Show()
        {
            ShownTasks.Add(this);
        }
    }
}
