/*
 * Measures elapsed time between two ticks of the high-resolution clock.
 */
using System.Diagnostics;

namespace MCManager.Models
{
    public class Timer
    {
        public Timer()
        {
        }

        /// <summary>
        /// Current tick of the high-resolution clock.
        /// </summary>
        public long getTick()
        {
            return Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Milliseconds from the start tick to the end tick.
        /// </summary>
        public double getEllapsedMilliseconds(long i64Start, long i64End)
        {
            return (i64End - i64Start) * 1000.0 / Stopwatch.Frequency;
        }
    }
}
