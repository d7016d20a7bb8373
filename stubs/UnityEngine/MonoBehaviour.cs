// Stand-in for the Unity engine, which can't be had here: MonoBehaviour with coroutines and invokes,
// run by the player's frame loop (Player.cs).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal object waitingFor;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;
        internal List<Coroutine> coroutines = new List<Coroutine>();
        internal List<(string method, float time, float repeatRate)> invokes = new List<(string, float, float)>();

        internal override void OnCloned()
        {
            awoken = enableCalled = started = false;
            coroutines = new List<Coroutine>();
            invokes = new List<(string, float, float)>();
        }

        /// <summary>Runs the routine up to its first yield now; the frame loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            if (Player.Step(coroutine))
                coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>Starts the IEnumerator method of that name, private ones too.</summary>
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var routine = (IEnumerator)Player.Call(this, methodName, value == null ? new object[0] : new[] { value });
            return routine == null ? null : StartCoroutine(routine);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add((methodName, Player.time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            invokes.Clear();
        }
    }
}
