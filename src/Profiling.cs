/*
 * Times code with one shared stopwatch: start() resets and restarts it, stop() freezes it, and the
 * getters convert its ticks to time.
 */
using System.Diagnostics;

namespace pelrora
{
  internal static class Profiling
  {
    static Stopwatch watch = new Stopwatch();

    internal static void start()
    {
      watch.Reset();
      watch.Start();
    }

    internal static void stop()
    {
      watch.Stop();
    }

    internal static double getElapsedMicroseconds()
    {
      // Ticks divided by ticks per second gives seconds. For example, 25,000 ticks at a frequency
      // of 10,000,000 gives 2,500 µs.
      return (double)watch.ElapsedTicks / Stopwatch.Frequency * 1000000.0;
    }

    internal static double getElapsedMilliseconds()
    {
      return (double)watch.ElapsedTicks / Stopwatch.Frequency * 1000.0;
    }
  }
}
