// Stand-in for UniTask: an awaitable that the frame loop completes in game time, and the builder for `async UniTask` methods.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Completion completion;
        internal UniTask(Completion completion) { this.completion = completion; }

        /// <summary>
        /// Counts game time in the frame loop's fixed 0.02 s steps and ignores Time.timeScale,
        /// whereas UniTask's waits follow scaled time unless told to ignore it.
        /// </summary>
        public static UniTask WaitForSeconds(float duration)
        {
            var completion = new Completion();
            Engine.After(duration, () => completion.Complete(null));
            return new UniTask(completion);
        }

        public Awaiter GetAwaiter() => new Awaiter(completion);

        public readonly struct Awaiter : INotifyCompletion
        {
            readonly Completion completion;
            internal Awaiter(Completion completion) { this.completion = completion; }
            public bool IsCompleted => completion.done;
            public void OnCompleted(Action continuation) => completion.continuation += continuation;
            public void GetResult() { if (completion.error != null) ExceptionDispatchInfo.Throw(completion.error); }
        }
    }

    internal sealed class Completion
    {
        internal bool done;
        internal Exception error;
        internal Action continuation;

        internal void Complete(Exception e)
        {
            done = true;
            error = e;
            var next = continuation;
            continuation = null;
            next?.Invoke();
        }
    }

    public struct UniTaskMethodBuilder
    {
        Completion completion;
        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { completion = new Completion() };
        public UniTask Task => new UniTask(completion);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => completion.Complete(null);
        public void SetException(Exception exception) => completion.Complete(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            IAsyncStateMachine boxed = stateMachine;
            awaiter.OnCompleted(boxed.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref stateMachine);
    }
}
