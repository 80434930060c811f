// Stand-in of the Windows Phone platform (not a phone): the runtime's value types and async operations, as tasks underneath.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return Width + "," + Height;
        }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return X + "," + Y + "," + Width + "," + Height;
        }
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public enum AsyncStatus { Started = 0, Completed = 1, Canceled = 2, Error = 3 }

    public interface IAsyncInfo
    {
        uint Id { get; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        void Cancel();
        void Close();
    }

    public interface IAsyncAction : IAsyncInfo
    {
        void GetResults();
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        TResult GetResults();
    }

    /// <summary>An operation of the platform: a task, and the source that cancels it.</summary>
    internal abstract class AsyncInfo : IAsyncInfo
    {
        private static int _lastId;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        protected AsyncInfo(Func<CancellationToken, Task> start)
        {
            Id = (uint)Interlocked.Increment(ref _lastId);
            Task = start(_cancel.Token);
        }

        internal Task Task { get; private set; }

        public uint Id { get; private set; }

        public AsyncStatus Status
        {
            get
            {
                switch (Task.Status)
                {
                    case TaskStatus.RanToCompletion: return AsyncStatus.Completed;
                    case TaskStatus.Canceled: return AsyncStatus.Canceled;
                    case TaskStatus.Faulted: return AsyncStatus.Error;
                    default: return AsyncStatus.Started;
                }
            }
        }

        public Exception ErrorCode
        {
            get { return Task.IsFaulted ? Task.Exception.GetBaseException() : null; }
        }

        public void Cancel()
        {
            _cancel.Cancel();
        }

        public void Close()
        {
        }

        protected void CheckCompleted()
        {
            if (Status == AsyncStatus.Started)
                throw new InvalidOperationException("The operation has not completed.");
            Task.GetAwaiter().GetResult();
        }

        internal static IAsyncAction Run(Func<CancellationToken, Task> start)
        {
            return new AsyncAction(start);
        }

        internal static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> start)
        {
            return new AsyncOperation<TResult>(start);
        }

        internal static IAsyncOperation<TResult> FromResult<TResult>(TResult result)
        {
            return new AsyncOperation<TResult>(token => Task.FromResult(result));
        }
    }

    internal sealed class AsyncAction : AsyncInfo, IAsyncAction
    {
        internal AsyncAction(Func<CancellationToken, Task> start) : base(start)
        {
        }

        public void GetResults()
        {
            CheckCompleted();
        }
    }

    internal sealed class AsyncOperation<TResult> : AsyncInfo, IAsyncOperation<TResult>
    {
        internal AsyncOperation(Func<CancellationToken, Task<TResult>> start) : base(start)
        {
        }

        public TResult GetResults()
        {
            CheckCompleted();
            return ((Task<TResult>)Task).Result;
        }
    }
}

namespace System
{
    /// <summary>The bridges from the runtime's async operations to tasks, so they can be awaited.</summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this global::Windows.Foundation.IAsyncAction source)
        {
            return ((global::Windows.Foundation.AsyncInfo)source).Task;
        }

        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
        {
            return (Task<TResult>)((global::Windows.Foundation.AsyncInfo)source).Task;
        }

        public static TaskAwaiter GetAwaiter(this global::Windows.Foundation.IAsyncAction source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
