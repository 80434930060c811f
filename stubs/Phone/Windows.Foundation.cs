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
    }

    public struct Rect
    {
        /// <summary>
        /// This stub ignores all four arguments, so every Rect it makes keeps no position or size,
        /// unlike the platform's Rect, which holds the given X, Y, Width and Height.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this()
        {
        }
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncInfo
    {
        void Cancel();
    }

    public interface IAsyncAction : IAsyncInfo
    {
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
    }

    /// <summary>An operation of the platform: a task, and the source that cancels it.</summary>
    internal abstract class AsyncInfo : IAsyncInfo
    {
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        protected AsyncInfo(Func<CancellationToken, Task> start)
        {
            Task = start(_cancel.Token);
        }

        internal Task Task { get; private set; }

        public void Cancel()
        {
            _cancel.Cancel();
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
    }

    internal sealed class AsyncOperation<TResult> : AsyncInfo, IAsyncOperation<TResult>
    {
        internal AsyncOperation(Func<CancellationToken, Task<TResult>> start) : base(start)
        {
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
