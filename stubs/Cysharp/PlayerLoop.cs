// Stand-in for UniTask's player-loop runner (Cysharp.Threading.Tasks): continuations posted to the main
// thread and running delays are handled once a frame, inside the frame loop (StandIn.Host.AfterFrame).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    static class PlayerLoop
    {
        sealed class Timer
        {
            public TaskCompletionSource<bool> Source;
            public float Seconds;
            public bool Unscaled;
            public int StartFrame;
            public float Elapsed;
        }

        static readonly object gate = new object();
        static readonly List<Action> posted = new List<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static int mainThreadId = -1;
        static int frame;

        static PlayerLoop()
        {
            if (!Thread.CurrentThread.IsThreadPoolThread) mainThreadId = Thread.CurrentThread.ManagedThreadId;
            StandIn.Host.AfterFrame += RunFrame;
        }

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        public static void Post(Action action)
        {
            lock (gate) posted.Add(action);
        }

        public static Task Delay(float seconds, bool unscaled, CancellationToken cancellationToken)
        {
            var timer = new Timer { Source = new TaskCompletionSource<bool>(), Seconds = seconds, Unscaled = unscaled };
            lock (gate)
            {
                timer.StartFrame = frame;
                timers.Add(timer);
            }
            if (cancellationToken.CanBeCanceled)
                cancellationToken.Register(() => timer.Source.TrySetCanceled(cancellationToken));
            return timer.Source.Task;
        }

        // Once a frame on the main thread: the continuations posted so far, then the delays that are due. A
        // delay counts the frames after the one it started in (as UniTask does); frame = frames run so far.
        static void RunFrame()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            Action[] actions;
            var due = new List<Timer>();
            lock (gate)
            {
                actions = posted.ToArray();
                posted.Clear();
                foreach (var timer in timers.ToArray())
                {
                    if (timer.Source.Task.IsCompleted) timers.Remove(timer);
                    else if (timer.StartFrame < frame)
                    {
                        timer.Elapsed += timer.Unscaled ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
                        if (timer.Elapsed >= timer.Seconds)
                        {
                            timers.Remove(timer);
                            due.Add(timer);
                        }
                    }
                }
            }
            foreach (var action in actions) action();
            foreach (var timer in due) timer.Source.TrySetResult(true);
            lock (gate) frame++;
        }
    }
}
