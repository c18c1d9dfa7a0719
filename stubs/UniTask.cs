// Stand-in for Cysharp's UniTask: async UniTask methods and Delay, which waits game time on the
// stand-in engine's frame loop; continuations run in that loop, on one thread. Not UniTask's code.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public class UniTask : INotifyCompletion
    {
        Action continuation;
        public bool IsCompleted { get; private set; }
        public UniTask GetAwaiter() => this;
        public void GetResult() { }
        public void OnCompleted(Action next) { if (IsCompleted) next(); else continuation += next; }

        internal void Complete()
        {
            IsCompleted = true;
            continuation?.Invoke();
        }

        public static UniTask Delay(int millisecondsDelay)
        {
            var task = new UniTask();
            Engine.After(millisecondsDelay / 1000f, task.Complete);
            return task;
        }
    }

    public struct UniTaskMethodBuilder
    {
        public UniTask Task { get; private set; }
        public static UniTaskMethodBuilder Create() => new() { Task = new UniTask() };
        public void Start<M>(ref M machine) where M : IAsyncStateMachine => machine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine machine) { }
        public void SetResult() => Task.Complete();
        /// <summary>A fault surfaces in the frame that runs the method.</summary>
        public void SetException(Exception e) => ExceptionDispatchInfo.Throw(e);
        public void AwaitOnCompleted<A, M>(ref A awaiter, ref M machine) where A : INotifyCompletion where M : IAsyncStateMachine
        {
            IAsyncStateMachine boxed = machine;
            awaiter.OnCompleted(boxed.MoveNext);
        }
        public void AwaitUnsafeOnCompleted<A, M>(ref A awaiter, ref M machine) where A : ICriticalNotifyCompletion where M : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref machine);
    }
}
