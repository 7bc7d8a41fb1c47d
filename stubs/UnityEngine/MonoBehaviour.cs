// Stand-in for UnityEngine.MonoBehaviour: game scripts with Invoke and coroutines run by EngineLoop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal bool _enableNotified;
        internal bool _pendingAwake;
        internal bool _registered;

        public MonoBehaviour()
        {
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.AddInvoke(this, methodName, time);
        }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.CancelInvokes(this, methodName);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return EngineLoop.StartCoroutineByName(this, methodName);
        }
    }
}
