/*
 * Runs an enumerator as a Unity coroutine on the given MonoBehaviour and keeps its latest yielded
 * value in result, so a caller can yield on coroutine and then read result.
 */
using System.Collections;
using UnityEngine;

namespace S2U
{
    public class CoroutineWithData
    {
        public Coroutine coroutine { get; private set; }
        public object result;
        IEnumerator target;

        public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
        {
            this.target = target;
            this.coroutine = owner.StartCoroutine(Run());
        }

        IEnumerator Run()
        {
            while (target.MoveNext())
            {
                result = target.Current;
                yield return result;
            }
        }
    }
}
