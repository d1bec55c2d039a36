// Stand-in for Unity's yield instructions, Coroutine and AsyncOperation.
using System.Collections;

namespace UnityEngine
{
    public sealed class WaitForEndOfFrame { }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int resumeFrame;
        internal bool done;
    }

    /// <summary>
    /// Only isDone; Unity's also has progress and completed.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}
