// Stand-in for UniTask (not served here): just what src/ calls, handing the work to System.Threading.Tasks.Task.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update,
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        // One frame of the player loop, as a short real wait.
        private static readonly TimeSpan FrameDuration = TimeSpan.FromMilliseconds(10);

        private readonly Task _task;

        public UniTask(Task task)
        {
            _task = task;
        }

        public static UniTask CompletedTask => default;

        public Task AsTask() => _task ?? Task.CompletedTask;

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) =>
            new UniTask(Task.WhenAll(tasks.Select(task => task.AsTask())));

        /// <summary>
        /// Here a frame is a 10 ms real-time wait and the timing argument is ignored, unlike
        /// UniTask, which resumes on the next player-loop pass at the given timing.
        /// </summary>
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) =>
            new UniTask(Task.Delay(FrameDuration, cancellationToken));
    }

    public static class UniTaskExtensions
    {
        public static UniTask AsUniTask(this Task task) => new UniTask(task);
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static AsyncUniTaskMethodBuilder Create() =>
            new AsyncUniTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(_builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult() => _builder.SetResult();

        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
