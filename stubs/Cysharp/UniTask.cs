// Stand-in for Cysharp UniTask (namespace Cysharp.Threading.Tasks): the awaitable UniTask with its async
// method builder, and the calls the program makes: Delay (counted on the frame loop in frame time),
// RunOnThreadPool, SwitchToThreadPool, SwitchToMainThread (the continuation runs inside the frame loop)
// and Forget. A UniTask here wraps a System.Threading.Tasks.Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;

        internal UniTask(Task task) { this.task = task; }

        internal Task AsTask() => task ?? Task.CompletedTask;

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        /// <summary>Completes after the given time of frames has passed (game time, or unscaled time).</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, CancellationToken cancellationToken = default)
            => new UniTask(PlayerLoop.Delay(millisecondsDelay / 1000f, ignoreTimeScale, cancellationToken));

        /// <summary>Runs the function on the thread pool; with configureAwait the caller resumes on the main thread.</summary>
        public static UniTask RunOnThreadPool(Func<UniTask> function, bool configureAwait = true)
            => Run(function, configureAwait);

        static async UniTask Run(Func<UniTask> function, bool configureAwait)
        {
            await SwitchToThreadPool();
            try
            {
                await function();
            }
            finally
            {
                if (configureAwait) await SwitchToMainThread();
            }
        }

        public static SwitchToMainThreadAwaitable SwitchToMainThread() => new SwitchToMainThreadAwaitable();

        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => new SwitchToThreadPoolAwaitable();

        /// <summary>Runs without being awaited; an exception other than a cancellation is logged on the main thread.</summary>
        public void Forget()
        {
            AsTask().ContinueWith(t =>
            {
                var e = t.Exception.InnerException;
                if (!(e is OperationCanceledException)) PlayerLoop.Post(() => UnityEngine.Debug.LogException(e));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => new Awaiter();

        public readonly struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted => PlayerLoop.IsMainThread;

            public void GetResult() { }

            public void OnCompleted(Action continuation) => PlayerLoop.Post(continuation);
        }
    }

    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() => new Awaiter();

        public readonly struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult() { }

            public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());
        }
    }

    /// <summary>The builder of <c>async UniTask</c> methods, handed on to the one of Task.</summary>
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(inner.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => inner.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);

        public void SetResult() => inner.SetResult();

        public void SetException(Exception exception) => inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
