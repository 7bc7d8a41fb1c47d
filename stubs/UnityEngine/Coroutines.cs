// Stand-in for UnityEngine's yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation) read by EngineLoop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Nested,
            Async
        }

        internal IEnumerator _routine;
        internal MonoBehaviour _owner;
        internal bool _done;
        internal WaitKind _wait;
        internal double _resumeAt;
        internal Coroutine _child;
        internal AsyncOperation _async;
        internal int _lastStepFrame = -1;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool _isDone;

        /// <summary>
        /// Only isDone exists here; Unity's AsyncOperation also reports progress.
        /// </summary>
        public bool isDone { get { return _isDone; } }
    }
}
