// Stand-in for Unity's player loop, MonoBehaviour and its coroutines. Time is simulated: a host
// advances frames with PlayerLoop.Run or RunUntil, and nothing waits in real time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waitFor;
        private double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal bool Ready
        {
            get { return waitFor is Coroutine ? ((Coroutine)waitFor).done : PlayerLoop.now >= resumeAt; }
        }

        /// <summary>
        /// Runs to the next yield; a yielded IEnumerator runs nested at once, anything else waits a
        /// frame at least.
        /// </summary>
        internal void Step()
        {
            while (routines.Count > 0)
            {
                var routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                if (routine.Current is IEnumerator)
                {
                    routines.Push((IEnumerator)routine.Current);
                    continue;
                }
                waitFor = routine.Current;
                resumeAt = PlayerLoop.now + (waitFor is WaitForSeconds ? ((WaitForSeconds)waitFor).seconds : 0);
                return;
            }
            done = true;
        }
    }

    /// <summary>
    /// Stand-in only: what Unity's player loop does for a host. Each frame starts new behaviours,
    /// updates the live ones and resumes the coroutines that are due.
    /// </summary>
    public static class PlayerLoop
    {
        public const float frameTime = 0.02f;
        internal static double now;
        private static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static List<Coroutine> coroutines = new List<Coroutine>();
        private static Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();

        public static void Run(float seconds)
        {
            for (var i = 0; i < Math.Round(seconds / frameTime); i++) Frame();
        }

        /// <summary>
        /// Runs frames until done holds, at most maxSeconds of them; returns done.
        /// </summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            for (var i = 0; i < maxSeconds / frameTime && !done(); i++) Frame();
            return done();
        }

        /// <summary>
        /// Drops every object of the scene that ran before, as a new scene does.
        /// </summary>
        public static void Reset()
        {
            behaviours.Clear();
            coroutines.Clear();
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            // Awake runs at once for any object in the scene, even if it or a parent is inactive,
            // where Unity waits until the object is activated.
            if (behaviour.gameObject.InScene) Call(behaviour, "Awake");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutine.Step();
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void Call(MonoBehaviour behaviour, string methodName)
        {
            var key = Tuple.Create(behaviour.GetType(), methodName);
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (var type = key.Item1; method == null && type != null; type = type.BaseType)
                {
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = method;
            }
            try
            {
                if (method != null) method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                // The behaviour's exception reaches the caller of Run or RunUntil and stops the
                // frame, whereas Unity logs it and goes on with the other behaviours.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static void Frame()
        {
            now += frameTime;
            behaviours.RemoveAll(x => x.destroyed);
            foreach (var behaviour in behaviours.ToList())
            {
                if (behaviour.destroyed || !behaviour.gameObject.InScene || !behaviour.gameObject.activeInHierarchy) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                Call(behaviour, "Update");
            }
            foreach (var coroutine in coroutines.ToList())
            {
                // Only the owner's destruction ends a coroutine; Unity also stops a behaviour's
                // coroutines when its GameObject is deactivated, which this loop does not do.
                if (coroutine.owner.destroyed)
                {
                    coroutines.Remove(coroutine);
                    continue;
                }
                if (!coroutine.Ready) continue;
                coroutine.Step();
                if (coroutine.done) coroutines.Remove(coroutine);
            }
        }
    }
}
