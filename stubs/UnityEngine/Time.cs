// Stand-in for UnityEngine.Time: game time advanced by StandIn.Player a fixed step a frame (deterministic;
// realtimeSinceStartup follows the same clock, plus the wall time spent inside a frame).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static float m_time, m_deltaTime, m_unscaled, m_unscaledDelta, m_fixedTime;
        static int m_frameCount;
        static bool inFixed;

        public static float time => inFixed ? m_fixedTime : m_time;
        public static float deltaTime => inFixed ? fixedDeltaTime : m_deltaTime;
        public static float unscaledDeltaTime => m_unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount => m_frameCount;
        /// <summary>Wall-clock time within a frame on top of a clock that advances at least a frame step a frame
        /// (so waits in real time end, and a run of frames is not slowed by them).</summary>
        public static float realtimeSinceStartup
        {
            get
            {
                lock (clock)
                {
                    var t = Math.Max(lastReal, realBase + (float)clock.Elapsed.TotalSeconds);
                    lastReal = t;
                    return t;
                }
            }
        }

        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float realBase, lastReal;

        internal static void Reset()
        {
            m_time = m_deltaTime = m_unscaled = m_unscaledDelta = m_fixedTime = 0;
            m_frameCount = 0;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame(float step)
        {
            m_frameCount++;
            m_unscaledDelta = step;
            m_unscaled += step;
            lock (clock)
            {
                realBase = Math.Max(realBase + step, lastReal);
                clock.Restart();
            }
            m_deltaTime = step * timeScale;
            m_time += m_deltaTime;
        }

        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0 || m_fixedTime + fixedDeltaTime > m_time + 1e-5f) return false;
            m_fixedTime += fixedDeltaTime;
            inFixed = true;
            return true;
        }

        internal static void EndFixedStep() => inFixed = false;
    }
}
