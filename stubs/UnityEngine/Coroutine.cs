// Stand-in for the Unity engine: coroutines and the yield instructions the scripts use.
using System.Collections;
using UnityEngine.Driver;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;
        internal long yieldedAt;
        internal bool endOfFrame, stopped;
        internal double until;

        internal bool Ready()
        {
            if (yieldedAt >= Engine.FrameCount) return false;
            if (wait is WaitForSeconds) return Engine.FrameTime >= until;
            if (wait is WWW w) return w.isDone;
            return true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A scene load started by Application.LoadLevelAsync; it loads over a few frames.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        int frames;
        float loaded;
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : loaded; } }

        /// <summary>Loading reaches 0.9 in nine frames; once activation is allowed the last tenth takes ten more.</summary>
        internal bool Advance()
        {
            frames++;
            if (loaded < 0.9f)
            {
                loaded = System.Math.Min(0.9f, frames / 10f);
                return false;
            }
            if (!allowSceneActivation) return false;
            loaded = System.Math.Min(1f, loaded + 0.01f);
            if (loaded < 0.999f) return false;
            isDone = true;
            return true;
        }
    }
}
