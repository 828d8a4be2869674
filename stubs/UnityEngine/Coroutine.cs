// Stand-in for the Unity engine's coroutines and yield instructions: null (next frame),
// WaitForSeconds (scaled time), WaitForSecondsRealtime, WaitForEndOfFrame, WaitUntil/While,
// CustomYieldInstruction, and nested coroutines (a Coroutine or an IEnumerator).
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
    /// <summary>
    /// In this stub it waits only until the next frame's coroutine phase, which comes after Update;
    /// Unity resumes it right after the next FixedUpdate, before Update.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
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

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly IEnumerator first;
        private float resumeAt = -1f;
        private Coroutine waitingFor;
        private int steppedFrame;
        internal bool endOfFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            first = routine;
            stack.Push(routine);
        }

        internal string MethodName
        {
            get
            {
                string typeName = first.GetType().Name; // compiler names it <Method>d__N
                int end = typeName.IndexOf('>');
                return typeName.StartsWith("<") && end > 0 ? typeName.Substring(1, end - 1) : typeName;
            }
        }
        internal bool Runs(IEnumerator routine) { return ReferenceEquals(first, routine); }

        internal void Stop() { done = true; stack.Clear(); }

        /// <summary>True when the coroutine may go on in this frame's coroutine phase.</summary>
        internal bool Ready
        {
            get
            {
                if (done || endOfFrame) return false;
                if (waitingFor != null) return waitingFor.done;
                return Time.frameCount > steppedFrame && (resumeAt < 0f || Time.time >= resumeAt);
            }
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        internal void Step()
        {
            waitingFor = null;
            resumeAt = -1f;
            steppedFrame = Time.frameCount;
            endOfFrame = false;
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    stack.Clear();
                    break;
                }
                if (!more) { if (stack.Count > 0) stack.Pop(); continue; } // empty when it stopped itself

                object current = top.Current;
                if (current is Coroutine nested) { if (!nested.done) { waitingFor = nested; return; } continue; }
                if (current is IEnumerator inner) { stack.Push(inner); continue; }
                if (current is WaitForSeconds wait) { resumeAt = Time.time + wait.seconds; return; }
                if (current is WaitForEndOfFrame) { endOfFrame = true; return; }
                return; // null, WaitForFixedUpdate and anything else: the next frame
            }
            done = true;
            owner?.coroutines.Remove(this);
        }
    }
}
