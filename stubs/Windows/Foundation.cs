// Stand-in for the Windows Runtime's Windows.Foundation: async actions and operations carried by
// .NET tasks, and the geometry structs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction
    {
        Task AsTask();
        Task AsTask(CancellationToken cancellationToken);
        TaskAwaiter GetAwaiter();
    }

    public interface IAsyncOperation<T>
    {
        Task<T> AsTask();
        Task<T> AsTask(CancellationToken cancellationToken);
        TaskAwaiter<T> GetAwaiter();
    }

    internal sealed class TaskAction : IAsyncAction
    {
        private readonly Task task;
        public TaskAction(Task task) { this.task = task; }
        public Task AsTask() => task;
        /// <summary>
        /// Cancelling the token only abandons the wait and the task keeps running, while the real
        /// AsTask with a token also cancels the operation.
        /// </summary>
        public Task AsTask(CancellationToken cancellationToken) => task.WaitAsync(cancellationToken);
        public TaskAwaiter GetAwaiter() => task.GetAwaiter();
    }

    internal sealed class TaskOperation<T> : IAsyncOperation<T>
    {
        private readonly Task<T> task;
        public TaskOperation(Task<T> task) { this.task = task; }
        public Task<T> AsTask() => task;
        public Task<T> AsTask(CancellationToken cancellationToken) => task.WaitAsync(cancellationToken);
        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Foundation;

    public static class AsyncInfo
    {
        public static IAsyncAction Run(Func<CancellationToken, Task> taskProvider)
        {
            // The task always gets CancellationToken.None, unlike the real AsyncInfo.Run, whose
            // token is cancelled when the operation is cancelled.
            return new TaskAction(taskProvider(CancellationToken.None));
        }

        public static IAsyncOperation<T> Run<T>(Func<CancellationToken, Task<T>> taskProvider)
        {
            return new TaskOperation<T>(taskProvider(CancellationToken.None));
        }
    }
}
