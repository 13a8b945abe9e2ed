// Stand-in for UnityEngine's Behaviour, MonoBehaviour and the coroutine types (Unity can't be had here): enabled runs
// OnEnable/OnDisable; coroutines and Invoke are driven by PlayerLoop (see CorePlayerLoop.cs): a coroutine runs at once up
// to its first yield, then resumes after Update on a later frame (null or any other value: next frame; WaitForSeconds:
// scaled time; WaitForSecondsRealtime: the unscaled clock; WaitForEndOfFrame: after OnGUI; a nested IEnumerator runs
// inside it; a Coroutine or AsyncOperation: when it is done). Deactivating the GameObject stops its coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (!destroyed && go != null) PlayerLoop.RefreshEnabled(this);
            }
        }

        public bool isActiveAndEnabled => !destroyed && enabledField && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        internal override void ResetEngineState()
        {
            base.ResetEngineState();
            coroutines = new List<Coroutine>();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null."); return null; }
            if (destroyed || go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            coroutines.RemoveAll(c => c.done);
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            PlayerLoop.AddCoroutine(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines)
                if (c.root == routine) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.Stop();
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time);
        public void CancelInvoke() => PlayerLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvokes(this, methodName ?? "");
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unity derives WaitForSecondsRealtime from CustomYieldInstruction, so there it is also an
    /// IEnumerator with keepWaiting and waitTime; here it is a plain YieldInstruction that
    /// Coroutine.Step recognises by its type.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this one has no progress, priority or allowSceneActivation;
    /// it only turns from not done to done through Finish.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onDone;
        public bool isDone { get; private set; }

        // Registrar depois de pronta chama na hora.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else onDone += value; }
            remove { onDone -= value; }
        }

        internal void Finish()
        {
            if (isDone) return;
            isDone = true;
            var d = onDone; onDone = null;
            d?.Invoke(this);
        }

        internal static AsyncOperation Done() { var op = new AsyncOperation(); op.Finish(); return op; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Realtime, EndOfFrame, Routine, Operation }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        internal int waitFrame;
        internal double waitUntil;
        internal Coroutine waitRoutine;
        internal AsyncOperation waitOp;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop() { done = true; stack.Clear(); }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (!Object.Alive(owner)) { Stop(); return false; }
            if (wait == Wait.EndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= waitFrame) return false;
            switch (wait)
            {
                case Wait.Seconds: return Time.timeAsDouble >= waitUntil;
                case Wait.Realtime: return Time.realtimeSinceStartupAsDouble >= waitUntil;
                case Wait.Routine: return waitRoutine.done;
                case Wait.Operation: return waitOp.isDone;
                default: return true;
            }
        }

        // Corre até o próximo yield que espera.
        internal void Step()
        {
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                var e = stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                object y = e.Current;
                waitFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: wait = Wait.Seconds; waitUntil = Time.timeAsDouble + w.seconds; return;
                    case WaitForSecondsRealtime r: wait = Wait.Realtime; waitUntil = Time.realtimeSinceStartupAsDouble + r.seconds; return;
                    case WaitForEndOfFrame _: wait = Wait.EndOfFrame; return;
                    case Coroutine c:
                        if (c.done) continue;
                        wait = Wait.Routine; waitRoutine = c; return;
                    case AsyncOperation op: wait = Wait.Operation; waitOp = op; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: wait = Wait.Frame; return;
                }
            }
        }
    }
}
