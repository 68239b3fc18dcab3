// Stand-in for the Unity engine's frame loop (not the engine itself). The host's part calls
// RunFrame once a frame, as Unity's player does: Start before a behaviour's first Update, Update,
// then the coroutines. An exception from any of them is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static bool quit;

        /// <summary>Runs one frame; false once Application.Quit has been called.</summary>
        public static bool RunFrame()
        {
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.destroyed || !behaviour.gameObject.activeInHierarchy) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                Send(behaviour, "Update");
            }
            foreach (var coroutine in coroutines.ToArray())
            {
                coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
            return !quit;
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            Send(behaviour, "Awake");
            Send(behaviour, "OnEnable");
        }

        internal static void Destroyed(MonoBehaviour behaviour)
        {
            behaviours.Remove(behaviour);
            Send(behaviour, "OnDestroy");
        }

        /// <summary>OnApplicationQuit to every behaviour, then the scene is torn down.</summary>
        internal static void Quit()
        {
            foreach (var behaviour in behaviours.ToArray())
            {
                Send(behaviour, "OnApplicationQuit");
            }
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.transform.parent == null) Object.Destroy(go);
            }
            quit = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>Calls a message method of any visibility; one that returns IEnumerator runs as a coroutine.</summary>
        static void Send(MonoBehaviour behaviour, string message)
        {
            for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    var routine = method.Invoke(behaviour, null) as IEnumerator;
                    if (routine != null) behaviour.StartCoroutine(routine);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Steps on the frame after a yield of null or a number, when a yielded WWW is done, or when a
    /// yielded IEnumerator (run as a nested coroutine) or Coroutine has ended.
    /// </summary>
    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        object waitFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            if (done) return;
            if (owner.destroyed)
            {
                done = true;
                return;
            }
            var www = waitFor as WWW;
            var nested = waitFor as Coroutine;
            if ((www != null && !www.isDone) || (nested != null && !nested.done)) return;
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
            }
            if (done) return;
            waitFor = routine.Current;
            var enumerator = waitFor as IEnumerator;
            if (enumerator != null) waitFor = owner.StartCoroutine(enumerator);
        }
    }
}
