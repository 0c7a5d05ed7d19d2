// Stand-in for the game engine's scripts and coroutines (UnityEngine); written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A script; the player sends it its messages (Awake, OnEnable, Start, Update, ...) by name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Starts the private method of that name; a name that is not there logs an error.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = Player.FindMethod(GetType(), methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }

            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        /// <summary>
        /// Runs the routine up to its first yield at once, then resumes it frame by frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (!coroutine.Step())
            {
                coroutines.Add(coroutine);
            }

            return coroutine;
        }

        public void StopAllCoroutines()
        {
            coroutines.ForEach(x => x.stopped = true);
            coroutines.Clear();
        }

        internal override void OnCopied()
        {
            base.OnCopied();
            started = false;
            coroutines = new List<Coroutine>();
        }

        internal override void DestroyComponent()
        {
            if (awoken)
            {
                Player.SendMessage(this, "OnDestroy");
            }

            StopAllCoroutines();
            base.DestroyComponent();
        }
    }

    /// <summary>
    /// A running routine and what it waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly IEnumerator routine;
        private object waitFor;
        private float resumeTime;
        internal bool stopped;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal bool IsReady
        {
            get
            {
                if (waitFor is WaitForSeconds)
                {
                    return Time.time >= resumeTime;
                }
                if (waitFor is AsyncOperation)
                {
                    return ((AsyncOperation)waitFor).isDone;
                }
                return true;
            }
        }

        /// <summary>
        /// Runs until the next yield; true when the routine has ended.
        /// </summary>
        internal bool Step()
        {
            if (!routine.MoveNext())
            {
                return true;
            }

            waitFor = routine.Current;
            if (waitFor is WaitForSeconds)
            {
                resumeTime = Time.time + ((WaitForSeconds)waitFor).seconds;
            }

            return false;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A scene load in progress; done on the frame the scene appears.
    /// </summary>
    public sealed class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
