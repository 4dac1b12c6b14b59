// Stand-in for Unity's coroutine types (Unity engine): what a coroutine may yield, and the handle StartCoroutine returns.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    // A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal object waitingFor;
        internal float resumeTime;
        internal bool done;
        internal int stepFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            this.owner = owner;
            this.root = root;
            stack.Push(root);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action onActivate;
        internal int framesLoading;
        private bool activated;

        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Stored but never read in this stub, while Unity uses it to order pending asynchronous
        /// operations.
        /// </summary>
        public int priority { get; set; }
        public bool isDone { get { return activated; } }
        /// <summary>
        /// Progress here counts Advance calls, not real loading. For example, the first call gives
        /// 0.3, the second 0.6 and the third 0.9. The third call activates the operation if
        /// allowSceneActivation is true.
        /// </summary>
        public float progress { get { return activated ? 1f : Math.Min(0.9f, framesLoading * 0.3f); } }
        public event Action<AsyncOperation> completed;

        // Called once a frame by EngineLoop: loads for a few frames, then waits at 90% for allowSceneActivation.
        internal bool Advance()
        {
            if (activated) return true;
            framesLoading++;
            if (progress < 0.9f || !allowSceneActivation) return false;
            activated = true;
            onActivate?.Invoke();
            completed?.Invoke(this);
            return true;
        }
    }
}
